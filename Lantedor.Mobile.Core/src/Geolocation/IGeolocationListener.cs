using Lantedor.Mobile.Geolocation;
using System;

namespace Lantedor.Mobile.Core.Geolocation
{
    // This interface should be implemented if the component needs location services
    public interface IGeolocationListener
    {
        /// <summary>
        /// Callback that receives each position update delivered to this listener.
        /// </summary>
        Action<DeviceGeolocation> OnPositionUpdated { get; }

        // this value represent in millisec
        int MinimumTimeBeforeUpdateInMS { get; }

        // this value represent in meters
        int MinimumDistanceBeforeUpdateInMeters { get; }

        /// <summary>
        /// Whether this listener also wants heading values in its updates.
        /// </summary>
        bool NeedHeading { get; }
    }
}
