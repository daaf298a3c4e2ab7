/*
 * Builds a POST request whose result is the proxy's IHttpMultipartRequest rather than a response,
 * so PersistentRestApiCommand.OnExecuteAsync can wrap it for the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Http;

namespace Lantedor.Mobile.Core.RestApi.Requests
{
	internal class PersistentRestApiPostRequest : PersistentRestApiRequest
	{
		public PersistentRestApiPostRequest(Uri uri, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders)
			: base(uri, RestCommandMethodType.Post, timeout, requestHeaders)
		{
		}

		public override async Task<IHttpMultipartRequest> RetrieveRequestAsync(CancellationToken? cancellationToken = null)
		{
			// Prepares the proxy that PostAsync uses below, so it has to run first.
			CreateRequest();

			if (cancellationToken != null)
			{
				cancellationToken.Value.ThrowIfCancellationRequested();
			}

			// No payload is passed here; a null token picks the overload without one.
			return cancellationToken == null ? await m_httpClientProxy.PostAsync( Uri ).ConfigureAwait(false) :
				await m_httpClientProxy.PostAsync( Uri, cancellationToken.Value ).ConfigureAwait(false);
		}
	}
}
