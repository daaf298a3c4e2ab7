/*
 * Browser settings for an OIDC login. The start and end URLs are fixed at construction, and the
 * display mode and timeout are init-only.
 */
namespace Lantedor.Mobile.Core.OpenID;

public sealed class OidcBrowserOptions(string startUrl, string endUrl)
{
    public string StartUrl { get; } = startUrl;
    public string EndUrl { get; } = endUrl;
    public OidcDisplayMode DisplayMode { get; init; }
    public TimeSpan Timeout { get; init; }
}
