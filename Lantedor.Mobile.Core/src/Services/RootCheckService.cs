/*
 * Answers the root check by calling the RootCheck library's IsRooted.
 */
using RootCheck = Lantedor.Mobile.RootCheck.RootCheck;

namespace Lantedor.Mobile.Core.Services;

internal class RootCheckService : IRootCheckService
{
    public bool IsDeviceRootedOrJailBroken()
    {
        return Lantedor.Mobile.RootCheck.RootCheck.IsRooted();
    }
}
