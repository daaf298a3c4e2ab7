/*
 * A WebRTC peer connection that exposes its connection, ICE and signaling states, along with its
 * local and remote session descriptions. Events fire when those states change and when ICE
 * candidates, data channels, remote streams or renegotiation requests arrive. Async methods add
 * and remove tracks, add remote ICE candidates, create offers and answers, set descriptions and
 * close the connection.
 */
using System;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.WebRtc
{
    public interface IWebRtcPeerConnection
    {
        ConnectionState ConnectionState { get; }
        IceConnectionState IceConnectionState { get; }
        IceGatheringState IceGatheringState { get; }

        RtcSessionDescription LocalDescription { get; }
        RtcSessionDescription RemoteDescription { get; }
        SignalingState SignalingState { get; }

        event EventHandler<ConnectionStateChangeEvent> OnConnectionStateChange;
        event EventHandler<RtcDataChannelEvent> OnDataChannel;

        event EventHandler<RtcIceCandidateEvent> OnIceCandidate;

        event EventHandler<IceConnectionStateChangeEvent> OnIceConnectionStateChange;

        event EventHandler<IceGatheringStateChangeEvent> OnIceGatheringStateChange;

        event EventHandler OnNegotiationNeeded;

        event EventHandler<MediaStreamEvent> AddStream;

        Task AddIceCandidate(RtcIceCandidate candidate);

        Task<IRtcRtpSender> AddTrack(IMediaStreamTrack track);

        Task<IRtcRtpSender> AddTrack(IMediaStreamTrack track, string[] streamIds);

        Task<bool> RemoveTrack(IRtcRtpSender rtpSender);

        Task<RtcSessionDescription> CreateOffer(RtcOfferOptions options);

        /// <summary>
        /// In the standard offer/answer exchange, the offering side calls CreateOffer, sets the
        /// result as its local description, and later sets the peer's answer as its remote
        /// description. The answering side sets the received offer as its remote description before
        /// calling CreateAnswer.
        /// </summary>
        Task<RtcSessionDescription> CreateAnswer();

        Task SetLocalDescription(RtcSessionDescription sessionDescription);

        Task SetRemoteDescription(RtcSessionDescription sessionDescription);

        Task Close();
    }
}
