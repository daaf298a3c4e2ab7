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

		public sealed class Id
		{
			public const int Home = 16908332;
			public const int List = 16908298;
			public const int Empty = 16908292;
			public const int Text1 = 16908308;
		}

		public sealed class Layout
		{
			public const int SimpleListItem1 = 17367043;
			public const int SimpleSpinnerItem = 17367048;
			public const int SimpleSpinnerDropDownItem = 17367049;
		}

		public sealed class Style
		{
			public const int ThemeDialog = 16973835;
		}
	}

	public sealed class Manifest
	{
		public sealed class Permission
		{
			public const string ReadPhoneNumbers = "android.permission.READ_PHONE_NUMBERS";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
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
