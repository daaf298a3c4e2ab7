using Lantedor.Mobile.Geolocation;
using System;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Geolocation
{
    // This is the interface for the geolocation service
    public interface IGeolocationService
    {
        // Indicates if the current device support the geolocation service
        bool IsAvailable { get; }

        // Indicates if the GPS is enable on the current device
        bool IsEnabled { get; }

        // Add listener needing location update
        void AddListener(IGeolocationListener listener);

        // Remove a geolocation listener
        void RemoveListener(IGeolocationListener listener);

        // Current position guarantee to never throw an exception.
        // If a position is not available (for what ever reason) the position values are all default and null
        Task<DeviceGeolocation> GetPositionAsync();

        // Event raised when a position is not available or unreliable (IOS)
        event EventHandler<GeolocationError> PositionError;

        // Event raised when GPS is turn on or off
        event EventHandler<bool> GeolocationEnabledChanged;
    }
}
