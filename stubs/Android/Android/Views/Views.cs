// Stand-in for android.view (Mono.Android binding): View with click/long-click/focus, Window flags, the input
// method manager. Nothing is drawn: views are plain objects whose events fire from PerformClick and friends.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Views
{
	[Flags]
	public enum WindowManagerFlags
	{
		KeepScreenOn = 0x80,
		Secure = 0x2000,
		ShowWhenLocked = 0x80000,
		TurnScreenOn = 0x200000,
	}

	public class Window : Java.Lang.Object
	{
		internal IBinder Token { get; } = new Binder();
		internal WindowManagerFlags Flags { get; private set; }

		public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
		public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
	}

	public class View : Java.Lang.Object
	{
		public View(Context context) { Context = context; }
		protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Context Context { get; }
		public int Id { get; set; } = -1;

		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;

		/// <summary>The window token of the activity the view belongs to.</summary>
		public IBinder WindowToken => (Context as Android.App.Activity)?.Window.Token;

		public void ClearFocus()
		{
			if (Context is Android.App.Activity activity && activity.CurrentFocus == this)
				activity.CurrentFocus = null;
		}

		public virtual bool PerformClick()
		{
			var handler = Click;
			handler?.Invoke(this, EventArgs.Empty);
			return handler != null;
		}

		public bool PerformLongClick()
		{
			var args = new LongClickEventArgs(true);
			LongClick?.Invoke(this, args);
			return LongClick != null && args.Handled;
		}

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled) { Handled = handled; }
			public bool Handled { get; set; }
		}
	}
}

namespace Android.Views.InputMethods
{
	public enum ImeAction
	{
		ImeNull = 0,
		None = 1,
		Go = 2,
		Search = 3,
		Send = 4,
		Next = 5,
		Done = 6,
		Previous = 7,
	}

	public enum HideSoftInputFlags
	{
		None = 0,
		ImplicitOnly = 1,
		NotAlways = 2,
	}

	/// <summary>The soft keyboard is up while a text field of the foreground activity has the focus.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		public bool IsAcceptingText => Android.App.Activity.Current?.CurrentFocus is Android.Widget.EditText;

		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => windowToken != null;
	}
}
