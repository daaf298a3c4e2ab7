/*
 * Creates WebRTC peer connections on a single-thread task queue, using the shared Android factory.
 * Each connection is wrapped in a thread-safe wrapper that shares the same queue.
 */
using Lantedor.Mobile.Core.Services.WebRtc;
using Lantedor.Mobile.Core.WebRtc;

namespace Lantedor.Mobile.Core.Services;

public class WebRtcPeerConnectionFactoryService : IWebRtcPeerConnectionFactoryService
{
    private readonly IAndroidPeerConnectionFactoryProvider _androidPeerConnectionFactoryProvider;
    private readonly ISingleThreadTaskQueue _taskQueue;

    public WebRtcPeerConnectionFactoryService(IAndroidPeerConnectionFactoryProvider androidPeerConnectionFactoryProvider, ISingleThreadTaskQueue singleThreadTaskQueue)
    {
        _androidPeerConnectionFactoryProvider = androidPeerConnectionFactoryProvider;
        _taskQueue = singleThreadTaskQueue;
    }

    public Task<IWebRtcPeerConnection> CreatePeerConnectionAsync(RtcConfiguration rtcConfiguration)
    {
        // Construction runs as a queued item, so the returned task completes only when the queue
        // reaches it; the cast sets Enqueue's result type to the interface.
        return _taskQueue.Enqueue(() => (IWebRtcPeerConnection)new WebRtcThreadSafePeerConnection(new WebRtcPeerConnection(_androidPeerConnectionFactoryProvider.PeerConnectionFactory, rtcConfiguration), _taskQueue));
    }
}
