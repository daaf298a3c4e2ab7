// Stand-in for android.content.res.Resources / Configuration, android.os.LocaleList and java.util.Locale
// (Mono.Android binding): strings by resource id, the device configuration. The framework's strings
// (Android.Resource.String.*) are known here; app strings are added to the table by the app's host.
using System.Collections.Concurrent;

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Instance = new Resources();

		internal static readonly ConcurrentDictionary<int, string> Strings = new ConcurrentDictionary<int, string>
		{
			[Android.Resource.String.Cancel] = "Cancel",
		};

		/// <summary>The device configuration: its locale is the process's UI culture.</summary>
		public Configuration Configuration => new Configuration(new Android.OS.LocaleList(new Java.Util.Locale(System.Globalization.CultureInfo.CurrentUICulture)));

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

namespace Android.Content.Res
{
	public class Configuration : Java.Lang.Object
	{
		internal Configuration(Android.OS.LocaleList locales) { Locales = locales; }

		public Android.OS.LocaleList Locales { get; }
	}
}

namespace Android.OS
{
	public sealed class LocaleList : Java.Lang.Object
	{
		readonly Java.Util.Locale[] m_locales;

		internal LocaleList(params Java.Util.Locale[] locales) { m_locales = locales; }

		/// <summary>The locale at the index (0 is the preferred one), or null past the end.</summary>
		public Java.Util.Locale Get(int index) => index >= 0 && index < m_locales.Length ? m_locales[index] : null;
	}
}

namespace Java.Util
{
	public sealed class Locale : Java.Lang.Object
	{
		readonly System.Globalization.CultureInfo m_culture;

		internal Locale(System.Globalization.CultureInfo culture) { m_culture = culture; }

		/// <summary>As Java writes it: language, then "_" and the country when there is one (e.g. "en_US").</summary>
		public override string ToString()
		{
			var parts = m_culture.Name.Split('-');
			var country = parts.Length > 1 ? parts[parts.Length - 1] : null;
			return country != null && country.Length == 2 ? parts[0] + "_" + country : parts[0];
		}
	}
}
