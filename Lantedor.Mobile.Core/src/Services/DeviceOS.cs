/*
 * Device operating system; Unknown comes first, so it is the enum default.
 */
namespace Lantedor.Mobile.Core.Services
{
    public enum DeviceOS
    {
        Unknown,
        iOS,
        macOS,
        Android
    }
}
