/*
 * Internal check for whether the device is rooted or jailbroken.
 */
namespace Lantedor.Mobile.Core.Services
{
    internal interface IRootCheckService
    {
        bool IsDeviceRootedOrJailBroken();
    }
}
