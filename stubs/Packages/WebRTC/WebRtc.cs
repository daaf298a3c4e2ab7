// Stand-in for the maker's Lantedor.Mobile.Maui.WebRTC(.Android) library, a binding of the org.webrtc
// Android library, not in the first commit. There is no native WebRTC here: the peer connection
// keeps the offer/answer signaling state, writes plain SDP for its tracks, gathers one host
// candidate and reports each change to its observer; no media flows and no transport connects.
// The camera enumerator lists no camera. Only the members the mobile core calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Content;

namespace Lantedor.Mobile.Maui.WebRTC
{
    internal static class Binding
    {
        internal const string Name = "org.webrtc";
    }
}

namespace Lantedor.Mobile.Maui.WebRTC.Android
{
    public class SessionDescription : Java.Lang.Object
    {
        public enum SdpType { Offer, Pranswer, Answer }

        public SessionDescription(SdpType type, string description)
        {
            Type = type;
            Description = description;
        }

        public SdpType Type { get; }
        public string Description { get; }
    }

    public class IceCandidate : Java.Lang.Object
    {
        public IceCandidate(string sdpMid, int sdpMLineIndex, string sdp)
        {
            SdpMid = sdpMid;
            SdpMLineIndex = sdpMLineIndex;
            Sdp = sdp;
        }

        public string SdpMid { get; }
        public int SdpMLineIndex { get; }
        public string Sdp { get; }
    }

    public class MediaConstraints : Java.Lang.Object
    {
    }

    public interface ISdpObserver
    {
        void OnCreateSuccess(SessionDescription sessionDescription);
        void OnCreateFailure(string failure);
        void OnSetSuccess();
        void OnSetFailure(string failure);
    }

    public class MediaSource : Java.Lang.Object
    {
    }

    public class AudioSource : MediaSource
    {
    }

    public interface ICapturerObserver
    {
    }

    public class VideoSource : MediaSource
    {
        private sealed class Observer : ICapturerObserver
        {
        }

        public ICapturerObserver CapturerObserver { get; } = new Observer();
    }

    public abstract class MediaStreamTrack : Java.Lang.Object
    {
        public enum State { Live, Ended }

        private readonly string m_id;
        private bool m_enabled = true;
        private State m_state = State.Live;

        protected MediaStreamTrack(string id) { m_id = id; }

        public string Id() => m_id;
        public abstract string Kind();
        public bool Enabled() => m_enabled;
        public bool SetEnabled(bool enabled) { m_enabled = enabled; return true; }
        public State InvokeState() => m_state;

        protected override void Dispose(bool disposing)
        {
            m_state = State.Ended;
            base.Dispose(disposing);
        }
    }

    public class AudioTrack : MediaStreamTrack
    {
        public AudioTrack(string id) : base(id) { }
        public override string Kind() => "audio";
    }

    public class VideoTrack : MediaStreamTrack
    {
        public VideoTrack(string id) : base(id) { }
        public override string Kind() => "video";
    }

    public class MediaStream : Java.Lang.Object
    {
        public MediaStream(string id) { Id = id; }

        public string Id { get; }
        public IList<AudioTrack> AudioTracks { get; } = new List<AudioTrack>();
        public IList<VideoTrack> VideoTracks { get; } = new List<VideoTrack>();

        public bool AddTrack(AudioTrack track) { AudioTracks.Add(track); return true; }
        public bool AddTrack(VideoTrack track) { VideoTracks.Add(track); return true; }
        public bool RemoveTrack(AudioTrack track) => AudioTracks.Remove(track);
        public bool RemoveTrack(VideoTrack track) => VideoTracks.Remove(track);
    }

    public class DtmfSender : Java.Lang.Object
    {
    }

    public class RtpSender : Java.Lang.Object
    {
        private MediaStreamTrack m_track;
        private readonly DtmfSender m_dtmf;

        public RtpSender(MediaStreamTrack track)
        {
            m_track = track;
            m_dtmf = track is AudioTrack ? new DtmfSender() : null;
        }

        public MediaStreamTrack Track() => m_track;
        public DtmfSender Dtmf() => m_dtmf;

        /// <summary>
        /// takeOwnership is ignored here; in the native library it makes the sender dispose the
        /// track.
        /// </summary>
        public bool SetTrack(MediaStreamTrack track, bool takeOwnership)
        {
            m_track = track;
            return true;
        }
    }

    public class RtpReceiver : Java.Lang.Object
    {
    }

    public class RtpTransceiver : Java.Lang.Object
    {
    }

    public class DataChannel : Java.Lang.Object
    {
    }

    public class CandidatePairChangeEvent : Java.Lang.Object
    {
    }

    public class PeerConnection : Java.Lang.Object
    {
        public enum PeerConnectionState { New, Connecting, Connected, Disconnected, Failed, Closed }
        public enum IceConnectionState { New, Checking, Connected, Completed, Failed, Disconnected, Closed }
        public enum IceGatheringState { New, Gathering, Complete }
        public enum SignalingState { Stable, HaveLocalOffer, HaveLocalPranswer, HaveRemoteOffer, HaveRemotePranswer, Closed }

        public interface IObserver
        {
            void OnAddStream(MediaStream mediaStream);
            void OnAddTrack(RtpReceiver rtpReceiver, MediaStream[] mediaStreams);
            void OnConnectionChange(PeerConnectionState newState);
            void OnDataChannel(DataChannel dataChannel);
            void OnIceCandidate(IceCandidate iceCandidate);
            void OnIceCandidatesRemoved(IceCandidate[] iceCandidates);
            void OnIceConnectionChange(IceConnectionState iceConnectionState);
            void OnIceConnectionReceivingChange(bool receiving);
            void OnIceGatheringChange(IceGatheringState iceGatheringState);
            void OnRemoveStream(MediaStream mediaStream);
            void OnRenegotiationNeeded();
            void OnSelectedCandidatePairChanged(CandidatePairChangeEvent candidatePairChangeEvent);
            void OnSignalingChange(SignalingState signalingState);
            void OnTrack(RtpTransceiver rtpTransceiver);
        }

        public class IceServer : Java.Lang.Object
        {
            private IceServer(IList<string> urls, string username, string password)
            {
                Urls = urls;
                Username = username;
                Password = password;
            }

            public IList<string> Urls { get; }
            public string Username { get; }
            public string Password { get; }

            public static Builder InvokeBuilder(IList<string> urls) => new Builder(urls);

            public class Builder
            {
                private readonly IList<string> m_urls;
                private string m_username = string.Empty;
                private string m_password = string.Empty;

                internal Builder(IList<string> urls) { m_urls = urls; }

                public Builder SetUsername(string username) { m_username = username; return this; }
                public Builder SetPassword(string password) { m_password = password; return this; }
                public IceServer CreateIceServer() => new IceServer(m_urls, m_username, m_password);
            }
        }

        public class RTCConfiguration : Java.Lang.Object
        {
            public RTCConfiguration(IList<IceServer> iceServers) { IceServers = iceServers; }

            public IList<IceServer> IceServers { get; }
        }

        private static long s_lastSessionId;

        private readonly object m_lock = new object();
        private readonly IObserver m_observer;
        private readonly List<RtpSender> m_senders = new List<RtpSender>();
        private readonly List<IceCandidate> m_remoteCandidates = new List<IceCandidate>();
        private readonly long m_sessionId = Interlocked.Increment(ref s_lastSessionId);
        private SignalingState m_signalingState = SignalingState.Stable;
        private IceGatheringState m_iceGatheringState = IceGatheringState.New;
        private IceConnectionState m_iceConnectionState = IceConnectionState.New;
        private PeerConnectionState m_connectionState = PeerConnectionState.New;

        /// <summary>
        /// The configuration is ignored: no ICE server is contacted, and the only candidate is the
        /// loopback host one, where the native library also gathers server-reflexive and relay
        /// candidates from those servers.
        /// </summary>
        internal PeerConnection(RTCConfiguration configuration, IObserver observer)
        {
            m_observer = observer;
        }
        public SessionDescription LocalDescription { get; private set; }
        public SessionDescription RemoteDescription { get; private set; }

        /// <summary>
        /// Only Close changes the connection and ICE connection states here; the native library
        /// moves them on towards Connected once a transport connects.
        /// </summary>
        public PeerConnectionState ConnectionState() => m_connectionState;
        public IceConnectionState InvokeIceConnectionState() => m_iceConnectionState;
        public IceGatheringState InvokeIceGatheringState() => m_iceGatheringState;
        public SignalingState InvokeSignalingState() => m_signalingState;

        public RtpSender AddTrack(MediaStreamTrack track) => AddTrack(track, new List<string>());

        /// <summary>
        /// The stream ids are ignored, so every track goes out with msid "-", where the native
        /// library writes the given stream ids.
        /// </summary>
        public RtpSender AddTrack(MediaStreamTrack track, IList<string> streamIds)
        {
            RtpSender sender;
            lock (m_lock)
            {
                if (m_signalingState == SignalingState.Closed)
                    throw new InvalidOperationException("The peer connection is closed.");
                sender = new RtpSender(track);
                m_senders.Add(sender);
            }
            m_observer.OnRenegotiationNeeded();
            return sender;
        }

        public bool RemoveTrack(RtpSender sender)
        {
            bool removed;
            lock (m_lock)
                removed = m_senders.Remove(sender);
            if (removed)
                m_observer.OnRenegotiationNeeded();
            return removed;
        }

        public bool AddIceCandidate(IceCandidate candidate)
        {
            lock (m_lock)
            {
                if (RemoteDescription == null)
                    return false;
                m_remoteCandidates.Add(candidate);
                return true;
            }
        }

        /// <summary>
        /// The observer is called before this returns, where the native library calls it later on
        /// its signaling thread.
        /// </summary>
        public void CreateOffer(ISdpObserver observer, MediaConstraints constraints)
        {
            if (m_signalingState == SignalingState.Closed)
            {
                observer.OnCreateFailure("CreateOffer called when PeerConnection is closed.");
                return;
            }
            observer.OnCreateSuccess(new SessionDescription(SessionDescription.SdpType.Offer, WriteSdp()));
        }

        public void CreateAnswer(ISdpObserver observer, MediaConstraints constraints)
        {
            if (m_signalingState != SignalingState.HaveRemoteOffer)
            {
                observer.OnCreateFailure("CreateAnswer called without a remote offer.");
                return;
            }
            observer.OnCreateSuccess(new SessionDescription(SessionDescription.SdpType.Answer, WriteSdp()));
        }

        /// <summary>
        /// Only an offer from Stable and an answer from HaveRemoteOffer are accepted, so a
        /// provisional answer, which the native library takes, fails here; the candidate events
        /// fire inline after OnSetSuccess.
        /// </summary>
        public void SetLocalDescription(ISdpObserver observer, SessionDescription description)
        {
            SignalingState next;
            switch (m_signalingState, description.Type)
            {
                case (SignalingState.Stable, SessionDescription.SdpType.Offer):
                    next = SignalingState.HaveLocalOffer;
                    break;
                case (SignalingState.HaveRemoteOffer, SessionDescription.SdpType.Answer):
                    next = SignalingState.Stable;
                    break;
                default:
                    observer.OnSetFailure($"Failed to set local {description.Type} sdp: Called in wrong state: {m_signalingState}");
                    return;
            }
            LocalDescription = description;
            ChangeSignalingState(next);
            observer.OnSetSuccess();
            GatherCandidates();
        }

        public void SetRemoteDescription(ISdpObserver observer, SessionDescription description)
        {
            SignalingState next;
            switch (m_signalingState, description.Type)
            {
                case (SignalingState.Stable, SessionDescription.SdpType.Offer):
                    next = SignalingState.HaveRemoteOffer;
                    break;
                case (SignalingState.HaveLocalOffer, SessionDescription.SdpType.Answer):
                    next = SignalingState.Stable;
                    break;
                default:
                    observer.OnSetFailure($"Failed to set remote {description.Type} sdp: Called in wrong state: {m_signalingState}");
                    return;
            }
            RemoteDescription = description;
            ChangeSignalingState(next);
            observer.OnSetSuccess();
        }

        public void Close()
        {
            if (m_signalingState == SignalingState.Closed)
                return;
            ChangeSignalingState(SignalingState.Closed);
            m_iceConnectionState = IceConnectionState.Closed;
            m_observer.OnIceConnectionChange(m_iceConnectionState);
            m_connectionState = PeerConnectionState.Closed;
            m_observer.OnConnectionChange(m_connectionState);
        }

        private void ChangeSignalingState(SignalingState state)
        {
            m_signalingState = state;
            m_observer.OnSignalingChange(state);
        }

        /// <summary>One host candidate on the loopback interface, then gathering is complete.</summary>
        private void GatherCandidates()
        {
            if (m_iceGatheringState != IceGatheringState.New)
                return;
            m_iceGatheringState = IceGatheringState.Gathering;
            m_observer.OnIceGatheringChange(m_iceGatheringState);
            m_observer.OnIceCandidate(new IceCandidate("0", 0, $"candidate:1 1 udp 2122260223 127.0.0.1 {9000 + m_sessionId % 1000} typ host"));
            m_iceGatheringState = IceGatheringState.Complete;
            m_observer.OnIceGatheringChange(m_iceGatheringState);
        }

        /// <summary>
        /// Only the media, connection, mid, direction, msid and codec lines are written; native
        /// descriptions also carry ice-ufrag, ice-pwd and fingerprint lines.
        /// </summary>
        private string WriteSdp()
        {
            var sdp = new StringBuilder();
            sdp.Append("v=0\r\n");
            sdp.Append($"o=- {m_sessionId} 2 IN IP4 127.0.0.1\r\n");
            sdp.Append("s=-\r\nt=0 0\r\n");
            List<RtpSender> senders;
            lock (m_lock)
                senders = m_senders.ToList();
            var mid = 0;
            foreach (var sender in senders)
            {
                var track = sender.Track();
                var audio = track is AudioTrack;
                sdp.Append(audio ? "m=audio 9 UDP/TLS/RTP/SAVPF 111\r\n" : "m=video 9 UDP/TLS/RTP/SAVPF 96\r\n");
                sdp.Append("c=IN IP4 0.0.0.0\r\n");
                sdp.Append($"a=mid:{mid++}\r\n");
                sdp.Append(track.Enabled() ? "a=sendrecv\r\n" : "a=recvonly\r\n");
                sdp.Append($"a=msid:- {track.Id()}\r\n");
                sdp.Append(audio ? "a=rtpmap:111 opus/48000/2\r\n" : "a=rtpmap:96 VP8/90000\r\n");
            }
            return sdp.ToString();
        }
    }

    public class PeerConnectionFactory : Java.Lang.Object
    {
        private static InitializationOptions s_initializationOptions;

        public class InitializationOptions : Java.Lang.Object
        {
            private InitializationOptions(Context context) { Context = context; }

            public Context Context { get; }

            public static Builder InvokeBuilder(Context context) => new Builder(context);

            public class Builder
            {
                private readonly Context m_context;
                internal Builder(Context context) { m_context = context; }
                public InitializationOptions CreateInitializationOptions() => new InitializationOptions(m_context);
            }
        }

        public class Options : Java.Lang.Object
        {
        }

        public class Builder
        {
            private IVideoDecoderFactory m_decoderFactory;
            private IVideoEncoderFactory m_encoderFactory;

            internal Builder() { }

            public Builder SetOptions(Options options) => this;
            public Builder SetVideoDecoderFactory(IVideoDecoderFactory factory) { m_decoderFactory = factory; return this; }
            public Builder SetVideoEncoderFactory(IVideoEncoderFactory factory) { m_encoderFactory = factory; return this; }

            public PeerConnectionFactory CreatePeerConnectionFactory()
            {
                if (s_initializationOptions == null)
                    throw new InvalidOperationException("PeerConnectionFactory.Initialize was not called before creating a PeerConnectionFactory.");
                return new PeerConnectionFactory();
            }
        }

        private PeerConnectionFactory() { }

        public static void Initialize(InitializationOptions options) => s_initializationOptions = options;

        public static Builder InvokeBuilder() => new Builder();

        public AudioSource CreateAudioSource(MediaConstraints constraints) => new AudioSource();
        public AudioTrack CreateAudioTrack(string id, AudioSource source) => new AudioTrack(id);
        public VideoSource CreateVideoSource(bool isScreencast) => new VideoSource();
        public VideoTrack CreateVideoTrack(string id, VideoSource source) => new VideoTrack(id);

        public PeerConnection CreatePeerConnection(PeerConnection.RTCConfiguration configuration, PeerConnection.IObserver observer) =>
            new PeerConnection(configuration, observer);
    }

    public interface IEglBaseContext
    {
    }

    public interface IEglBase
    {
        IEglBaseContext EglBaseContext { get; }
    }

    public static class EglHelper
    {
        private sealed class EglBase : IEglBase
        {
            private sealed class EglContext : IEglBaseContext { }
            public IEglBaseContext EglBaseContext { get; } = new EglContext();
        }

        public static IEglBase Create() => new EglBase();
    }

    public interface IVideoDecoderFactory
    {
    }

    public interface IVideoEncoderFactory
    {
    }

    public class DefaultVideoDecoderFactory : Java.Lang.Object, IVideoDecoderFactory
    {
        public DefaultVideoDecoderFactory(IEglBaseContext eglContext) { }
    }

    public class DefaultVideoEncoderFactory : Java.Lang.Object, IVideoEncoderFactory
    {
        public DefaultVideoEncoderFactory(IEglBaseContext eglContext, bool enableIntelVp8Encoder, bool enableH264HighProfile) { }
    }

    public class SurfaceTextureHelper : Java.Lang.Object
    {
        private SurfaceTextureHelper() { }

        public static SurfaceTextureHelper Create(string threadName, IEglBaseContext sharedContext) => new SurfaceTextureHelper();
    }

    public interface ICameraEventsHandler
    {
    }

    public interface ICameraVideoCapturer : IDisposable
    {
        void Initialize(SurfaceTextureHelper surfaceTextureHelper, Context applicationContext, ICapturerObserver capturerObserver);
        void StartCapture(int width, int height, int framerate);
        void StopCapture();
    }

    /// <summary>Lists the device's cameras: there is none on this platform.</summary>
    public class Camera2Enumerator : Java.Lang.Object
    {
        public Camera2Enumerator(Context context) { }

        public string[] GetDeviceNames() => Array.Empty<string>();
        public bool IsFrontFacing(string deviceName) => false;
        public bool IsBackFacing(string deviceName) => false;

        public ICameraVideoCapturer CreateCapturer(string deviceName, ICameraEventsHandler eventsHandler) =>
            throw new ArgumentException($"Camera {deviceName} does not exist.", nameof(deviceName));
    }
}
