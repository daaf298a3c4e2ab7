/*
 * Disposable HTTP client wrapper that exposes PUT, POST, GET and DELETE. Each verb has a plain
 * overload and one taking a CancellationToken, and each returns a task of HttpResponseInformation.
 * Timeout and headers are properties of the proxy, so they apply to the instance rather than to a
 * single call.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Http
{
    public interface IHttpClientProxy : IDisposable
    {
        TimeSpan Timeout { get; set; }
        /// <summary>
        /// Each header name maps to several values, because HTTP headers can repeat.
        /// </summary>
        IDictionary<string, IEnumerable<string>> RequestHeaders { get; set; }

        Task<HttpResponseInformation> PutAsync(Uri uri, byte[] payload);
        Task<HttpResponseInformation> PostAsync(Uri uri, byte[] payload);
        Task<HttpResponseInformation> GetAsync(Uri uri);
        Task<HttpResponseInformation> DeleteAsync(Uri uri);

        Task<HttpResponseInformation> PutAsync(Uri uri, byte[] payload, CancellationToken cancellationToken);
        Task<HttpResponseInformation> PostAsync(Uri uri, byte[] payload, CancellationToken cancellationToken);
        Task<HttpResponseInformation> GetAsync(Uri uri, CancellationToken cancellationToken);
        Task<HttpResponseInformation> DeleteAsync(Uri uri, CancellationToken cancellationToken);
    }
}
