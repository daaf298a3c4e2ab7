// Stand-in for android.widget layouts and widgets (Mono.Android binding): LinearLayout, RelativeLayout, FrameLayout,
// ImageView/ImageButton, ProgressBar/SeekBar, ToggleButton/Switch, NumberPicker, DatePicker, SearchView, and the
// adapter views (ListView, Spinner) that build their rows from their adapter. Plain state; nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{

	public enum LayoutRules
	{
		LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignBaseline = 4, AlignLeft = 5, AlignTop = 6, AlignRight = 7, AlignBottom = 8,
		AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13,
		CenterHorizontal = 14, CenterVertical = 15,
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		/// <summary>
		/// defStyle is ignored here, so style defaults never reach the view.
		/// </summary>
		public FrameLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }
		protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
			public GravityFlags Gravity { get; set; }
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			// Only the orientation attribute is read; weightSum and gravity in the layout file are
			// ignored.
			if (attrs?.GetAttributeValue(AttributeSet.AndroidNs, "orientation") == "vertical")
				Orientation = Vertical;
		}
		public LinearLayout(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs) { }
		protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public const int Horizontal = 0;
		public const int Vertical = 1;

		public int Orientation { get; set; }
		public float WeightSum { get; set; }
		/// <summary>
		/// Gravity is discarded, unlike Android, which stores and applies it to the children.
		/// </summary>
		public void SetGravity(GravityFlags gravity) { }

		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
			public float Weight { get; set; }
			public GravityFlags Gravity { get; set; }
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RelativeLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }
		protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public void SetGravity(GravityFlags gravity) { }

		/// <summary>Layout parameters of every inflated view: margins, weight and relative rules together.</summary>
		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			readonly Dictionary<LayoutRules, int> m_rules = new Dictionary<LayoutRules, int>();

			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

			public float Weight { get; set; }
			public GravityFlags Gravity { get; set; }
			public void AddRule(LayoutRules verb) => m_rules[verb] = -1;
			public void AddRule(LayoutRules verb, int anchor) => m_rules[verb] = anchor;
			public void RemoveRule(LayoutRules verb) => m_rules.Remove(verb);
			public int[] GetRules() { var rules = new int[16]; foreach (var r in m_rules) rules[(int)r.Key] = r.Value; return rules; }
		}
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public void ScrollTo(int x, int y) { ScrollX = x; ScrollY = y; }
		/// <summary>
		/// Nothing scrolls and the result is always true, whereas Android moves to the top or
		/// bottom edge and returns whether the position changed.
		/// </summary>
		public bool FullScroll(FocusSearchDirection direction) => true;
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			var src = attrs?.GetAttributeResourceValue(AttributeSet.AndroidNs, "src", 0) ?? 0;
			if (src != 0)
				SetImageResource(src);
		}
		public ImageView(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs) { }
		protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Drawable Drawable { get; private set; }
		public ScaleType GetScaleType() => m_scaleType;
		public void SetScaleType(ScaleType scaleType) => m_scaleType = scaleType;
		ScaleType m_scaleType = ScaleType.FitCenter;
		public Matrix ImageMatrix { get; set; } = new Matrix();
		public bool AdjustViewBounds { get; set; }
		public int ImageAlpha { get; set; } = 255;
		public void SetAlpha(int alpha) => ImageAlpha = alpha;

		public virtual void SetImageBitmap(Bitmap bm) => Drawable = Bounded(bm == null ? null : new BitmapDrawable(bm));
		public virtual void SetImageResource(int resId) => Drawable = new ResourceDrawable(resId);
		public virtual void SetImageDrawable(Drawable drawable) => Drawable = Bounded(drawable);

		/// <summary>As ImageView's configureBounds: a drawable with a size of its own is bounded to that size.</summary>
		static Drawable Bounded(Drawable drawable)
		{
			if (drawable?.IntrinsicWidth > 0 && drawable.IntrinsicHeight > 0)
				drawable.SetBounds(0, 0, drawable.IntrinsicWidth, drawable.IntrinsicHeight);
			return drawable;
		}
		public void SetImageLevel(int level) => Drawable?.SetLevel(level);
		/// <summary>
		/// Color filters are accepted and dropped, so no tint reaches the drawable.
		/// </summary>
		public void SetColorFilter(Color color) { }
		public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
		public void ClearColorFilter() { }

		public sealed class ScaleType : Java.Lang.Object
		{
			readonly string m_name;
			ScaleType(string name) { m_name = name; }
			public override string ToString() => m_name;
			public static ScaleType Center { get; } = new ScaleType("CENTER");
			public static ScaleType CenterCrop { get; } = new ScaleType("CENTER_CROP");
			public static ScaleType CenterInside { get; } = new ScaleType("CENTER_INSIDE");
			public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");
			public static ScaleType FitXy { get; } = new ScaleType("FIT_XY");
			public static ScaleType Matrix { get; } = new ScaleType("MATRIX");
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { Clickable = true; }
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
		public ImageButton(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { Clickable = true; }
		protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ProgressBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }
		protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public bool Indeterminate { get; set; }
		/// <summary>
		/// Lowering Max leaves a larger Progress in place, while Android's setMax pulls progress
		/// down to the new maximum.
		/// </summary>
		public virtual int Max { get; set; } = 100;
		int m_progress;
		public virtual int Progress
		{
			get => m_progress;
			set
			{
				var clamped = Math.Max(0, Math.Min(Max, value));
				if (clamped == m_progress)
					return;
				m_progress = clamped;
				OnProgressChanged(clamped);
			}
		}
		public Drawable ProgressDrawable { get; set; }
		public Drawable IndeterminateDrawable { get; set; }
		internal virtual void OnProgressChanged(int progress) { }
	}

	public class AbsSeekBar : ProgressBar
	{
		public AbsSeekBar(Context context) : base(context) { }
		public AbsSeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public AbsSeekBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }
		public Drawable Thumb { get; set; }
		public int ThumbOffset { get; set; }
		public void SetThumb(Drawable thumb) => Thumb = thumb;
	}

	public class SeekBar : AbsSeekBar
	{
		public SeekBar(Context context) : base(context) { }
		public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public SeekBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }

		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
		public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
		public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;
		IOnSeekBarChangeListener m_listener;
		internal bool FromUser;

		public void SetOnSeekBarChangeListener(IOnSeekBarChangeListener listener) => m_listener = listener;

		internal override void OnProgressChanged(int progress)
		{
			ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, progress, FromUser));
			m_listener?.OnProgressChanged(this, progress, FromUser);
		}

		/// <summary>The user drags the thumb to a position (what a touch does on a device).</summary>
		public void DragTo(int progress)
		{
			StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
			m_listener?.OnStartTrackingTouch(this);
			FromUser = true;
			Progress = progress;
			FromUser = false;
			StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
			m_listener?.OnStopTrackingTouch(this);
		}

		public interface IOnSeekBarChangeListener : IJavaObject
		{
			void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser);
			void OnStartTrackingTouch(SeekBar seekBar);
			void OnStopTrackingTouch(SeekBar seekBar);
		}

		public class ProgressChangedEventArgs : EventArgs
		{
			public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { SeekBar = seekBar; Progress = progress; FromUser = fromUser; }
			public SeekBar SeekBar { get; }
			public int Progress { get; }
			public bool FromUser { get; }
		}

		public class StartTrackingTouchEventArgs : EventArgs { public StartTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; } public SeekBar SeekBar { get; } }
		public class StopTrackingTouchEventArgs : EventArgs { public StopTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; } public SeekBar SeekBar { get; } }
	}

	public class ToggleButton : CompoundButton
	{
		public ToggleButton(Context context) : base(context) { }
		public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public string TextOn { get; set; }
		public string TextOff { get; set; }
	}

	public class Switch : CompoundButton
	{
		public Switch(Context context) : base(context) { }
		public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public string TextOn { get; set; }
		public string TextOff { get; set; }
	}

	public class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context) { }
		public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public enum NumberPickerScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }

	public class NumberPicker : LinearLayout
	{
		int m_value;

		public NumberPicker(Context context) : base(context) { }
		public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int MinValue { get; set; }
		public int MaxValue { get; set; }
		public bool WrapSelectorWheel { get; set; } = true;
		public string[] GetDisplayedValues() => m_displayed;
		public void SetDisplayedValues(string[] values) => m_displayed = values;
		string[] m_displayed;
		public DescendantFocusability DescendantFocusabilityMode { get; set; }
		IFormatter m_formatter;
		public void SetFormatter(IFormatter formatter) => m_formatter = formatter;
		internal string DisplayedText => m_displayed != null && m_value - MinValue < m_displayed.Length ? m_displayed[m_value - MinValue] : m_formatter?.Format(m_value) ?? m_value.ToString();

		public event EventHandler<ValueChangeEventArgs> ValueChanged;
		public event EventHandler<ScrollEventArgs> Scroll;

		/// <summary>Setting the value in code raises no event (as on a device).</summary>
		public int Value
		{
			get => m_value;
			// This always clamps, even with WrapSelectorWheel set, where Android wraps an
			// out-of-range value around to the other end. ScrollTo never wraps either.
			set => m_value = Math.Max(MinValue, Math.Min(MaxValue, value));
		}

		/// <summary>The user turns the wheel to a value, one step at a time (what a scroll does on a device).</summary>
		public void ScrollTo(int value)
		{
			Scroll?.Invoke(this, new ScrollEventArgs(this, NumberPickerScrollState.TouchScroll));
			for (var target = Math.Max(MinValue, Math.Min(MaxValue, value)); m_value != target;)
			{
				var old = m_value;
				Value = m_value + Math.Sign(target - m_value);
				ValueChanged?.Invoke(this, new ValueChangeEventArgs(this, old, m_value));
			}
			Scroll?.Invoke(this, new ScrollEventArgs(this, NumberPickerScrollState.Idle));
		}

		public interface IFormatter : IJavaObject { string Format(int value); }

		public class ValueChangeEventArgs : EventArgs
		{
			public ValueChangeEventArgs(NumberPicker picker, int oldVal, int newVal) { Picker = picker; OldVal = oldVal; NewVal = newVal; }
			public NumberPicker Picker { get; }
			public int OldVal { get; }
			public int NewVal { get; }
		}

		public class ScrollEventArgs : EventArgs
		{
			public ScrollEventArgs(NumberPicker view, NumberPickerScrollState scrollState) { View = view; ScrollState = scrollState; }
			public NumberPicker View { get; }
			public NumberPickerScrollState ScrollState { get; }
		}
	}

	public class DatePicker : FrameLayout
	{
		public DatePicker(Context context) : base(context) { }
		public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int Year { get; private set; } = DateTime.Now.Year;
		/// <summary>0-based month, as in Java.</summary>
		public int Month { get; private set; } = DateTime.Now.Month - 1;
		public int DayOfMonth { get; private set; } = DateTime.Now.Day;
		/// <summary>
		/// Neither bound restricts the date here, unlike Android, which moves the current date into
		/// the allowed range.
		/// </summary>
		public long MinDate { get; set; }
		public long MaxDate { get; set; }
		public bool CalendarViewShown { get; set; }
		public bool SpinnersShown { get; set; } = true;
		public DateTime DateTime
		{
			get => new DateTime(Year, Month + 1, DayOfMonth);
			set => UpdateDate(value.Year, value.Month - 1, value.Day);
		}

		public event EventHandler<DateChangedEventArgs> DateChanged;
		IOnDateChangedListener m_listener;

		public void Init(int year, int monthOfYear, int dayOfMonth, IOnDateChangedListener onDateChangedListener)
		{
			Year = year; Month = monthOfYear; DayOfMonth = dayOfMonth;
			m_listener = onDateChangedListener;
		}

		public void UpdateDate(int year, int month, int dayOfMonth)
		{
			if (year == Year && month == Month && dayOfMonth == DayOfMonth)
				return;
			Year = year; Month = month; DayOfMonth = dayOfMonth;
			DateChanged?.Invoke(this, new DateChangedEventArgs(this, year, month, dayOfMonth));
			m_listener?.OnDateChanged(this, year, month, dayOfMonth);
		}

		public interface IOnDateChangedListener : IJavaObject { void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth); }

		public class DateChangedEventArgs : EventArgs
		{
			public DateChangedEventArgs(DatePicker view, int year, int monthOfYear, int dayOfMonth) { View = view; Year = year; MonthOfYear = monthOfYear; DayOfMonth = dayOfMonth; }
			public DatePicker View { get; }
			public int Year { get; }
			public int MonthOfYear { get; }
			public int DayOfMonth { get; }
		}
	}

	public class SearchView : LinearLayout
	{
		public SearchView(Context context) : base(context) { }
		public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public string Query { get; private set; } = string.Empty;
		public string QueryHint { get; set; }
		public bool Iconified { get; set; } = true;
		public bool SubmitButtonEnabled { get; set; }
		public void SetIconifiedByDefault(bool iconified) => Iconified = iconified;
		public void SetOnQueryTextListener(IOnQueryTextListener listener) => m_listener = listener;
		IOnQueryTextListener m_listener;

		public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
		public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;
		public event EventHandler SearchClick;
		public event EventHandler<View.FocusChangeEventArgs> QueryTextFocusChange;

		/// <summary>A tap on the search icon opens the query field.</summary>
		public override bool PerformClick()
		{
			Iconified = false;
			SearchClick?.Invoke(this, EventArgs.Empty);
			QueryTextFocusChange?.Invoke(this, new View.FocusChangeEventArgs(true));
			return true;
		}

		public event EventHandler<CloseEventArgs> Close;
		public class CloseEventArgs : EventArgs { public CloseEventArgs(bool handled) { Handled = handled; } public bool Handled { get; set; } }

		public void SetQuery(string query, bool submit)
		{
			Query = query ?? string.Empty;
			QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(true, Query));
			m_listener?.OnQueryTextChange(Query);
			// Submission happens even for an empty or blank query, whereas Android submits only
			// text with non-whitespace characters.
			if (submit)
			{
				QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(true, Query));
				m_listener?.OnQueryTextSubmit(Query);
			}
		}

		public bool OnClose() { var args = new CloseEventArgs(false); Close?.Invoke(this, args); return args.Handled; }

		public interface IOnQueryTextListener : IJavaObject
		{
			bool OnQueryTextChange(string newText);
			bool OnQueryTextSubmit(string query);
		}

		public class QueryTextChangeEventArgs : EventArgs
		{
			public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
			public bool Handled { get; set; }
			public string NewText { get; }
		}

		public class QueryTextSubmitEventArgs : EventArgs
		{
			public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
			public bool Handled { get; set; }
			public string Query { get; }
		}
	}
}
