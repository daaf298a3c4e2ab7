// Stand-in for android.os.Build (Mono.Android binding): the emulated device is an API 34 (Android 14) phone.
namespace Android.OS
{
	public enum BuildVersionCodes
	{
		JellyBeanMr2 = 18,
		M = 23,
		N = 24,
		O = 26,
		P = 28,
		Q = 29,
		R = 30,
		S = 31,
		Tiramisu = 33,
		UpsideDownCake = 34,
	}

	public static class Build
	{
		public static string Model => "Android stand-in";
		public static string Manufacturer => "stand-in";
		public static string Display => "stand-in " + VERSION.Release;

		public static class VERSION
		{
			public static string Release => "14";
			public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
		}
	}
}
