/*
 * Smooths successive geolocation readings with a simple Kalman filter. The filtered latitude,
 * longitude, variance and last timestamp stay as instance state between calls. The first reading
 * after construction or ResetKalmanFiltering seeds that state and is returned unchanged. Later
 * readings are pulled toward the running estimate.
 */
using Lantedor.Mobile.Geolocation;

namespace Lantedor.Mobile.Core.Services;

/// <inheritdoc />
internal class SignalProcessingService : ISignalProcessingService
{
    private const int MinKalmanAccuracy = 1;
    /// <summary>
    /// A negative variance marks the filter as unseeded.
    /// </summary>
    private double _kalmanVariance = -1;
    private double _previousLat;
    private double _previousLong;

    private DateTimeOffset _previousReadingTimeStamp;

    public DeviceGeolocation GeolocationKalmanFiltering(DeviceGeolocation position)
    {
        // Accuracy is clamped to at least 1, so the gain's denominator stays above zero.
        var accuracy = Math.Max(MinKalmanAccuracy, position.Accuracy);

        if (_kalmanVariance < 0)
        {
            _previousReadingTimeStamp = position.Timestamp;
            _previousLat = position.Latitude;
            _previousLong = position.Longitude;
            _kalmanVariance = accuracy * accuracy;
        }
        else
        {
            var drift = (position.Timestamp - _previousReadingTimeStamp).TotalMilliseconds;
            // A repeated or earlier timestamp skips the variance growth and keeps the older
            // timestamp.
            if (drift > 0)
            {
                // Uncertainty grows with elapsed time and squared speed; for example, 2000 ms at
                // speed 3 adds 2000*9/1000 = 18.
                _kalmanVariance += drift * position.Speed * position.Speed / 1000;
                _previousReadingTimeStamp = position.Timestamp;
            }

            // Gain from 0 to 1: variance 18 with accuracy 3 gives 18/(18+9) ≈ 0.67, moving two
            // thirds of the way to the new reading.
            var k = _kalmanVariance / (_kalmanVariance + accuracy * accuracy);

            _previousLat += k * (position.Latitude - _previousLat);
            _previousLong += k * (position.Longitude - _previousLong);

            position = position with
            {
                Latitude = _previousLat,
                Longitude = _previousLong
            };

            // With k ≈ 0.67, a variance of 18 shrinks to 6.
            _kalmanVariance = (1 - k) * _kalmanVariance;
        }

        return position;
    }

    public void ResetKalmanFiltering()
    {
        _kalmanVariance = -1;
        _previousLat = 0;
        _previousLong = 0;
        _previousReadingTimeStamp = DateTimeOffset.MinValue;
    }
}
