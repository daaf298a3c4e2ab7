/*
 * Whether the device is physical or virtual; Unknown comes first, so it is the enum default.
 */
namespace Lantedor.Mobile.Core.Services
{
    public enum DeviceEnvironment
    {
        Unknown,
        Physical,
        Virtual
    }
}
