using Android.App;
using Lantedor.Sollarel.Mobile.Core.Common;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// The text shown for a failed call to the notification service.
    /// </summary>
    public static class NotificationServiceErrorStatusExtensions
    {
        public static string GetDescription(this NotificationServiceErrorStatus status)
        {
            return Application.Context.GetString(status == NotificationServiceErrorStatus.ServiceUnavailable
                ? Resource.String.NotificationsUnavailable
                : Resource.String.MessageError);
        }
    }
}
