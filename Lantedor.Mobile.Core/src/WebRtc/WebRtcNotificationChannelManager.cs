/*
 * Registers two Android notification channels for WebRTC calls, using the system notification
 * service obtained from the application context. ConfigureNotificationChannel creates the
 * incoming-call channel first, at high importance with the default ringtone as its sound. It then
 * creates the ongoing-call channel at low importance with no sound set. Channel names come from
 * localized resources, and channel IDs from WebRtcConstants.Notification.
 */
#nullable enable

using Lantedor.Mobile.Core.Services;

using Context = Android.Content.Context;
using AndroidNotificationManager = Android.App.NotificationManager;
using NotificationChannelGroup = Android.App.NotificationChannelGroup;
using NotificationChannel = Android.App.NotificationChannel;
using NotificationImportance = Android.App.NotificationImportance;
using NotificationCategory = Android.App.NotificationCategory;
using RingtoneManager = Android.Media.RingtoneManager;
using RingtoneType = Android.Media.RingtoneType;
using Android.Media;
using Lantedor.Resources;

namespace Lantedor.Mobile.Core.WebRtc
{
    public class WebRtcNotificationChannelManager :
        IWebRtcNotificationChannelManager
    {
        readonly Context _context;
        readonly AndroidNotificationManager _notificationManager;

        public WebRtcNotificationChannelManager(IApplicationContextProvider contextProvider)
        {
            _context = contextProvider.ApplicationContext;
            // The ! only silences the nullable warning. If the lookup or cast yields null, the
            // first CreateNotificationChannel call throws NullReferenceException.
            _notificationManager = (_context.GetSystemService(Context.NotificationService) as AndroidNotificationManager)!;
        }

        public void ConfigureNotificationChannel()
        {
            ConfigureIncomingCallNotificationChannel();
            ConfigureOngoingCallNotificationChannel();
        }

        void ConfigureOngoingCallNotificationChannel()
        {
            string contentTitle = ResourcesProvider.GetString("STE_LABEL_ONGOING_CALL", false);
            // Low importance lets the ongoing-call notification stay visible without playing a
            // sound.
            var callNotificationsChannel = new NotificationChannel(WebRtcConstants.Notification.ONGOING_CALL_CHANNELID, contentTitle, NotificationImportance.Low);

            _notificationManager.CreateNotificationChannel(callNotificationsChannel);
        }

        void ConfigureIncomingCallNotificationChannel()
        {
            var channelName = ResourcesProvider.GetString("STE_LABEL_INCOMING_CALLS", false);
            var notificationChannel = new NotificationChannel(WebRtcConstants.Notification.INCOMING_CALL_CHANNELID, channelName, NotificationImportance.High);

            var defaultRingtoneSound = RingtoneManager.GetDefaultUri(RingtoneType.Ringtone)!;
            // Ringtone usage with AudibilityEnforced asks the system to make sure the
            // incoming-call sound is heard.
            var audioAttributes = new AudioAttributes.Builder()!
                .SetUsage(AudioUsageKind.NotificationRingtone)!
                .SetContentType(AudioContentType.Sonification)!
                .SetFlags(AudioFlags.AudibilityEnforced)!
                .Build();
            // The sound must be set before the channel is registered, because Android keeps a
            // registered channel's sound once it exists.
            notificationChannel.SetSound(defaultRingtoneSound, audioAttributes);

            _notificationManager.CreateNotificationChannel(notificationChannel);
        }
    }
}
