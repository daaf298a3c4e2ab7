/*
 * Decides which incoming frames to process from their timestamps, throttling to about
 * DefaultMaximumFramesPerSecond. Deltas between timestamps accumulate until one frame interval has
 * passed. Processed frames are counted per window of 1000 ticks, and frames past the cap are
 * refused. A gap of 1000 or more resets the counters and processes the frame.
 */
using System;

namespace Lantedor.Mobile.Core.Helpers
{
    public class FrameRateEnforcer : IFrameRateEnforcer
    {
        #region Properties
        /// <summary>
        /// The field initializers below read this value, so changing it affects only instances
        /// created afterwards.
        /// </summary>
        public static int DefaultMaximumFramesPerSecond = 10;
        internal int CurrentImageSystemTick { get; private set; }
        #endregion

        #region Fields
        /// <summary>
        /// At 10 frames per second this is 1000 / 10 - 1 = 99 ticks.
        /// </summary>
        private readonly int m_expectedDelta = 1000 / DefaultMaximumFramesPerSecond - 1;
        private readonly int m_maximumFps = DefaultMaximumFramesPerSecond;
        private long m_addedDelta;
        private long m_currentImageTick;
        private int m_numberOfFrames;
        private long m_numberOfFramesTickCount;
        #endregion

        #region Methods
        #region Public
        public bool NeedToProcess(long frameTicks) {
            // The first call measures from 0, so a first timestamp of 1000 or more resets the
            // counters and is processed.
            var delta = frameTicks - m_currentImageTick;
            m_currentImageTick = frameTicks;

            CurrentImageSystemTick = Environment.TickCount;

            return NeedToProcessComputation(delta);
        }
        #endregion

        #region Internal
        internal bool NeedToProcessComputation(long delta) {
            if (delta <= 0) {
                return false;
            }

            // If the server has jumped ahead in time, drop all pending frames and process the new one
            if (delta >= 1000) {
                ResetFrameRate();
                return true;
            }

            m_addedDelta += delta;
            // Example: deltas of 40, 40 and 40 accumulate to 40, 80 and 120. The third frame
            // reaches 99 and is processed, and 21 is carried over.
            if (m_addedDelta >= m_expectedDelta) {
                m_addedDelta -= m_expectedDelta;
                return MaximizeFrameRate(delta, needToProcess: true);
            }

            return MaximizeFrameRate(delta, needToProcess: false);
        }
        #endregion

        #region Private
        private bool MaximizeFrameRate(long delta, bool needToProcess) {
            m_numberOfFramesTickCount += delta;

            // We need to display maximum 10 frames per second on the same camera
            if (m_numberOfFramesTickCount > 1000) {
                ResetFrameRate();
            }

            if (needToProcess) {
                // After a reset the counter starts at 1, so at most ten further frames pass per
                // window. A refused frame has still used up its interval.
                if (m_numberOfFrames > m_maximumFps) {
                    return false;
                }

                m_numberOfFrames++;
            }

            return needToProcess;
        }

        private void ResetFrameRate() {
            m_numberOfFrames = 1;
            m_numberOfFramesTickCount = 0;
            m_addedDelta = 0;
        }
        #endregion
        #endregion
    }
}
