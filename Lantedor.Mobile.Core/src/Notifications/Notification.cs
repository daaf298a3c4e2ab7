/*
 * Plain data for a delivered notification: its id, title, description and delivery time.
 */
namespace Lantedor.Mobile.Core.Notifications;

public class Notification : INotification
{
    public string Id { get; set; }

    public string Title { get; set; }
    
    public string Description { get; set; }

    public DateTime Delivered { get; set; }
}
