/*
 * Request kept open for sending: retrieving it yields a multipart request to push parts into and
 * then end, rather than a response.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Http;

namespace Lantedor.Mobile.Core.RestApi.Requests
{
    public interface IPersistentRestApiRequest
    {
        Task<IHttpMultipartRequest> RetrieveRequestAsync();

        Task<IHttpMultipartRequest> RetrieveRequestAsync(CancellationToken? cancellationToken);

        IDictionary<string, IEnumerable<string>> RequestHeaders { get; }
    }
}
