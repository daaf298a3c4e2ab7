using System;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Sdk;

namespace Lantedor.Mobile.Interop.SecurityCenter
{
    /// <summary>A workflow's own connection to the Security Center directory.</summary>
    public interface ISecurityCenterDirectoryConnection : IDisposable
    {
        /// <summary>The connected SDK engine.</summary>
        IEngine SdkMaster { get; }

        /// <summary>
        /// Connects to the directory with the given settings; the video workflow logs on here and
        /// does not use the port manager.
        /// </summary>
        void Initialize(SecurityCenterConfiguration configuration, IPortManager ports);

        void Activate(IPortManager ports);

        /// <summary>
        /// Reconnects with the new settings.
        /// </summary>
        void OnConfigurationChanged(SecurityCenterConfiguration configuration);
    }

    /// <summary>
    /// The video workflow's connection to the directory: an SDK engine logged on with the
    /// configured user, logged on again when the configuration changes.
    /// </summary>
    public class VideoSecurityCenterWorkflow : ISecurityCenterDirectoryConnection
    {
        /// <summary>
        /// One engine lives as long as this object: every log-on reuses it, and only Dispose
        /// releases it.
        /// </summary>
        private readonly Engine m_engine = new Engine();
        private readonly ILogger m_logger = GlobalLogManager.GetClassLogger(typeof(VideoSecurityCenterWorkflow));

        public IEngine SdkMaster
        {
            get { return m_engine; }
        }

        public void Initialize(SecurityCenterConfiguration configuration, IPortManager ports)
        {
            LogOn(configuration);
        }

        /// <summary>
        /// The video workflow has nothing to do on activation.
        /// </summary>
        public void Activate(IPortManager ports)
        {
        }

        public void OnConfigurationChanged(SecurityCenterConfiguration configuration)
        {
            // The same engine is logged off before the log-on with the new settings.
            m_engine.LogOff();
            LogOn(configuration);
        }

        public void Dispose()
        {
            m_engine.Dispose();
        }

        private void LogOn(SecurityCenterConfiguration configuration)
        {
            // A failed log-on is only logged, not thrown, so Initialize and OnConfigurationChanged
            // return normally and their callers are not told.
            if (!m_engine.LogOn(configuration.Directory, configuration.UserName, configuration.Password))
            {
                m_logger.TraceError("Video workflow could not log on to Security Center {0} as {1}", configuration.Directory, configuration.UserName);
            }
        }
    }

    /// <summary>Converts between the server's message enums and the SDK's.</summary>
    public static class Conversions
    {
        /// <summary>The SDK PTZ command of a message PTZ command type (same member names).</summary>
        public static Lantedor.Sdk.PtzCommandType ConvertToInternal(Enum ptzCommandType)
        {
            // Maps by member name, not by number: the value's name in its own enum must also be a
            // member of the SDK enum. For example, a value named Zoom becomes the SDK's Zoom,
            // whatever either number is. A null argument throws here, on GetType.
            Type type = ptzCommandType.GetType();
            foreach (string name in Enum.GetNames(type))
            {
                // When several names share the value, the first name in Enum.GetNames order that
                // the SDK also defines wins.
                if (Enum.Parse(type, name).Equals(ptzCommandType) && Enum.IsDefined(typeof(Lantedor.Sdk.PtzCommandType), name))
                {
                    return (Lantedor.Sdk.PtzCommandType)Enum.Parse(typeof(Lantedor.Sdk.PtzCommandType), name);
                }
            }
            // Reached when the value has no name (an undefined number or a flag combination) or
            // when its name is not in the SDK enum.
            throw new InvalidOperationException("No conversion value found for PtzCommandType." + ptzCommandType);
        }

        /// <summary>
        /// Only the four PTZ events map, and the zoom events lose "ByUser" in their names; any
        /// other event throws.
        /// </summary>
        public static SecurityCenterEventType ConvertToExternal(EventType eventType)
        {
            switch (eventType)
            {
                case EventType.PtzActivated:
                    return SecurityCenterEventType.PtzActivated;
                case EventType.PtzStopped:
                    return SecurityCenterEventType.PtzStopped;
                case EventType.PtzZoomByUserStarted:
                    return SecurityCenterEventType.PtzZoomStarted;
                case EventType.PtzZoomByUserStopped:
                    return SecurityCenterEventType.PtzZoomStopped;
                default:
                    throw new InvalidOperationException("No conversion value found for Lantedor.Sdk.EventType." + eventType);
            }
        }
    }
}

namespace Lantedor.Mobile.Common.PerformanceCounters
{
    using Lantedor.Diagnostic.Performance;

    /// <summary>The performance counters of the mobile video host.</summary>
    public static class MobileVideoHost32
    {
        public static readonly CounterDefinition VideoFramesLostPerSecond = new CounterDefinition("Video frames lost/sec");
        public static readonly CounterDefinition VideoStreamsRefused = new CounterDefinition("Video streams refused");
    }

    /// <summary>A named counter; <see cref="Open{T}"/> gives an instance to write it.</summary>
    public sealed class CounterDefinition
    {
        public CounterDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public T Open<T>() where T : NumberOfPerformanceCounter, new()
        {
            return new T { Name = Name };
        }
    }
}

namespace Lantedor.Mobile.Common.Utilities
{
    /// <summary>Byte array helpers.</summary>
    public static class ByteHelper
    {
        /// <summary>Offsets of every occurrence of <paramref name="pattern"/> in <paramref name="data"/>.</summary>
        public static int[] Locate(byte[] data, byte[] pattern)
        {
            var found = new System.Collections.Generic.List<int>();
            for (int i = 0; i + pattern.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    found.Add(i);
                }
            }
            return found.ToArray();
        }
    }
}
