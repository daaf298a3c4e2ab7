// Stand-in detail: what the emulated device knows of the installed app (package name, version), as Android
// reads it from the app's manifest. Defaults: $ANDROID_PACKAGE_NAME, else the entry assembly's name; version 1.0.
using System;
using System.Reflection;

namespace Android.Content
{
	internal static class AppManifest
	{
		static string s_packageName;

		public static string PackageName
		{
			get => s_packageName ??= Environment.GetEnvironmentVariable("ANDROID_PACKAGE_NAME")
				?? (Assembly.GetEntryAssembly()?.GetName().Name ?? "app").ToLowerInvariant();
			set => s_packageName = value;
		}

		public static string VersionName { get; set; } = "1.0";
		public static int VersionCode { get; set; } = 1;
	}
}
