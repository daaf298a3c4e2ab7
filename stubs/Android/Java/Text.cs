// Stand-in for java.util Calendar/TimeZone/Locale, java.text DateFormat/SimpleDateFormat, android.text.format
// DateFormat and android.text helpers (Mono.Android binding), on .NET's TimeZoneInfo/CultureInfo. SimpleDateFormat
// turns the Java pattern letters it is given into the .NET ones.
using System;
using System.Globalization;
using System.Text;

namespace Java.Util
{
	public class Locale : Java.Lang.Object
	{
		readonly CultureInfo m_culture;
		internal Locale(CultureInfo culture) { m_culture = culture; }
		public static Locale Default => new Locale(CultureInfo.CurrentCulture);
		public static Locale Us => new Locale(CultureInfo.GetCultureInfo("en-US"));
		public string Language => m_culture.TwoLetterISOLanguageName;
		public string Country => m_culture.Name.Contains('-') ? m_culture.Name.Substring(m_culture.Name.IndexOf('-') + 1) : string.Empty;
		internal CultureInfo Culture => m_culture;
		/// <summary>As Java writes it: language, then "_" and the country when there is one (e.g. "en_US").</summary>
		public override string ToString()
		{
			var parts = m_culture.Name.Split('-');
			var country = parts.Length > 1 ? parts[parts.Length - 1] : null;
			return country != null && country.Length == 2 ? parts[0] + "_" + country : parts[0];
		}
	}

	public class TimeZone : Java.Lang.Object
	{
		internal TimeZone(TimeZoneInfo info) { Info = info; }
		internal TimeZoneInfo Info { get; }
		public static TimeZone Default => new TimeZone(TimeZoneInfo.Local);
		public static TimeZone GetTimeZone(string id) { try { return new TimeZone(TimeZoneInfo.FindSystemTimeZoneById(id)); } catch (TimeZoneNotFoundException) { return new TimeZone(TimeZoneInfo.Utc); } }
		public string ID => Info.Id;
		public string DisplayName => Info.DisplayName;
		public int RawOffset => (int)Info.BaseUtcOffset.TotalMilliseconds;
		public int GetOffset(long date) => (int)Info.GetUtcOffset(DateTimeOffset.FromUnixTimeMilliseconds(date)).TotalMilliseconds;
	}

	public enum CalendarField { Year = 1, Month = 2, DayOfMonth = 5, HourOfDay = 11, Hour = 10, Minute = 12, Second = 13, Millisecond = 14, DayOfWeek = 7, AmPm = 9 }

	public class Calendar : Java.Lang.Object
	{
		public const int Year = 1, Month = 2, Date = 5, DayOfMonth = 5, DayOfWeek = 7, AmPm = 9, Hour = 10, HourOfDay = 11, Minute = 12, Second = 13, Millisecond = 14;

		DateTimeOffset m_value;
		readonly TimeZoneInfo m_zone;

		Calendar(TimeZoneInfo zone) { m_zone = zone; m_value = TimeZoneInfo.ConvertTime(DateTimeOffset.Now, zone); }

		public static Calendar Instance => new Calendar(TimeZoneInfo.Local);
		public static Calendar GetInstance(TimeZone zone) => new Calendar(zone.Info);
		/// <summary>
		/// The locale is ignored here; Java keeps it for rules such as the first day of the week.
		/// </summary>
		public static Calendar GetInstance(Locale locale) => new Calendar(TimeZoneInfo.Local);

		public Java.Util.Date Time
		{
			get => new Java.Util.Date(m_value.ToUnixTimeMilliseconds());
			set => m_value = TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeMilliseconds(value.Time), m_zone);
		}

		public long TimeInMillis
		{
			get => m_value.ToUnixTimeMilliseconds();
			set => m_value = TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeMilliseconds(value), m_zone);
		}

		public TimeZone TimeZone => new TimeZone(m_zone);

		public int Get(int field)
		{
			var v = m_value;
			switch (field)
			{
				case Year: return v.Year;
				case Month: return v.Month - 1;
				case Date: return v.Day;
				case DayOfWeek: return (int)v.DayOfWeek + 1;
				case AmPm: return v.Hour < 12 ? 0 : 1;
				case Hour: return v.Hour % 12;
				case HourOfDay: return v.Hour;
				case Minute: return v.Minute;
				case Second: return v.Second;
				case Millisecond: return v.Millisecond;
				default: throw new Java.Lang.IllegalArgumentException("field " + field);
			}
		}

		public void Set(int year, int month, int date) => Set(year, month, date, m_value.Hour, m_value.Minute, m_value.Second);

		/// <summary>
		/// Milliseconds come out zero here; Java's set leaves the MILLISECOND field as it was.
		/// </summary>
		public void Set(int year, int month, int date, int hourOfDay, int minute, int second)
		{
			var local = new DateTime(year, 1, 1).AddMonths(month).AddDays(date - 1).AddHours(hourOfDay).AddMinutes(minute).AddSeconds(second);
			m_value = new DateTimeOffset(local, m_zone.GetUtcOffset(local));
		}

		/// <summary>
		/// A field not listed, DayOfWeek among them, is silently ignored here; Java adds days for
		/// DAY_OF_WEEK.
		/// </summary>
		public void Add(int field, int amount)
		{
			switch (field)
			{
				case Year: m_value = m_value.AddYears(amount); break;
				case Month: m_value = m_value.AddMonths(amount); break;
				case Date: m_value = m_value.AddDays(amount); break;
				case Hour: case HourOfDay: m_value = m_value.AddHours(amount); break;
				case Minute: m_value = m_value.AddMinutes(amount); break;
				case Second: m_value = m_value.AddSeconds(amount); break;
				case Millisecond: m_value = m_value.AddMilliseconds(amount); break;
			}
		}
	}
}

namespace Java.Text
{
	public abstract class DateFormat : Java.Lang.Object
	{
		public const int Short = 3, Medium = 2, Long = 1, Full = 0;

		public abstract string Format(Java.Util.Date date);

		public static DateFormat GetDateInstance(int style) => new SimpleDateFormat(style == Short ? "M/d/yy" : "MMM d, yyyy");
		public static DateFormat GetTimeInstance(int style) => new SimpleDateFormat(style == Short ? "h:mm a" : "h:mm:ss a");
		/// <summary>
		/// Both styles and the locale are ignored here; Java picks the pattern from them.
		/// </summary>
		public static DateFormat GetDateTimeInstance(int dateStyle, int timeStyle) => new SimpleDateFormat("M/d/yy h:mm a");

		public Java.Util.TimeZone TimeZone { get; set; } = Java.Util.TimeZone.Default;
	}

	public class SimpleDateFormat : DateFormat
	{
		readonly string m_pattern;
		readonly CultureInfo m_culture;

		public SimpleDateFormat(string pattern) : this(pattern, Java.Util.Locale.Default) { }
		public SimpleDateFormat(string pattern, Java.Util.Locale locale) { m_pattern = pattern; m_culture = locale.Culture; }

		public string ToPattern() => m_pattern;

		public override string Format(Java.Util.Date date)
		{
			var value = TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeMilliseconds(date.Time), TimeZone.Info);
			return value.ToString(ToDotNetPattern(m_pattern), m_culture);
		}

		/// <summary>Java pattern letters to .NET custom format (quoted text kept).</summary>
		internal static string ToDotNetPattern(string pattern)
		{
			var result = new StringBuilder();
			for (int i = 0; i < pattern.Length; i++)
			{
				char c = pattern[i];
				int run = 1;
				while (i + run < pattern.Length && pattern[i + run] == c && char.IsLetter(c)) run++;
				string token = new string(c, run);
				switch (c)
				{
					case 'y': result.Append(run == 2 ? "yy" : "yyyy"); break;
					case 'M': case 'd': case 'h': case 'H': case 'm': case 's': result.Append(token); break;
					case 'S': result.Append(new string('f', System.Math.Min(run, 7))); break;
					case 'a': result.Append("tt"); break;
					case 'E': result.Append(run >= 4 ? "dddd" : "ddd"); break;
					// Both give the .NET offset with a colon ("-08:00"); Java writes z as a zone
					// name and Z as "-0800".
					case 'z': case 'Z': result.Append("zzz"); break;
					case '\'':
						int end = pattern.IndexOf('\'', i + 1);
						if (end < 0) end = pattern.Length;
						result.Append('"').Append(pattern, i + 1, end - i - 1).Append('"');
						run = end - i + 1;
						break;
					default:
						if (char.IsLetter(c)) result.Append(token);
						else result.Append('\\').Append(c);
						break;
				}
				i += run - 1;
			}
			return result.ToString();
		}
	}
}

namespace Android.Text.Format
{
	public static class DateFormat
	{
		/// <summary>The emulated device uses the 24-hour clock when the culture's short time pattern does.</summary>
		public static bool Is24HourFormat(Android.Content.Context context) => CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains('H');

		public static Java.Text.DateFormat GetDateFormat(Android.Content.Context context) => new Java.Text.SimpleDateFormat(ToJava(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern));
		public static Java.Text.DateFormat GetTimeFormat(Android.Content.Context context) => new Java.Text.SimpleDateFormat(Is24HourFormat(context) ? "HH:mm" : "h:mm a");

		static string ToJava(string dotNetPattern) => dotNetPattern.Replace("tt", "a");
	}
}

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		Null = 0,
		ClassText = 1,
		ClassNumber = 2,
		ClassPhone = 3,
		ClassDatetime = 4,
		NumberFlagSigned = 4096,
		NumberFlagDecimal = 8192,
		TextVariationUri = 16,
		TextVariationEmailAddress = 32,
		TextVariationPassword = 128,
		TextVariationVisiblePassword = 144,
		TextFlagNoSuggestions = 524288,
	}

	public interface IEditable : Java.Lang.ICharSequence
	{
		int Length();
	}

	public class Editable : Java.Lang.Object, IEditable
	{
		readonly string m_text;
		internal Editable(string text) { m_text = text; }
		public int Length() => m_text.Length;
		public override string ToString() => m_text;
	}

	public static class TextUtils
	{
		public static bool IsEmpty(string text) => string.IsNullOrEmpty(text);
		public enum TruncateAt { Start = 0, Middle = 1, End = 2, Marquee = 3 }
	}

	public class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
		public IEditable Editable { get; }
	}
}

namespace Android.Text.Method
{
	public interface ITransformationMethod : Android.Runtime.IJavaObject { }

	public partial class PasswordTransformationMethod : ITransformationMethod
	{
		public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
	}

	public class HideReturnsTransformationMethod : Java.Lang.Object, ITransformationMethod
	{
		public static HideReturnsTransformationMethod Instance { get; } = new HideReturnsTransformationMethod();
	}
}

namespace Android.Opengl
{
	/// <summary>Namespace marker (no OpenGL here).</summary>
	internal static class NamespaceMarker { }
}
