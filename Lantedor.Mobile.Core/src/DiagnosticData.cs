namespace Lantedor.Mobile.Core;

using System;
using Mvvm;

/// <summary>
/// Describes a diagnostic entry.
/// </summary>
public class DiagnosticData : Bindable
{
    private string _logSeverity;
    private string _message;
    private string _details;
    private DateTime _timestamp;
    private string _tracerId;

    /// <summary>
    /// Initializes a new instance of the <see cref="DiagnosticData"/> class.
    /// </summary>
    private DiagnosticData()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DiagnosticData"/> class.
    /// </summary>
    /// <param name="tracerId">
    /// Tracer ID.
    /// </param>
    /// <param name="logSeverity">
    /// Log severity.
    /// </param>
    /// <param name="message">
    /// Message.
    /// </param>
    /// <param name="details">
    /// Details.
    /// </param>
    public DiagnosticData(string tracerId, string logSeverity, string message, string details)
    {
        // TracerID is taken as given. UnknownDiagnosticTracerId is not applied here.
        TracerID = tracerId;
        LogSeverity = logSeverity;
        Message = message;
        Details = details;
        // Stamped in UTC when the entry is created. Convert it before showing local time.
        Timestamp = DateTime.UtcNow;
    }

    /// <summary>
    /// Gets or sets LogSeverity.
    /// </summary>
    public string LogSeverity
    {
        get => _logSeverity;
        // The setters are public, so holders can change an entry after creation and bound views
        // update through SetProperty.
        set => SetProperty(ref _logSeverity, value);
    }

    /// <summary>
    /// Gets or sets Message.
    /// </summary>
    public string Message
    {
        get => _message;
        set => SetProperty(ref _message, value);
    }

    /// <summary>
    /// Gets or sets Details.
    /// </summary>
    public string Details
    {
        get => _details;
        set => SetProperty(ref _details, value);
    }

    /// <summary>
    /// Gets or sets Timestamp.
    /// </summary>
    public DateTime Timestamp
    {
        get => _timestamp;
        set => SetProperty(ref _timestamp, value);
    }

    /// <summary>
    /// Gets or sets the Tracer ID.
    /// </summary>
    public string TracerID
    {
        get => _tracerId;
        set => SetProperty(ref _tracerId, value);
    }
}
