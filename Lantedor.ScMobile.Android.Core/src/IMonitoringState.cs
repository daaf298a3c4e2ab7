namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// The saved state of a monitoring page (live or playback). The monitoring view model
    /// serializes it with an XmlSerializer of its run-time type.
    /// </summary>
    public interface IMonitoringState
    {
    }
}
