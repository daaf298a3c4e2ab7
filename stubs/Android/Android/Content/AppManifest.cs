// Stand-in detail: what the emulated device knows of the installed app (package name, version), as Android
// reads it from the app's manifest: Properties/AndroidManifest.xml next to the app assembly (package, versionName,
// versionCode). Defaults: $ANDROID_PACKAGE_NAME, else the entry assembly's name; version 1.0.
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content
{
	internal static class AppManifest
	{
		static string s_packageName;
		static XElement s_manifest;
		static bool s_read;

		static XElement Manifest
		{
			get
			{
				if (!s_read && Android.Content.Res.AppResources.ResourceClass != null)
				{
					s_read = true;
					var path = Path.Combine(Android.Content.Res.AppResources.Root, "Properties", "AndroidManifest.xml");
					if (File.Exists(path))
						s_manifest = XDocument.Load(path).Root;
				}
				return s_manifest;
			}
		}

		static string Attribute(string name, bool android) => (string)Manifest?.Attribute(android ? Android.Util.AttributeSet.AndroidXNs + name : name);

		/// <summary>Forgets the manifest read (the host starts another app).</summary>
		public static void Reset()
		{
			s_packageName = null;
			s_manifest = null;
			s_read = false;
		}

		public static string PackageName
		{
			get => s_packageName ?? Environment.GetEnvironmentVariable("ANDROID_PACKAGE_NAME") ?? Attribute("package", false)
				?? (Assembly.GetEntryAssembly()?.GetName().Name ?? "app").ToLowerInvariant();
			set => s_packageName = value;
		}

		public static string VersionName => Attribute("versionName", true) ?? "1.0";
		public static int VersionCode => int.TryParse(Attribute("versionCode", true), out var code) ? code : 1;
	}
}
