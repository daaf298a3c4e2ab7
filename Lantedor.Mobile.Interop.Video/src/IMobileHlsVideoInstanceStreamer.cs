/*
 * Contract for one HLS streaming instance: it is fed new TS packets, answers master and media
 * playlist requests, and queues TS file requests.
 */
using Lantedor.Mobile.Interop.Video.HttpStreaming;

namespace Lantedor.Mobile.Interop.Video
{
    public interface IMobileHlsVideoInstanceStreamer
    {
        void OnNewTsPacketAvailable(HlsTsFrame tsList);
        void HandlePlaylistRequest(HttpContext context);
        void HandleMasterPlaylistRequest(HttpContext context);
        void EnqueueTsFileRequest(MobileHlsTsFileRequestNotification request);
    }
}
