using System.Threading.Tasks;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.WebRtc;

namespace Lantedor.Mobile.Core.Services.WebRtc
{
    /// <summary>
    /// Joins track and hold control; both parent interfaces extend IWebRtcCameraService, so its
    /// track getter and MediaTrackChanged event exist once here.
    /// </summary>
    public interface IWebRtcCameraControllerService : IWebRtcCameraTrackControllerService, IWebRtcCameraStateControllerService
    {
        /// <summary>
        /// Disposes of the WebRtc track created by <see cref="TryCreateCameraTrackAsync(CameraSide)"/>.
        /// </summary>
        void DisposeWebRtcTrack();

        /// <summary>
        /// Attempts to create a camera track for use in a video call.
        /// </summary>
        /// <param name="cameraSide">Describes the side of the camera to use.</param>
        Task<Result<IMediaStreamTrack>> TryCreateCameraTrackAsync(CameraSide cameraSide);
    }
}
