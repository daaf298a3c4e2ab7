/*
 * Wraps a native media stream track behind IMediaStreamTrack by forwarding each property to the
 * native track. The ready state is mapped through Conversions.
 */
using Lantedor.Mobile.Maui.WebRTC;
using B = Lantedor.Mobile.Maui.WebRTC.Android;
using A = Lantedor.Mobile.Maui.WebRTC.Android;

namespace Lantedor.Mobile.Core.WebRtc;

public record MediaStreamTrackImpl(B.MediaStreamTrack Track) : IMediaStreamTrack
{
    public bool Enabled
    {
        get => Track.Enabled();
        set => Track.SetEnabled(value);
    }
    public string Id => Track.Id();
    public string Kind => Track.Kind();
    public ReadyState ReadyState => Conversions.FromBindings(Track.InvokeState());
    /// <summary>
    /// Exposes the wrapped native object so stream and sender wrappers can unwrap it.
    /// </summary>
    public object NativeMediaStreamTrack => Track;
}
