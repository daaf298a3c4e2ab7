// Stand-in for android.content.Context / ContextWrapper / ContextThemeWrapper (Mono.Android binding). One emulated
// device and one app: the app's private data live in the data folder (see Runtime/DataFolder.cs), system services
// are process-wide, every permission is granted.
using System;
using System.Collections.Concurrent;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Content
{
	public enum FileCreationMode
	{
		Private = 0,
		WorldReadable = 1,
		WorldWriteable = 2,
		Append = 32768,
	}

	public abstract class Context : Java.Lang.Object
	{
		public const string AudioService = "audio";
		public const string ConnectivityService = "connectivity";
		public const string InputMethodService = "input_method";
		public const string KeyguardService = "keyguard";
		public const string NotificationService = "notification";
		public const string TelecomService = "telecom";
		public const string WindowService = "window";
		public const string LayoutInflaterService = "layout_inflater";
		public const string ActivityService = "activity";
		public const string TelephonyService = "phone";
		public const string AccountService = "account";

		static readonly ConcurrentDictionary<string, Java.Lang.Object> s_services = new ConcurrentDictionary<string, Java.Lang.Object>();

		protected Context() { }
		protected Context(IntPtr javaReference, JniHandleOwnership transfer) { }

		public virtual Context ApplicationContext => Android.App.Application.Context;
		public virtual string PackageName => AppManifest.PackageName;
		public virtual PackageManager PackageManager => PackageManager.Instance;
		public virtual ApplicationInfo ApplicationInfo => ApplicationInfo.Instance;
		public virtual Resources Resources => Resources.Instance;
		public virtual Android.OS.Looper MainLooper => Android.OS.Looper.MainLooper;

		public virtual Java.IO.File FilesDir => new Java.IO.File(DataFolder.Sub("files"));

		/// <summary>The app's folder on the (always mounted) shared storage; type names a sub-folder.</summary>
		public virtual Java.IO.File GetExternalFilesDir(string type)
		{
			var path = DataFolder.Sub(System.IO.Path.Combine("external", "files"));
			if (!string.IsNullOrEmpty(type))
				path = DataFolder.Sub(System.IO.Path.Combine("external", "files", type));
			return new Java.IO.File(path);
		}

		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

		public string GetString(int resId) => Resources.GetString(resId);
		/// <summary>
		/// Formatting uses .NET placeholders such as {0}, so Android's Java-style ones such as %1$s
		/// are left unreplaced here.
		/// </summary>
		public string GetString(int resId, params Java.Lang.Object[] formatArgs) => string.Format(Resources.GetString(resId), formatArgs);

		public virtual AssetManager Assets => AssetManager.Instance;
		public virtual Resources.Theme Theme => Resources.Theme.Instance;

		public TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs) => new TypedArray(set, attrs);
		/// <summary>
		/// defStyleAttr and defStyleRes are ignored in this stub, while Android falls back to them
		/// for attributes the set lacks.
		/// </summary>
		public TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => new TypedArray(set, attrs);

		/// <summary>Starts the activity the intent names (see Android.App.ActivityStack).</summary>
		public virtual void StartActivity(Intent intent) => Android.App.ActivityStack.Start(this as Android.App.Activity, intent, -1);
		public virtual void StartActivity(Type type) => StartActivity(new Intent(this, type));

		public virtual Permission CheckCallingOrSelfPermission(string permission) => Permission.Granted;

		/// <summary>Receivers registered at run time, with the action each listens to.</summary>
		internal static readonly ConcurrentDictionary<BroadcastReceiver, string> Receivers = new ConcurrentDictionary<BroadcastReceiver, string>();

		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			// Only the filter's Action is kept, while an Android filter can match several actions.
			Receivers[receiver] = filter.Action;
			return null;
		}

		/// <summary>As on Android, unregistering a receiver that is not registered throws.</summary>
		public void UnregisterReceiver(BroadcastReceiver receiver)
		{
			if (!Receivers.TryRemove(receiver, out _))
				throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
		}

		public ContentResolver ContentResolver => ContentResolver.Instance;

		/// <summary>The layout inflater is the context's own; the other services are process-wide.</summary>
		public virtual Java.Lang.Object GetSystemService(string name) => name == LayoutInflaterService ? Android.Views.LayoutInflater.From(this) : s_services.GetOrAdd(name, CreateService);

		static Java.Lang.Object CreateService(string name)
		{
			switch (name)
			{
				case AudioService: return new Android.Media.AudioManager();
				case ConnectivityService: return new Android.Net.ConnectivityManager();
				case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
				case KeyguardService: return new Android.App.KeyguardManager();
				case NotificationService: return new Android.App.NotificationManager();
				case TelecomService: return new Android.Telecom.TelecomManager();
				case WindowService: return new Android.Views.WindowManager();
				case ActivityService: return new Android.App.ActivityManager();
				case TelephonyService: return new Android.Telephony.TelephonyManager();
				case AccountService: return new Android.Accounts.AccountManager();
				default: return null;
			}
		}
	}

	public class ContextWrapper : Context
	{
		public ContextWrapper(Context baseContext) { BaseContext = baseContext; }
		protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		protected ContextWrapper() { }

		public Context BaseContext { get; }
	}
}

namespace Android.Views
{
	public class ContextThemeWrapper : Android.Content.ContextWrapper
	{
		public ContextThemeWrapper() { }
		protected ContextThemeWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}

namespace Android.Content
{
	public class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();
	}
}
