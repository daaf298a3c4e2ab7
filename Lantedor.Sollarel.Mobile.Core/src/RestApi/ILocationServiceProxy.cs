/*
 * Resolves API end points by resource name and checks whether a URI is valid. It also keeps a
 * settable base address.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.RestApi;

namespace Lantedor.Sollarel.Mobile.Core.RestApi
{
    public interface ILocationServiceProxy
    {
        Task<RestApiCommandResult<LocatorServiceApiEndPoint>> GetSollarelApiEndPointAsync(string resourceName);

        Task<bool> IsValidUriAsync(Uri uri, CancellationToken cancellationToken);

        Uri BaseAddress { get; set; }
    }
}
