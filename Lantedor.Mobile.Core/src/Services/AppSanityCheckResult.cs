/*
 * Result of the security checks: AllPassed marks success, and each of the other three values names
 * a failure.
 */
namespace Lantedor.Mobile.Core.Services
{
    public enum AppSanityCheckResult
    {
        UnknownError,
        RootedDevice,
        AntiDebuggingProtectionCompromised,
        AllPassed
    }
}
