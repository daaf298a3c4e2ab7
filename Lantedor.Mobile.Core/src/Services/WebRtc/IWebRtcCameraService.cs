/*
 * Try-style access to the current camera track, plus an event carrying each new track.
 */
using System;
using Lantedor.Mobile.Core.WebRtc;

namespace Lantedor.Mobile.Core.Services.WebRtc
{
    public interface IWebRtcCameraService
    {
        bool TryGetCameraTrack(out IMediaStreamTrack mediaTrack);
        public event EventHandler<IMediaStreamTrack> MediaTrackChanged;
    }
}
