/*
 * Reports the anti-debugging protection as intact only when no debugger is attached and the app's
 * manifest flags do not mark it debuggable.
 */
using Android.Content.PM;
using Android.OS;
using Lantedor.Mobile.Core.Services.AntiDebugging;

namespace Lantedor.Mobile.Core.Services;

internal sealed class AndroidAntiDebuggingService(IApplicationContextProvider applicationContextProvider) : INativeAntiDebuggingService
{
    private readonly IApplicationContextProvider _applicationContextProvider = applicationContextProvider;

    public bool IsAntiDebuggingProtectionIntact()
    {
        // A missing ApplicationInfo gives null rather than true, so the app then counts as being
        // in release mode.
        var isInReleaseMode = !(_applicationContextProvider.ApplicationContext.ApplicationInfo?.Flags.HasFlag(ApplicationInfoFlags.Debuggable) == true);
        return !Debug.IsDebuggerConnected && isInReleaseMode;
    }
}
