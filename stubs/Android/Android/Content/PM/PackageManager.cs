// Stand-in for android.content.pm (Mono.Android binding): the installed app's package information.
using System;

namespace Android.Content.PM
{
	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}

	[Flags]
	public enum ApplicationInfoFlags
	{
		None = 0,
		System = 1,
		Debuggable = 2,
	}

	/// <summary>The app is installed as a release (not debuggable) build.</summary>
	public class ApplicationInfo : Java.Lang.Object
	{
		internal static readonly ApplicationInfo Instance = new ApplicationInfo();
		public ApplicationInfoFlags Flags { get; set; }
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; internal set; }
		public string VersionName { get; internal set; }
		public int VersionCode { get; internal set; }
	}

	public class NameNotFoundException : Android.Util.AndroidException
	{
		public NameNotFoundException(string message) : base(message) { }
	}

	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager();

		/// <summary>Only the app itself is installed.</summary>
		public PackageInfo GetPackageInfo(string packageName, int flags)
		{
			if (packageName != AppManifest.PackageName)
				throw new NameNotFoundException(packageName);
			return new PackageInfo { PackageName = packageName, VersionName = AppManifest.VersionName, VersionCode = AppManifest.VersionCode };
		}

		/// <summary>Enabled states set for the app's components (class name to state).</summary>
		internal readonly System.Collections.Concurrent.ConcurrentDictionary<string, ComponentEnabledState> ComponentStates = new System.Collections.Concurrent.ConcurrentDictionary<string, ComponentEnabledState>();

		public void SetComponentEnabledSetting(ComponentName componentName, ComponentEnabledState newState, ComponentEnableOption flags) => ComponentStates[componentName.ClassName] = newState;
	}
}
