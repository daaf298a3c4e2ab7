/*
 * Lets many listeners share one subscription to the static geolocation API. Adding or removing a
 * listener recomputes the smallest time and distance thresholds across all listeners and restarts
 * platform listening when they change or listening is off. Each listener is paired with a watcher
 * that filters incoming positions against that listener's own thresholds. A 4-second timer runs
 * only while GeolocationEnabledChanged has subscribers; it polls IsEnabled and raises the event
 * when the value changes. Position errors are forwarded to PositionError and trigger a restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Lantedor.Mobile.Core.Extensions;
using Lantedor.Mobile.Geolocation;
using Timer = System.Timers.Timer;

namespace Lantedor.Mobile.Core.Geolocation;

/// <inheritdoc />
internal sealed class GeolocationService : IGeolocationService
{
    /// <summary>
    /// int.MaxValue means "no listener"; the minimum over real listeners replaces it once one is
    /// added.
    /// </summary>
    private const int DefaultTimeInMSBeforeUpdate = int.MaxValue;
    private const int DefaultDistanceInMetersBeforeUpdate = int.MaxValue;

    private readonly ILogger _logger;

    /// <summary>
    /// Kept in step with _watchers: each listener in this list has exactly one watcher keyed by it.
    /// </summary>
    private IList<IGeolocationListener> _listeners = new List<IGeolocationListener>();
    private IDictionary<IGeolocationListener, TriggerGeolocationUpdateWatcher> _watchers =
        new Dictionary<IGeolocationListener, TriggerGeolocationUpdateWatcher>();
    private int _currentMinimalTimeInMSBeforeUpdate = DefaultTimeInMSBeforeUpdate;
    private int _currentMinimalDistanceInMetersBeforeUpdate = DefaultDistanceInMetersBeforeUpdate;

    /// <summary>
    /// Polling interval of 4000 ms; the accessors of GeolocationEnabledChanged start and stop the
    /// timer.
    /// </summary>
    private readonly Timer _locationEnabledTimer = new(4000);
    /// <summary>
    /// The IsEnabled value seen last, which each timer tick compares against to detect a change.
    /// </summary>
    private bool _lastGeolocationEnabledValue;
    /// <summary>
    /// The token for the current one-shot position request; each GetPositionAsync call cancels the
    /// previous request.
    /// </summary>
    private CancellationTokenSource _tokenSource;
    /// <summary>
    /// Guards changes to the enabled-changed delegate made in the add and remove accessors.
    /// </summary>
    private object _geolocationChangedLock = new();

    /// <inheritdoc />
    public bool IsAvailable => Lantedor.Mobile.Geolocation.Geolocation.IsAvailable;

    /// <inheritdoc />
    public bool IsEnabled => Lantedor.Mobile.Geolocation.Geolocation.IsEnabled;

    /// <inheritdoc />
    public event EventHandler<GeolocationError> PositionError;

    /// <inheritdoc />
    private event EventHandler<bool> _geolocationEnabledChangedDelegate;
    /// <summary>
    /// Custom accessors ignore duplicate subscriptions and tie the polling timer to the subscriber
    /// count.
    /// </summary>
    public event EventHandler<bool> GeolocationEnabledChanged
    {
        add
        {
            lock (_geolocationChangedLock)
            {
                // Only add the new delegate if it doesn't exist
                if (_geolocationEnabledChangedDelegate?.GetInvocationList().Contains(value) != true)
                {
                    _geolocationEnabledChangedDelegate += value;
                    // A newly added subscriber receives the current IsEnabled value right away.
                    value?.Invoke(this, IsEnabled);
                }

                // Start the timer only if this is the first listener
                if (_geolocationEnabledChangedDelegate?.GetInvocationList().Length == 1)
                {
                    // Starts polling on the first subscriber and resets the baseline, so the first
                    // tick does not repeat the value that subscriber has just received.
                    _locationEnabledTimer.Start();
                    _lastGeolocationEnabledValue = IsEnabled;
                }
            }
        }
        remove
        {
            lock (_geolocationChangedLock)
            {
                // Only remove the delegate if it exists
                if (_geolocationEnabledChangedDelegate?.GetInvocationList().Contains(value) == true)
                {
                    _geolocationEnabledChangedDelegate -= value;
                }

                // Stop the timer if this is the last listener
                if ((_geolocationEnabledChangedDelegate?.GetInvocationList().Length ?? 0) == 0)
                {
                    // Stops polling once no subscriber is left.
                    _locationEnabledTimer.Stop();
                }
            }
        }
    }

    public GeolocationService(ILogger<GeolocationService> logger)
    {
        _logger = logger;

        // The static events are subscribed once, for the lifetime of this instance.
        Lantedor.Mobile.Geolocation.Geolocation.OnPositionChanged += OnPositionChanged;
        Lantedor.Mobile.Geolocation.Geolocation.OnPositionError += OnPositionError;
        _locationEnabledTimer.Elapsed += CheckIfGeolocationIsEnabled;
    }

    /// <inheritdoc />
    public async void AddListener(IGeolocationListener listener)
    {
        // A duplicate listener is not added again, but the listening check below still runs.
        if (!_listeners.Contains(listener))
        {
            _listeners.Add(listener);
            _watchers.Add(listener, new TriggerGeolocationUpdateWatcher(listener));
            // Delivers a current position to the new listener without waiting; errors are only
            // logged.
            OnPositionChangedListenerAdded(listener).OnException(exc => _logger?.LogError(exc, "Error while trying to give current position to new geolocation listener")).FireAndForget();
        }

        try
        {
            // In this async void method, exceptions cannot reach the caller, so they are logged
            // here.
            await StartListeningIfNeeded();
        }
        catch (Exception exc)
        {
            _logger.LogError(exc, "Unable to restart Geolocation services with values given");
        }
    }

    /// <inheritdoc />
    public async void RemoveListener(IGeolocationListener listener)
    {
        if (_listeners.Contains(listener))
        {
            _listeners.Remove(listener);

            if (_watchers.TryGetValue(listener, out var watcher))
            {
                _watchers.Remove(listener);
                watcher?.Dispose();
            }
        }

        // With no listener left, the thresholds return to int.MaxValue and platform listening
        // stops instead of restarting.
        if (!_listeners.Any())
        {
            _currentMinimalTimeInMSBeforeUpdate = int.MaxValue;
            _currentMinimalDistanceInMetersBeforeUpdate = int.MaxValue;

            Lantedor.Mobile.Geolocation.Geolocation.StopListeningAsync().OnException(exc => _logger?.LogError(exc, "Unable to stop Geolocation services")).FireAndForget();
        }
        else
        {
            try
            {
                await StartListeningIfNeeded();
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "Unable to restart Geolocation services with values given");
            }
        }
    }

    /// <inheritdoc />
    public async Task<DeviceGeolocation> GetPositionAsync()
    {
        try
        {
            // Cancels any request still waiting, so only the latest call waits for a fix.
            _tokenSource?.Cancel();
            _tokenSource?.Dispose();

            _tokenSource = new CancellationTokenSource();

            // Uses the last known position if there is one. Otherwise it waits for a fresh fix for
            // at most 25 s. Returns null on any failure.
            return await Lantedor.Mobile.Geolocation.Geolocation.GetLastKnownPositionAsync() ??
                   await Lantedor.Mobile.Geolocation.Geolocation.GetPositionAsync(TimeSpan.FromSeconds(25), _tokenSource.Token);
        }
        catch (Exception exc)
        {
            _logger.LogError(exc, "Unable to get Geolocation position");
        }

        return null;
    }

    #region private methods

    private async Task OnPositionChangedListenerAdded(IGeolocationListener listener)
    {
        // The position may be null when GetPositionAsync fails, and the listener then receives
        // null.
        var position = await GetPositionAsync();

        listener.OnPositionUpdated?.Invoke(position);
    }

    private async Task StartListeningAsync(int minimalTimeInMS, int minimalDistanceInMeters, bool needHeading)
    {
        if (!Lantedor.Mobile.Geolocation.Geolocation.IsAvailable || !Lantedor.Mobile.Geolocation.Geolocation.IsEnabled)
        {
            // The service reports PositionUnavailable and does not start when geolocation is
            // unavailable or disabled.
            PositionError?.Invoke(this, GeolocationError.PositionUnavailable);

            return;
        }

        // Accuracy is a quarter of the distance threshold in integer arithmetic: 10 m gives 2, 3 m
        // gives 0.
        Lantedor.Mobile.Geolocation.Geolocation.DesiredAccuracy = (double)(minimalDistanceInMeters / 4);

        try
        {
            // The smallest thresholds serve as both the listening interval and the deferral
            // settings; background updates are off.
            await Lantedor.Mobile.Geolocation.Geolocation.StartListeningAsync(TimeSpan.FromMilliseconds(minimalTimeInMS), minimalDistanceInMeters,  needHeading,
                    new ListenerSettings
                    {
                        AllowBackgroundUpdates = false,
                        DeferralTime = TimeSpan.FromMilliseconds(minimalTimeInMS),
                        DeferLocationUpdates = true,
                        ActivityType = ActivityType.Other,
                        DeferralDistanceMeters = minimalDistanceInMeters,
                        PauseLocationUpdatesAutomatically = true
                    });
        }
        catch (Exception exc)
        {
            PositionError?.Invoke(this, GeolocationError.PositionUnavailable);
            _logger.LogError(exc, "Unable to start Geolocation services");
        }

    }

    /// <summary>
    /// Each watcher decides on its own, so a listener is called only when its own time and distance
    /// are both met.
    /// </summary>
    private void OnPositionChanged(object sender, GeolocationChangedEventArgs e)
    {
        foreach (var geolocationListenerPair in _watchers)
        {
            var shouldTriggerUpdate = geolocationListenerPair.Value;

            if (!shouldTriggerUpdate.ShouldTriggerPositionUpdate(e.Location)) continue;

            var listener = geolocationListenerPair.Key;
            listener?.OnPositionUpdated(e.Location);
        }
    }

    private void OnPositionError(object sender, GeolocationErrorEventArgs e)
    {
        PositionError?.Invoke(this, e.Error);

        // After an error, listening is stopped and started again with the current thresholds.
        RestartService().OnException(exc => _logger?.LogError(exc, "Unable to Restart Geolocation Service")).FireAndForget();
    }

    private async Task StartListeningIfNeeded()
    {
        var timeUpdated = UpdateOptimalTime();
        var distanceUpdated = UpdateOptimalDistance();

        // Restarts when a threshold changed or the platform is not listening, as happens for the
        // first listener.
        if (timeUpdated || distanceUpdated || !Lantedor.Mobile.Geolocation.Geolocation.IsListening)
        {
            try
            {
                await RestartService();
            }
            catch( Exception exc )
            {
                _logger.LogError(exc, "Unable to Restart Geolocation Service");
            }
        }
    }

    private async Task RestartService()
    {
        if (Lantedor.Mobile.Geolocation.Geolocation.IsListening)
        {
            try
            {
                await Lantedor.Mobile.Geolocation.Geolocation.StopListeningAsync();
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "Unable to stop Geolocation Service");
            }
        }

        // The start is not awaited, so RestartService returns once the stop finishes. Start errors
        // are logged and reported as PositionUnavailable, and heading is requested if any listener
        // needs it.
        StartListeningAsync(_currentMinimalTimeInMSBeforeUpdate,
                _currentMinimalDistanceInMetersBeforeUpdate,
                _listeners.Where(list => list.NeedHeading).Any())
            .OnException(exc =>
            {
                _logger?.LogError(exc, "Unable to start Geolocation Service");
                PositionError?.Invoke(this, GeolocationError.PositionUnavailable);
            }).FireAndForget();
    }

    private bool UpdateOptimalTime()
    {
        var currentOptimalTime = _currentMinimalTimeInMSBeforeUpdate;

        //Nothing to listen to
        if (_listeners.Count == 0)
        {
            _currentMinimalTimeInMSBeforeUpdate = int.MaxValue;
        }
        else //Choose the lowest time expectation for an update
        {
            // The lowest value wins: listeners asking for 1000 ms and 5000 ms give 1000 ms.
            _currentMinimalTimeInMSBeforeUpdate = _listeners.Select(listener => listener.MinimumTimeBeforeUpdateInMS).Min();
        }

        // True when the value changed, which makes StartListeningIfNeeded restart.
        return currentOptimalTime != _currentMinimalTimeInMSBeforeUpdate;
    }

    private bool UpdateOptimalDistance()
    {
        var currentOptimalDistance = _currentMinimalDistanceInMetersBeforeUpdate;

        //Nothing to listen to
        if (_listeners.Count == 0)
        {
            _currentMinimalDistanceInMetersBeforeUpdate = int.MaxValue;
        }
        else //Choose the lowest distance expectation for an update
        {
            // The smallest distance wins: listeners asking for 50 m and 10 m give 10 m.
            _currentMinimalDistanceInMetersBeforeUpdate =
                _listeners.Select(listener => listener.MinimumDistanceBeforeUpdateInMeters).Min();
        }

        return currentOptimalDistance != _currentMinimalDistanceInMetersBeforeUpdate;
    }

    private void CheckIfGeolocationIsEnabled(object sender, System.Timers.ElapsedEventArgs e)
    {
        // Runs on the timer thread and raises the event only when IsEnabled has changed since the
        // last check.
        if (_lastGeolocationEnabledValue != IsEnabled)
        {
            _lastGeolocationEnabledValue = IsEnabled;
            _geolocationEnabledChangedDelegate?.Invoke(this, _lastGeolocationEnabledValue);
        }
    }
    #endregion
}
