/*
 * Turns the native peer-connection observer interface into a set of optional C# delegates. Each
 * interface method passes its arguments unchanged to the matching handler and does nothing when
 * that handler was not set. Handlers can be assigned only in an object initializer and cannot be
 * read from outside, so the events a consumer handles are fixed when the observer is built.
 * Deriving from Java.Lang.Object lets the native peer connection hold and call this object.
 */
using Lantedor.Mobile.Maui.WebRTC;
using B = Lantedor.Mobile.Maui.WebRTC.Android;
using A = Lantedor.Mobile.Maui.WebRTC.Android;


namespace Lantedor.Mobile.Core.WebRtc;

class PeerConnectionObserver : Java.Lang.Object, B.PeerConnection.IObserver
{
    /// <summary>
    /// Every handler below follows the same pattern: init-only, privately readable, and null when
    /// not supplied.
    /// </summary>
    public Action<B.MediaStream> OnAddStreamHandler { private get; init; }
    public Action<B.RtpReceiver, B.MediaStream[]> OnAddTrackHandler { private get; init; }
    public Action<B.PeerConnection.PeerConnectionState> OnConnectionChangeHandler { private get; init; }
    public Action<B.DataChannel> OnDataChannelHandler { private get; init; }
    public Action<B.IceCandidate> OnIceCandidateHandler { private get; init; }
    public Action<B.IceCandidate[]> OnIceCandidatesRemovedHandler { private get; init; }
    public Action<B.PeerConnection.IceConnectionState> OnIceConnectionChangeHandler { private get; init; }
    public Action<bool> OnIceConnectionReceivingChangeHandler { private get; init; }
    public Action<B.PeerConnection.IceGatheringState> OnIceGatheringChangeHandler { private get; init; }
    public Action<B.MediaStream> OnRemoveStreamHandler { private get; init; }
    public Action OnRenegotiationNeededHandler { private get; init; }
    public Action<B.PeerConnection.SignalingState> OnSignalingChangeHandler { private get; init; }
    public Action<B.CandidatePairChangeEvent> OnSelectedCandidatePairChangedHandler { private get; init; }
    public Action<B.RtpTransceiver> OnTrackHandler { private get; init; }

    /// <summary>
    /// The native stream is passed on without wrapping; converting it is left to the handler.
    /// </summary>
    public void OnAddStream(B.MediaStream mediaStream)
    {
        OnAddStreamHandler?.Invoke(mediaStream);
    }

    /// <summary>
    /// The receiver and its stream array go to the handler exactly as received.
    /// </summary>
    public void OnAddTrack(B.RtpReceiver rtpReceiver, B.MediaStream[] mediaStream)
    {
        OnAddTrackHandler?.Invoke(rtpReceiver, mediaStream);
    }

    public void OnConnectionChange(B.PeerConnection.PeerConnectionState newState)
    {
        OnConnectionChangeHandler?.Invoke(newState);
    }

    public void OnDataChannel(B.DataChannel dataChannel)
    {
        OnDataChannelHandler?.Invoke(dataChannel);
    }

    /// <summary>
    /// Each candidate is forwarded as the native object, one call per candidate.
    /// </summary>
    public void OnIceCandidate(B.IceCandidate iceCandidate)
    {
        OnIceCandidateHandler?.Invoke(iceCandidate);
    }

    /// <summary>
    /// Removed candidates arrive as one array and are forwarded in a single call.
    /// </summary>
    public void OnIceCandidatesRemoved(B.IceCandidate[] iceCandidate)
    {
        OnIceCandidatesRemovedHandler?.Invoke(iceCandidate);
    }

    public void OnIceConnectionChange(B.PeerConnection.IceConnectionState iceConnectionState)
    {
        OnIceConnectionChangeHandler?.Invoke(iceConnectionState);
    }

    /// <summary>
    /// Forwards the receiving flag; a missing handler makes this a no-op like every other callback.
    /// </summary>
    public void OnIceConnectionReceivingChange(bool receiving)
    {
        OnIceConnectionReceivingChangeHandler?.Invoke(receiving);
    }

    public void OnIceGatheringChange(B.PeerConnection.IceGatheringState iceGatheringState)
    {
        OnIceGatheringChangeHandler?.Invoke(iceGatheringState);
    }

    public void OnRemoveStream(B.MediaStream mediaStream)
    {
        OnRemoveStreamHandler?.Invoke(mediaStream);
    }

    /// <summary>
    /// Takes no arguments, so the handler is a plain Action.
    /// </summary>
    public void OnRenegotiationNeeded()
    {
        OnRenegotiationNeededHandler?.Invoke();
    }

    public void OnSelectedCandidatePairChanged(B.CandidatePairChangeEvent candidatePairChangeEvent)
    {
        OnSelectedCandidatePairChangedHandler?.Invoke(candidatePairChangeEvent);
    }

    public void OnSignalingChange(B.PeerConnection.SignalingState signalingState)
    {
        OnSignalingChangeHandler?.Invoke(signalingState);
    }

    /// <summary>
    /// Forwards the transceiver rather than a track, so the handler must read the receiver or track
    /// from it.
    /// </summary>
    public void OnTrack(B.RtpTransceiver rtpTransceiver)
    {
        OnTrackHandler?.Invoke(rtpTransceiver);
    }
}
