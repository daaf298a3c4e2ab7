/*
 * Plain data for a notification outcome: the action taken, the clicked action name, the id and the
 * payload.
 */
namespace Lantedor.Mobile.Core.Notifications;

public class NotificationResult : INotificationResult
{
    public NotificationAction Action { get; set; }

    public string ClickedAction { get; set; }

    public int Id { get; set; }

    public string Payload { get; set; }
}
