/*
 * Wraps a Context to create the app's primary notification channel and to report whether
 * notifications can currently be shown. The constructor registers the channel on Android 8.0 (API
 * 26) and later, where channels exist. The check method tests that channel's importance together
 * with the app-wide switch there, and falls back to the app-wide switch alone on older versions.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;

namespace Lantedor.Sollarel.Android.Core.Notifications
{
    public class NotificationChannelManager : ContextWrapper, INotificationChannelManager
    {
        private NotificationManager m_manager;

        /// <summary>
        /// Fetched from the system service on first use and then cached in m_manager.
        /// </summary>
        private NotificationManager Manager
        {
            get
            {
                if (m_manager == null)
                {
                    m_manager = (NotificationManager)GetSystemService(Context.NotificationService);
                }
                return m_manager;
            }
        }

        public NotificationChannelManager(Context context) : base(context)
        {
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
            {
                var normalImportanceChannel = new NotificationChannel(
                    NotificationsHelper.PrimaryChannel, GetString(Resource.String.noti_channel_default),
                    NotificationImportance.Default);
                // Public visibility lets the notification's full content show on the lock screen.
                normalImportanceChannel.LockscreenVisibility = NotificationVisibility.Public;
                
                Manager.CreateNotificationChannel(normalImportanceChannel);
            }
        }

        public bool IsNotificationChannelEnabled(Context context, string channelId)
        {
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
            {
                if (!string.IsNullOrEmpty(channelId))
                {
                    // Uses the wrapped context's service rather than the context argument or the
                    // cached Manager.
                    NotificationManager systemNotificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
                    return systemNotificationManager.GetNotificationChannel(channelId).Importance != NotificationImportance.None &&
                        systemNotificationManager.AreNotificationsEnabled();
                }
                // On API 26 and later a null or empty id counts as disabled.
                return false;
            }
            else
            {
                // Below API 26 there are no channels, so channelId is ignored and only the
                // app-wide setting for the given context counts.
                return NotificationManagerCompat.From(context).AreNotificationsEnabled();
            }
        }
    }
}
