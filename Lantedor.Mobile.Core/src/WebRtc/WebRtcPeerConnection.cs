/*
 * Adapts a native Android WebRTC peer connection from the bindings library to the app's
 * IWebRtcPeerConnection contract. State properties read the native object on each access and
 * convert the result with FromBindings. The constructor gives the native factory an observer whose
 * callbacks convert their arguments and raise them again as .NET events, with this wrapper as
 * sender. Synchronous native calls go through AsyncUtilities.WrapIntoAsync, and the SDP operations
 * turn their observer's success and failure callbacks into Task results. Configuration,
 * candidates, tracks and descriptions are converted with ToBindings before they reach the native
 * object.
 */
using System;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Helpers;
using Lantedor.Mobile.Maui.WebRTC.Android;

namespace Lantedor.Mobile.Core.WebRtc
{
    partial class WebRtcPeerConnection : IWebRtcPeerConnection
    {
        private readonly Lantedor.Mobile.Maui.WebRTC.Android.PeerConnection _peerConnection;

        /// <summary>
        /// Each read queries the native connection, so two reads can differ while negotiation is
        /// running.
        /// </summary>
        public ConnectionState ConnectionState => _peerConnection.ConnectionState().FromBindings();
        public IceConnectionState IceConnectionState => _peerConnection.InvokeIceConnectionState().FromBindings();
        public IceGatheringState IceGatheringState => _peerConnection.InvokeIceGatheringState().FromBindings();
        public RtcSessionDescription LocalDescription => (_peerConnection.LocalDescription).FromBindings();
        public RtcSessionDescription RemoteDescription => (_peerConnection.RemoteDescription).FromBindings();
        public SignalingState SignalingState => _peerConnection.InvokeSignalingState().FromBindings();

        public event EventHandler<ConnectionStateChangeEvent> OnConnectionStateChange;
        public event EventHandler<RtcDataChannelEvent> OnDataChannel;
        public event EventHandler<RtcIceCandidateEvent> OnIceCandidate;
        public event EventHandler<IceConnectionStateChangeEvent> OnIceConnectionStateChange;
        public event EventHandler<IceGatheringStateChangeEvent> OnIceGatheringStateChange;
        public event EventHandler<MediaStreamEvent> AddStream;
        public event EventHandler OnNegotiationNeeded;

        public WebRtcPeerConnection(Lantedor.Mobile.Maui.WebRTC.Android.PeerConnectionFactory peerConnectionFactory,
                                    RtcConfiguration configuration)
        {
            // The observer's handlers read the event fields when they are called, so subscribers
            // added after construction still receive later callbacks, and a callback with no
            // subscribers is dropped.
            _peerConnection = peerConnectionFactory.CreatePeerConnection(configuration.ToBindings(),
                new PeerConnectionObserver
                {
                    OnDataChannelHandler = (dataChannel) => OnDataChannel?.Invoke(this, new RtcDataChannelEvent(dataChannel.FromBindings())),
                    OnConnectionChangeHandler = (newState) => OnConnectionStateChange?.Invoke(this, new ConnectionStateChangeEvent(newState.FromBindings())),
                    OnIceCandidateHandler = (iceCandidate) => OnIceCandidate?.Invoke(this, new RtcIceCandidateEvent(iceCandidate.FromBindings())),
                    OnIceConnectionChangeHandler = (iceConnectionState) => OnIceConnectionStateChange?.Invoke(this, new IceConnectionStateChangeEvent(iceConnectionState.FromBindings())),
                    OnIceGatheringChangeHandler = (iceGatheringState) => OnIceGatheringStateChange?.Invoke(this, new IceGatheringStateChangeEvent(iceGatheringState.FromBindings())),
                    OnAddStreamHandler = (stream) => AddStream?.Invoke(this, new MediaStreamEvent(stream.FromBindings())),
                    OnRenegotiationNeededHandler = () => OnNegotiationNeeded?.Invoke(this, EventArgs.Empty)
                });
        }

        public Task AddIceCandidate(RtcIceCandidate candidate) => AsyncUtilities.WrapIntoAsync(() => _peerConnection.AddIceCandidate(candidate.ToBindings()));

        public Task<IRtcRtpSender> AddTrack(IMediaStreamTrack track) => AsyncUtilities.WrapIntoAsync(() => _peerConnection.AddTrack(track.ToBindings()).FromBindings());

        public Task<IRtcRtpSender> AddTrack(IMediaStreamTrack track, string[] streamIds) => AsyncUtilities.WrapIntoAsync(() =>
                                                 _peerConnection.AddTrack(track.ToBindings(), streamIds).FromBindings());

        /// <summary>
        /// The sender's NativeRtpSender must hold a binding RtpSender; any other object makes the
        /// cast throw InvalidCastException.
        /// </summary>
        public Task<bool> RemoveTrack(IRtcRtpSender rtpSender) => AsyncUtilities.WrapIntoAsync(() =>
                                                         _peerConnection.RemoveTrack((RtpSender)rtpSender.NativeRtpSender));

        /// <summary>
        /// The task completes only when the native observer calls back. Success gives the converted
        /// description, and failure faults the task with an ErrorStringException that carries the
        /// native error text. Constraints come from DefaultMediaConstraints.
        /// </summary>
        public Task<RtcSessionDescription> CreateOffer(RtcOfferOptions options = null)
        {
            // Created without RunContinuationsAsynchronously, so awaiting code may resume on the
            // native callback thread that completes it.
            TaskCompletionSource<RtcSessionDescription> tcs = new TaskCompletionSource<RtcSessionDescription>();

            _peerConnection.CreateOffer(new SdpObserver
            {
                OnCreateSuccessHandler = (sdp) => tcs.SetResult(sdp.FromBindings()),
                OnCreateFailureHandler = (error) => tcs.SetException(new ErrorStringException(error))
            }, DefaultMediaConstraints);

            return tcs.Task;
        }

        /// <summary>
        /// Same completion scheme as CreateOffer. Under WebRTC an answer needs a remote offer
        /// already applied through SetRemoteDescription; without one, the failure callback faults
        /// the task.
        /// </summary>
        public Task<RtcSessionDescription> CreateAnswer()
        {
            TaskCompletionSource<RtcSessionDescription> tcs = new TaskCompletionSource<RtcSessionDescription>();

            _peerConnection.CreateAnswer(new SdpObserver
            {
                OnCreateSuccessHandler = (sdp) => tcs.SetResult(sdp.FromBindings()),
                OnCreateFailureHandler = (error) => tcs.SetException(new ErrorStringException(error))
            }, DefaultMediaConstraints);

            return tcs.Task;
        }

        public Task SetLocalDescription(RtcSessionDescription sessionDescription)
        {
            // The bool only marks completion: callers see a plain Task that finishes on the
            // success callback or faults with ErrorStringException.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            _peerConnection.SetLocalDescription(new SdpObserver
                {
                    OnSetSuccessHandler = () => tcs.SetResult(true),
                    OnSetFailureHandler = (error) => tcs.SetException(new ErrorStringException(error))
                },
                sessionDescription.ToBindings());

            return tcs.Task;
        }

        /// <summary>
        /// Applies the remote peer's offer or answer; completion and failure work as in
        /// SetLocalDescription.
        /// </summary>
        public Task SetRemoteDescription(RtcSessionDescription sessionDescription)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            _peerConnection.SetRemoteDescription(new SdpObserver
                {
                    OnSetSuccessHandler = () => tcs.SetResult(true),
                    OnSetFailureHandler = (error) => tcs.SetException(new ErrorStringException(error))
                },
                sessionDescription.ToBindings());

            return tcs.Task;
        }

        public Task Close() => AsyncUtilities.WrapIntoAsync(() => _peerConnection.Close());
    }
}
