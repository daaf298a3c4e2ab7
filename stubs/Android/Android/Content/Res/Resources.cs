// Stand-in for android.content.res.Resources (Mono.Android binding): strings by resource id. The framework's
// strings (Android.Resource.String.*) are known here; app strings are added to the table by the app's host.
using System.Collections.Concurrent;

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Instance = new Resources();

		internal static readonly ConcurrentDictionary<int, string> Strings = new ConcurrentDictionary<int, string>
		{
			[Android.Resource.String.Cancel] = "Cancel",
			[Android.Resource.String.Ok] = "OK",
		};

		public string GetString(int id)
		{
			if (Strings.TryGetValue(id, out var text))
				return text;
			throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
		}

		public class NotFoundException : Java.Lang.RuntimeException
		{
			public NotFoundException(string message) : base(message) { }
		}
	}
}
