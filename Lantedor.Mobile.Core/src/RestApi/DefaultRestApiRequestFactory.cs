using System;
using System.Collections.Generic;
using Lantedor.Mobile.Core.RestApi.Requests;

namespace Lantedor.Mobile.Core.RestApi
{
	/// <summary>
	/// Default implementation of <see cref="IRestApiRequestFactory"/>.
	/// </summary>
	public class DefaultRestApiRequestFactory : IRestApiRequestFactory
	{
		/// <summary>
		/// Creates a Persistent Rest API POST request.
		/// </summary>
		/// <param name="uri">uri of the request.</param>
		/// <param name="timeout">Timeout of the request.</param>
		/// <param name="requestHeaders">The headers to add to each request sent.</param>
		/// <returns>a PersistentRestApiPostRequest instance.</returns>
		public IPersistentRestApiRequest CreatePersistentRestApiPostRequest(Uri uri, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders)
		{
			// Each factory method returns a new request, which the caller must dispose.
			return new PersistentRestApiPostRequest(uri, timeout, requestHeaders);
		}

		/// <summary>
		/// Creates a Rest API DELETE request.
		/// </summary>
		/// <param name="uri">uri of the request.</param>
		/// <param name="timeout">Timeout of the request.</param>
		/// <param name="requestHeaders">The headers to add to each request sent.</param>
		/// <returns>a RestApiDeleteRequest instance.</returns>
		public IRestApiRequest CreateRestApiDeleteRequest(Uri uri, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders)
		{
			// The request builds its HTTP client only when its response is retrieved.
			return new RestApiDeleteRequest(uri, timeout, requestHeaders);
		}

		/// <summary>
		/// Creates a Rest API GET request.
		/// </summary>
		/// <param name="uri">uri of the request.</param>
		/// <param name="timeout">Timeout of the request.</param>
		/// <param name="requestHeaders">The headers to add to each request sent.</param>
		/// <returns>a RestApiGetRequest instance.</returns>
		public IRestApiRequest CreateRestApiGetRequest(Uri uri, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders)
		{
			// The request builds its HTTP client only when its response is retrieved.
			return new RestApiGetRequest(uri, timeout, requestHeaders);
		}

		/// <summary>
		/// Creates a Rest API POST request.
		/// </summary>
		/// <param name="uri">uri of the request.</param>
		/// <param name="payload">The payload to embed inside the request.</param>
		/// <param name="timeout">Timeout of the request.</param>
		/// <param name="requestHeaders">The headers to add to each request sent.</param>
		/// <returns>a RestApiPostRequest instance.</returns>
		public IRestApiRequest CreateRestApiPostRequest(Uri uri, byte[] payload, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders)
		{
			// The payload array is passed by reference, so later changes to it show up in the
			// request.
			return new RestApiPostRequest(uri, payload, timeout, requestHeaders);
		}

		/// <summary>
		/// Creates a Rest API PUT request.
		/// </summary>
		/// <param name="uri">uri of the request.</param>
		/// <param name="payload">The payload to embed inside the request.</param>
		/// <param name="timeout">Timeout of the request.</param>
		/// <param name="requestHeaders">The headers to add to each request sent.</param>
		/// <returns>a RestApiPutRequest instance.</returns>
		public IRestApiRequest CreateRestApiPutRequest(Uri uri, byte[] payload, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders)
		{
			// The payload array is passed by reference, so later changes to it show up in the
			// request.
			return new RestApiPutRequest(uri, payload, timeout, requestHeaders);
		}

		/// <summary>
		/// Creates a Rest API GET Stream request.
		/// </summary>
		/// <param name="uri">uri of the request.</param>
		/// <param name="timeout">Timeout of the request.</param>
		/// <param name="readWriteTimeout">Read/write timeout.</param>
		/// <param name="requestHeaders">The headers to add to each request sent.</param>
		/// <returns>a RestApiStreamGetRequest instance.</returns>
		public IRestApiRequest CreateRestApiStreamGetRequest(Uri uri, TimeSpan timeout, TimeSpan readWriteTimeout, IDictionary<string, IEnumerable<string>> requestHeaders)
		{
			// Passing TimeSpan.MinValue as readWriteTimeout leaves the proxy's default in place.
			return new RestApiStreamGetRequest(uri, timeout, readWriteTimeout, requestHeaders);
		}
	}
}
