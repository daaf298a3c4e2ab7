// Stand-in for the maker's Lantedor.Mobile.Geolocation library (the device's location provider),
// not in the first commit. There is no GPS here: positions come from SetPosition, like an
// emulator's location fix, and are delivered to listeners while listening.
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Devices.Sensors;

namespace Lantedor.Mobile.Geolocation
{
    public enum ActivityType
    {
        Other,
        AutomotiveNavigation,
        Fitness,
        OtherNavigation,
    }

    public sealed class ListenerSettings
    {
        public bool AllowBackgroundUpdates { get; set; }
        public bool PauseLocationUpdatesAutomatically { get; set; }
        public ActivityType ActivityType { get; set; }
        public bool DeferLocationUpdates { get; set; }
        public double? DeferralDistanceMeters { get; set; }
        public TimeSpan? DeferralTime { get; set; }
    }

    public sealed record DeviceGeolocation
    {
        private const double EarthRadiusInMeters = 6371000;

        public double Latitude { get; init; }
        public double Longitude { get; init; }
        public double Accuracy { get; init; }
        public double Speed { get; init; }
        public double Heading { get; init; }
        public DateTimeOffset Timestamp { get; init; }

        /// <summary>Great-circle distance in meters (haversine).</summary>
        public double CalculateDistance(DeviceGeolocation other)
        {
            double ToRadians(double degrees) => degrees * Math.PI / 180;
            var dLat = ToRadians(other.Latitude - Latitude);
            var dLon = ToRadians(other.Longitude - Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                    + Math.Cos(ToRadians(Latitude)) * Math.Cos(ToRadians(other.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadiusInMeters * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }

    public sealed class GeolocationChangedEventArgs : EventArgs
    {
        public GeolocationChangedEventArgs(DeviceGeolocation location) { Location = location; }
        public DeviceGeolocation Location { get; }
    }

    public sealed class GeolocationErrorEventArgs : EventArgs
    {
        public GeolocationErrorEventArgs(GeolocationError error) { Error = error; }
        public GeolocationError Error { get; }
    }

    public static class Geolocation
    {
        private static readonly object s_lock = new object();
        private static DeviceGeolocation s_lastPosition;
        private static TaskCompletionSource<DeviceGeolocation> s_nextPosition = new TaskCompletionSource<DeviceGeolocation>(TaskCreationOptions.RunContinuationsAsynchronously);

        public static double DesiredAccuracy { get; set; } = 100;

        public static bool IsAvailable => true;

        public static bool IsEnabled { get; set; } = true;

        public static bool IsListening { get; private set; }

        public static event EventHandler<GeolocationChangedEventArgs> OnPositionChanged;

        public static event EventHandler<GeolocationErrorEventArgs> OnPositionError;

        /// <summary>A new fix from the location provider.</summary>
        public static void SetPosition(DeviceGeolocation position)
        {
            TaskCompletionSource<DeviceGeolocation> waiting;
            lock (s_lock)
            {
                s_lastPosition = position;
                waiting = s_nextPosition;
                s_nextPosition = new TaskCompletionSource<DeviceGeolocation>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
            waiting.TrySetResult(position);
            if (IsListening)
                OnPositionChanged?.Invoke(null, new GeolocationChangedEventArgs(position));
        }

        public static Task<DeviceGeolocation> GetLastKnownPositionAsync()
        {
            lock (s_lock)
                return Task.FromResult(s_lastPosition);
        }

        /// <summary>The next fix, or null when none comes within the timeout.</summary>
        public static async Task<DeviceGeolocation> GetPositionAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            if (!IsEnabled)
            {
                OnPositionError?.Invoke(null, new GeolocationErrorEventArgs(GeolocationError.PositionUnavailable));
                return null;
            }
            Task<DeviceGeolocation> next;
            lock (s_lock)
                next = s_nextPosition.Task;
            var finished = await Task.WhenAny(next, Task.Delay(timeout, cancellationToken)).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
            return finished == next ? next.Result : null;
        }

        public static Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading, ListenerSettings listenerSettings)
        {
            IsListening = IsEnabled;
            return Task.FromResult(IsListening);
        }

        public static Task<bool> StopListeningAsync()
        {
            IsListening = false;
            return Task.FromResult(true);
        }
    }
}
