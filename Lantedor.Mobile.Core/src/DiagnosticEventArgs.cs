namespace Lantedor.Mobile.Core;

using System;

/// <summary>
/// Event arguments that are used when a diagnostic "entry" is written.
/// </summary>
public class DiagnosticEventArgs : EventArgs
{
    /// <summary>
    /// Tracer ID default when not set.
    /// </summary>
    public const string UnknownDiagnosticTracerId = "Unknown";

    /// <summary>
    /// Get the diagnostic data.
    /// </summary>
    public DiagnosticData DiagnosticData { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="DiagnosticEventArgs"/> class.
    /// </summary>
    /// <param name="data">
    /// Arguments to be transferred.
    /// </param>
    public DiagnosticEventArgs(DiagnosticData data)
    {
        // Stored as given without a null check. All handlers share this instance and its settable
        // properties.
        DiagnosticData = data;
    }
}
