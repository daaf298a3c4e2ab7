/*
 * Exposes the package name and a version string. On iOS the build number is appended, so version
 * 2.3 with build 145 reads 2.3.145; elsewhere it reads just 2.3. The OS check runs once, at
 * construction.
 */
namespace Lantedor.Mobile.Core.Services
{
    internal sealed class AppInfoService : IAppInfoService
    {
        private readonly bool isiOSDevice;
        public string PackageName => Microsoft.Maui.ApplicationModel.AppInfo.PackageName!;
        public AppInfoService(IDeviceInfoService deviceInfoService)
        {
            isiOSDevice = deviceInfoService.DeviceOS == DeviceOS.iOS;
        }
        public string AppVersionString => isiOSDevice ?
            $"{Microsoft.Maui.ApplicationModel.AppInfo.VersionString}.{Microsoft.Maui.ApplicationModel.AppInfo.BuildString}"!
            : Microsoft.Maui.ApplicationModel.AppInfo.VersionString!;
    }
}
