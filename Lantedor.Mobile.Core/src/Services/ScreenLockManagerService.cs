/*
 * Controls the window flags that let the activity show over the lock screen, turn the screen on
 * and keep it on, and reports whether the keyguard is locked. Adding and clearing both use
 * ModifyWindowFlags. That method receives either the current window's AddFlags or ClearFlags, or a
 * fallback that only logs when no window exists.
 */
using Android.App;
using Android.Views;
using Microsoft.Extensions.Logging;

namespace Lantedor.Mobile.Core.Services;

/// <summary>
/// <inheritdoc/>
/// </summary>
internal sealed class ScreenLockManagerService : IScreenLockManagerService
{
    private readonly IApplicationContextProvider _applicationContextProvider;
    private readonly IThreadService _threadService;
    private readonly ILogger _logger;

    public ScreenLockManagerService(IApplicationContextProvider contextProvider, IThreadService threadService, ILogger<IScreenLockManagerService> logger)
    {
        _applicationContextProvider = contextProvider;
        _threadService = threadService;
        _logger = logger;
    }

    /// <inheritdoc/>
    public void AppearWhenLocked() => ModifyWindowFlags(GetAddFlagsOrLogger());

    /// <inheritdoc/>
    public void DontAppearWhenLocked() => ModifyWindowFlags(GetClearFlagsOrLogger());

    /// <inheritdoc/>
    public bool IsScreenLocked()
    {
        // A missing KeyguardManager reads as unlocked.
        var keyguardManager = (KeyguardManager)_applicationContextProvider?.ApplicationContext.GetSystemService(Android.Content.Context.KeyguardService);
        return keyguardManager?.IsKeyguardLocked ?? false;
    }

    private void ModifyWindowFlags(Action<WindowManagerFlags> operation)
    {
        // The three flags are applied one after another on the main thread; the returned task is
        // not awaited, so callers return before the flags change.
        _threadService.InvokeOnMainThreadAsync(() =>
        {
            operation(WindowManagerFlags.ShowWhenLocked);
            operation(WindowManagerFlags.TurnScreenOn);
            operation(WindowManagerFlags.KeepScreenOn);
        });
    }

    private Action<WindowManagerFlags> GetAddFlagsOrLogger()
    {
        // The window is captured when this is called, so the flags go to that window even if the
        // activity changes before the main-thread action runs.
        if (_applicationContextProvider?.Activity?.Window != null)
        {
            return _applicationContextProvider.Activity.Window.AddFlags;
        }
        else
        {
            // With no window, each of the three flags produces its own debug log entry.
            return flag => _logger.LogDebug("Unable to add flag ({flag}) to screen ", flag);
        }
    }

    private Action<WindowManagerFlags> GetClearFlagsOrLogger()
    {
        if (_applicationContextProvider?.Activity?.Window != null)
        {
            return _applicationContextProvider.Activity.Window.ClearFlags;
        }
        else
        {
            return flag => _logger.LogDebug("Unable to clear flag ({flag}) from screen", flag);
        }
    }
}
