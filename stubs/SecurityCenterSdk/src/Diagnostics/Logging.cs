// Stand-in for the maker's logging library (Lantedor.Diagnostics.Logging): plain loggers that write
// one line per trace to the console (standard error) when the trace's level is enabled.
// The level comes from the environment variable LANTEDOR_LOG_LEVEL (Debug, Information, Warning,
// Error or Off; default Information).
using System;
using System.Globalization;

namespace Lantedor.Diagnostics.Logging
{
    public enum LogLevel
    {
        Debug,
        Information,
        Warning,
        Error,
        Off
    }

    public interface ILogger : IDisposable
    {
        bool IsDebugEnabled { get; }
        bool IsInformationEnabled { get; }

        void TraceDebug(string format, params object[] args);
        void TraceDebug(Exception exception, string format, params object[] args);
        void TraceDebug(Exception exception);
        void TraceInformation(string format, params object[] args);
        void TraceInformation(Exception exception, string format, params object[] args);
        void TraceInformation(Exception exception);
        void TraceWarning(string format, params object[] args);
        void TraceWarning(Exception exception, string format, params object[] args);
        void TraceWarning(Exception exception);
        void TraceError(string format, params object[] args);
        void TraceError(Exception exception, string format, params object[] args);
        void TraceError(Exception exception);
    }

    public static class GlobalLogManager
    {
        private static readonly object s_writeLock = new object();

        /// <summary>Level below which traces are dropped.</summary>
        public static LogLevel Level { get; set; }

        static GlobalLogManager()
        {
            LogLevel level;
            string text = Environment.GetEnvironmentVariable("LANTEDOR_LOG_LEVEL");
            Level = !string.IsNullOrEmpty(text) && Enum.TryParse(text, true, out level) ? level : LogLevel.Information;
        }

        public static ILogger GetClassLogger(Type type)
        {
            return new Logger(type == null ? "?" : type.FullName);
        }

        /// <summary>A logger named after the instance's class and tagged with the instance's hash code.</summary>
        public static ILogger CreateInstanceLogger(object instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }
            return new Logger(string.Format(CultureInfo.InvariantCulture, "{0}#{1}", instance.GetType().FullName, instance.GetHashCode()));
        }

        /// <summary>A logger named <paramref name="name"/>, tagged with the instance's class and hash code.</summary>
        public static ILogger CreateInstanceLogger(object instance, string name)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }
            return new Logger(string.Format(CultureInfo.InvariantCulture, "{0}#{1} {2}", instance.GetType().Name, instance.GetHashCode(), name));
        }

        internal static void Write(LogLevel level, string name, string text)
        {
            lock (s_writeLock)
            {
                Console.Error.WriteLine("{0:HH:mm:ss.fff} {1,-11} {2}: {3}", DateTime.Now, level, name, text);
            }
        }

        private sealed class Logger : ILogger
        {
            private readonly string m_name;

            public Logger(string name)
            {
                m_name = name;
            }

            public bool IsDebugEnabled
            {
                get { return Level <= LogLevel.Debug; }
            }

            public bool IsInformationEnabled
            {
                get { return Level <= LogLevel.Information; }
            }

            public void TraceDebug(string format, params object[] args) { Trace(LogLevel.Debug, null, format, args); }
            public void TraceDebug(Exception exception, string format, params object[] args) { Trace(LogLevel.Debug, exception, format, args); }
            public void TraceDebug(Exception exception) { Trace(LogLevel.Debug, exception, null, null); }
            public void TraceInformation(string format, params object[] args) { Trace(LogLevel.Information, null, format, args); }
            public void TraceInformation(Exception exception, string format, params object[] args) { Trace(LogLevel.Information, exception, format, args); }
            public void TraceInformation(Exception exception) { Trace(LogLevel.Information, exception, null, null); }
            public void TraceWarning(string format, params object[] args) { Trace(LogLevel.Warning, null, format, args); }
            public void TraceWarning(Exception exception, string format, params object[] args) { Trace(LogLevel.Warning, exception, format, args); }
            public void TraceWarning(Exception exception) { Trace(LogLevel.Warning, exception, null, null); }
            public void TraceError(string format, params object[] args) { Trace(LogLevel.Error, null, format, args); }
            public void TraceError(Exception exception, string format, params object[] args) { Trace(LogLevel.Error, exception, format, args); }
            public void TraceError(Exception exception) { Trace(LogLevel.Error, exception, null, null); }

            public void Dispose()
            {
            }

            private void Trace(LogLevel level, Exception exception, string format, object[] args)
            {
                if (level < Level)
                {
                    return;
                }
                string text = format ?? string.Empty;
                if (args != null && args.Length > 0)
                {
                    try
                    {
                        text = string.Format(CultureInfo.InvariantCulture, text, args);
                    }
                    catch (FormatException)
                    {
                        // A message that is not a format string is written with its arguments after it.
                        text = text + " " + string.Join(" ", args);
                    }
                }
                if (exception != null)
                {
                    text = text.Length == 0 ? exception.ToString() : text + Environment.NewLine + exception;
                }
                Write(level, m_name, text);
            }
        }
    }
}

namespace Lantedor.Diagnostics.Logging
{
    public static class StringFormatExtensions
    {
        /// <summary>string.Format with the invariant culture, called on the format: "state {0}".Format(state).</summary>
        public static string Format(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
