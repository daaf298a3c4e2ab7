/*
 * Component kinds that an ICE transport can be associated with.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public enum RtcIceTransportComponent
    {
        Rtp,
        Rtsp,
    }
}
