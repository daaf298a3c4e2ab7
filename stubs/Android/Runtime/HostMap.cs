// Stand-in detail: the emulated device's name resolution for the app's HTTP calls. $ANDROID_HOST_MAP lists
// "host=URL" pairs separated by ';' (e.g. "locator.vendor.example=http://127.0.0.1:5080"); a request to a listed
// host goes to the URL's scheme, host and port instead (path and query kept). A changed setting is read again.
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("AndroidHost")]

namespace Android.Runtime
{
	internal static class HostMap
	{
		static string s_setting;
		static ConcurrentDictionary<string, Uri> s_map = Parse(null);

		/// <summary>The setting as it is now (read again when it changed, e.g. by a test).</summary>
		static ConcurrentDictionary<string, Uri> Map
		{
			get
			{
				var setting = Environment.GetEnvironmentVariable("ANDROID_HOST_MAP");
				if (setting != s_setting)
				{
					s_map = Parse(setting);
					s_setting = setting;
				}
				return s_map;
			}
		}

		static ConcurrentDictionary<string, Uri> Parse(string setting)
		{
			var map = new ConcurrentDictionary<string, Uri>(StringComparer.OrdinalIgnoreCase);
			foreach (var pair in (setting ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			{
				var equals = pair.IndexOf('=');
				if (equals > 0 && Uri.TryCreate(pair.Substring(equals + 1), UriKind.Absolute, out var target))
					map[pair.Substring(0, equals).Trim()] = target;
			}
			return map;
		}

		/// <summary>The address the request really goes to.</summary>
		public static Uri Apply(Uri uri)
		{
			if (uri == null || !Map.TryGetValue(uri.Host, out var target))
				return uri;
			return new UriBuilder(uri) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri;
		}
	}
}
