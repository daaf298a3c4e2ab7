/*
 * Runs the device security checks in a fixed order and reports the first failure as an
 * AppSanityCheckResult.
 */
using Lantedor.Mobile.Core.Services.AntiDebugging;

namespace Lantedor.Mobile.Core.Services
{
    internal sealed class AppSanityService : IAppSanityService
    {
        private readonly IRootCheckService _rootCheckService;
        private readonly IAntiDebuggingService _antiDebuggingService;

        public AppSanityService(IRootCheckService rootCheckService, IAntiDebuggingService antiDebuggingService)
        {
            _rootCheckService = rootCheckService;
            _antiDebuggingService = antiDebuggingService;
        }

        public AppSanityCheckResult RunSecurityChecks()
        {
            // The root or jailbreak check comes first: on a rooted device the anti-debugging check
            // is never run, so at most one failure is reported.
            if (_rootCheckService.IsDeviceRootedOrJailBroken())
            {
                return AppSanityCheckResult.RootedDevice;
            }
            else if (!_antiDebuggingService.IsAntiDebuggingProtectionIntact())
            {
                return AppSanityCheckResult.AntiDebuggingProtectionCompromised;
            }

            return AppSanityCheckResult.AllPassed;
        }
    }
}
