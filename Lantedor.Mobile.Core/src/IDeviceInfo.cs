/*
 * Read-only description of the device the app runs on, including its identifiers, OS version and
 * push token.
 */
namespace Lantedor.Mobile.Core
{
    public interface IDeviceInfo
    {
        string Type { get; }
        string OsVersion { get; }
        string UniqueId { get; }
        string Model { get; }
        string Name { get; }
        string PushToken { get; }
        string PhoneNumber { get; }
    }
}
