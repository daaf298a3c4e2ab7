/*
 * Platforms passed to device registration calls, with explicit numeric values.
 */
namespace Lantedor.Sollarel.Mobile.Core.Common
{
    public enum DeviceRegistrationPlatformEnum
    {
        iOS = 0,
        Android = 1
    }
}
