/*
 * Platform notifier whose Notify comes in an awaitable form and in a callback form. Delivered
 * notifications can be listed or cancelled, and SystemEvent accepts an untyped platform event
 * object.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Notifications
{
    public interface IToastNotificator
    {
        Task<INotificationResult> Notify(INotificationOptions options);

        void Notify(Action<INotificationResult> callback, INotificationOptions options);

        Task<IList<INotification>> GetDeliveredNotifications();

        void CancelAllDelivered();

        void SystemEvent(object args);
    }
}
