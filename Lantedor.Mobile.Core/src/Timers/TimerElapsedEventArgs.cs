/*
 * Carries the time a timer tick fired and how long had passed since the previous tick, or since
 * Start for the first tick.
 */
using System;

namespace Lantedor.Mobile.Core.Timers
{
    public sealed class TimerElapsedEventArgs : EventArgs
    {
        public DateTime SignalTime { get; }

        public TimeSpan IntervalSinceLastSignal { get; }

        internal TimerElapsedEventArgs(DateTime currentTime, TimeSpan intervalSinceLastSignal)
        {
            SignalTime = currentTime;
            IntervalSinceLastSignal = intervalSinceLastSignal;
        }
    }
}
