/*
 * Turns the Secure window flag on or off for the app's activity. The flag keeps window contents
 * out of screenshots and recents previews. It waits for an activity, switches to the main thread,
 * then adds or clears the flag, and the whole chain runs without being awaited.
 */
using Android.Views;
using Lantedor.Mobile.Core.Extensions;

namespace Lantedor.Mobile.Core.Services;

/// <inheritdoc/>
internal class SecureBackgroundService : ISecureBackgroundService
{
    private readonly IApplicationContextProvider _applicationContextProvider;
    private readonly IThreadService _threadService;

    /// <inheritdoc/>
    public SecureBackgroundService(IThreadService threadService, IApplicationContextProvider applicationContextProvider)
    {
        _threadService = threadService;
        _applicationContextProvider = applicationContextProvider;
    }

    /// <inheritdoc/>
    public void SetEnabled(bool enabled)
    {
        // The change happens after an activity becomes available, so SetEnabled returns before the
        // flag is applied.
        _applicationContextProvider.GetActivityAsync().ContinueWith(getActivityTask =>
        {
            var activity = getActivityTask.Result;
            _threadService.InvokeOnMainThread(() =>
            {
                if (enabled)
                {
                    // A null Window skips the change silently in both branches.
                    activity.Window?.AddFlags(WindowManagerFlags.Secure);
                }
                else
                {
                    activity.Window?.ClearFlags(WindowManagerFlags.Secure);
                }
            });
        }).FireAndForget();
    }
}
