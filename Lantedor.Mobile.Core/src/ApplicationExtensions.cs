namespace Lantedor.Mobile.Core;

using System;
using System.Runtime.CompilerServices;

/// <summary>
/// Extensions methods for <see cref="Application"/>.
/// </summary>
public static class ApplicationExtensions
{
    /// <summary>
    /// Passed to Obsolete. False makes calls to these overloads a compiler warning, not an error.
    /// </summary>
    private const bool ShouldObsoleteCauseAnError = false;

    /// <summary>
    /// The message that the compiler shows at every Trace call site.
    /// </summary>
    private const string ObsoleteTracingCallJustification = "Should be replaced by ILogger, ILogger<T> or ILoggerFactory, which can all be injected or resolved using the " +
                                                            "InstanceResolver (excepted ILogger<T>)";


    /// <summary>
    /// Write a message to the application diagnostics.
    /// </summary>
    /// <param name="application">
    /// The this referance.
    /// </param>
    /// <param name="level">
    /// Diagnostic level.
    /// </param>
    /// <param name="message">
    /// Diagnostic message.
    /// </param>
    /// <param name="details">
    /// Diagnostic details.
    /// </param>
    /// <param name="caller">
    /// Calling class.
    /// </param>
    /// <param name="methodName">
    /// Method within calling class.
    /// </param>
    [Obsolete(ObsoleteTracingCallJustification, ShouldObsoleteCauseAnError)]
    public static void Trace(this Application application,
                             string level,
                             string message,
                             string details,
                             object? caller = null,
                             [CallerMemberName] string methodName = "")
    {
        // Each overload does nothing unless the application implements IDiagnosticHost and its
        // DiagnosticTracer is non-null. Nothing is thrown in that case.
        if (application is IDiagnosticHost diagnosticHost)
        {
            // When not passed, methodName is filled in by the compiler with the calling member's
            // name.
            diagnosticHost.DiagnosticTracer?.Trace(level, message, details, caller, methodName);
        }
    }

    /// <summary>
    /// Write a message to the application diagnostics.
    /// </summary>
    /// <param name="application">
    /// The this referance.
    /// </param>
    /// <param name="tracerId">
    /// Tracer ID that will be used from DiagnosticTracer.
    /// </param>
    /// <param name="level">
    /// Diagnostic level.
    /// </param>
    /// <param name="message">
    /// Diagnostic message.
    /// </param>
    /// <param name="details">
    /// Diagnostic details.
    /// </param>
    /// <param name="caller">
    /// Calling class.
    /// </param>
    /// <param name="methodName">
    /// Method within calling class.
    /// </param>
    [Obsolete(ObsoleteTracingCallJustification, ShouldObsoleteCauseAnError)]
    public static void Trace(this Application application,
                             string tracerId,
                             string level,
                             string message,
                             string details,
                             object? caller = null,
                             [CallerMemberName] string methodName = "")
    {
        // A call with four strings after the application binds here, not to the
        // level/message/details overload with a string caller. An exact string match beats
        // conversion to object.
        if (application is IDiagnosticHost diagnosticHost)
        {
            // The tracerId is forwarded so that the tracer can tag the entry. The other string
            // overload passes none.
            diagnosticHost.DiagnosticTracer?.Trace(tracerId, level, message, details, caller, methodName);
        }
    }

    /// <summary>
    /// Write a message to the application diagnostics.
    /// </summary>
    /// <param name="application">
    /// The this referance.
    /// </param>
    /// <param name="message">
    /// Diagnostic message.
    /// </param>
    /// <param name="ex">
    /// Exception to be traced.
    /// </param>
    /// <param name="caller">
    /// Calling class.
    /// </param>
    /// <param name="methodName">
    /// Method within calling class.
    /// </param>
    [Obsolete(ObsoleteTracingCallJustification, ShouldObsoleteCauseAnError)]
    public static void Trace(this Application application,
                             string message,
                             Exception ex,
                             object? caller = null,
                             [CallerMemberName] string methodName = "")
    {
        // With only a message and an exception, this overload is chosen. Adding a leading level
        // string selects the one below.
        if (application is IDiagnosticHost diagnosticHost)
        {
            diagnosticHost.DiagnosticTracer?.Trace(message, ex, caller, methodName);
        }
    }

    /// <summary>
    /// Write a message to the application diagnostics.
    /// </summary>
    /// <param name="application">
    /// The this referance.
    /// </param>
    /// <param name="level">
    /// Diagnostic level.
    /// </param>
    /// <param name="message">
    /// Diagnostic message.
    /// </param>
    /// <param name="ex">
    /// Exception to be traced.
    /// </param>
    /// <param name="caller">
    /// Calling class.
    /// </param>
    /// <param name="methodName">
    /// Method within calling class.
    /// </param>
    [Obsolete(ObsoleteTracingCallJustification, ShouldObsoleteCauseAnError)]
    public static void Trace(this Application application,
                             string level,
                             string message,
                             Exception ex,
                             object? caller = null,
                             [CallerMemberName] string methodName = "")
    {
        // Same as the overload above, but with an explicit level. The caller and methodName
        // defaults apply the same way.
        if (application is IDiagnosticHost diagnosticHost)
        {
            diagnosticHost.DiagnosticTracer?.Trace(level, message, ex, caller, methodName);
        }
    }
}
