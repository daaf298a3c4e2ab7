/*
 * An RTP receiver's incoming media track and its DTLS transport.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public interface IRtcRtpReceiver
    {
        IMediaStreamTrack Track { get; }
        IRtcDtlsTransport Transport { get; }
    }
}
