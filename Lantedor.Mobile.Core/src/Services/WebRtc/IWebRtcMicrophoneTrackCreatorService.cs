/*
 * Asynchronously creates a disposable microphone track for WebRTC calls.
 */
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services.WebRtc
{
    public interface IWebRtcMicrophoneTrackCreatorService
    {
        Task<IWebRtcDisposableTrack> CreateMicrophoneTrackAsync();
    }
}
