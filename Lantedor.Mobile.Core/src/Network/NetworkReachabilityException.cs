using System;

namespace Lantedor.Mobile.Core.Network
{
    /// <summary>
    /// A command was not sent because the network is not reachable; State tells why.
    /// </summary>
    public class NetworkReachabilityException : Exception
    {
        public NetworkReachabilityState State { get; private set; }

        public NetworkReachabilityException(NetworkReachabilityState state, string message)
            : base(message)
        {
            State = state;
        }
    }
}
