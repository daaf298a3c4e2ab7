/*
 * Sends a notification built from options and returns its result; it also cancels delivered
 * notifications.
 */
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Notifications
{
    public interface ILocalNotificationService
    {
        Task<INotificationResult> NotifyAsync(INotificationOptions options);

        void CancelAllDelivered();
    }
}
