/*
 * Maps stream timestamps to system time for playback pacing, with system time counted in
 * microseconds as GetCurrentTicks reports it. Update takes each stream/system pair, sets or
 * restarts the reference point, refreshes a drift average and a buffering allowance, and records
 * lateness in a three-slot ring that GetJitter reads. ConvertTS then turns stream timestamps into
 * scheduled system times from reference, drift, rate and PTS delay. Until Update first runs there
 * is no reference and conversions give TsInvalid or false. Most members take m_lock; the public
 * stream/system helpers do not lock.
 */
using System;
using System.Diagnostics;

namespace Lantedor.Mobile.Interop.Video.HLS.MPEG2
{
    public class SystemClock
    {
        public SystemClock(int rate)
        {
            // This behaves as a shared object
            // if it was to be called from different thread @ same time it would need a lock

            m_refPoint = new ClockPoint
            {
                Stream = ClockConstants.TsInvalid,
                System = ClockConstants.TsInvalid
            };

            m_has_reference = false;
            m_lastPoint = new ClockPoint
            {
                Stream = ClockConstants.TsInvalid,
                System = ClockConstants.TsInvalid
            };
            m_ts_maxTimestamp = ClockConstants.TsInvalid;
            m_buffering_duration = 0;
            m_next_drift_update = ClockConstants.TsInvalid;
            // Drift is averaged over 10 samples at first; SetJitter can rescale it, never below
            // 10.
            m_drift = new ClockAverage(10);
            m_drift.Init(10);
            // Ring of recent positive lateness values; m_late_index is the next slot to write.
            m_lateValues = new long[ClockConstants.InputClockLateCount];
            m_late_index = 0;

            for (int i = 0; i < ClockConstants.InputClockLateCount; i++)
            {
                m_lateValues[i] = 0;
            }

            m_rate = rate;
            m_pts_delay = 0;
            m_watch = new Stopwatch();
            // Started here, so GetCurrentTicks counts from construction of the clock.
            m_watch.Start();
        }

        #region Update

        /// <summary>
        /// late becomes true when the drift-corrected stream time mapped to system time, plus the
        /// PTS delay, falls before ck_system. Both clocks must be above TsInvalid (0), which marks
        /// unset points.
        /// </summary>
        public void Update(out bool late, bool can_pace_control, bool buffering_allowed, long ck_stream, long ck_system)
        {
            if (ck_stream <= ClockConstants.TsInvalid)
                throw new ArgumentException("invalid ck_stream");

            if (ck_system <= ClockConstants.TsInvalid)
                throw new ArgumentException("invalid ck_system");

            bool needToRestart = false;

            lock (m_lock)
            {
                if (!m_has_reference)
                {

                    needToRestart = true;
                }
                else if (m_lastPoint.Stream > ClockConstants.TsInvalid)
                {
                    // A jump larger than CrMaxGap either way from the last stream value counts as
                    // a discontinuity and forces a new reference, e.g. last 1,000,000 then
                    // 30,000,000 differs by 29,000,000, above 22,222,222.
                    if ((m_lastPoint.Stream - ck_stream > ClockConstants.CrMaxGap)
                        || (m_lastPoint.Stream - ck_stream < -ClockConstants.CrMaxGap))
                    {
                        Trace.WriteLine("clock gap, unexpected stream discontinuity");

                        m_ts_maxTimestamp = ClockConstants.TsInvalid;

                        Trace.WriteLine("feeding synchro with a new reference point trying to recover from clock gap");

                        needToRestart = true;
                    }
                }

                if (needToRestart)
                {
                    m_next_drift_update = ClockConstants.TsInvalid;
                    m_drift.Reset();
                    m_has_reference = true;

                    // The new system origin is ck_system or, if later, the highest converted
                    // timestamp plus CrMeanPtsGap; on a gap m_ts_maxTimestamp was just cleared, so
                    // ck_system wins.
                    m_refPoint = new ClockPoint
                    {
                        Stream = ck_stream,
                        System = Math.Max(m_ts_maxTimestamp + ClockConstants.CrMeanPtsGap, ck_system)
                    };

                    m_has_external_clock = false;
                }

                // Drift is sampled only when pacing is not controlled, at most once per 200 ms of
                // system time, as how far ck_system mapped back to stream time runs ahead of
                // ck_stream. After a restart m_next_drift_update is TsInvalid, so the first call
                // samples at once.
                if (!can_pace_control && m_next_drift_update < ck_system)
                {
                    long ck_prime = ClockSystemToStream(ck_system);
                    m_drift.Update(ck_prime - ck_stream);

                    m_next_drift_update = ck_system + ClockConstants.ClockFreq / 5; //200 msec
                }

                if (!can_pace_control || needToRestart)
                {
                    m_buffering_duration = 0;
                }
                else if (buffering_allowed)
                {
                    // Buffering grows by 48/256 of each forward stream step, rounded up, and is
                    // capped at CBufferingTarget; a step of 40,000 adds (40,000*48+255)/256 =
                    // 7,500, and a backward step adds nothing.
                    long diff = Math.Max(ck_stream - m_lastPoint.Stream, 0);
                    m_buffering_duration += (diff * ClockConstants.CBufferingRate + 255) / 256;

                    if (m_buffering_duration > ClockConstants.CBufferingTarget)
                    {
                        m_buffering_duration = ClockConstants.CBufferingTarget;
                    }
                }

                m_lastPoint = new ClockPoint
                {
                    Stream = ck_stream,
                    System = ck_system
                };

                // Drift is added before mapping, so lateness is measured against the corrected
                // schedule.
                long ck_system_prime = ClockStreamToSystem(ck_stream + m_drift.Value);

                long ck_system_late = ck_system - m_pts_delay - ck_system_prime;

                late = ck_system_late > 0;

                if (ck_system_late > 0)
                {
                    // Only positive lateness enters the ring; updates on time leave it untouched.
                    m_lateValues[m_late_index] = ck_system_late;
                    m_late_index = (uint)((m_late_index + 1) % ClockConstants.InputClockLateCount);
                }
            }
        }
        #endregion

        #region Reset
        public void Reset()
        {
            lock (m_lock)
            {
                m_has_reference = false;

                //Clock_reset_context
                m_refPoint = new ClockPoint
                {
                    Stream = ClockConstants.TsInvalid,
                    System = ClockConstants.TsInvalid
                };
                m_has_external_clock = false;
                m_ts_maxTimestamp = ClockConstants.TsInvalid;
            }
        }
        #endregion

        #region Convert Timestamp

        /// <summary>
        /// Converts ts0 and ts1 in place from stream to system time, drift-corrected and shifted by
        /// PTS delay plus the rate offset; values at or below TsInvalid are left as they are.
        /// Returns false with no reference, or when ts0 lands at least ts_bound past now plus
        /// offsets and buffering; long.MaxValue turns that bound off.
        /// </summary>
        public bool ConvertTS(ref int rate, ref long ts0, ref long ts1, long ts_bound)
        {
            lock (m_lock)
            {
                rate = m_rate;

                if (!m_has_reference)
                {
                    ts0 = ClockConstants.TsInvalid;
                    ts1 = ClockConstants.TsInvalid;
                    return false;
                }

                // Buffering allowance scaled by rate, e.g. 100,000 at rate 2000 gives 200,000.
                long bufferingOffset = (m_buffering_duration * m_rate) / ClockConstants.InputRateDefault;
                long ts_offset = m_pts_delay + ClockGetTsOffset();

                if (ts0 > ClockConstants.TsInvalid)
                {
                    ts0 = ClockStreamToSystem(ts0 + m_drift.Value);

                    // The maximum is tracked before ts_offset is added; Update uses it to place a
                    // restarted reference after times already handed out.
                    if (ts0 > m_ts_maxTimestamp)
                    {
                        m_ts_maxTimestamp = ts0;
                    }

                    ts0 = ts0 + ts_offset;
                }

                if (ts1 > ClockConstants.TsInvalid)
                {
                    ts1 = ClockStreamToSystem(ts1 + m_drift.Value) + ts_offset;
                }

                long ck = GetCurrentTicks();

                if (ts_bound != long.MaxValue
                   && ts0 > ClockConstants.TsInvalid
                   && ts0 >= ck + ts_offset + bufferingOffset + ts_bound)
                {
                    return false;
                }

                return true;
            }
        }

        #endregion

        #region SetSystemOrigin

        /// <summary>
        /// Both reference and last point move by the same delta, so the mapping keeps its slope.
        /// Absolute mode moves the reference to system minus the rate offset; relative mode
        /// measures delta from the first system value seen since the reference was last reset.
        /// </summary>
        public void ChangeSystemOrigin(bool absolute, long system)
        {
            lock (m_lock)
            {
                long delta;

                if (absolute)
                {
                    delta = system - m_refPoint.System - ClockGetTsOffset();
                }
                else
                {
                    if (!m_has_external_clock)
                    {
                        m_has_external_clock = true;
                        m_external_clock = system;
                    }

                    delta = system - m_external_clock;
                }

                m_refPoint.System += delta;
                m_lastPoint.System += delta;
            }
        }

        public void GetSystemOrigin(out long system, out long delay)
        {
            lock (m_lock)
            {
                system = m_refPoint.System;
                delay = m_pts_delay;
            }
        }

        #endregion

        #region SetJitter

        /// <summary>
        /// Raises the PTS delay, never lowers it, and rebuilds the late ring: each stored lateness
        /// is reduced by the delay change, values at or below zero are dropped and the rest are
        /// packed from slot 0. E.g. 50,000, 20,000 and 0 with the delay rising by 30,000 keep only
        /// 20,000. cr_average below 10 is raised to 10 before it rescales the drift average.
        /// </summary>
        public void SetJitter(long pts_delay, int cr_average)
        {
            lock (m_lock)
            {
                long delta = pts_delay - m_pts_delay;
                long[] values = new long[ClockConstants.InputClockLateCount];

                int i, j, k;

                for (i = 0; i < ClockConstants.InputClockLateCount; i++)
                {
                    values[i] = Math.Max(
                        m_lateValues[(m_late_index + 1 + i) % ClockConstants.InputClockLateCount] - delta,
                        0);
                }

                for (j = 0; j < ClockConstants.InputClockLateCount; j++)
                {
                    m_lateValues[j] = 0;
                }

                m_late_index = 0;

                for (k = 0; k < ClockConstants.InputClockLateCount; k++)
                {
                    if (values[k] > 0)
                    {
                        m_lateValues[m_late_index] = values[k];
                        m_late_index = (uint)((m_late_index + 1) % ClockConstants.InputClockLateCount);
                    }
                }

                if (m_pts_delay < pts_delay)
                {
                    m_pts_delay = pts_delay;
                }

                if (cr_average < 10)
                {
                    cr_average = 10;
                }

                if (m_drift.Divider != cr_average)
                {
                    m_drift.Rescale(cr_average);
                }
            }
        }

        public long GetJitter()
        {
            lock (m_lock)
            {
                // The median is worked out for exactly three slots; any other ring size gives 0.
                if (ClockConstants.InputClockLateCount != 3)
                {
                    return 0;
                }
                else
                {
                    long total = m_lateValues[0] + m_lateValues[1] + m_lateValues[2];
                    long min = Math.Min(Math.Min(m_lateValues[0], m_lateValues[1]), m_lateValues[2]);
                    long max = Math.Max(Math.Max(m_lateValues[0], m_lateValues[1]), m_lateValues[2]);
                    // Sum minus min and max leaves the median, e.g. 10,000, 40,000 and 25,000 give
                    // 25,000, which is added to the PTS delay.
                    long ext = total - min - max;

                    return m_pts_delay + ext;
                }
            }
        }
#endregion

        public long ClockStreamToSystem(long stream)
        {
            if (!m_has_reference)
            {
                return ClockConstants.TsInvalid;
            }

            // At rate 1000 stream and system spans are equal; at 2000 a stream span of 1,000 maps
            // to 2,000 of system time. Returns TsInvalid while there is no reference.
            return
                (((stream - m_refPoint.Stream) * m_rate) / ClockConstants.InputRateDefault)
                + m_refPoint.System;
        }

        public long ClockSystemToStream(long system)
        {
            if (!m_has_reference)
            {
                return ClockConstants.TsInvalid;
            }

            // Inverse of ClockStreamToSystem, with the same TsInvalid result when no reference
            // exists.
            return
                (((system - m_refPoint.System) * ClockConstants.InputRateDefault) / m_rate)
                + m_refPoint.Stream;
        }

        private long ClockGetTsOffset()
        {
            // Zero at rate 1000; at rate 2000 a delay of 300,000 gives an offset of 300,000.
            return
                (m_pts_delay * (m_rate - ClockConstants.InputRateDefault))
                / ClockConstants.InputRateDefault;
        }


        public int Rate
        {
            get { return m_rate; }
            set
            {
                lock (m_lock)
                {
                    if (m_has_reference)
                    {
                        // Keeps the last point's system time fixed under the new rate by scaling
                        // the span back to the reference by value/old rate, e.g. a span of 10,000
                        // going from rate 1000 to 2000 becomes 20,000, moving the reference 10,000
                        // earlier.
                        m_refPoint.System =
                          m_lastPoint.System
                          - ((m_lastPoint.System - m_refPoint.System) * value / m_rate);
                    }

                    m_rate = value;
                }
            }
        }

        public long GetCurrentTicks()
        {
            // Elapsed time carries over the stop and restart, apart from the brief stopped
            // interval; resolution is whole milliseconds times 1000.
            m_watch.Stop();
            long res = m_watch.ElapsedMilliseconds * 1000;

            m_watch.Start();

            return res;
        }

        #region private members
        private object m_lock = new object();
        private ClockPoint m_lastPoint;
        /// <summary>
        /// Highest converted system time, used as the floor for a restarted reference.
        /// </summary>
        private long m_ts_maxTimestamp;
        private long m_buffering_duration;
        private long m_next_drift_update;
        private ClockAverage m_drift;
        private ClockPoint m_refPoint;
        private bool m_has_reference;
        private long m_external_clock;
        /// <summary>
        /// Cleared with each new reference, so relative origin changes then take a fresh base.
        /// </summary>
        private bool m_has_external_clock;
        private int m_rate;
        private long m_pts_delay;
        private long[] m_lateValues;
        private uint m_late_index;
        private Stopwatch m_watch;
        #endregion
    }
}
