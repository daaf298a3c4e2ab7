/*
 * Read-only application package name and version string.
 */
namespace Lantedor.Mobile.Core.Services
{
    public interface IAppInfoService
    {
        string PackageName { get; }
        string AppVersionString { get; }
    }
}
