/*
 * Mutable outcome of a notification: the action taken, the clicked action, an integer id and a
 * payload string.
 */
namespace Lantedor.Mobile.Core.Notifications
{
    public interface INotificationResult
    {
        NotificationAction Action { get; set; }

        string ClickedAction { get; set; }

        int Id { get; set; }

        string Payload { get; set; }
    }
}
