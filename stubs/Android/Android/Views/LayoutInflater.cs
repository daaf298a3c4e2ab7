// Stand-in for android.view.LayoutInflater and android.content.res.TypedArray (Mono.Android binding): builds the view
// tree of the app's Resources/layout/NAME.xml. An element name is a framework widget (LinearLayout, TextView...,
// looked up in Android.Widget / Android.Views / Android.Support.V4.Widget) or the full .NET name of a custom view,
// created through its (Context, IAttributeSet) constructor. <include layout="@layout/x"/> and <merge> are honoured.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	public class LayoutInflater : Java.Lang.Object
	{
		static readonly string[] s_prefixes = { "Android.Widget.", "Android.Views.", "Android.Support.V4.Widget.", "Android.Support.V4.View.", "Android.Webkit." };

		readonly Context m_context;

		LayoutInflater(Context context) { m_context = context; }

		public Context Context => m_context;

		public static LayoutInflater From(Context context) => new LayoutInflater(context);

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var xml = AppResources.LoadXml("layout", resource);
			if (xml == null)
				throw new Android.Content.Res.Resources.NotFoundException("Layout resource ID #0x" + resource.ToString("x") + " (" + (AppResources.GetName("Layout", resource) ?? "?") + ".xml)");
			var element = xml.Root;
			if (element.Name.LocalName == "merge")
			{
				// Only a null root is rejected here; Android also throws this exception when
				// attachToRoot is false, which this stub ignores and attaches the merged children
				// anyway.
				if (root == null)
					throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				AddChildren(root, element);
				return root;
			}
			var view = Build(element, root);
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		View Build(XElement element, ViewGroup parent)
		{
			if (element.Name.LocalName == "include")
			{
				var layout = AppResources.ResolveReference((string)element.Attribute("layout"));
				// Only the include's id is carried over; Android also applies the include tag's
				// layout_width, layout_height and visibility to the included view, which this stub
				// drops.
				var included = Inflate(layout, null, false);
				var id = AppResources.ResolveReference((string)element.Attribute(AttributeSet.AndroidXNs + "id"));
				if (id != 0)
					included.Id = id;
				return included;
			}
			var attrs = new AttributeSet(element);
			var view = CreateView(m_context, element.Name.LocalName == "view" ? (string)element.Attribute("class") : element.Name.LocalName, attrs);
			view.LayoutParameters = ReadLayoutParams(attrs, parent);
			if (view is Android.Widget.TextView textView)
			{
				var text = attrs.GetAttributeValue(AttributeSet.AndroidNs, "text");
				if (text != null)
					textView.Text = AppResources.ResolveText(text);
			}
			if (view is ViewGroup group)
				AddChildren(group, element);
			view.FinishInflate();
			return view;
		}

		void AddChildren(ViewGroup parent, XElement element)
		{
			foreach (var child in element.Elements())
			{
				// A requestFocus element is skipped with no effect, whereas Android gives focus to
				// the enclosing view.
				if (child.Name.LocalName == "requestFocus")
					continue;
				parent.AddView(Build(child, parent));
			}
		}

		/// <summary>The layout parameters of the parent's kind (as the parent's generateLayoutParams makes them).</summary>
		static ViewGroup.LayoutParams ReadLayoutParams(IAttributeSet attrs, ViewGroup parent)
		{
			int Size(string name)
			{
				var value = attrs.GetAttributeValue(AttributeSet.AndroidNs, name);
				if (value == "match_parent" || value == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
				if (value == null || value == "wrap_content") return ViewGroup.LayoutParams.WrapContent;
				var number = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
				float.TryParse(number, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var size);
				return value.EndsWith("px") ? (int)size : (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, size, DisplayMetrics.Current);
			}
			int width = Size("layout_width"), height = Size("layout_height");
			switch (parent)
			{
				case Android.Widget.FrameLayout _:
					return new Android.Widget.FrameLayout.LayoutParams(width, height);
				case Android.Widget.LinearLayout _:
					return new Android.Widget.LinearLayout.LayoutParams(width, height, attrs.GetAttributeFloatValue(AttributeSet.AndroidNs, "layout_weight", 0));
				case Android.Widget.GridLayout _:
					return new Android.Widget.GridLayout.LayoutParams(new ViewGroup.LayoutParams(width, height));
				default:
					return new Android.Widget.RelativeLayout.LayoutParams(width, height) { Weight = attrs.GetAttributeFloatValue(AttributeSet.AndroidNs, "layout_weight", 0) };
			}
		}

		/// <summary>Creates a view from its element name (framework widget or full type name of a custom view).</summary>
		internal static View CreateView(Context context, string name, IAttributeSet attrs)
		{
			var type = FindType(name);
			if (type == null || !typeof(View).IsAssignableFrom(type))
				throw new InflateException("Binary XML file: Error inflating class " + name);
			var withAttrs = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
			if (withAttrs != null)
				return (View)Invoke(() => withAttrs.Invoke(new object[] { context, attrs }), name);
			var plain = type.GetConstructor(new[] { typeof(Context) });
			if (plain == null)
				throw new InflateException("Binary XML file: Error inflating class " + name + " (no (Context, IAttributeSet) constructor)");
			return (View)Invoke(() => plain.Invoke(new object[] { context }), name);
		}

		static object Invoke(Func<object> create, string name)
		{
			try { return create(); }
			catch (System.Reflection.TargetInvocationException e) { throw new InflateException("Binary XML file: Error inflating class " + name + ": " + e.InnerException?.Message, e.InnerException); }
		}

		static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

		static Type FindType(string name)
		{
			lock (s_types)
			{
				if (s_types.TryGetValue(name, out var cached))
					return cached;
				var candidates = name.Contains('.') ? new[] { name } : s_prefixes.Select(p => p + name).ToArray();
				Type found = null;
				foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					foreach (var candidate in candidates)
					{
						found = assembly.GetType(candidate, false, true);
						if (found != null)
							break;
					}
					if (found != null)
						break;
				}
				return s_types[name] = found;
			}
		}
	}

	public class InflateException : Java.Lang.RuntimeException
	{
		public InflateException(string message) : base(message) { }
		public InflateException(string message, Exception cause) : base(message, cause) { }
	}
}

namespace Android.Content.Res
{
	/// <summary>The values of a styleable's attributes on one layout element (index i is attribute styleable[i]).</summary>
	public class TypedArray : Java.Lang.Object
	{
		readonly IAttributeSet m_attrs;
		readonly string[] m_names;

		readonly IList<string> m_values;

		internal TypedArray(IAttributeSet attrs, int[] styleable)
		{
			m_attrs = attrs;
			m_names = styleable.Select(id => AppResources.GetName("Attribute", id)).ToArray();
		}

		/// <summary>The values of a resource array (here: a style's items).</summary>
		internal TypedArray(IList<string> values) { m_values = values; }

		string Raw(int index) => m_values != null ? (index >= 0 && index < m_values.Count ? m_values[index] : null)
			: m_attrs == null || index < 0 || index >= m_names.Length || m_names[index] == null ? null : m_attrs.GetAttributeValue(AttributeSet.AppNs, m_names[index]);

		public int Length() => m_values?.Count ?? m_names.Length;

		public bool GetValue(int index, TypedValue outValue)
		{
			var raw = Raw(index);
			outValue.Set(raw);
			return raw != null;
		}
		public bool HasValue(int index) => Raw(index) != null;
		public string GetString(int index) => AppResources.ResolveText(Raw(index));
		public int GetResourceId(int index, int defValue) { var id = AppResources.ResolveReference(Raw(index)); return id == 0 ? defValue : id; }
		public int GetInt(int index, int defValue) => int.TryParse(Raw(index), out var v) ? v : defValue;
		public int GetInteger(int index, int defValue) => GetInt(index, defValue);
		public bool GetBoolean(int index, bool defValue) => bool.TryParse(Raw(index), out var v) ? v : defValue;
		public float GetFloat(int index, float defValue) => float.TryParse(Raw(index), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : defValue;

		public float GetDimension(int index, float defValue)
		{
			var raw = Raw(index);
			if (raw == null) return defValue;
			return AppResources.ParseDimension(raw) ?? defValue;
		}

		public int GetDimensionPixelSize(int index, int defValue) => (int)GetDimension(index, defValue);

		public int GetColor(int index, int defValue)
		{
			var raw = Raw(index);
			if (raw == null) return defValue;
			return raw.StartsWith("@color/") ? AppResources.GetColor(AppResources.ResolveReference(raw)) : Android.Graphics.Color.ParseColor(raw).ToArgb();
		}

		public void Recycle() { }
	}
}
