/*
 * Runs the browser step of an OpenID sign-in from options and returns a result; the call can be
 * cancelled.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.OpenID
{
    public interface IOidcBrowser
    {
        Task<OidcBrowserResult> InvokeAsync(OidcBrowserOptions options, CancellationToken cancellationToken = default);
    }
}
