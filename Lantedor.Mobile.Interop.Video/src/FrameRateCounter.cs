/*
 * Measures frame and byte rates over windows of at least two seconds. UpdateCounters adds to
 * running totals and starts a Stopwatch on the first call. A window closes when 2000 ms have
 * passed, either during an update or when CounterFramesPerSecond is read. Closing divides the
 * totals by the whole seconds elapsed, publishes the results and restarts the totals. For example,
 * 50 frames and 512000 bytes over 2.5 s give 50/2 = 25 fps and 512000/(1024*2) = 250 KB/s.
 */
using System.Diagnostics;

namespace Lantedor.Mobile.Interop.Video
{
    internal class FrameRateCounter
    {
        private long m_bytesSent;
        private int m_numberOfImages;
        private Stopwatch m_stopwatch;

        private volatile int m_counterFramesPerSecond;
        internal int CounterFramesPerSecond
        {
            get
            {
                ResetIfNeeded();
                return m_counterFramesPerSecond;
            }
        }

        private volatile int m_countKiloBytesPerSecond;
        internal int CountKiloBytesPerSecond
        {
            get
            {
                return m_countKiloBytesPerSecond;
            }
        }

        /// <summary>
        /// Nulling the stopwatch means the next UpdateCounters starts a fresh window, and reads
        /// until then return zeros.
        /// </summary>
        internal void ResetCounters()
        {
            m_stopwatch = null;
            m_bytesSent = 0;
            m_numberOfImages = 0;

            m_counterFramesPerSecond = 0;
            m_countKiloBytesPerSecond = 0;
        }

        internal void UpdateCounters(long imageTotalBytes)
        {
            if (m_stopwatch == null)
            {
                m_stopwatch = new Stopwatch();
                m_stopwatch.Start();
            }

            m_bytesSent += imageTotalBytes;
            m_numberOfImages++;
            ResetIfNeeded();
        }

        private void ResetIfNeeded()
        {
            // Read before the lock as a quick check; it is repeated inside the lock so only one of
            // the reader and updater threads closes a window.
            if (m_stopwatch == null || m_stopwatch.ElapsedMilliseconds < 2000)
                return;

            lock (m_stopwatch)
            {
                if (m_stopwatch.ElapsedMilliseconds < 2000)
                    return;

                m_stopwatch.Stop();

                // Elapsed is at least 2000 ms here, so the truncated seconds are at least 2 and
                // the division is never by zero.
                m_counterFramesPerSecond = m_numberOfImages / (int)m_stopwatch.Elapsed.TotalSeconds;
                m_countKiloBytesPerSecond = (int)(m_bytesSent / (1024 * (int)m_stopwatch.Elapsed.TotalSeconds));

                m_stopwatch.Reset();
                m_stopwatch.Start();

                m_bytesSent = 0;
                m_numberOfImages = 0;
            }
        }
    }
}
