/*
 * Decides whether the video host process may accept a new video stream, refusing when a stream
 * cap, the recent average CPU usage or the process's private memory reaches its limit. A one-shot
 * timer fires at once and then 1000 ms after each tick ends. Each tick publishes the frames lost
 * since the previous tick and appends a CPU sample to a ten-entry ring buffer. ValidateRequest and
 * the two reporting methods copy that buffer under m_syncRoot and average the copy. Dispose takes
 * the same lock, so teardown never interleaves with a tick.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using Lantedor.Configuration;
using Lantedor.Diagnostic.Performance;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Common.PerformanceCounters;
using Lantedor.Net.Streaming;

namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// Implement the fail safe enforcer for the video host process.
    /// It will refuse to serve a new video request in case of service overload (too many streams, cpu or memory overload).
    /// </summary>
    internal class FailSafeEnforcer : IFailSafeEnforcer, IDisposable
    {
        [ConfigurationClass(DefaultName = "failSafeEnforcer")]
        public class FailSafeEnforcerConfiguration
        {
            /// <summary>
            /// Loaded once, when the type is first used, from the executable's configuration
            /// section for this class.
            /// </summary>
            public static FailSafeEnforcerConfiguration Default { get; private set; }

            static FailSafeEnforcerConfiguration()
            {
                Default = GlobalConfigurationManager.GetExeConfigurationSection<FailSafeEnforcerConfiguration>();
            }
        }

        /// <summary>
        /// Holds the last ten CPU samples, so the average covers about the last ten seconds of
        /// ticks.
        /// </summary>
        readonly RingBuffer<double> m_cpuUsageForVideoProcess = new RingBuffer<double>(10);
        /// <summary>
        /// Percent of total machine CPU, because samples are divided by the processor count; can be
        /// changed at run time to a value from 60 to 95.
        /// </summary>
        internal static int MaximumCpuUsage = 70;
        /// <summary>
        /// -1 turns the stream-count check in ValidateRequest off.
        /// </summary>
        internal static int MaximumNumberOfConcurrentVideoStreams = -1;

        /// <summary>
        /// In bytes: 1000 × 1048576, compared with &gt;= against PrivateMemorySize64.
        /// </summary>
        internal static int MaximumPrivateBytes = 1048576000;

        /// <summary>
        /// Count since the last tick, guarded by its own lock, so ReportFrameLost never waits for a
        /// tick that is sampling CPU under m_syncRoot.
        /// </summary>
        private volatile int m_numberOfFramesLost;

        /// <summary>
        /// Running total that is never reset; mirrored into m_videoRefusedCounter.
        /// </summary>
        private volatile int m_numberOfVideoStreamsRefused;

        private readonly object m_syncFramesLost = new object();

        private readonly object m_syncRoot = new object();

        /// <summary>
        /// This counter can exceed 100 on multi-core machines, which is why ticks divide it by the
        /// processor count.
        /// </summary>
        private PerformanceCounter m_cpuCounter = new PerformanceCounter("Process", "% Processor Time", Process.GetCurrentProcess().ProcessName);

        private Process m_currentProcess;

        private bool m_disposed;

        private NumberOfPerformanceCounter m_framesLostCounter;

        private ILogger m_logger;

        private Timer m_timer;

        private NumberOfPerformanceCounter m_videoRefusedCounter;

        public FailSafeEnforcer()
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this);
            m_currentProcess = Process.GetCurrentProcess();
            m_framesLostCounter = MobileVideoHost32.VideoFramesLostPerSecond.Open<NumberOfPerformanceCounter>();
            m_videoRefusedCounter = MobileVideoHost32.VideoStreamsRefused.Open<NumberOfPerformanceCounter>();
            // Starts at zero to match m_numberOfVideoStreamsRefused.
            m_videoRefusedCounter.RawValue = 0;
            // Period -1 makes this a one-shot timer, and each tick re-arms it, so ticks never
            // overlap. It is created stopped and started once stored: a tick re-arms m_timer.
            m_timer = new Timer(OnTimerTick, null, Timeout.Infinite, -1);
            m_timer.Change(0, -1);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Held across the whole teardown so a running timer tick finishes first.
            lock (m_syncRoot)
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_logger != null)
                    {
                        m_logger.Dispose();
                    }

                    if (m_currentProcess != null)
                    {
                        m_currentProcess.Dispose();
                    }

                    if (m_currentProcess != null)
                    {
                        m_timer.Dispose();
                    }

                    if (m_timer != null)
                    {
                        m_timer.Dispose();
                    }

                    if (m_framesLostCounter != null)
                    {
                        m_framesLostCounter.Dispose();
                    }

                    if (m_videoRefusedCounter != null)
                    {
                        m_videoRefusedCounter.Dispose();
                    }

                    if (m_cpuCounter != null)
                    {
                        m_cpuCounter.Dispose();
                    }
                }
                // Done whether or not disposing is true; once m_disposed is set, OnTimerTick
                // returns before touching these fields.
                m_logger = null;
                m_currentProcess = null;
                m_timer = null;
                m_framesLostCounter = null;
                m_videoRefusedCounter = null;
                m_cpuCounter = null;

                m_disposed = true;
            }
        }

        #endregion

        private void OnTimerTick(object state)
        {
            lock (m_syncRoot)
            {
                if (m_disposed)
                {
                    return;
                }

                int frameLost;
                lock (m_syncFramesLost)
                {
                    // The read and the reset happen under one lock, so a frame reported in between
                    // is neither lost nor counted twice.
                    frameLost = m_numberOfFramesLost;
                    m_numberOfFramesLost = 0;
                }
                // Each value covers one tick interval, so the counter reads as frames lost per
                // second.
                m_framesLostCounter.RawValue = frameLost;
                //Ensure that the cpu value is normalized based on the number of logical processor.
                m_cpuUsageForVideoProcess.Write(m_cpuCounter.NextValue() / Environment.ProcessorCount);
                // Re-armed only after the work is done, so the next tick starts 1000 ms after this
                // one ends.
                m_timer.Change(1000, -1);
            }
        }

        #region IFailSafeEnforcer Members

        [UserCommand("Mobile")]
        [DebugMethod(DisplayName = "SetMaximumCpuUsageThreshold")]
        [DebuggerNonUserCode]
        public static string SetMaximumCpuUsageThreshold(int threshold)
        {
            // Both bounds are inclusive: 95 is accepted, while 50 returns the message and leaves
            // the threshold unchanged.
            if (threshold >= 60 && threshold <= 95)
            {
                MaximumCpuUsage = threshold;
                return String.Format(CultureInfo.InvariantCulture, "MaximumCpuUsage set to {0}", threshold);
            }

            return "Value must be between 60 and 95";
        }

        /// <summary>
        /// Copies the samples under the lock and averages the copy outside it; returns 0 before the
        /// first tick has stored a sample.
        /// </summary>
        public double GetAverageCpuUsage()
        {
            double[] cpuList = null;
            lock (m_syncRoot)
            {
                if (m_cpuUsageForVideoProcess.Count > 0)
                {
                    cpuList = new double[m_cpuUsageForVideoProcess.Count];
                    m_cpuUsageForVideoProcess.PeekLastEntries(cpuList);
                }
            }

            if (cpuList == null)
            {
                return 0;
            }

            return cpuList.Average();
        }

        [UserCommand("Mobile")]
        [DebugMethod(DisplayName = "GetFailSafeEnforcerParameters")]
        [DebuggerNonUserCode]
        public string GetFailSafeEnforcerParameters()
        {
            var builder = new System.Text.StringBuilder();
            
            lock (m_syncRoot)
            {
                double[] cpuList = null;
                if (m_cpuUsageForVideoProcess.Count > 0)
                {
                    cpuList = new double[m_cpuUsageForVideoProcess.Count];
                    m_cpuUsageForVideoProcess.PeekLastEntries(cpuList);
                }

                double averageCpuUsage = 0;
                if (cpuList != null)
                {
                    averageCpuUsage = cpuList.Average();
                }
                builder.AppendLine(string.Format(CultureInfo.InvariantCulture,
                    "Maximum cpu usage: {0}, Current average usage: {1}",
                    MaximumCpuUsage, averageCpuUsage));

            }

            // Read outside the lock. With the invariant culture, "#,#" groups digits, so
            // 1048576000 prints as 1,048,576,000.
            builder.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "Maximum private bytes: {0:#,#}, Current private bytes: {1:#,#}",
                MaximumPrivateBytes, m_currentProcess.PrivateMemorySize64));

            return builder.ToString();
        }

        public void ReportFrameLost()
        {
            lock (m_syncFramesLost)
            {
                ++m_numberOfFramesLost;
            }
        }

        public void ReportVideoStreamRefused()
        {
            lock (m_syncRoot)
            {
                ++m_numberOfVideoStreamsRefused;
                m_videoRefusedCounter.RawValue = m_numberOfVideoStreamsRefused;
            }
        }

        /// <summary>
        /// Returns null to accept, or a TooBusy VideoException to refuse. Checks run in order
        /// (stream cap, CPU average, private memory); the first that fails logs a warning, counts
        /// one refusal and returns.
        /// </summary>
        public VideoException ValidateRequest(int numberOfVideoStreams, int currentNumberOfConverters, int numberOfNativeConverters)
        {
            double[] cpuList = null;
            lock (m_syncRoot)
            {
                // Example: with a cap of 4, a call with 4 streams is refused and a call with 3
                // passes.
                if (MaximumNumberOfConcurrentVideoStreams != -1 &&
                    numberOfVideoStreams >= MaximumNumberOfConcurrentVideoStreams)
                {
                    m_logger.TraceWarning(
                        "We have reached the maximum allowed number of concurrent video streams: " +
                        "Streams count = {0}, Maximum allowed = {1}, new start video request is refused!",
                        numberOfVideoStreams,
                        MaximumNumberOfConcurrentVideoStreams);
                    // m_syncRoot is already held here; the lock is reentrant on the same thread,
                    // so the nested lock in ReportVideoStreamRefused does not block.
                    ReportVideoStreamRefused();
                    return new VideoException(VideoExceptionCode.TooBusy, new LanguageResourceInfo(345));
                }

                if (m_cpuUsageForVideoProcess.Count > 0)
                {
                    cpuList = new double[m_cpuUsageForVideoProcess.Count];
                    m_cpuUsageForVideoProcess.PeekLastEntries(cpuList);
                }
            }

            if (cpuList != null)
            {
                var cpu = cpuList.Average();
                // The comparison is strict: samples 72, 68 and 75 average 71.67 and are refused at
                // a limit of 70, while an average of exactly 70 passes.
                if (cpu > MaximumCpuUsage)
                {
                    m_logger.TraceWarning(
                        "We are averaging above the maximum allowed cpu usage: " +
                        "Average = {0} Maximum = {1}, new start video request is refused!",
                        cpu,
                        MaximumCpuUsage);
                    ReportVideoStreamRefused();
                    return new VideoException(VideoExceptionCode.TooBusy, new LanguageResourceInfo(345));
                }
            }

            if (m_currentProcess.PrivateMemorySize64 >= MaximumPrivateBytes)
            {
                m_logger.TraceWarning("Process private over 1.1 GB, new start video request is refused!");
                ReportVideoStreamRefused();
                return new VideoException(VideoExceptionCode.TooBusy, new LanguageResourceInfo(345));
            }

            return null;
        }

        #endregion
    }
}
