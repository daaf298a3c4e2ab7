using Lantedor.Mobile.Maui.WebRTC.Android;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Lantedor.Mobile.Core.WebRtc
{
    public static partial class Conversions
    {
        static readonly Dictionary<PeerConnection.PeerConnectionState, ConnectionState> _connectionStateDict = new()
        {
            [PeerConnection.PeerConnectionState.Closed]      = ConnectionState.Closed,
            [PeerConnection.PeerConnectionState.Connected]   = ConnectionState.Connected,
            [PeerConnection.PeerConnectionState.Connecting]  = ConnectionState.Connecting,
            [PeerConnection.PeerConnectionState.Disconnected]= ConnectionState.Disconnected,
            [PeerConnection.PeerConnectionState.Failed]      = ConnectionState.Failed,
            [PeerConnection.PeerConnectionState.New]         = ConnectionState.New
        };

        /// <summary>
        /// Every map-based FromBindings uses the dictionary indexer. A binding value missing from
        /// the map throws KeyNotFoundException instead of mapping to a default.
        /// </summary>
        public static ConnectionState FromBindings(this PeerConnection.PeerConnectionState state)
            => _connectionStateDict[state];
    }

    public static partial class Conversions
    {
        static readonly Dictionary<PeerConnection.IceConnectionState, IceConnectionState> _iceConnectionStateDict = new()
        {
            [PeerConnection.IceConnectionState.Checking]     = IceConnectionState.Checking,
            [PeerConnection.IceConnectionState.Closed]       = IceConnectionState.Closed,
            [PeerConnection.IceConnectionState.Connected]    = IceConnectionState.Connected,
            [PeerConnection.IceConnectionState.Completed]    = IceConnectionState.Completed,
            [PeerConnection.IceConnectionState.Disconnected] = IceConnectionState.Disconnected,
            [PeerConnection.IceConnectionState.Failed]       = IceConnectionState.Failed,
            [PeerConnection.IceConnectionState.New]          = IceConnectionState.New
        };

        public static IceConnectionState FromBindings(this PeerConnection.IceConnectionState state)
            => _iceConnectionStateDict[state];
    }

    public static partial class Conversions
    {
        static readonly Dictionary<PeerConnection.IceGatheringState, IceGatheringState> _iceGatheringStateDict = new
            ()
        {
            [PeerConnection.IceGatheringState.Complete]  = IceGatheringState.Complete,
            [PeerConnection.IceGatheringState.Gathering] = IceGatheringState.Gathering,
            [PeerConnection.IceGatheringState.New]       = IceGatheringState.New
        };
        public static IceGatheringState FromBindings(this PeerConnection.IceGatheringState state)
            => _iceGatheringStateDict[state];
    }

    public static partial class Conversions
    {
        /// <summary>
        /// Only these three SDP types are mapped. Any other type fails in both directions.
        /// </summary>
        static readonly Dictionary<SessionDescription.SdpType, RtcSdpType> _sdpTypeDict = new()
        {
            [SessionDescription.SdpType.Answer] = RtcSdpType.Answer,
            [SessionDescription.SdpType.Offer] = RtcSdpType.Offer,
            [SessionDescription.SdpType.Pranswer] = RtcSdpType.Pranswer
        };

        public static RtcSdpType FromBindings(this SessionDescription.SdpType sdpType)
    => _sdpTypeDict[sdpType];

        /// <summary>
        /// Null passes through as null here. The other overloads do not check for null.
        /// </summary>
        public static RtcSessionDescription FromBindings(this SessionDescription sessionDescription)
            => sessionDescription is null ? null : new RtcSessionDescription(FromBindings(sessionDescription.Type), sessionDescription.Description);
    }

    public static partial class Conversions
    {
        static readonly Dictionary<PeerConnection.SignalingState, SignalingState> _signalingStateDict = new()
        {
            [PeerConnection.SignalingState.Closed]            = SignalingState.Closed,
            [PeerConnection.SignalingState.HaveLocalOffer]    = SignalingState.HaveLocalOffer,
            [PeerConnection.SignalingState.HaveLocalPranswer] = SignalingState.HaveLocalPrAnswer,
            [PeerConnection.SignalingState.HaveRemoteOffer]   = SignalingState.HaveRemoteOffer,
            [PeerConnection.SignalingState.HaveRemotePranswer]= SignalingState.HaveRemotePrAnswer,
            [PeerConnection.SignalingState.Stable]            = SignalingState.Stable
        };

        public static SignalingState FromBindings(this PeerConnection.SignalingState signalingState)
            => _signalingStateDict[signalingState];
    }

    public static partial class Conversions
    {
        /// <summary>
        /// The argument order differs between the two types. RtcIceCandidate takes candidate, mid
        /// and index, while IceCandidate takes mid, index and candidate.
        /// </summary>
        public static RtcIceCandidate FromBindings(this IceCandidate iceCandidate)
            => new(iceCandidate.Sdp, iceCandidate.SdpMid, iceCandidate.SdpMLineIndex);

        public static IceCandidate ToBindings(this RtcIceCandidate candidate)
            => new IceCandidate(candidate.SdpMid, candidate.SdpMLineIndex, candidate.Candidate);
    }

    public static partial class Conversions
    {
        /// <summary>
        /// The cast throws InvalidCastException if the track's native object is not an Android
        /// MediaStreamTrack.
        /// </summary>
        public static MediaStreamTrack ToBindings(this IMediaStreamTrack track)
            => (MediaStreamTrack)track.NativeMediaStreamTrack;

        static readonly Dictionary<MediaStreamTrack.State, ReadyState> _readyStateDict = new()
        {
            [MediaStreamTrack.State.Ended]  = ReadyState.Ended,
            [MediaStreamTrack.State.Live]   = ReadyState.Live
        };

        public static ReadyState FromBindings(this MediaStreamTrack.State state) => _readyStateDict[state];
    }

    public static partial class Conversions
    {
        /// <summary>
        /// Each call wraps the native object in a new instance. Two conversions of the same sender
        /// give distinct wrappers, so reference equality does not hold.
        /// </summary>
        public static IRtcRtpSender FromBindings(this RtpSender sender)
            => new RtcRtpSenderImpl(sender);

        public static IRtcDtmfSender FromBindings(this DtmfSender sender)
            => new RtcDtmfSenderImpl(sender);

        public static IMediaStreamTrack FromBindings(this MediaStreamTrack track) => new MediaStreamTrackImpl(track);

        /// <summary>
        /// This is a linear reverse lookup that relies on the mapped values being unique. First
        /// throws InvalidOperationException when the type has no entry.
        /// </summary>
        public static SessionDescription.SdpType ToBindings(this RtcSdpType sdpType)
            => _sdpTypeDict.Where(kvp => kvp.Value == sdpType).First().Key;

        public static SessionDescription ToBindings(this RtcSessionDescription sessionDescription)
            => new(ToBindings(sessionDescription.Type), sessionDescription.Sdp);

        public static IMediaStream FromBindings(this MediaStream stream)
            => new MediaStreamImpl(stream);

        public static RtcDataChannel FromBindings(this DataChannel dataChannel)
            => new RtcDataChannel(dataChannel);
    }

    public static partial class Conversions
    {
        public static PeerConnection.IceServer ToBindings(this RtcIceServer iceServer)
        {
            var builder = PeerConnection.IceServer.InvokeBuilder(iceServer.Urls);
            // A null or empty username or credential is left unset rather than set to an empty
            // string. Servers without authentication therefore get no credentials.
            if (!string.IsNullOrEmpty(iceServer.Username))
            {
                builder.SetUsername(iceServer!.Username!);
            }
            if (!string.IsNullOrEmpty(iceServer.Credential))
            {
                builder.SetPassword(iceServer!.Credential!);
            }
            return builder.CreateIceServer();
        }
    }

    public static partial class Conversions
    {
        public static PeerConnection.RTCConfiguration ToBindings(this RtcConfiguration configuration)
            => new (configuration.IceServers.Select(ToBindings).ToArray());
    }
}
