using System;

namespace Lantedor.Mobile.Core.Timers
{
    // This interface is different from the DS one
    // as the implementation works for iOS and Android
    public interface ITimer : IDisposable
    {
        bool IsRunning { get; }

        void Start();
        void Stop();

        TimeSpan Interval { get; set; }
        /// <summary>
        /// AutoReset decides whether the timer restarts after each elapsed interval.
        /// </summary>
        bool AutoReset { get; set; }

        event EventHandler<TimerElapsedEventArgs> OnIntervalElapsed;
    }
}
