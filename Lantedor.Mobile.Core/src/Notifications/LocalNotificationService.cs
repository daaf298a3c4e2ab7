/*
 * Passes local notification calls straight to a toast notificator and adds no logic of its own.
 * The notificator is resolved once from the instance container when the service is built.
 */
using Lantedor.Mobile.Core.Container;

namespace Lantedor.Mobile.Core.Notifications;

internal sealed class LocalNotificationService : ILocalNotificationService
{
    /// <summary>
    /// The toast notificator
    /// </summary>
    private readonly IToastNotificator _toastNotificator;

    public LocalNotificationService()
    {
        // The notificator is resolved in the constructor, so it must be registered before this
        // service is created.
        _toastNotificator = InstanceResolver.Resolve<IToastNotificator>();
    }

    public void CancelAllDelivered()
    {
        _toastNotificator.CancelAllDelivered();
    }

    public async Task<INotificationResult> NotifyAsync(INotificationOptions options)
    {
        return await _toastNotificator.Notify(options);
    }
}
