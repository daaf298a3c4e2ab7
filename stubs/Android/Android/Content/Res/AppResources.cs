// Stand-in for the Android resource system (aapt + android.content.res, Mono.Android binding): the app's resources
// are Xamarin's Resources/ folder copied next to the app assembly (layout/*.xml, menu/*.xml, values/strings.xml,
// values/dimens.xml, values/colors.xml) and Assets/ for the AssetManager. Ids come from the app's generated-style
// Resource class (the assembly marked [ResourceDesigner(IsApplication = true)]): Resource.Layout.NAME is the id of
// layout/NAME.xml, "@+id/NAME" / "@id/NAME" is Resource.Id.NAME, "@string/NAME" is Resource.String.NAME.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
	internal static class AppResources
	{
		static readonly object s_lock = new object();
		static Type s_resourceClass;
		static Dictionary<string, Dictionary<int, string>> s_names;
		static Dictionary<string, string> s_strings, s_dimens, s_colors;

		/// <summary>Forgets the app's resources (the host starts another app).</summary>
		public static void Reset()
		{
			lock (s_lock)
			{
				s_resourceClass = null;
				s_names = null;
				s_strings = s_dimens = s_colors = null;
			}
		}

		/// <summary>The app's assembly (set by the host that loaded it).</summary>
		public static Assembly AppAssembly { get; set; }

		/// <summary>The app's Resource class (the app assembly's class named Resource that holds resource tables), or null
		/// while no app assembly is loaded.</summary>
		public static Type ResourceClass
		{
			get
			{
				if (s_resourceClass != null)
					return s_resourceClass;
				if (AppAssembly != null)
					return s_resourceClass = AppAssembly.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.DeclaringType == null && t.GetNestedTypes().Any(n => n.Name == "Layout" || n.Name == "Id" || n.Name == "String"));
				foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					ResourceDesignerAttribute attribute;
					try { attribute = assembly.GetCustomAttributes<ResourceDesignerAttribute>().FirstOrDefault(a => a.IsApplication); }
					catch (Exception) { continue; }
					if (attribute != null)
						return s_resourceClass = assembly.GetType(attribute.FullName);
				}
				return null;
			}
		}

		/// <summary>The folder holding the app's Resources/ and Assets/ (next to the app assembly).</summary>
		public static string Root
		{
			get
			{
				var env = Environment.GetEnvironmentVariable("ANDROID_APP_DIR");
				if (!string.IsNullOrEmpty(env))
					return env;
				var location = ResourceClass?.Assembly.Location;
				return string.IsNullOrEmpty(location) ? AppContext.BaseDirectory : Path.GetDirectoryName(location);
			}
		}

		static Dictionary<int, string> Names(string kind)
		{
			lock (s_lock)
			{
				s_names ??= new Dictionary<string, Dictionary<int, string>>();
				if (s_names.TryGetValue(kind, out var names))
					return names;
				names = new Dictionary<int, string>();
				var nested = ResourceClass?.GetNestedTypes().FirstOrDefault(t => t.Name == kind);
				if (nested != null)
				{
					System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(nested.TypeHandle);
					foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
						names[(int)field.GetValue(null)] = field.Name;
				}
				s_names[kind] = names;
				return names;
			}
		}

		public static string GetName(string kind, int id) => Names(kind).TryGetValue(id, out var name) ? name : null;

		public static int GetId(string kind, string name)
		{
			foreach (var pair in Names(kind))
				if (pair.Value == name)
					return pair.Key;
			return 0;
		}

		/// <summary>"@+id/x", "@id/x", "@string/x", "@layout/x"... to the id; anything else to 0.</summary>
		public static int ResolveReference(string reference)
		{
			if (string.IsNullOrEmpty(reference) || reference[0] != '@')
				return 0;
			var slash = reference.IndexOf('/');
			if (slash < 0)
				return 0;
			var kind = reference.Substring(1, slash - 1).TrimStart('+');
			if (kind.StartsWith("android:"))
				return FrameworkId(kind.Substring(8), reference.Substring(slash + 1));
			var name = reference.Substring(slash + 1).Replace('.', '_');
			var className = char.ToUpperInvariant(kind[0]) + kind.Substring(1);
			if (className == "Anim") className = "Animation";
			if (className == "Dimen") className = "Dimension";
			if (className == "Bool") className = "Boolean";
			if (className == "Attr") className = "Attribute";
			return GetId(className, name);
		}

		/// <summary>"@android:id/list" and the like: the framework's id (Android.Resource.Id.List), 0 when unknown.</summary>
		static int FrameworkId(string kind, string name)
		{
			var className = char.ToUpperInvariant(kind[0]) + kind.Substring(1);
			var fieldName = string.Concat(name.Split('_').Select(w => w.Length == 0 ? w : char.ToUpperInvariant(w[0]) + w.Substring(1)));
			var field = typeof(Android.Resource).GetNestedType(className)?.GetField(fieldName);
			return field == null ? 0 : (int)field.GetValue(null);
		}

		/// <summary>A text attribute: "@string/x" gives the string, anything else is the literal.</summary>
		public static string ResolveText(string value)
		{
			if (value != null && value.StartsWith("@string/"))
				return GetString(value.Substring(8));
			return value;
		}

		public static XDocument LoadXml(string folder, int id)
		{
			var name = GetName(folder == "layout" ? "Layout" : folder == "menu" ? "Menu" : folder, id);
			if (name == null)
				return null;
			// Only layout/ or menu/ itself is read, so qualified folders such as layout-land are
			// never chosen, as Android would.
			var path = Path.Combine(Root, "Resources", folder, name + ".xml");
			return File.Exists(path) ? XDocument.Load(path) : null;
		}

		static Dictionary<string, string> Values(ref Dictionary<string, string> cache, string element)
		{
			lock (s_lock)
			{
				if (cache != null)
					return cache;
				var values = new Dictionary<string, string>();
				// Only values/ is read, while Android would also pick qualified folders such as
				// values-fr by configuration.
				var folder = Path.Combine(Root, "Resources", "values");
				if (Directory.Exists(folder))
					foreach (var file in Directory.GetFiles(folder, "*.xml"))
						foreach (var e in XDocument.Load(file).Root.Elements(element))
							values[(string)e.Attribute("name")] = Unescape(e.Value);
				return cache = values;
			}
		}

		static string Unescape(string text) => text.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");

		public static string GetString(string name) => Values(ref s_strings, "string").TryGetValue(name, out var text) ? text : null;

		public static string GetString(int id)
		{
			var name = GetName("String", id);
			return name == null ? null : GetString(name);
		}

		/// <summary>A dimension in pixels ("12dp", "14sp", "3px", "@dimen/x").</summary>
		public static float GetDimension(int id)
		{
			var name = GetName("Dimension", id);
			if (name == null || !Values(ref s_dimens, "dimen").TryGetValue(name, out var text) || !(ParseDimension(text) is float value))
				throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
			return value;
		}

		/// <summary>A dimension text in pixels, or null when the text is no dimension.</summary>
		public static float? ParseDimension(string text)
		{
			text = text?.Trim();
			if (string.IsNullOrEmpty(text))
				return null;
			if (text.StartsWith("@dimen/"))
				return GetDimension(ResolveReference(text));
			var number = new string(text.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
			if (number.Length == 0 || !float.TryParse(number, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value))
				return null;
			var metrics = DisplayMetrics.Current;
			switch (text.Substring(number.Length))
			{
				case "dp": case "dip": return TypedValue.ApplyDimension(ComplexUnitType.Dip, value, metrics);
				case "sp": return TypedValue.ApplyDimension(ComplexUnitType.Sp, value, metrics);
				case "pt": return TypedValue.ApplyDimension(ComplexUnitType.Pt, value, metrics);
				case "in": return TypedValue.ApplyDimension(ComplexUnitType.In, value, metrics);
				case "mm": return TypedValue.ApplyDimension(ComplexUnitType.Mm, value, metrics);
				case "px": return value;
				default: return null;
			}
		}

		/// <summary>The item values of a style of values/*.xml (Resource.Style.A_B is the style "A.B").</summary>
		public static List<string> StyleItems(int id)
		{
			var name = GetName("Style", id);
			var folder = Path.Combine(Root, "Resources", "values");
			if (name == null || !Directory.Exists(folder))
				return new List<string>();
			// Items of a parent style are not merged in, unlike Android's style inheritance.
			return Directory.GetFiles(folder, "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements("style"))
				.Where(e => ((string)e.Attribute("name"))?.Replace('.', '_') == name)
				.SelectMany(e => e.Elements("item")).Select(e => e.Value.Trim()).ToList();
		}

		/// <summary>A colour "#RRGGBB" or "#AARRGGBB" as ARGB.</summary>
		public static int GetColor(int id)
		{
			var name = GetName("Color", id);
			if (name == null || !Values(ref s_colors, "color").TryGetValue(name, out var text))
				throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
			return Android.Graphics.Color.ParseColor(text.Trim()).ToArgb();
		}
	}

	public sealed class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager Instance = new AssetManager();

		public Stream Open(string fileName) => File.OpenRead(Path.Combine(AppResources.Root, "Assets", fileName));

		public string[] List(string path)
		{
			var folder = Path.Combine(AppResources.Root, "Assets", path ?? "");
			return Directory.Exists(folder) ? Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).ToArray() : Array.Empty<string>();
		}
	}

	public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2, Square = 3 }

	public class Configuration : Java.Lang.Object
	{
		public Orientation Orientation { get; set; } = Android.Views.Display.ScreenWidth > Android.Views.Display.ScreenHeight ? Orientation.Landscape : Orientation.Portrait;
		public int ScreenWidthDp => (int)(Android.Views.Display.ScreenWidth / (Android.Views.Display.Dpi / 160f));
		public int ScreenHeightDp => (int)(Android.Views.Display.ScreenHeight / (Android.Views.Display.Dpi / 160f));
		public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;

		/// <summary>The device's locales: the process's UI culture.</summary>
		public Android.OS.LocaleList Locales => new Android.OS.LocaleList(new Java.Util.Locale(System.Globalization.CultureInfo.CurrentUICulture));
	}
}

namespace Android.Util
{
	public interface IAttributeSet : IJavaObject
	{
		int AttributeCount { get; }
		string GetAttributeName(int index);
		string GetAttributeValue(int index);
		string GetAttributeValue(string namespaceUri, string attribute);
		int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue);
		int GetAttributeIntValue(string namespaceUri, string attribute, int defaultValue);
		bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue);
		float GetAttributeFloatValue(string namespaceUri, string attribute, float defaultValue);
	}

	/// <summary>The attributes of one element of a layout XML.</summary>
	public sealed class AttributeSet : Java.Lang.Object, IAttributeSet
	{
		public const string AndroidNs = "http://schemas.android.com/apk/res/android";
		public const string AppNs = "http://schemas.android.com/apk/res-auto";
		internal static readonly XNamespace AndroidXNs = AndroidNs;
		internal static readonly XNamespace AppXNs = AppNs;

		readonly List<XAttribute> m_attributes;

		internal AttributeSet(XElement element) { m_attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList(); }

		XAttribute Find(string ns, string name) => m_attributes.FirstOrDefault(a => a.Name.LocalName == name && (ns == null || a.Name.NamespaceName == ns || a.Name.NamespaceName.StartsWith("http://schemas.android.com/apk/res/") && ns != AndroidNs && a.Name.NamespaceName != AndroidNs));

		public int AttributeCount => m_attributes.Count;
		public string GetAttributeName(int index) => m_attributes[index].Name.LocalName;
		public string GetAttributeValue(int index) => m_attributes[index].Value;
		public string GetAttributeValue(string namespaceUri, string attribute) => Find(namespaceUri, attribute)?.Value;

		public int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue)
		{
			var id = Android.Content.Res.AppResources.ResolveReference(GetAttributeValue(namespaceUri, attribute));
			return id == 0 ? defaultValue : id;
		}

		public int GetAttributeIntValue(string namespaceUri, string attribute, int defaultValue)
			=> int.TryParse(GetAttributeValue(namespaceUri, attribute), out var value) ? value : defaultValue;

		public bool GetAttributeBooleanValue(string namespaceUri, string attribute, bool defaultValue)
			=> bool.TryParse(GetAttributeValue(namespaceUri, attribute), out var value) ? value : defaultValue;

		public float GetAttributeFloatValue(string namespaceUri, string attribute, float defaultValue)
			=> float.TryParse(GetAttributeValue(namespaceUri, attribute), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
	}
}
