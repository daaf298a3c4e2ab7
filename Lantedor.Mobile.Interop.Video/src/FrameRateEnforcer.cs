/*
 * Decides, for each incoming frame timestamp, whether the frame should be processed, limiting
 * processing to roughly DefaultMaximumFramesPerSecond per 1000 ticks. NeedToProcess turns
 * timestamps into deltas, and NeedToProcessComputation accepts a frame each time accumulated
 * deltas reach m_expectedDelta. MaximizeFrameRate then enforces a per-window frame count, and
 * ResetFrameRate restarts all counters.
 */
using System;

namespace Lantedor.Mobile.Interop.Video
{
    class FrameRateEnforcer
    {
        internal static int DefaultMaximumFramesPerSecond = 8;
        /// <summary>
        /// Read from the mutable static at construction, so with 8 this is 1000 / 8 - 1 = 124.
        /// </summary>
        readonly int m_expectedDelta = 1000 / DefaultMaximumFramesPerSecond - 1;
        private readonly int m_maximumFps = DefaultMaximumFramesPerSecond;
        long m_currentImageTick;

        internal int CurrentImageSystemTick { get; private set; }

        long m_addedDelta;
        int m_numberOfFrames;
        long m_numberOfFramesTickCount;

        internal bool NeedToProcess(long frameTicks)
        {
            // On the first call this compares against zero, so the whole timestamp becomes the
            // delta.
            var delta = frameTicks - m_currentImageTick;
            m_currentImageTick = frameTicks;
            CurrentImageSystemTick = Environment.TickCount;
            return NeedToProcessComputation(delta);
        }

        internal bool NeedToProcessComputation(long delta)
        {
            // Repeated or backward timestamps are rejected without changing any counters.
            if (delta <= 0)
            {
                return false;
            }

            if (delta >= 1000)
            {
                ResetFrameRate();
                return true;
            }

            m_addedDelta += delta;

            // Any excess carries over: with deltas of 100, sums go 100, 200 (accept, keeping 76),
            // then 176 (accept, keeping 52).
            if (m_addedDelta >= m_expectedDelta)
            {
                m_addedDelta -= m_expectedDelta;
                return MaximizeFrameRate(delta, true);
            }

            return MaximizeFrameRate(delta, false);
        }

        bool MaximizeFrameRate(long delta, bool needToProcess)
        {
            m_numberOfFramesTickCount += delta;
            // The window restarts before the cap check below.
            if (m_numberOfFramesTickCount > 1000)
            {
                ResetFrameRate();
            }

            if (needToProcess)
            {
                // A frame rejected by this cap has already had its expected delta subtracted.
                if (m_numberOfFrames <= m_maximumFps)
                {
                    m_numberOfFrames++;
                }
                else
                {
                    return false;
                }
            }

            return needToProcess;
        }

        void ResetFrameRate()
        {
            m_numberOfFrames = 1;
            m_numberOfFramesTickCount = 0;
            m_addedDelta = 0;
        }
    }
}
