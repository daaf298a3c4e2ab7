using System.Net;
using Java.Net;

namespace Lantedor.Mobile.Core.Android.Http
{
	/// <summary>
	/// Status code helpers for the HttpURLConnection-based proxies.
	/// </summary>
	public static class HttpStatusExtensions
	{
		/// <summary>
		/// The Java status is the numeric HTTP code, so it maps one to one.
		/// </summary>
		public static HttpStatusCode ConvertToHttpStatusCode(this HttpStatus status)
		{
			return (HttpStatusCode)(int)status;
		}

		/// <summary>
		/// True for the 2xx codes.
		/// </summary>
		public static bool IsSuccess(this HttpStatusCode statusCode)
		{
			return (int)statusCode >= 200 && (int)statusCode <= 299;
		}
	}
}
