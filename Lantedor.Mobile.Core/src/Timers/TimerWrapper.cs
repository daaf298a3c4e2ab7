/*
 * Wraps System.Timers.Timer so subscribers receive each tick together with the time elapsed since
 * the previous one. Start stamps a reference time, and every internal Elapsed tick measures the
 * gap from that stamp, moves the stamp forward and raises OnIntervalElapsed. The internal Elapsed
 * handler stays attached only while at least one subscriber exists, with changes made under a
 * lock. Dispose stops the timer, drops all subscribers and releases the inner timer.
 */
using System;
using System.Linq;
using System.Timers;

namespace Lantedor.Mobile.Core.Timers
{
    sealed class TimerWrapper : ITimer, IDisposable
    {
        private readonly object _eventLock = new object();
        private readonly System.Timers.Timer _timer = new System.Timers.Timer();
        /// <summary>
        /// Reference time for the next gap. Start resets it only when the timer is stopped, so
        /// calling Start on a running timer keeps the current measurement.
        /// </summary>
        private DateTime _lastEventTime = DateTime.MinValue;
        private TimeSpan _interval = TimeSpan.Zero;

        public bool IsRunning => _timer.Enabled;

        public bool AutoReset
        {
            get => _timer.AutoReset;
            set => _timer.AutoReset = value;
        }

        public void Start()
        {
            if (!_timer.Enabled)
            {
                _lastEventTime = DateTime.Now;
                _timer.Start();
            }
        }

        public void Stop()
        {
            _timer.Stop();
        }

        public TimeSpan Interval
        {
            get => _interval;
            set
            {
                // The TimeSpan is kept as given, while the inner timer takes milliseconds, so 1.5
                // s becomes 1500. System.Timers.Timer throws for a zero or negative interval.
                _interval = value;
                _timer.Interval = _interval.TotalMilliseconds;
            }
        }

        private event EventHandler<TimerElapsedEventArgs> _onIntervalElapsed;
        public event EventHandler<TimerElapsedEventArgs> OnIntervalElapsed
        {
            add
            {
                lock (_eventLock)
                {
                    _onIntervalElapsed += value;
                    // The count is 1 only after the first handler is added, so the internal
                    // handler is attached once rather than once per subscriber.
                    if (_onIntervalElapsed?.GetInvocationList().Count() == 1)
                    {
                        _timer.Elapsed += OnInternalTimerElapsed;
                    }
                }
            }
            remove
            {

                lock (_eventLock)
                {
                    _onIntervalElapsed -= value;
                    if ((_onIntervalElapsed?.GetInvocationList().Count() ?? 0) == 0)
                    {
                        _timer.Elapsed -= OnInternalTimerElapsed;
                    }
                }
            }
        }

        public void Dispose()
        {
            Stop();

            lock (_eventLock)
            {
                _onIntervalElapsed = null;
                _timer.Elapsed -= OnInternalTimerElapsed;
                _timer.Dispose();
            }
        }

        private void OnInternalTimerElapsed(object sender, ElapsedEventArgs eventArgs)
        {
            // Start at 10:00:00 and a tick at 10:00:02 give 2 s; a next tick at 10:00:04 gives
            // another 2 s.
            TimeSpan timeElapsed = eventArgs.SignalTime - _lastEventTime;
            _lastEventTime = eventArgs.SignalTime;

            _onIntervalElapsed?.Invoke(this, new TimerElapsedEventArgs(eventArgs.SignalTime, timeElapsed));
        }
    }
}
