/*
 * Creates, updates or deletes this device's registration for each platform, with a bool result per
 * call.
 */
using System.Threading.Tasks;

namespace Lantedor.Sollarel.Mobile.Core.Common
{
    public interface IDeviceRegistrationHelper
    {
        Task<bool> CreateUpdateDeviceRegistrationAsync(DeviceRegistrationPlatformEnum platform, string pushChannel);

        Task<bool> DeleteDeviceRegistrationAsync(DeviceRegistrationPlatformEnum platform);
    }
}
