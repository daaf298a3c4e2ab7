/*
 * Wraps an IWebRtcPeerConnection so that each method call is handed to an ISingleThreadTaskQueue
 * through Enqueue rather than invoked directly. The returned Task comes from that queue. Events
 * and state properties bypass the queue: subscriptions go straight to the inner connection, and
 * reads return its current values. The file also declares value records for session descriptions,
 * identity assertions and ICE transports.
 */
using Lantedor.Mobile.Core.Services;

namespace Lantedor.Mobile.Core.WebRtc;

/// <summary>
/// Thread safe implementation of WebRTC peer connection
/// </summary>
public sealed class WebRtcThreadSafePeerConnection : IWebRtcPeerConnection
{
    /// <summary>
    /// Inner connection that does the real work; only reached from queued lambdas, from event
    /// accessors and from property getters.
    /// </summary>
    private readonly IWebRtcPeerConnection _webRtcPeerConnection;
    /// <summary>
    /// Shared queue that runs every operation lambda below.
    /// </summary>
    private readonly ISingleThreadTaskQueue _singleThreadTaskQueue;

    public WebRtcThreadSafePeerConnection(IWebRtcPeerConnection peerConnection, ISingleThreadTaskQueue singleThreadTaskQueue)
    {
        _webRtcPeerConnection = peerConnection;
        _singleThreadTaskQueue = singleThreadTaskQueue;
    }

    /// <summary>
    /// Handlers are attached to the inner connection itself, so they are invoked wherever it raises
    /// the event, not through the queue.
    /// </summary>
    public event EventHandler<ConnectionStateChangeEvent> OnConnectionStateChange
    {
        add => _webRtcPeerConnection.OnConnectionStateChange += value;
        remove => _webRtcPeerConnection.OnConnectionStateChange -= value;
    }
    public event EventHandler<RtcDataChannelEvent> OnDataChannel
    {
        add => _webRtcPeerConnection.OnDataChannel += value;
        remove => _webRtcPeerConnection.OnDataChannel -= value;
    }
    public event EventHandler<RtcIceCandidateEvent> OnIceCandidate
    {
        add => _webRtcPeerConnection.OnIceCandidate += value;
        remove => _webRtcPeerConnection.OnIceCandidate -= value;
    }
    public event EventHandler<IceConnectionStateChangeEvent> OnIceConnectionStateChange
    {
        add => _webRtcPeerConnection.OnIceConnectionStateChange += value;
        remove => _webRtcPeerConnection.OnIceConnectionStateChange -= value;
    }
    public event EventHandler<IceGatheringStateChangeEvent> OnIceGatheringStateChange
    {
        add => _webRtcPeerConnection.OnIceGatheringStateChange += value;
        remove => _webRtcPeerConnection.OnIceGatheringStateChange -= value;
    }
    public event EventHandler OnNegotiationNeeded
    {
        add => _webRtcPeerConnection.OnNegotiationNeeded += value;
        remove => _webRtcPeerConnection.OnNegotiationNeeded -= value;
    }

    public event EventHandler<MediaStreamEvent> AddStream
    {
        add => _webRtcPeerConnection.AddStream += value;
        remove => _webRtcPeerConnection.AddStream -= value;
    }

    /// <summary>
    /// Read directly, not queued, so a value can be read while a queued operation that changes it
    /// is still pending.
    /// </summary>
    public ConnectionState ConnectionState => _webRtcPeerConnection.ConnectionState;

    public IceConnectionState IceConnectionState => _webRtcPeerConnection.IceConnectionState;

    public IceGatheringState IceGatheringState => _webRtcPeerConnection.IceGatheringState;

    public RtcSessionDescription LocalDescription => _webRtcPeerConnection.LocalDescription;

    public RtcSessionDescription RemoteDescription => _webRtcPeerConnection.RemoteDescription;

    public SignalingState SignalingState => _webRtcPeerConnection.SignalingState;

    /// <summary>
    /// The candidate is captured by the lambda and passed to the inner call only when the queue
    /// runs it.
    /// </summary>
    public Task AddIceCandidate(RtcIceCandidate candidate) =>
        _singleThreadTaskQueue.Enqueue(() => _webRtcPeerConnection.AddIceCandidate(candidate));

    public Task<IRtcRtpSender> AddTrack(IMediaStreamTrack track) =>
        _singleThreadTaskQueue.Enqueue(() => _webRtcPeerConnection.AddTrack(track));

    public Task<IRtcRtpSender> AddTrack(IMediaStreamTrack track, string[] streamIds) =>
        _singleThreadTaskQueue.Enqueue(() => _webRtcPeerConnection.AddTrack(track, streamIds));

    public Task<bool> RemoveTrack(IRtcRtpSender rtpSender) =>
        _singleThreadTaskQueue.Enqueue(() => _webRtcPeerConnection.RemoveTrack(rtpSender));

    /// <summary>
    /// Close goes through the same queue as the other operations rather than bypassing it.
    /// </summary>
    public Task Close() => _singleThreadTaskQueue.Enqueue(() => _webRtcPeerConnection.Close());

    public Task<RtcSessionDescription> CreateAnswer() => _singleThreadTaskQueue.Enqueue(() => _webRtcPeerConnection.CreateAnswer());

    public Task<RtcSessionDescription> CreateOffer(RtcOfferOptions options) => _singleThreadTaskQueue.Enqueue(() => _webRtcPeerConnection.CreateOffer(options));

    public Task SetLocalDescription(RtcSessionDescription sessionDescription) => _singleThreadTaskQueue.Enqueue(() => _webRtcPeerConnection.SetLocalDescription(sessionDescription));

    public Task SetRemoteDescription(RtcSessionDescription sessionDescription) => _singleThreadTaskQueue.Enqueue(() => _webRtcPeerConnection.SetRemoteDescription(sessionDescription));
}

/// <summary>
/// Records compare by value, so two descriptions with the same Type and Sdp are equal.
/// </summary>
public record RtcSessionDescription(RtcSdpType Type, string Sdp);

public record RtcIdentityAssertion(string Idp, string Name);

public record RtcIceTransport(RtcIceTransportComponent Component, IceGatheringState GatheringState, RtcIceRole Role, RtcIceTransportState State);
