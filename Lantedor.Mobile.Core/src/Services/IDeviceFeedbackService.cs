/*
 * Plays a system sound or vibrates the device.
 */
namespace Lantedor.Mobile.Core.Services
{
    public interface IDeviceFeedbackService
    {
        void PlaySystemSound();

        void Vibrate();
    }
}
