// Stand-in for android.view input (Mono.Android binding): MotionEvent with pointers, GestureDetector (tap, long
// press, scroll, fling, double tap worked out from the events fed to it), ScaleGestureDetector (two-finger span),
// menus (IMenu/IMenuItem/MenuInflater holding items in memory), the window manager and display metrics.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	[Flags]
	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3,
		Outside = 4,
		PointerDown = 5,
		PointerUp = 6,
		Pointer2Down = 261,
		Pointer2Up = 262,
		Mask = 255,
		PointerIndexMask = 65280,
		PointerIndexShift = 8,
	}

	/// <summary>A touch: the action and the positions of its pointers (x, y relative to the view it is given to; the
	/// raw position is the first pointer's on the screen).</summary>
	public sealed class MotionEvent : Java.Lang.Object
	{
		readonly float[] m_x;
		readonly float[] m_y;

		MotionEvent(long downTime, long eventTime, MotionEventActions action, float[] x, float[] y)
		{
			DownTime = downTime;
			EventTime = eventTime;
			Action = action;
			m_x = x;
			m_y = y;
			RawX = x[0];
			RawY = y[0];
		}

		/// <summary>The view under the finger (set by the host, which has no real layout to hit-test): view groups hand
		/// the touch down the way to it.</summary>
		internal View Target;

		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
			=> new MotionEvent(downTime, eventTime, action, new[] { x }, new[] { y });

		/// <summary>A multi-touch event (stand-in helper for the host): pointer positions in order.</summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float[] x, float[] y)
			=> new MotionEvent(downTime, eventTime, action, (float[])x.Clone(), (float[])y.Clone());

		public static MotionEvent Obtain(MotionEvent other) => new MotionEvent(other.DownTime, other.EventTime, other.Action, (float[])other.m_x.Clone(), (float[])other.m_y.Clone()) { RawX = other.RawX, RawY = other.RawY, Target = other.Target };

		public long DownTime { get; }
		public long EventTime { get; }
		public MotionEventActions Action { get; private set; }
		public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
		public int ActionIndex => ((int)Action & (int)MotionEventActions.PointerIndexMask) >> (int)MotionEventActions.PointerIndexShift;
		public int PointerCount => m_x.Length;

		public float RawX { get; private set; }
		public float RawY { get; private set; }

		/// <summary>No batched history: each event carries one sample.</summary>
		public int HistorySize => 0;
		/// <summary>
		/// pos is ignored and the current first-pointer position comes back; Android throws for a
		/// pos at or past HistorySize.
		/// </summary>
		public float GetHistoricalX(int pos) => m_x[0];
		public float GetHistoricalY(int pos) => m_y[0];

		public float GetX() => m_x[0];
		public float GetY() => m_y[0];
		public float GetX(int pointerIndex) => m_x[pointerIndex];
		public float GetY(int pointerIndex) => m_y[pointerIndex];
		/// <summary>
		/// Ids equal indexes here; on Android a pointer keeps its id as others go up, so ids and
		/// indexes can differ.
		/// </summary>
		public int GetPointerId(int pointerIndex) => pointerIndex;
		public int FindPointerIndex(int pointerId) => pointerId < m_x.Length ? pointerId : -1;
		public void SetAction(MotionEventActions action) => Action = action;

		public void SetLocation(float x, float y)
		{
			OffsetLocation(x - m_x[0], y - m_y[0]);
		}

		public void OffsetLocation(float deltaX, float deltaY)
		{
			for (int i = 0; i < m_x.Length; i++)
			{
				m_x[i] += deltaX;
				m_y[i] += deltaY;
			}
		}

		internal MotionEvent Offset(float dx, float dy)
		{
			var copy = Obtain(this);
			copy.OffsetLocation(dx, dy);
			return copy;
		}

		/// <summary>
		/// Does nothing; on Android a recycled event must not be used again.
		/// </summary>
		public void Recycle() { }
	}

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent() { }
		public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
	}

	public enum KeyEventActions { Down = 0, Up = 1 }

	/// <summary>Recognises taps, long presses, scrolls, flings and double taps from the touch events fed to it.</summary>
	public class GestureDetector : Java.Lang.Object
	{
		const int TapTimeoutMs = 180, LongPressTimeoutMs = 500, DoubleTapTimeoutMs = 300;
		const float TouchSlop = 8f;

		readonly IOnGestureListener m_listener;
		MotionEvent m_down, m_previous, m_lastUp;
		bool m_scrolling;

		public GestureDetector(IOnGestureListener listener) { m_listener = listener; }
		public GestureDetector(Context context, IOnGestureListener listener) : this(listener) { }
		public GestureDetector(Context context, IOnGestureListener listener, Android.OS.Handler handler) : this(listener) { }

		public bool IsLongpressEnabled { get; set; } = true;

		public virtual bool OnTouchEvent(MotionEvent e)
		{
			bool handled = false;
			switch (e.ActionMasked)
			{
				case MotionEventActions.Down:
					// Any second down within 300 ms counts, at any distance, and OnDoubleTapEvent
					// is never called; Android checks the distance and reports the second tap's
					// events.
					if (m_lastUp != null && m_listener is IOnDoubleTapListener doubleTap && e.EventTime - m_lastUp.EventTime < DoubleTapTimeoutMs)
						handled |= doubleTap.OnDoubleTap(e);
					m_down = MotionEvent.Obtain(e);
					m_previous = m_down;
					m_scrolling = false;
					handled |= m_listener.OnDown(e);
					break;
				case MotionEventActions.Move:
					if (m_down == null || e.PointerCount > 1)
						break;
					float dx = m_previous.GetX() - e.GetX(), dy = m_previous.GetY() - e.GetY();
					if (m_scrolling || Math.Abs(e.GetX() - m_down.GetX()) > TouchSlop || Math.Abs(e.GetY() - m_down.GetY()) > TouchSlop)
					{
						m_scrolling = true;
						handled |= m_listener.OnScroll(m_down, e, dx, dy);
						m_previous = MotionEvent.Obtain(e);
					}
					break;
				case MotionEventActions.Up:
					if (m_down == null)
						break;
					long duration = e.EventTime - m_down.EventTime;
					// Long press is known only at Up here; Android reports it while the finger is
					// still held. OnShowPress is never called.
					if (m_scrolling)
					{
						float seconds = Math.Max(duration, 1) / 1000f;
						float vx = (e.GetX() - m_down.GetX()) / seconds, vy = (e.GetY() - m_down.GetY()) / seconds;
						// Average velocity over the whole gesture against a fixed 1000 px/s;
						// Android measures recent movement against the minimum fling velocity.
						if (Math.Abs(vx) > 1000 || Math.Abs(vy) > 1000)
							handled |= m_listener.OnFling(m_down, e, vx, vy);
					}
					else if (IsLongpressEnabled && duration >= LongPressTimeoutMs)
						m_listener.OnLongPress(m_down);
					else
					{
						handled |= m_listener.OnSingleTapUp(e);
						// Sent with every tap, even the first of a double tap; Android waits out
						// the double-tap timeout first.
						if (m_listener is IOnDoubleTapListener confirmed)
							handled |= confirmed.OnSingleTapConfirmed(e);
					}
					m_lastUp = MotionEvent.Obtain(e);
					m_down = null;
					break;
				case MotionEventActions.Cancel:
					m_down = null;
					break;
			}
			return handled;
		}

		public interface IOnGestureListener : IJavaObject
		{
			bool OnDown(MotionEvent e);
			bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
			void OnLongPress(MotionEvent e);
			bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
			void OnShowPress(MotionEvent e);
			bool OnSingleTapUp(MotionEvent e);
		}

		public interface IOnDoubleTapListener : IJavaObject
		{
			bool OnDoubleTap(MotionEvent e);
			bool OnDoubleTapEvent(MotionEvent e);
			bool OnSingleTapConfirmed(MotionEvent e);
		}

		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
		{
			public virtual bool OnDown(MotionEvent e) => false;
			public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
			public virtual void OnLongPress(MotionEvent e) { }
			public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
			public virtual void OnShowPress(MotionEvent e) { }
			public virtual bool OnSingleTapUp(MotionEvent e) => false;
			public virtual bool OnDoubleTap(MotionEvent e) => false;
			public virtual bool OnDoubleTapEvent(MotionEvent e) => false;
			public virtual bool OnSingleTapConfirmed(MotionEvent e) => false;
		}
	}

	/// <summary>Two-finger pinch: the scale factor is the ratio of the distance between the fingers to the previous one.</summary>
	public class ScaleGestureDetector : Java.Lang.Object
	{
		readonly IOnScaleGestureListener m_listener;
		float m_previousSpan, m_currentSpan;

		public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) { m_listener = listener; }

		public bool IsInProgress { get; private set; }
		public float ScaleFactor => m_previousSpan > 0 ? m_currentSpan / m_previousSpan : 1f;
		public float FocusX { get; private set; }
		public float FocusY { get; private set; }
		public float CurrentSpan => m_currentSpan;
		public float PreviousSpan => m_previousSpan;

		/// <summary>
		/// Only the first two pointers count; Android averages the spans of all pointers.
		/// </summary>
		static float Span(MotionEvent e)
		{
			float dx = e.GetX(1) - e.GetX(0), dy = e.GetY(1) - e.GetY(0);
			return (float)Math.Sqrt(dx * dx + dy * dy);
		}

		public virtual bool OnTouchEvent(MotionEvent e)
		{
			var action = e.ActionMasked;
			if (e.PointerCount >= 2)
			{
				FocusX = (e.GetX(0) + e.GetX(1)) / 2;
				FocusY = (e.GetY(0) + e.GetY(1)) / 2;
			}
			if ((action == MotionEventActions.PointerDown || action == MotionEventActions.Move) && e.PointerCount >= 2 && !IsInProgress)
			{
				m_previousSpan = m_currentSpan = Span(e);
				IsInProgress = m_listener.OnScaleBegin(this);
			}
			else if (action == MotionEventActions.Move && IsInProgress && e.PointerCount >= 2)
			{
				m_currentSpan = Span(e);
				if (m_listener.OnScale(this))
					m_previousSpan = m_currentSpan;
			}
			else if ((action == MotionEventActions.PointerUp || action == MotionEventActions.Up || action == MotionEventActions.Cancel) && IsInProgress)
			{
				IsInProgress = false;
				m_listener.OnScaleEnd(this);
			}
			return true;
		}

		public interface IOnScaleGestureListener : IJavaObject
		{
			bool OnScale(ScaleGestureDetector detector);
			bool OnScaleBegin(ScaleGestureDetector detector);
			void OnScaleEnd(ScaleGestureDetector detector);
		}

		public class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
		{
			public virtual bool OnScale(ScaleGestureDetector detector) => false;
			public virtual bool OnScaleBegin(ScaleGestureDetector detector) => true;
			public virtual void OnScaleEnd(ScaleGestureDetector detector) { }
		}
	}

	public class ViewConfiguration : Java.Lang.Object
	{
		public static ViewConfiguration Get(Context context) => new ViewConfiguration();
		/// <summary>
		/// A fixed 8 px; Android scales the touch slop with the display density.
		/// </summary>
		public int ScaledTouchSlop => 8;
		public int ScaledMinimumFlingVelocity => 50;
		public int ScaledMaximumFlingVelocity => 8000;
		public static int LongPressTimeout => 500;
		public static int TapTimeout => 100;
		public static int DoubleTapTimeout => 300;
	}

	[Flags]
	public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2, WithText = 4, CollapseActionView = 8 }

	public interface IMenuItem : IJavaObject
	{
		int ItemId { get; }
		string TitleFormatted { get; }
		bool IsChecked { get; }
		bool IsVisible { get; }
		bool IsEnabled { get; }
		View ActionView { get; }
		IMenuItem SetTitle(string title);
		IMenuItem SetTitle(int title);
		IMenuItem SetChecked(bool isChecked);
		IMenuItem SetCheckable(bool checkable);
		IMenuItem SetVisible(bool visible);
		IMenuItem SetEnabled(bool enabled);
		IMenuItem SetIcon(int iconRes);
		IMenuItem SetActionView(View view);
		void SetShowAsAction(ShowAsAction actionEnum);
	}

	public interface IMenu : IJavaObject
	{
		int Size();
		IMenuItem GetItem(int index);
		IMenuItem FindItem(int id);
		IMenuItem Add(int groupId, int itemId, int order, string title);
		IMenuItem Add(int groupId, int itemId, int order, int titleRes);
		IMenuItem Add(string title);
		void RemoveItem(int id);
		void Clear();
	}

	/// <summary>An options menu kept in memory; the host lists it and selects an item by id.</summary>
	public sealed class Menu : Java.Lang.Object, IMenu
	{
		readonly List<MenuItem> m_items = new List<MenuItem>();

		public const int None = 0;
		public const int First = 1;

		public int Size() => m_items.Count;
		public IMenuItem GetItem(int index) => m_items[index];
		public IMenuItem FindItem(int id) => m_items.Find(i => i.ItemId == id);
		public IMenuItem Add(string title) => Add(0, 0, 0, title);
		public IMenuItem Add(int groupId, int itemId, int order, int titleRes) => Add(groupId, itemId, order, Android.Content.Res.Resources.Instance.GetString(titleRes));

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItem(itemId, order, title);
			int index = m_items.FindIndex(i => i.Order > order);
			if (index < 0)
				m_items.Add(item);
			else
				m_items.Insert(index, item);
			return item;
		}

		public void RemoveItem(int id) => m_items.RemoveAll(i => i.ItemId == id);
		public void Clear() => m_items.Clear();
		internal IReadOnlyList<MenuItem> Items => m_items;
	}

	public sealed class MenuItem : Java.Lang.Object, IMenuItem
	{
		internal MenuItem(int id, int order, string title) { ItemId = id; Order = order; TitleFormatted = title; }

		public int ItemId { get; }
		internal int Order { get; }
		public string TitleFormatted { get; private set; }
		public bool IsChecked { get; private set; }
		public bool IsCheckable { get; private set; }
		public bool IsVisible { get; private set; } = true;
		public bool IsEnabled { get; private set; } = true;
		public View ActionView { get; private set; }
		internal int Icon { get; private set; }

		public IMenuItem SetTitle(string title) { TitleFormatted = title; return this; }
		public IMenuItem SetTitle(int title) { TitleFormatted = Android.Content.Res.Resources.Instance.GetString(title); return this; }
		public IMenuItem SetChecked(bool isChecked) { IsChecked = isChecked; return this; }
		public IMenuItem SetCheckable(bool checkable) { IsCheckable = checkable; return this; }
		public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
		public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
		public IMenuItem SetIcon(int iconRes) { Icon = iconRes; return this; }
		public IMenuItem SetActionView(View view) { ActionView = view; return this; }
		public void SetShowAsAction(ShowAsAction actionEnum) { }
	}

	/// <summary>Fills a menu from the app's Resources/menu/NAME.xml (item ids and titles).</summary>
	public class MenuInflater : Java.Lang.Object
	{
		readonly Context m_context;
		public MenuInflater(Context context) { m_context = context; }

		public void Inflate(int menuRes, IMenu menu)
		{
			var xml = Android.Content.Res.AppResources.LoadXml("menu", menuRes);
			if (xml == null)
				return;
			int order = 0;
			foreach (var element in xml.Root.Descendants("item"))
			{
				var id = Android.Content.Res.AppResources.ResolveReference((string)element.Attribute(AttributeSet.AndroidXNs + "id"));
				var title = Android.Content.Res.AppResources.ResolveText((string)element.Attribute(AttributeSet.AndroidXNs + "title"));
				var item = menu.Add(0, id, order++, title);
				var actionView = (string)element.Attribute(AttributeSet.AppXNs + "actionViewClass") ?? (string)element.Attribute(AttributeSet.AndroidXNs + "actionViewClass");
				if (actionView != null)
					item.SetActionView(LayoutInflater.CreateView(m_context, actionView, null));
			}
		}
	}

	public interface IWindowManager : IJavaObject
	{
		Display DefaultDisplay { get; }
	}

	internal sealed class WindowManager : Java.Lang.Object, IWindowManager
	{
		public Display DefaultDisplay { get; } = new Display();
	}

	/// <summary>The emulated screen: 1080x1920 at 420 dpi (a phone), unless ANDROID_SCREEN gives WIDTHxHEIGHTxDPI.</summary>
	public sealed class Display : Java.Lang.Object
	{
		internal static int ScreenWidth, ScreenHeight, Dpi;

		static Display()
		{
			ScreenWidth = 1080; ScreenHeight = 1920; Dpi = 420;
			var setting = System.Environment.GetEnvironmentVariable("ANDROID_SCREEN");
			var parts = setting?.Split('x');
			if (parts?.Length == 3)
			{
				ScreenWidth = int.Parse(parts[0]);
				ScreenHeight = int.Parse(parts[1]);
				Dpi = int.Parse(parts[2]);
			}
		}

		public int Width => ScreenWidth;
		public int Height => ScreenHeight;
		public SurfaceOrientation Rotation => ScreenWidth > ScreenHeight ? SurfaceOrientation.Rotation90 : SurfaceOrientation.Rotation0;
		public void GetMetrics(DisplayMetrics outMetrics) => outMetrics.SetTo(DisplayMetrics.Current);
		public void GetSize(Android.Graphics.Point outSize) { outSize.X = ScreenWidth; outSize.Y = ScreenHeight; }
	}

	public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }
}

namespace Android.Util
{
	public class DisplayMetrics : Java.Lang.Object
	{
		internal static DisplayMetrics Current => new DisplayMetrics
		{
			WidthPixels = Android.Views.Display.ScreenWidth,
			HeightPixels = Android.Views.Display.ScreenHeight,
			Xdpi = Android.Views.Display.Dpi,
			Ydpi = Android.Views.Display.Dpi,
			DensityDpi = Android.Views.Display.Dpi,
			Density = Android.Views.Display.Dpi / 160f,
			ScaledDensity = Android.Views.Display.Dpi / 160f,
		};

		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
		public float Xdpi { get; set; }
		public float Ydpi { get; set; }
		public float Density { get; set; }
		public int DensityDpi { get; set; }
		public float ScaledDensity { get; set; }

		public void SetTo(DisplayMetrics o)
		{
			WidthPixels = o.WidthPixels; HeightPixels = o.HeightPixels; Xdpi = o.Xdpi; Ydpi = o.Ydpi;
			Density = o.Density; DensityDpi = o.DensityDpi; ScaledDensity = o.ScaledDensity;
		}
	}

	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

	public enum DataType { Null = 0, Reference = 1, Attribute = 2, String = 3, Float = 4, Dimension = 5, Fraction = 6, IntDec = 16, IntHex = 17, IntBoolean = 18, IntColorArgb8 = 28 }

	/// <summary>One resource value and its kind.</summary>
	public class TypedValue : Java.Lang.Object
	{
		string m_raw;

		public DataType Type { get; private set; }

		public string CoerceToString() => m_raw;

		public float GetDimension(DisplayMetrics metrics) => Android.Content.Res.AppResources.ParseDimension(m_raw) ?? 0f;

		internal void Set(string raw)
		{
			m_raw = raw;
			Type = raw == null ? DataType.Null
				: raw.StartsWith("@") ? DataType.Reference
				: Android.Content.Res.AppResources.ParseDimension(raw) != null ? DataType.Dimension
				: int.TryParse(raw, out _) ? DataType.IntDec
				: bool.TryParse(raw, out _) ? DataType.IntBoolean
				: raw.StartsWith("#") ? DataType.IntColorArgb8
				: DataType.String;
		}

		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
		{
			switch (unit)
			{
				case ComplexUnitType.Dip: return value * metrics.Density;
				case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
				case ComplexUnitType.Pt: return value * metrics.Xdpi / 72f;
				case ComplexUnitType.In: return value * metrics.Xdpi;
				case ComplexUnitType.Mm: return value * metrics.Xdpi / 25.4f;
				default: return value;
			}
		}
	}
}
