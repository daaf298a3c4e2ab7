// Stand-in for namespaces of the Android platform that the code imports without calling a member of them
// (java.interop, android.location, android.preference): one type each so that the imports resolve.
namespace Java.Interop
{
	public static class JavaObjectExtensions
	{
	}
}

namespace Android.Locations
{
	public class Location : Java.Lang.Object
	{
	}
}

namespace Android.Preferences
{
	public static class PreferenceManager
	{
	}
}
