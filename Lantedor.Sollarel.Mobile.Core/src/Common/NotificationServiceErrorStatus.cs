/*
 * Error categories for notification service calls; ServiceUnavailable is zero.
 */
namespace Lantedor.Sollarel.Mobile.Core.Common
{
    public enum NotificationServiceErrorStatus
    {
        ServiceUnavailable = 0,
        Conflict,
        Unknown
    }
}
