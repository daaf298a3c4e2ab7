/*
 * SCTP transport states: connecting, connected, or closed.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public enum RtcSctpTransportState
    {
        Connecting,
        Connected,
        Closed
    }
}
