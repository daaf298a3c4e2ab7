using System;
using System.Collections.Generic;
using Lantedor.Mobile.Core.RestApi.Requests;

namespace Lantedor.Mobile.Core.RestApi
{
	/// <summary>
	/// A factory interface to create requests.
	/// </summary>
	public interface IRestApiRequestFactory
	{
		/// <summary>
		/// Creates a Persistent Rest API POST request.
		/// </summary>
		/// <param name="uri">uri of the request.</param>
		/// <param name="timeout">Timeout of the request.</param>
		/// <param name="requestHeaders">The headers to add to each request sent.</param>
		/// <returns>a PersistentRestApiPostRequest instance.</returns>
		IPersistentRestApiRequest CreatePersistentRestApiPostRequest(Uri uri, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders);

		/// <summary>
		/// Creates a Rest API DELETE request.
		/// </summary>
		/// <param name="uri">uri of the request.</param>
		/// <param name="timeout">Timeout of the request.</param>
		/// <param name="requestHeaders">The headers to add to each request sent.</param>
		/// <returns>a RestApiDeleteRequest instance.</returns>
		IRestApiRequest CreateRestApiDeleteRequest(Uri uri, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders);

		/// <summary>
		/// Creates a Rest API GET request.
		/// </summary>
		/// <param name="uri">uri of the request.</param>
		/// <param name="timeout">Timeout of the request.</param>
		/// <param name="requestHeaders">The headers to add to each request sent.</param>
		/// <returns>a RestApiGetRequest instance.</returns>
		IRestApiRequest CreateRestApiGetRequest(Uri uri, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders);

		/// <summary>
		/// Creates a Rest API POST request.
		/// </summary>
		/// <param name="uri">uri of the request.</param>
		/// <param name="payload">The payload to embed inside the request.</param>
		/// <param name="timeout">Timeout of the request.</param>
		/// <param name="requestHeaders">The headers to add to each request sent.</param>
		/// <returns>a RestApiPostRequest instance.</returns>
		IRestApiRequest CreateRestApiPostRequest(Uri uri, byte[] payload, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders);

		/// <summary>
		/// Creates a Rest API PUT request.
		/// </summary>
		/// <param name="uri">uri of the request.</param>
		/// <param name="payload">The payload to embed inside the request.</param>
		/// <param name="timeout">Timeout of the request.</param>
		/// <param name="requestHeaders">The headers to add to each request sent.</param>
		/// <returns>a RestApiPutRequest instance.</returns>
		IRestApiRequest CreateRestApiPutRequest(Uri uri, byte[] payload, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders);

		/// <summary>
		/// Creates a Rest API GET Stream request.
		/// </summary>
		/// <param name="uri">uri of the request.</param>
		/// <param name="timeout">Timeout of the request.</param>
		/// <param name="readWriteTimeout">Read/write timeout.</param>
		/// <param name="requestHeaders">The headers to add to each request sent.</param>
		/// <returns>a RestApiStreamGetRequest instance.</returns>
		IRestApiRequest CreateRestApiStreamGetRequest(Uri uri, TimeSpan timeout, TimeSpan readWriteTimeout, IDictionary<string, IEnumerable<string>> requestHeaders);
	}
}
