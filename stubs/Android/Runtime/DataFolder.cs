// Stand-in detail: where the emulated device keeps an app's private data (Context.FilesDir, SharedPreferences,
// the AndroidKeyStore). The folder is $ANDROID_DATA_DIR, or <temp>/android-data when the variable is not set.
using System;
using System.IO;

namespace Android.Runtime
{
	internal static class DataFolder
	{
		public static string Root
		{
			get
			{
				var root = Environment.GetEnvironmentVariable("ANDROID_DATA_DIR");
				if (string.IsNullOrEmpty(root))
					root = Path.Combine(Path.GetTempPath(), "android-data");
				Directory.CreateDirectory(root);
				return root;
			}
		}

		public static string Sub(string name)
		{
			var path = Path.Combine(Root, name);
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
