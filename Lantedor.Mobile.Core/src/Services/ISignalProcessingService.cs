/*
 * Smooths device geolocation readings with a Kalman filter whose state can be reset.
 */
using Lantedor.Mobile.Geolocation;

namespace Lantedor.Mobile.Core.Services
{
    public interface ISignalProcessingService
    {
        DeviceGeolocation GeolocationKalmanFiltering(DeviceGeolocation position);

        void ResetKalmanFiltering();
    }
}
