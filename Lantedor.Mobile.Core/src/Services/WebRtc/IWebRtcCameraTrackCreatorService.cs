using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services.WebRtc
{
    /// <summary>
    /// Availability can change at run time, so check the matching Can method right before each
    /// CreateWebRtcTrackAsync call. The caller owns the returned disposable track.
    /// </summary>
    public interface IWebRtcCameraTrackCreatorService
    {
        /// <summary>
        /// Creates a track to suit a webRTC call.
        /// </summary>
        /// <param name="cameraSide">Side of the camera to use.</param>
        Task<IWebRtcDisposableTrack> CreateWebRtcTrackAsync(CameraSide cameraSide);

        /// <summary>
        /// Whether a back camera track can currently be provided.
        /// </summary>
        bool CanProvideBackCameraTrack();

        /// <summary>
        /// Whether a front camera track can currently be provided
        /// </summary>
        bool CanProvideFrontCameraTrack();
    }
}
