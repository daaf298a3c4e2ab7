using Android.Content;
using Android.OS;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// The push action named by a notification's "MobileAppAction" (parsed lower-case).
    /// </summary>
    public enum NotificationActionType
    {
        unknown,
        playback
    }

    /// <summary>
    /// Creates the app's notification channel and tells whether the user left it enabled.
    /// </summary>
    public interface INotificationChannelManager
    {
        bool IsNotificationChannelEnabled(Context context, string channelId);
    }

    /// <summary>
    /// An activity that handles a notification broadcast received while it is in front.
    /// </summary>
    public interface IBroadcastInterruptionHandler
    {
        void HandleNotificationInterruption(Bundle notificationData);
    }

    /// <summary>
    /// Receives the result of the push registration service.
    /// </summary>
    public interface IRegistrationReceiver
    {
        void onReceiveResult(int resultCode, Bundle resultData);
    }
}

namespace Lantedor.Sollarel.Android.Core
{
    using Lantedor.Sollarel.Mobile.Core.Common.Notifications;

    /// <summary>
    /// Acts on the schedules of the schedule list: opens one, or turns one on or off.
    /// </summary>
    public interface IScheduleActionManager
    {
        void Select(NotificationSchedule schedule, int position);
        void ModifyScheduleState(bool isEnabled, int position);
    }
}
