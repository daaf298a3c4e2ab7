/*
 * Sends an HTTP GET with the stored headers and timeout and returns the response information that
 * RestApiCommand parses into its result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.RestApi.Requests;

namespace Lantedor.Mobile.Core.RestApi
{
	internal class RestApiGetRequest : RestApiRequest
	{
		public RestApiGetRequest(Uri uri, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders)
			:base(uri, RestCommandMethodType.Get, timeout, requestHeaders)
		{

		}

		public override async Task<HttpResponseInformation> RetrieveResponseAsync(CancellationToken? cancellationToken = null)
		{
			// Resolves and configures the proxy on every call, so a retry sets the field up again
			// before sending.
			CreateRequest();
			if (cancellationToken != null)
			{
				cancellationToken.Value.ThrowIfCancellationRequested();
			}

			// Without a token, the overload that cannot be cancelled is used.
			return cancellationToken == null ? 
                await m_httpClientProxy.GetAsync(Uri).ConfigureAwait( false ) :
				await m_httpClientProxy.GetAsync(Uri, cancellationToken.Value).ConfigureAwait( false );
		}
	}
}
