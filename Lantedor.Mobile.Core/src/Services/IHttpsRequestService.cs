/*
 * Cancellable GET by URL that returns either the raw HttpResponseMessage or data typed as T, which
 * may be null.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services
{
    public interface IHttpsRequestService
    {
        Task<HttpResponseMessage> GetAsync(string url, CancellationToken cancellationToken = default);

        Task<T?> GetData<T>(string url, CancellationToken cancellationToken = default);
    }
}
