// Stand-in for android.content.res.Resources and android.os.LocaleList (Mono.Android binding): strings by resource
// id, the device configuration. The framework's strings (Android.Resource.String.*) are known here; app strings
// come from the app's Resources/values (see AppResources).
using System;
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

		public string GetString(int id)
		{
			if (Strings.TryGetValue(id, out var text))
				return text;
			text = AppResources.GetString(id);
			if (text != null)
				return text;
			throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
		}

		public Android.Util.DisplayMetrics DisplayMetrics => Android.Util.DisplayMetrics.Current;
		public Configuration Configuration => new Configuration();
		public float GetDimension(int id) => AppResources.GetDimension(id);
		public int GetDimensionPixelSize(int id) => (int)Math.Round(AppResources.GetDimension(id));
		public int GetDimensionPixelOffset(int id) => (int)AppResources.GetDimension(id);
		public Android.Graphics.Color GetColor(int id) => new Android.Graphics.Color(AppResources.GetColor(id));
		public Android.Graphics.Color GetColor(int id, Theme theme) => GetColor(id);
		public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.ResourceDrawable(id);
		public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => GetDrawable(id);
		/// <summary>
		/// The quantity is ignored, where Android picks the plural form matching it.
		/// </summary>
		public string GetQuantityString(int id, int quantity) => GetString(id);
		/// <summary>
		/// Always 0, where Android returns the resource's integer or throws NotFoundException for
		/// an unknown id.
		/// </summary>
		public int GetInteger(int id) => 0;
		public bool GetBoolean(int id) => false;
		public AssetManager Assets => AssetManager.Instance;

		/// <summary>A resource array's values; here a style's items.</summary>
		public TypedArray ObtainTypedArray(int id) => new TypedArray(AppResources.StyleItems(id));

		public class Theme : Java.Lang.Object
		{
			internal static readonly Theme Instance = new Theme();

			/// <summary>
			/// defStyleAttr and defStyleRes are ignored; Android falls back on them for unset
			/// attributes.
			/// </summary>
			public TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => new TypedArray(set, attrs);
		}

		public class NotFoundException : Java.Lang.RuntimeException
		{
			public NotFoundException(string message) : base(message) { }
		}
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
