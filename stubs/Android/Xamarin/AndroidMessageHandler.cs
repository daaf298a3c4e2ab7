// Stand-in for Xamarin.Android.Net.AndroidMessageHandler (the Android-native HttpMessageHandler): real HTTP through
// .NET's handler, with the same server-certificate callback.
namespace Xamarin.Android.Net
{
	public class AndroidMessageHandler : System.Net.Http.HttpClientHandler
	{
	}
}
