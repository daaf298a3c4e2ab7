/*
 * Runs security checks synchronously and returns a single AppSanityCheckResult.
 */
namespace Lantedor.Mobile.Core.Services
{
    public interface IAppSanityService
    {
        AppSanityCheckResult RunSecurityChecks();
    }
}
