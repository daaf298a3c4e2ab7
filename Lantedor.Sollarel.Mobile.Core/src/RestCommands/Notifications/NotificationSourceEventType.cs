/*
 * Notification source events; MotionOn carries a Value attribute of "MotionOn".
 */
namespace Lantedor.Sollarel.Mobile.Core.RestCommands.Notifications
{
    using Lantedor.Mobile.Core.Attributes;

    public enum NotificationSourceEventType
    {
        [Value("MotionOn")]
        MotionOn
    }
}
