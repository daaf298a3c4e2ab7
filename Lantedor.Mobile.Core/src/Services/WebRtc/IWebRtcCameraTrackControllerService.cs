/*
 * Adds muting the camera track and flipping cameras, with flags for mute state and flip support.
 */
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services.WebRtc
{
    public interface IWebRtcCameraTrackControllerService : IWebRtcCameraService
    {
        bool IsMuted { get; }
        bool IsCameraFlipSupported { get; }

        Task FlipCameraAsync();
        void MuteTrack(bool shouldMute);
    }
}
