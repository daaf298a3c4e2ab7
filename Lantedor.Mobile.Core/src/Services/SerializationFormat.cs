namespace Lantedor.Mobile.Core.Services;

/// <summary>
/// Chooses XML or JSON serialization; Xml is zero, so it is the default value.
/// </summary>
public enum SerializationFormat
{
    /// <summary>
    /// Xml.
    /// </summary>
    Xml,

    /// <summary>
    /// Json.
    /// </summary>
    Json,
}
