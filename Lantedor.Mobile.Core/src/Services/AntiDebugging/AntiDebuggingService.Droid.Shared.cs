/*
 * Treats protection as intact only when the native platform check passes and no managed debugger
 * is attached.
 */
using System.Diagnostics;

namespace Lantedor.Mobile.Core.Services.AntiDebugging;

internal sealed class AntiDebuggingService : IAntiDebuggingService
{
    private readonly INativeAntiDebuggingService _nativeAntiDebuggingService;

    public AntiDebuggingService(INativeAntiDebuggingService nativeAntiDebuggingService)
    {
        _nativeAntiDebuggingService = nativeAntiDebuggingService;
    }

    public bool IsAntiDebuggingProtectionIntact()
    {
        // Debugger.IsAttached is read only if the native check returned true.
        return _nativeAntiDebuggingService.IsAntiDebuggingProtectionIntact() && !Debugger.IsAttached;
    }
}
