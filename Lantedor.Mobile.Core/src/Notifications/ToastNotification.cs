using Lantedor.Mobile.Core.Services;

namespace Lantedor.Mobile.Core.Notifications;

/// <summary>
/// Local notifications shown as toasts: a toast cannot be tapped, so each one ends with Timeout.
/// The delivered ones are kept until CancelAllDelivered.
/// </summary>
internal sealed class ToastNotification : IToastNotificator
{
    /// <summary>
    /// These are static, so every instance shares the delivered list and the id counter.
    /// </summary>
    private static readonly List<INotification> DeliveredNotifications = new();
    private static int _lastId;

    private readonly IToastPresenter _toastPresenter;

    public ToastNotification(IToastPresenter toastPresenter)
    {
        _toastPresenter = toastPresenter;
    }

    public Task<INotificationResult> Notify(INotificationOptions options)
    {
        // Ids start at 1, and Interlocked keeps them distinct across threads.
        var id = Interlocked.Increment(ref _lastId);
        // With a title, the title goes on its own line above the description. Without one, only
        // the description shows.
        var text = string.IsNullOrEmpty(options.Title) ? options.Description : $"{options.Title}{Environment.NewLine}{options.Description}";
        _toastPresenter.DisplayLongToast(text);

        lock (DeliveredNotifications)
        {
            DeliveredNotifications.Add(new Notification
            {
                Id = id.ToString(),
                Title = options.Title,
                Description = options.Description,
                Delivered = DateTime.Now,
            });
        }

        return Task.FromResult<INotificationResult>(new NotificationResult { Id = id, Action = NotificationAction.Timeout });
    }

    public async void Notify(Action<INotificationResult> callback, INotificationOptions options)
    {
        var result = await Notify(options);
        // The callback may be null, and the result is then dropped.
        callback?.Invoke(result);
    }

    public Task<IList<INotification>> GetDeliveredNotifications()
    {
        lock (DeliveredNotifications)
        {
            // A copy is returned, so callers can enumerate it while new toasts are added.
            return Task.FromResult<IList<INotification>>(DeliveredNotifications.ToList());
        }
    }

    public void CancelAllDelivered()
    {
        lock (DeliveredNotifications)
        {
            DeliveredNotifications.Clear();
        }
    }

    public void SystemEvent(object args)
    {
    }
}
