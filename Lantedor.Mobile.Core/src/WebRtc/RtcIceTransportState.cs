/*
 * States of an ICE transport, from New through Closed.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public enum RtcIceTransportState
    {
        New,
        Checking,
        Connected,
        Completed,
        Disconnected,
        Failed,
        Closed,
    }
}
