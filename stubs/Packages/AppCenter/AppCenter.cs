// Stand-in for the Microsoft.AppCenter, .Analytics and .Crashes packages (analytics and crash reporting to
// the retired App Center service), not served here. No service is reached: started services are kept, and
// tracked events and errors are kept in memory (Analytics.TrackedEvents, Crashes.TrackedErrors) and written
// to the trace.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly List<Type> s_services = new List<Type>();

        public static string AppSecret { get; private set; }

        public static bool Configured => AppSecret != null;

        public static string UserId { get; private set; }

        public static LogLevel LogLevel { get; set; }

        public static void SetUserId(string userId) => UserId = userId;

        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            lock (s_services)
                s_services.AddRange(services.Where(s => !s_services.Contains(s)));
        }

        internal static bool IsStarted(Type service)
        {
            lock (s_services)
                return s_services.Contains(service);
        }
    }
}

namespace Microsoft.AppCenter
{
    public enum LogLevel { Verbose, Debug, Info, Warn, Error, Assert, None }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        private static readonly ConcurrentQueue<KeyValuePair<string, IDictionary<string, string>>> s_events =
            new ConcurrentQueue<KeyValuePair<string, IDictionary<string, string>>>();

        public static IReadOnlyCollection<KeyValuePair<string, IDictionary<string, string>>> TrackedEvents => s_events.ToArray();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.IsStarted(typeof(Analytics)))
                return;
            // Name and properties are kept as given; App Center itself caps event name length and
            // property count, which this stub does not.
            s_events.Enqueue(new KeyValuePair<string, IDictionary<string, string>>(name, properties));
            System.Diagnostics.Trace.WriteLine($"AppCenter Analytics: {name}");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public sealed class TrackedError
    {
        public TrackedError(Exception exception, IDictionary<string, string> properties)
        {
            Exception = exception;
            Properties = properties;
        }

        public Exception Exception { get; }
        public IDictionary<string, string> Properties { get; }
    }

    public static class Crashes
    {
        private static readonly ConcurrentQueue<TrackedError> s_errors = new ConcurrentQueue<TrackedError>();

        public static IReadOnlyCollection<TrackedError> TrackedErrors => s_errors.ToArray();

        private static bool s_enabled = true;

        public static Task<bool> IsEnabledAsync() => Task.FromResult(s_enabled && AppCenter.IsStarted(typeof(Crashes)));

        public static Task SetEnabledAsync(bool enabled)
        {
            // Kept in memory only here, whereas App Center persists this setting across launches.
            s_enabled = enabled;
            return Task.CompletedTask;
        }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (!s_enabled || !AppCenter.IsStarted(typeof(Crashes)))
                return;
            s_errors.Enqueue(new TrackedError(exception, properties));
            System.Diagnostics.Trace.WriteLine($"AppCenter Crashes: {exception}");
        }
    }
}
