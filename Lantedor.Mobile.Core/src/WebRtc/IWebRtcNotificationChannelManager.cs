/*
 * Configures the notification channel used for WebRTC notifications.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public interface IWebRtcNotificationChannelManager
    {
        void ConfigureNotificationChannel();
    }
}
