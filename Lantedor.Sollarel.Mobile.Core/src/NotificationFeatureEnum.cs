/*
 * Notification feature flags; PushNotifications_v1 is the single member, valued zero.
 */
namespace Lantedor.Sollarel.Mobile.Core
{
    public enum NotificationFeatureEnum
    {
        PushNotifications_v1 = 0
    }
}
