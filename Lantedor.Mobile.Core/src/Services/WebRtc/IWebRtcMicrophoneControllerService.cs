using System.Threading.Tasks;
using Lantedor.Mobile.Core.WebRtc;

namespace Lantedor.Mobile.Core.Services.WebRtc
{
    public interface IWebRtcMicrophoneControllerService : IWebRtcMicrophoneService
    {
        /// <summary>
        /// Hold is kept apart from mute, which comes from IWebRtcMicrophoneService.
        /// </summary>
        bool IsHeld { get; }

        /// <summary>
        /// Creates a microphone track to be used for video calls.
        /// </summary>
        Task<IMediaStreamTrack> CreateMicrophoneTrackAsync();


        /// <summary>
        /// Disposes of the WebRtc track created by <see cref="CreateMicrophoneTrackAsync()"/>.
        /// </summary>
        void DisposeWebRtcTrack();
        /// <summary>
        /// Mirrors the camera hold; IsHeld reports its state.
        /// </summary>
        void HoldTrack(bool shouldHold);
    }
}
