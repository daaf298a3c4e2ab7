// Stand-in for android.widget (Mono.Android binding): TextView/EditText (text, filters, text-changed and editor
// actions), CompoundButton (checked state, CheckedChange), TimePicker, Toast (shown toasts are logged and kept).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	public class TextView : View
	{
		string m_text = string.Empty;
		IInputFilter[] m_filters = Array.Empty<IInputFilter>();

		public TextView(Context context) : base(context) { }
		public TextView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
		{
			Hint = Android.Content.Res.AppResources.ResolveText(attrs?.GetAttributeValue(Android.Util.AttributeSet.AndroidNs, "hint"));
		}
		public TextView(Context context, Android.Util.IAttributeSet attrs, int defStyle) : this(context, attrs) { }
		protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public string Hint { get; set; }
		public Android.Text.InputTypes InputType { get; set; }
		public GravityFlags Gravity { get; set; }
		public float TextSize { get; set; } = 14f;
		public Android.Graphics.Typeface Typeface { get; set; }
		public Android.Text.TextUtils.TruncateAt Ellipsize { get; set; }
		public int CurrentTextColor { get; private set; }
		/// <summary>
		/// Counts only newline-separated parts, so wrapping, the line-limit setters (which do
		/// nothing here) and layout never change it; on a device the count follows the laid-out
		/// text and is 0 before layout.
		/// </summary>
		public int LineCount => m_text.Split('\n').Length;
		public ImeAction ImeOptions { get; set; }
		public Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }
		public bool Ellipsized { get; set; }
		public Android.Text.IEditable EditableText => new Android.Text.Editable(m_text);
		public string TextFormatted { get => m_text; set => Text = value; }
		public void SetTextColor(Android.Graphics.Color color) => CurrentTextColor = color.ToArgb();
		public void SetTextSize(Android.Util.ComplexUnitType unit, float size) => TextSize = size;
		public void SetTypeface(Android.Graphics.Typeface tf, Android.Graphics.TypefaceStyle style) => Typeface = tf;
		public void SetSingleLine(bool singleLine) { }
		public void SetMaxLines(int maxLines) { }
		public void SetLines(int lines) { }
		public void SetHint(int resid) => Hint = Android.Content.Res.AppResources.GetString(resid);
		public void SetText(int resid) => Text = Android.Content.Res.AppResources.GetString(resid);
		public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) { }
		public void SetCompoundDrawablesWithIntrinsicBounds(Android.Graphics.Drawables.Drawable left, Android.Graphics.Drawables.Drawable top, Android.Graphics.Drawables.Drawable right, Android.Graphics.Drawables.Drawable bottom) { }
		public void Append(string text) => Text = m_text + text;
		public Android.Text.TextPaint Paint { get; } = new Android.Text.TextPaint();

		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<EditorActionEventArgs> EditorAction;

		/// <summary>Setting the text runs the input filters, then raises TextChanged when it differs.</summary>
		public string Text
		{
			get => m_text;
			set
			{
				var text = value ?? string.Empty;
				foreach (var filter in m_filters)
					text = filter.Apply(text);
				// Setting text equal to the current text raises no TextChanged here; Android's
				// setText notifies its text watchers even then.
				if (text == m_text)
					return;
				var before = m_text.Length;
				m_text = text;
				TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, before, text.Length));
			}
		}

		public void SetText(string text) => Text = text;
		public void SetText(string text, BufferType type) => Text = text;
		public void SetText(int resid, BufferType type) => SetText(resid);
		public Android.Graphics.PaintFlags PaintFlags { get; set; }

		public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }

		public void SetFilters(IInputFilter[] filters) => m_filters = filters ?? Array.Empty<IInputFilter>();

		/// <summary>The keyboard's action key was pressed (what the IME does on a device).</summary>
		public void OnEditorAction(ImeAction actionCode) => EditorAction?.Invoke(this, new EditorActionEventArgs(false, actionCode, null));

		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
			{
				Handled = handled;
				ActionId = actionId;
				Event = e;
			}

			public bool Handled { get; set; }
			public ImeAction ActionId { get; }
			public KeyEvent Event { get; }
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
		public EditText(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
		public EditText(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs) { }
		public int SelectionStart { get; private set; }
		public int SelectionEnd { get; private set; }
		/// <summary>
		/// An index past the end is clamped here, and the two-argument form takes any values;
		/// Android's EditText throws IndexOutOfBoundsException for an out-of-range selection.
		/// </summary>
		public void SetSelection(int index) { SelectionStart = SelectionEnd = Math.Min(index, Text.Length); }
		public void SetSelection(int start, int stop) { SelectionStart = start; SelectionEnd = stop; }
		public void SelectAll() { SelectionStart = 0; SelectionEnd = Text.Length; }
		protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public abstract class CompoundButton : Button
	{
		bool m_checked;

		protected CompoundButton(Context context) : base(context) { }
		protected CompoundButton(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
		{
			m_checked = attrs?.GetAttributeBooleanValue(Android.Util.AttributeSet.AndroidNs, "checked", false) ?? false;
		}
		public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener) => CheckedChange += (s, e) => listener?.OnCheckedChanged(this, e.IsChecked);
		public interface IOnCheckedChangeListener : IJavaObject { void OnCheckedChanged(CompoundButton buttonView, bool isChecked); }

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public bool Checked
		{
			get => m_checked;
			set
			{
				if (m_checked == value)
					return;
				m_checked = value;
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
			}
		}

		public void Toggle() => Checked = !Checked;

		/// <summary>A click toggles the button, then runs the click listeners.</summary>
		public override bool PerformClick()
		{
			Toggle();
			return base.PerformClick();
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; }
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { Clickable = true; }
		public Button(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
		public Button(Context context, Android.Util.IAttributeSet attrs, int defStyle) : base(context, attrs) { Clickable = true; }
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
		public CheckBox(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
	}

	/// <summary>Hour and minute; changing either raises TimeChanged.</summary>
	public class TimePicker : FrameLayout
	{
		int m_hour, m_minute;

		public TimePicker(Context context) : base(context) { }
		public TimePicker(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

		public event EventHandler<TimeChangedEventArgs> TimeChanged;

		public int Hour { get => m_hour; set => SetTime(value, m_minute); }
		public int Minute { get => m_minute; set => SetTime(m_hour, value); }
		public Java.Lang.Integer CurrentHour { get => Java.Lang.Integer.ValueOf(m_hour); set => Hour = (int)value; }
		public Java.Lang.Integer CurrentMinute { get => Java.Lang.Integer.ValueOf(m_minute); set => Minute = (int)value; }

		void SetTime(int hour, int minute)
		{
			if (hour == m_hour && minute == m_minute)
				return;
			m_hour = hour;
			m_minute = minute;
			TimeChanged?.Invoke(this, new TimeChangedEventArgs(hour, minute));
		}

		public class TimeChangedEventArgs : EventArgs
		{
			public TimeChangedEventArgs(int hourOfDay, int minute) { HourOfDay = hourOfDay; Minute = minute; }
			public int HourOfDay { get; }
			public int Minute { get; }
		}
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}

	public class Toast : Java.Lang.Object
	{
		/// <summary>Toasts shown so far, oldest first.</summary>
		internal static readonly List<string> Shown = new List<string>();

		readonly string m_text;

		Toast(string text) { m_text = text; }

		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
		public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(Android.Content.Res.AppResources.GetString(resId));

		public void Show()
		{
			lock (Shown)
				Shown.Add(m_text);
			Android.Util.Log.Info("Toast", m_text);
		}
	}
}


