// Stand-in for Android.Resource and Android.Manifest (Mono.Android binding): framework resource ids and
// permission names.
namespace Android
{
	public sealed class Resource
	{
		public sealed class String
		{
			public const int Cancel = 17039360;
		}
	}

	public sealed class Manifest
	{
		public sealed class Permission
		{
			public const string ReadPhoneNumbers = "android.permission.READ_PHONE_NUMBERS";
		}
	}
}

namespace _Microsoft.Android.Resource.Designer
{
	/// <summary>Base of a library's generated Resource class (the .NET Android resource designer assembly).</summary>
	public class Resource
	{
	}
}
