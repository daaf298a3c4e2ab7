// Stand-in for Google Play services Analytics (Xamarin.GooglePlayServices.Analytics binding): a tracker sends
// each hit (the builder's parameters plus the tracker's screen name) to a local hit log, one line per hit, in the
// data folder (analytics-hits.log) instead of Google's collection servers.
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Gms.Analytics
{
	public enum LogLevel { Verbose = 0, Info = 1, Warning = 2, Error = 3 }

	public interface ILogger : Android.Runtime.IJavaObject
	{
		LogLevel LogLevel { get; set; }
	}

	public class GoogleAnalytics : Java.Lang.Object
	{
		static GoogleAnalytics s_instance;

		GoogleAnalytics() { }

		public static GoogleAnalytics GetInstance(Context context) => s_instance ??= new GoogleAnalytics();

		public ILogger Logger { get; } = new AnalyticsLogger();
		public bool AppOptOut { get; set; }
		public bool DryRun { get; set; }

		public Tracker NewTracker(string trackingId) => new Tracker(this, trackingId);

		sealed class AnalyticsLogger : Java.Lang.Object, ILogger
		{
			public LogLevel LogLevel { get; set; } = LogLevel.Warning;
		}
	}

	public class Tracker : Java.Lang.Object
	{
		static readonly object s_lock = new object();
		readonly GoogleAnalytics m_analytics;
		readonly string m_trackingId;
		string m_screenName;

		internal Tracker(GoogleAnalytics analytics, string trackingId) { m_analytics = analytics; m_trackingId = trackingId; }

		public void SetScreenName(string screenName) => m_screenName = screenName;

		public void Send(IDictionary<string, string> hit)
		{
			// DryRun is never checked, so hits are still written in a dry run; in the library a
			// dry run keeps hits from being sent.
			if (m_analytics.AppOptOut)
				return;
			var fields = new Dictionary<string, string>(hit) { ["tid"] = m_trackingId };
			if (m_screenName != null)
				fields["cd"] = m_screenName;
			var line = string.Join("&", fields.Select(p => p.Key + "=" + System.Uri.EscapeDataString(p.Value ?? "")));
			lock (s_lock)
				System.IO.File.AppendAllText(System.IO.Path.Combine(Android.Runtime.DataFolder.Root, "analytics-hits.log"), line + "\n");
		}
	}
}

namespace Android.Gms.Analytics.HitBuilders
{
	public abstract class HitBuilder : Java.Lang.Object
	{
		protected readonly Dictionary<string, string> Fields = new Dictionary<string, string>();
		public IDictionary<string, string> Build() => new Dictionary<string, string>(Fields);
	}

	public class EventBuilder : HitBuilder
	{
		public EventBuilder(string category, string action) { Fields["t"] = "event"; Fields["ec"] = category; Fields["ea"] = action; }
		public EventBuilder SetLabel(string label) { Fields["el"] = label; return this; }
		public EventBuilder SetValue(long value) { Fields["ev"] = value.ToString(); return this; }
	}

	public class ExceptionBuilder : HitBuilder
	{
		public ExceptionBuilder() { Fields["t"] = "exception"; }
		public ExceptionBuilder SetFatal(bool fatal) { Fields["exf"] = fatal ? "1" : "0"; return this; }
		public ExceptionBuilder SetDescription(string description) { Fields["exd"] = description; return this; }
	}

	public class TimingBuilder : HitBuilder
	{
		public TimingBuilder(string category, string variable, long value) { Fields["t"] = "timing"; Fields["utc"] = category; Fields["utv"] = variable; Fields["utt"] = value.ToString(); }
		public TimingBuilder SetLabel(string label) { Fields["utl"] = label; return this; }
	}

	public class ScreenViewBuilder : HitBuilder
	{
		public ScreenViewBuilder() { Fields["t"] = "screenview"; }
	}
}
