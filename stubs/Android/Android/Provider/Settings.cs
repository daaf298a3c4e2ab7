// Stand-in for android.provider.Settings and android.hardware.biometrics (Mono.Android binding): imported by the
// code, no member called.
namespace Android.Provider
{
	public sealed class Settings : Java.Lang.Object
	{
	}
}

namespace Android.Hardware.Biometrics
{
	public sealed class BiometricManager : Java.Lang.Object
	{
	}
}
