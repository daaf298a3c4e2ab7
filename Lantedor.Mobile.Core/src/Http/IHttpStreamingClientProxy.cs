/*
 * Streaming HTTP client. GET yields a complete response, while POST yields an open multipart
 * request that parts are pushed into.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Http
{
    public interface IHttpStreamingClientProxy
    {
        TimeSpan Timeout { get; set; }
        /// <summary>
        /// Kept separate from Timeout and set on its own.
        /// </summary>
        TimeSpan ReadWriteTimeout { get; set; }

        IDictionary<string, IEnumerable<string>> RequestHeaders { get; set; }

        Task<HttpResponseInformation> GetAsync(Uri uri);
        Task<HttpResponseInformation> GetAsync(Uri uri, CancellationToken cancellationToken);

        Task<IHttpMultipartRequest> PostAsync(Uri uri);
        Task<IHttpMultipartRequest> PostAsync(Uri uri, CancellationToken cancellationToken);

        /// <summary>
        /// Lets callers tell a closed-connection exception apart from other failures.
        /// </summary>
        bool IsClosedError(Exception ex);
    }
}
