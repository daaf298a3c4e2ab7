/*
 * Reachability result: usable, unavailable, or blocked by the user.
 */
namespace Lantedor.Mobile.Core.Network
{
    public enum NetworkReachabilityState
    {
        Ok,
        NotAvailable,
        BlockedByUser
    }
}
