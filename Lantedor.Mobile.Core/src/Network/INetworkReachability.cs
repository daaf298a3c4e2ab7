/*
 * Reports reachability, considering only the network kinds passed as flags.
 */
namespace Lantedor.Mobile.Core.Network
{
    public interface INetworkReachability
    {
        NetworkReachabilityState GetState (NetworkTypes allowedNetworks);
    }
}
