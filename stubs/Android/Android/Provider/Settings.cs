// Stand-in for android.provider.Settings and android.hardware.biometrics (Mono.Android binding): the secure setting
// ANDROID_ID is the device's id, $ANDROID_ID or one made once and kept in the data folder.
namespace Android.Provider
{
	public sealed class Settings : Java.Lang.Object
	{
		public sealed class Secure : Java.Lang.Object
		{
			public const string AndroidId = "android_id";

			public static string GetString(Android.Content.ContentResolver resolver, string name)
			{
				if (name != AndroidId)
					return null;
				var setting = System.Environment.GetEnvironmentVariable("ANDROID_ID");
				if (!string.IsNullOrEmpty(setting))
					return setting;
				var file = System.IO.Path.Combine(Android.Runtime.DataFolder.Root, "android_id");
				lock (typeof(Secure))
				{
					if (!System.IO.File.Exists(file))
						System.IO.File.WriteAllText(file, System.Guid.NewGuid().ToString("N").Substring(0, 16));
					return System.IO.File.ReadAllText(file).Trim();
				}
			}
		}
	}
}

namespace Android.Hardware.Biometrics
{
	public sealed class BiometricManager : Java.Lang.Object
	{
	}
}
