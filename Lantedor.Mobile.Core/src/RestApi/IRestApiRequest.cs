/*
 * Disposable single REST request whose response is fetched asynchronously. The cancellation token
 * parameter is nullable, so callers may pass null instead of a token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Http;

namespace Lantedor.Mobile.Core.RestApi
{
    public interface IRestApiRequest : IDisposable
    {
        Task<HttpResponseInformation> RetrieveResponseAsync();
        Task<HttpResponseInformation> RetrieveResponseAsync(CancellationToken? cancellationToken);
        IDictionary<string, IEnumerable<string>> RequestHeaders { get; }
    }
}
