/*
 * ICE connection states of a peer connection, from New to Closed.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public enum IceConnectionState
    {
        New,
        Checking,
        Connected,
        Completed,
        Failed,
        Disconnected,
        Closed
    }
}
