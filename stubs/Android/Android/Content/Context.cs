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

		public virtual Permission CheckCallingOrSelfPermission(string permission) => Permission.Granted;

		public virtual Java.Lang.Object GetSystemService(string name) => s_services.GetOrAdd(name, CreateService);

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
