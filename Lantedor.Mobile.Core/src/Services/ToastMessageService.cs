/*
 * Checks a toast message and hands it to the toast presenter on the main thread without awaiting,
 * with long and short variants choosing the presenter method.
 */
using Lantedor.Mobile.Core.Extensions;
using Microsoft.Extensions.Logging;

namespace Lantedor.Mobile.Core.Services;

/// <inheritdoc/>
internal sealed class ToastMessageService : IToastMessageService
{
    private readonly IToastPresenter _toastPresenter;
    private readonly IThreadService _threadService;
    private readonly ILogger<ToastMessageService> _logger;

    public ToastMessageService(IToastPresenter toastPresenter, IThreadService threadService, ILogger<ToastMessageService> logger)
    {
        _toastPresenter = toastPresenter;
        _threadService = threadService;
        _logger = logger;
    }

    public void DisplayLongToast(string message)
    {
        DisplayToast(message, _toastPresenter.DisplayLongToast);
    }

    public void DisplayShortToast(string message)
    {
        DisplayToast(message, _toastPresenter.DisplayShortToast);
    }

    private void DisplayToast(string message, Action<string> displayToastAction)
    {
        // Null, empty or whitespace-only text is dropped with a warning rather than shown.
        if (string.IsNullOrWhiteSpace(message))
        {
            // Nothing to display
            _logger.LogWarning("Toast message invalid, discarding it");
            return;
        }

        // The task is not awaited, so DisplayToast returns before the toast is shown and errors go
        // to the OnException logger.
        _threadService.InvokeOnMainThreadAsync(() => displayToastAction(message))
                      .OnException(exc =>
                      {
                          _logger.LogError(exc, "Showing toast message threw an exception");
                      })
                      .FireAndForget();
    }
}
