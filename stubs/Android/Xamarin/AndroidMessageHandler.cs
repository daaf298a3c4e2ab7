// Stand-in for Xamarin.Android.Net.AndroidMessageHandler (the Android-native HttpMessageHandler): real HTTP through
// .NET's handler, with the same server-certificate callback; the host name resolves as on the emulated device
// (see Android.Runtime.HostMap).
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Android.Net
{
	public class AndroidMessageHandler : HttpClientHandler
	{
		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			request.RequestUri = global::Android.Runtime.HostMap.Apply(request.RequestUri);
			return base.SendAsync(request, cancellationToken);
		}
	}
}
