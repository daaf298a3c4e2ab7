/*
 * An RTP sender with its track, DTMF sender and native object; it can replace its track and
 * reports success.
 */
namespace Lantedor.Mobile.Core.WebRtc
{
    public interface IRtcRtpSender
    {
        IRtcDtmfSender Dtmf { get; }
        IMediaStreamTrack Track { get; }
        bool ReplaceTrack(IMediaStreamTrack track);
        object NativeRtpSender { get; }
    }
}
