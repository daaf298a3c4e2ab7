namespace Lantedor.Mobile.Core;

/// <summary>
/// Receives the application's traces (ApplicationExtensions.Trace) and keeps the last ones.
/// </summary>
public interface IDiagnosticTracer
{
    IEnumerable<DiagnosticData> LastDiagnostics { get; }

    void Trace(string level, string message, string details, object? caller, string methodName);

    void Trace(string tracerId, string level, string message, string details, object? caller, string methodName);

    void Trace(string message, Exception ex, object? caller, string methodName);

    void Trace(string level, string message, Exception ex, object? caller, string methodName);

    void TraceExceptionToCloudDiagnostics(Exception exception, DiagnosticData diagnosticData);
}

/// <summary>
/// An application that hands its traces to a tracer.
/// </summary>
public interface IDiagnosticHost
{
    IDiagnosticTracer DiagnosticTracer { get; }
}
