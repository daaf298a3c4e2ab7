// Stand-in for android.app.Activity (Mono.Android binding): an activity has a window, a focused view and the
// lifecycle callbacks; the one resumed last is the current (foreground) activity. Every permission request is
// granted, the answer arriving on the UI thread.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	public class Activity : ContextThemeWrapper
	{
		static Activity s_current;

		public Activity() { }
		protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		/// <summary>The activity in the foreground, or null.</summary>
		internal static Activity Current => s_current;

		public Window Window { get; } = new Window();
		public View CurrentFocus { get; internal set; }
		public bool HasWindowFocus => s_current == this && !IsFinishing;
		public bool IsFinishing { get; private set; }
		public bool IsDestroyed { get; private set; }
		public Intent Intent { get; set; }

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { s_current = this; }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }

		protected virtual void OnDestroy()
		{
			IsDestroyed = true;
			if (s_current == this)
				s_current = null;
		}

		public virtual void Finish() { IsFinishing = true; }

		public void FinishAndRemoveTask() => Finish();

		public void RunOnUiThread(Action action)
		{
			if (Looper.MainLooper.IsCurrentThread)
				action();
			else
				new Handler(Looper.MainLooper).Post(action);
		}

		public void RequestPermissions(string[] permissions, int requestCode)
		{
			var results = Array.ConvertAll(permissions, p => CheckCallingOrSelfPermission(p));
			new Handler(Looper.MainLooper).Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
	}
}
