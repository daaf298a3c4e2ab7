/*
 * Sends an HTTP PUT with a byte payload and returns the response information; RestApiPutCommand
 * supplies the payload, URI, timeout and headers through the factory.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.RestApi.Requests;

namespace Lantedor.Mobile.Core.RestApi
{
	internal class RestApiPutRequest : RestApiRequest
	{
		public byte[] Payload { get; private set; }

		public RestApiPutRequest(Uri uri, byte[] payload, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders)
			: base(uri, RestCommandMethodType.Put, timeout, requestHeaders)
		{
			// Null is rejected, but an empty array is allowed, and RestApiPutCommand turns a null
			// payload into one.
			if (payload == null)
			{
				throw new ArgumentNullException(nameof(payload));
			}
			Payload = payload;
		}

		public override async Task<HttpResponseInformation> RetrieveResponseAsync(CancellationToken? cancellationToken = null)
        {
            CreateRequest();
            if (cancellationToken != null)
            {
                // Cancellation is checked once, after the proxy is set up but before the upload.
                cancellationToken.Value.ThrowIfCancellationRequested();
            }
            return cancellationToken == null ?
                await m_httpClientProxy.PutAsync(Uri, Payload).ConfigureAwait(false) :
                await m_httpClientProxy.PutAsync(Uri, Payload, cancellationToken.Value).ConfigureAwait(false);
        }
    }
}
