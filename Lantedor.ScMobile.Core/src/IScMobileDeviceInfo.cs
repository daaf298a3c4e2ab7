/*
 * Extends device info with the app type, software version and version name.
 */
using Lantedor.Mobile.Core;

namespace Lantedor.ScMobile.Core
{
    public interface IScMobileDeviceInfo : IDeviceInfo
    {
        int AppType { get; }
        string SoftwareVersion { get; }
        string VersionName { get; }
    }
}
