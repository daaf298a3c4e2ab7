/*
 * Records whether the app was launched for a call and whether it has ever connected. It decides
 * whether bootstrap mode is needed and can drop back to regular mode. Initialize sets both values,
 * and RestoreApplicationDefaultMode resets them and notifies DefaultModeRestored subscribers.
 */
using Lantedor.Mobile.Core.Extensions;

namespace Lantedor.Mobile.Core.Services;

/// <summary>
/// Service that manages the initial launch state
/// </summary>
/// <remarks>Should be singleton</remarks>
internal sealed class ApplicationBootstrapService : IApplicationBootstrapService
{
    private readonly IScreenLockManagerService _screenLockManagerService;

    public event EventHandler? DefaultModeRestored;

    public ApplicationLaunchMode AppLaunchMode { get; private set; }
    public bool DidAppSucceededToConnectAtLeastOnce => _didAppSucceededToConnectAtLeastOnce;

    private bool _didAppSucceededToConnectAtLeastOnce;

    public ApplicationBootstrapService(IScreenLockManagerService screenLockManagerService)
    {
        _screenLockManagerService = screenLockManagerService;
    }

    /// <summary>
    /// Any launch that is not a call launch is treated as Regular.
    /// </summary>
    public void Initialize(bool isCallLaunch, bool didAppSucceededToConnectAtLeastOnce)
    {
        if (isCallLaunch)
        {
            AppLaunchMode = ApplicationLaunchMode.CallLaunch;
        }
        else
        {
            AppLaunchMode = ApplicationLaunchMode.Regular;
        }

        _didAppSucceededToConnectAtLeastOnce = didAppSucceededToConnectAtLeastOnce;
    }

    public bool IsApplicationBootstrapModeRequired()
    {
        // Never connected gives true without querying the lock state. Connected once with a locked
        // screen gives true. Connected once with an unlocked screen gives false.
        return _didAppSucceededToConnectAtLeastOnce is false ||
               _screenLockManagerService.IsScreenLocked();
    }

    public void RestoreApplicationDefaultMode()
    {
        AppLaunchMode = ApplicationLaunchMode.Regular;
        // After this reset, IsApplicationBootstrapModeRequired returns true until Initialize is
        // called again with a success flag.
        _didAppSucceededToConnectAtLeastOnce = false;
        DefaultModeRestored?.Invoke(this, new EventArgs());
    }
}
