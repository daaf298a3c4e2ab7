/*
 * Media direction of an RTP transceiver: both ways, one way, or inactive.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public enum RtcRtpTransceiverDirection
    {
        SendRecv,
        SendOnly,
        RecvOnly,
        Inactive,
    }
}
