/*
 * Wraps a native RTP sender, converting its DTMF sender and track through Conversions and
 * replacing tracks by unwrapping the new track.
 */
using Lantedor.Mobile.Maui.WebRTC;
using B = Lantedor.Mobile.Maui.WebRTC.Android;
using A = Lantedor.Mobile.Maui.WebRTC.Android;


namespace Lantedor.Mobile.Core.WebRtc;

public record RtcRtpSenderImpl(B.RtpSender RtpSender) : IRtcRtpSender
{
    public IRtcDtmfSender Dtmf => Conversions.FromBindings(RtpSender.Dtmf());

    public IMediaStreamTrack Track => Conversions.FromBindings(RtpSender.Track());

    public object NativeRtpSender => RtpSender;

    public bool ReplaceTrack(IMediaStreamTrack track)
    {
        // The cast throws when the native object is not a media stream track, and the native
        // call's success result is returned unchanged.
        return RtpSender.SetTrack((B.MediaStreamTrack)track.NativeMediaStreamTrack, false);
    }
}
