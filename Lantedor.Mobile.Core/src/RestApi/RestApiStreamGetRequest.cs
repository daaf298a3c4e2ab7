/*
 * Sends an HTTP GET through the streaming proxy, which RestApiStreamRequest sets up with the
 * read/write timeout; RestApiGetStreamCommand hands the response to its GetStreamResult type.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.RestApi.Requests;

namespace Lantedor.Mobile.Core.RestApi
{
	internal class RestApiStreamGetRequest : RestApiStreamRequest
	{
		public RestApiStreamGetRequest( Uri uri, TimeSpan timeout, TimeSpan readWriteTimeout, IDictionary<string, IEnumerable<string>> requestHeaders )
			: base( uri, RestCommandMethodType.Get, timeout, readWriteTimeout, requestHeaders )
		{
		}

		public override async Task<HttpResponseInformation> RetrieveResponseAsync(CancellationToken? cancellationToken = null)
		{
			// Must come before GetAsync, which would otherwise run on an unset m_httpClientProxy.
			CreateRequest();
			
			if (cancellationToken != null)
			{
				cancellationToken.Value.ThrowIfCancellationRequested();
			}

			// A null token chooses the overload with no token.
			return cancellationToken == null ?
			    await m_httpClientProxy.GetAsync(Uri).ConfigureAwait(false) :
                await m_httpClientProxy.GetAsync(Uri, cancellationToken.Value).ConfigureAwait(false);
		}
	}
}
