/*
 * Exposes a WebRTC video track held by the implementing type.
 */
using Lantedor.Mobile.Core.WebRtc;

namespace Lantedor.Mobile.Core.Services.WebRtc
{
    public interface INativePeerConnectable
    {
        IMediaStreamTrack WebRtcVideoTrack { get; }
    }
}
