// Stand-in for android.widget (Mono.Android binding): TextView/EditText (text, filters, text-changed and editor
// actions), CompoundButton (checked state, CheckedChange), Toast (shown toasts are logged and kept).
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
		protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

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
				if (text == m_text)
					return;
				var before = m_text.Length;
				m_text = text;
				TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, before, text.Length));
			}
		}

		public void SetText(string text) => Text = text;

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
		protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public abstract class CompoundButton : Button
	{
		bool m_checked;

		protected CompoundButton(Context context) : base(context) { }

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
		public Button(Context context) : base(context) { }
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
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

		public void Show()
		{
			lock (Shown)
				Shown.Add(m_text);
			Android.Util.Log.Info("Toast", m_text);
		}
	}
}

namespace Android.Views
{
	public class KeyEvent : Java.Lang.Object
	{
	}
}
