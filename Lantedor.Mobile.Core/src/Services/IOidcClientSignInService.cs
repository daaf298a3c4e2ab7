/*
 * OpenID Connect client flow. It fetches identity providers from a discovery address and signs in
 * with a request, both cancellable, and signs out synchronously.
 */
using Lantedor.Mobile.Core.OpenID;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Services
{
    public interface IOidcClientSignInService
    {
        Task<List<OidcProviderData>> GetIdpsProviderFromRest(
		    string openIdDiscovery, 
		    CancellationToken cancellationToken);
       
        Task<IOidcLoginResult> SignInAsync(
		    OidcSignInRequest oidcSignInRequest, 
		    CancellationToken cancellationToken);

        void OidcSignOut();
    }
}
