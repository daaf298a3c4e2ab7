// Stand-in for android.view (Mono.Android binding): the window (flags, soft-input mode, decor view) and the input
// method manager. The views themselves are in View.cs.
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
		Fullscreen = 0x400,
		ForceNotFullscreen = 0x800,
		Secure = 0x2000,
		ShowWhenLocked = 0x80000,
		TurnScreenOn = 0x200000,
	}

	public class Window : Java.Lang.Object
	{
		View m_decorView;

		public Window() { }

		/// <summary>An activity's window: its decor view (the window's root, holding the content view) exists from the
		/// start, as getDecorView() makes it on Android.</summary>
		internal Window(Context context) { Context = context; }

		internal Context Context { get; }
		internal IBinder Token { get; } = new Binder();
		internal WindowManagerFlags Flags { get; private set; }

		public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
		public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
		public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
		public bool RequestFeature(WindowFeatures featureId) => true;
		public SoftInput SoftInputMode { get; private set; }
		public View DecorView => m_decorView ??= Context == null ? null : new Android.Widget.FrameLayout(Context) { IsWindowRoot = true };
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
