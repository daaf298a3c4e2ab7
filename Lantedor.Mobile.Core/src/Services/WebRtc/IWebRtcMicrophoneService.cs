/*
 * Mutes or unmutes the microphone track and reports its mute state.
 */
namespace Lantedor.Mobile.Core.Services.WebRtc
{
    public interface IWebRtcMicrophoneService
    {
        void MuteTrack(bool shouldMute);
        bool IsMuted { get; }
    }
}
