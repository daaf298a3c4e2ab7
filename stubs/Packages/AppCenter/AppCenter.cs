// Stand-in for the Microsoft.AppCenter and Microsoft.AppCenter.Crashes packages (crash reporting to
// the retired App Center service), not served here. No service is reached: started services are
// kept, and tracked errors are kept in memory (Crashes.TrackedErrors) and written to the trace.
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

        public static Task<bool> IsEnabledAsync() => Task.FromResult(AppCenter.IsStarted(typeof(Crashes)));

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            if (!AppCenter.IsStarted(typeof(Crashes)))
                return;
            s_errors.Enqueue(new TrackedError(exception, properties));
            System.Diagnostics.Trace.WriteLine($"AppCenter Crashes: {exception}");
        }
    }
}
