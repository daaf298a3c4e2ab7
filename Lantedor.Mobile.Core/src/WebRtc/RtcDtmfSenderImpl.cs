/*
 * Wraps a native DTMF sender and exposes only the underlying native object.
 */
using Lantedor.Mobile.Maui.WebRTC;
using B = Lantedor.Mobile.Maui.WebRTC.Android;
using A = Lantedor.Mobile.Maui.WebRTC.Android;

namespace Lantedor.Mobile.Core.WebRtc;

public record RtcDtmfSenderImpl(B.DtmfSender DtmfSender) : IRtcDtmfSender
{
    public object NativeDtmfSender => DtmfSender;
}
