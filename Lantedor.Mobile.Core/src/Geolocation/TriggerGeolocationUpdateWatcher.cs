/*
 * Decides for one listener whether a new position should be passed on. It adds up the elapsed time
 * since the previous check and measures the distance from the last delivered position. It fires
 * only when both reach the listener's minimums, and then resets both.
 */
using System;

using Lantedor.Mobile.Geolocation;

namespace Lantedor.Mobile.Core.Geolocation;

internal class TriggerGeolocationUpdateWatcher : IDisposable
{
    #region private members

    private DeviceGeolocation _positionSinceLastUpdate;
    private int _lastDistanceCalculated;
    private DateTime _timeOfLastUpdate = DateTime.Now;
    private int _currentTotalTimeInMS;
    private IGeolocationListener _geolocationListener;

    #endregion
		

    #region constructor

    public TriggerGeolocationUpdateWatcher(IGeolocationListener geolocationListener)
    {
        _geolocationListener = geolocationListener;
    }

    #endregion

    #region public functions
    
    public bool ShouldTriggerPositionUpdate(DeviceGeolocation lastPosition)
    {
        UpdateDistanceTraveled(lastPosition);

        //Time is over and distance is reached -> update position
        if (_geolocationListener.MinimumDistanceBeforeUpdateInMeters <= _lastDistanceCalculated &&
            _geolocationListener.MinimumTimeBeforeUpdateInMS <= _currentTotalTimeInMS)
        {
            //Reset stats
            _currentTotalTimeInMS = 0;
            _lastDistanceCalculated = 0;

            _positionSinceLastUpdate = lastPosition;

            return true;
        }

        return false;
    }

    #endregion

    #region IDisposable interface

    public void Dispose()
    {
        // Drops the listener reference; GeolocationService removes this watcher from its
        // dictionary before disposing it.
        _geolocationListener = null;
    }

    #endregion
		
		
    #region private functions

    private void UpdateDistanceTraveled(DeviceGeolocation lastPosition)
    {
        var timeNow = DateTime.Now;
        // Time counts every call, delivered or not: with 1000 ms and 50 m, a check at 600 ms (20
        // m) is skipped and one at 1200 ms (60 m) fires.
        _currentTotalTimeInMS += (int)timeNow.Subtract(_timeOfLastUpdate).TotalMilliseconds;
        _timeOfLastUpdate = timeNow;

        if (_positionSinceLastUpdate == null)
        {
            // The first position only sets the reference point, so the distance stays 0 until the
            // next call.
            _positionSinceLastUpdate = lastPosition;
        }
        else
        {
            _lastDistanceCalculated = (int)_positionSinceLastUpdate.CalculateDistance(lastPosition);
        }
    }


    #endregion
}
