/*
 * Adds putting the camera track on hold and reading whether it is held.
 */
namespace Lantedor.Mobile.Core.Services.WebRtc
{
    public interface IWebRtcCameraStateControllerService : IWebRtcCameraService
    {
        bool IsHeld { get; }

        void HoldTrack(bool shouldHold);
    }
}
