namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// A request to switch the monitoring page between live and playback.
    /// </summary>
    public interface IPlayerModeSwitchEvent
    {
    }
}
