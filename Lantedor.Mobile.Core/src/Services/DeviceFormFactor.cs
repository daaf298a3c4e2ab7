/*
 * Device form factor; Unknown comes first, so it is the enum default.
 */
namespace Lantedor.Mobile.Core.Services
{
    public enum DeviceFormFactor
    {
        Unknown,
        Phone,
        Tablet,
        Desktop
    }
}
