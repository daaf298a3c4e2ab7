/*
 * Copies a device location's latitude and longitude into the client's coordinate type; no other
 * field is kept.
 */
namespace Lantedor.Mobile.Core.Geolocation;

using Lantedor.Client;
using Lantedor.Mobile.Geolocation;

public static class GeolocationExtensions
{
    public static GeoCoordinate ToGeoCoordinate(this DeviceGeolocation deviceGeolocation)
        => new(deviceGeolocation.Latitude, deviceGeolocation.Longitude);
}
