// Stand-in for android.app.Activity (Mono.Android binding): an activity has a window, a content view, a focused
// view, an options menu and the lifecycle callbacks; the one resumed last is the current (foreground) activity.
// Activities run on the UI thread and sit in one task (see ActivityStack): StartActivity creates the activity type
// named by the intent, Finish/back remove it and deliver its result. Every permission request is granted, the
// answer arriving on the UI thread.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

	public class Activity : ContextThemeWrapper
	{
		static Activity s_current;
		View m_content;
		Menu m_menu;

		public Activity() { }
		protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		/// <summary>The activity in the foreground, or null.</summary>
		internal static Activity Current => s_current;

		Window m_window;

		public Window Window => m_window ??= new Window(this);
		public View CurrentFocus { get; internal set; }
		public bool HasWindowFocus => s_current == this && !IsFinishing;
		public bool IsFinishing { get; internal set; }
		public bool IsDestroyed { get; private set; }
		public Intent Intent { get; set; }
		public string Title { get; set; }
		public ActionBar ActionBar { get; } = new ActionBar();
		public IWindowManager WindowManager => (IWindowManager)GetSystemService(WindowService);
		public LayoutInflater LayoutInflater => LayoutInflater.From(this);
		public MenuInflater MenuInflater => new MenuInflater(this);
		public ScreenOrientation RequestedOrientation { get; set; }
		public Activity Parent => null;
		public Application Application => (Application)Android.App.Application.Context;
		public Android.Support.V4.App.FragmentManager FragmentManager => (this as Android.Support.V4.App.FragmentActivity)?.SupportFragmentManager;

		/// <summary>The options menu built by OnCreateOptionsMenu (null until then).</summary>
		internal Menu OptionsMenu => m_menu;
		internal View ContentView => m_content;
		internal int RequestCode = -1;
		internal Activity Caller;
		internal Result ResultCode = Result.Canceled;
		internal Intent ResultData;

		/// <summary>
		/// Overrides that skip the base call go unnoticed here. Android throws
		/// SuperNotCalledException when OnCreate, OnStart, OnResume, OnPause, OnStop or OnDestroy
		/// does not call the base.
		/// </summary>
		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { s_current = this; }
		protected virtual void OnPostCreate(Bundle savedInstanceState) { }
		protected virtual void OnPostResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnSaveInstanceState(Bundle outState) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		protected virtual void OnNewIntent(Intent intent) { }
		public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
		public virtual void OnLowMemory() { }
		public virtual void OnTrimMemory(TrimMemory level) { }
		public virtual void OnWindowFocusChanged(bool hasFocus) { }
		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
		public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;
		public virtual void OnAttachedToWindow() { }

		protected virtual void OnDestroy()
		{
			IsDestroyed = true;
			if (s_current == this)
				s_current = null;
		}

		/// <summary>Back: closes the activity.</summary>
		public virtual void OnBackPressed() => Finish();

		public virtual bool DispatchTouchEvent(MotionEvent ev) => m_content?.DispatchTouchEvent(ev) ?? false;

		public virtual void Finish()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			ActivityStack.Finish(this);
		}

		/// <summary>
		/// Only finishes this activity. Android also removes the task from the recent tasks list.
		/// </summary>
		public void FinishAndRemoveTask() => Finish();
		public void FinishAffinity() => ActivityStack.FinishAll();

		/// <summary>The task goes to the background: no activity is in front until the app is brought back.</summary>
		public bool MoveTaskToBack(bool nonRoot)
		{
			ActivityStack.MoveToBack();
			return true;
		}

		public void SetResult(Result resultCode) { ResultCode = resultCode; ResultData = null; }
		public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }

		public virtual void StartActivityForResult(Intent intent, int requestCode) => ActivityStack.Start(this, intent, requestCode);
		public void StartActivityForResult(Type type, int requestCode) => StartActivityForResult(new Intent(this, type), requestCode);

		public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));

		public virtual void SetContentView(View view)
		{
			var root = (ViewGroup)Window.DecorView;
			root.RemoveAllViews();
			root.AddView(view);
			m_content = root;
			root.Layout(0, 0, Display.ScreenWidth, Display.ScreenHeight);
			root.AttachTree();
		}

		public T FindViewById<T>(int id) where T : View => m_content?.FindViewById(id) as T;
		public View FindViewById(int id) => m_content?.FindViewById(id);

		/// <summary>The menu is built again after the current message (as on Android).</summary>
		public void InvalidateOptionsMenu() => new Handler(Looper.MainLooper).Post(CreateOptionsMenu);

		/// <summary>Builds the options menu when the activity comes to the front: the activity's items, then those of its
		/// fragments that have an options menu; it is shown when one of them says so.</summary>
		internal void CreateOptionsMenu()
		{
			if (IsDestroyed)
				return;
			var menu = new Menu();
			var fragmentActivity = this as Android.Support.V4.App.FragmentActivity;
			var show = OnCreateOptionsMenu(menu);
			show |= fragmentActivity?.CreateFragmentMenus(menu) ?? false;
			if (show)
			{
				OnPrepareOptionsMenu(menu);
				fragmentActivity?.PrepareFragmentMenus(menu);
			}
			m_menu = show ? menu : new Menu();
		}

		/// <summary>Selects an options-menu item (the host's "menu ID" command).</summary>
		internal bool SelectMenuItem(IMenuItem item) => OnOptionsItemSelected(item);

		/// <summary>Where the activity is in its lifecycle (the stack moves it, see ActivityStack).</summary>
		internal enum LifeState { Initialized, Started, Resumed, Paused, Stopped, Destroyed }
		internal LifeState State = LifeState.Initialized;

		internal void PerformCreate(Bundle state) { OnCreate(state); ActivityStack.Raise(c => c.OnActivityCreated(this, state)); }
		internal void PerformStart() { OnStart(); State = LifeState.Started; ActivityStack.Raise(c => c.OnActivityStarted(this)); }
		internal void PerformResume() { OnResume(); s_current = this; State = LifeState.Resumed; OnPostResume(); ActivityStack.Raise(c => c.OnActivityResumed(this)); new Handler(Looper.MainLooper).Post(() => { if (!IsDestroyed) CreateOptionsMenu(); }); OnWindowFocusChanged(true); }
		internal void PerformPostCreate(Bundle state) => OnPostCreate(state);
		internal void PerformRestart() { OnRestart(); PerformStart(); }
		internal void PerformPause()
		{
			OnPause();
			State = LifeState.Paused;
			if (s_current == this)
				s_current = null;
			ActivityStack.Raise(c => c.OnActivityPaused(this));
		}
		internal void PerformStop() { OnStop(); State = LifeState.Stopped; ActivityStack.Raise(c => c.OnActivityStopped(this)); }
		internal void PerformDestroy() { OnDestroy(); State = LifeState.Destroyed; IsDestroyed = true; ActivityStack.Raise(c => c.OnActivityDestroyed(this)); }
		internal void PerformSaveInstanceState(Bundle outState) { OnSaveInstanceState(outState); ActivityStack.Raise(c => c.OnActivitySaveInstanceState(this, outState)); }
		internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
		internal void PerformNewIntent(Intent intent) { Intent = intent; OnNewIntent(intent); }
		internal void PerformLowMemory() => OnLowMemory();
		internal void PerformConfigurationChanged(Android.Content.Res.Configuration newConfig) => OnConfigurationChanged(newConfig);

		public void RunOnUiThread(Action action)
		{
			if (Looper.MainLooper.IsCurrentThread)
				action();
			else
				new Handler(Looper.MainLooper).Post(action);
		}

		/// <summary>
		/// Unlike Android, no prompt is shown. Each result is whatever CheckCallingOrSelfPermission
		/// gives at once, and it is posted to the UI thread.
		/// </summary>
		public void RequestPermissions(string[] permissions, int requestCode)
		{
			var results = Array.ConvertAll(permissions, p => CheckCallingOrSelfPermission(p));
			new Handler(Looper.MainLooper).Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

		/// <summary>
		/// Always returns true and never throws. Android throws if a feature is requested after
		/// content has been added.
		/// </summary>
		public bool RequestWindowFeature(WindowFeatures featureId) => true;
		public void OverridePendingTransition(int enterAnim, int exitAnim) { }
		public void SetTitle(int titleId) => Title = Android.Content.Res.AppResources.GetString(titleId);
	}

	public enum TrimMemory { Complete = 80, Moderate = 60, Background = 40, UiHidden = 20, RunningCritical = 15, RunningLow = 10, RunningModerate = 5 }

	public class ActionBar : Java.Lang.Object
	{
		public string Title { get; set; }
		public string Subtitle { get; set; }
		public bool IsShowing { get; private set; } = true;
		/// <summary>
		/// Always 0 here, where Android gives the bar's actual height.
		/// </summary>
		public int Height => 0;
		public ActionBarDisplayOptions DisplayOptions { get; set; }
		public View CustomView { get; private set; }
		public bool HomeAsUp { get; private set; }
		public void Show() => IsShowing = true;
		public void Hide() => IsShowing = false;
		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
		public void SetHomeButtonEnabled(bool enabled) { }
		public void SetDisplayShowHomeEnabled(bool showHome) { }
		public void SetDisplayShowTitleEnabled(bool showTitle) { }
		public void SetDisplayShowCustomEnabled(bool showCustom) { }
		public void SetDisplayUseLogoEnabled(bool useLogo) { }
		public void SetLogo(int resId) { }
		public void SetIcon(int resId) { }
		public void SetIcon(Android.Graphics.Drawables.Drawable icon) { }
		public Android.Graphics.Drawables.Drawable Logo { get; private set; }
		public void SetLogo(Android.Graphics.Drawables.Drawable logo) => Logo = logo;
		public void SetTitle(int resId) => Title = Android.Content.Res.AppResources.GetString(resId);
		public void SetCustomView(View view) => CustomView = view;
		public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d) { }
	}

	[Flags]
	public enum ActionBarDisplayOptions { UseLogo = 1, ShowHome = 2, HomeAsUp = 4, ShowTitle = 8, ShowCustom = 16 }

	/// <summary>Marks an activity (Xamarin's [Activity]): only the launcher, no-history and label matter here.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Theme { get; set; }
		public bool NoHistory { get; set; }
		public bool Exported { get; set; }
		public string Icon { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public string ParentActivity { get; set; }
		public bool ExcludeFromRecents { get; set; }
		public bool HardwareAccelerated { get; set; }
		public string Name { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
		public string Label { get; set; }
		public string Logo { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool HardwareAccelerated { get; set; }
		public bool Debuggable { get; set; }
		public bool AllowBackup { get; set; }
		public string Name { get; set; }
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges { Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Keyboard = 16, KeyboardHidden = 32, Navigation = 64, Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048 }

	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5, SensorLandscape = 6, SensorPortrait = 7, FullSensor = 10, Locked = 14 }

	public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
}

namespace Android.Views
{
	[Flags]
	public enum SoftInput { StateUnspecified = 0, StateUnchanged = 1, StateHidden = 2, StateAlwaysHidden = 3, StateVisible = 4, StateAlwaysVisible = 5, AdjustResize = 16, AdjustPan = 32, AdjustNothing = 48 }

	public enum WindowFeatures { NoTitle = 1, ActionBar = 8, ActionBarOverlay = 9, IndeterminateProgress = 5 }
}
