/*
 * Bundles a provider with a browser wrapper and optional redirect settings for one sign-in.
 * Directory and Id read through to the provider, so they follow any later change to its settable
 * properties.
 */
namespace Lantedor.Mobile.Core.Services
{
    public sealed record OidcSignInRequest(OidcProviderData OidcProvider, OpenID.IOidcBrowser Browser)
    {
        public string Directory => OidcProvider.Directory;

        public string Id => OidcProvider.Id;

        /// <summary>
        /// Because this defaults to true, SignInAsync adds prompt=login unless the caller sets it
        /// to false.
        /// </summary>
        public bool RequiresLoginPrompt { get; init; } = true;

        /// <summary>
        /// e.g. http://localhost:7891/callback/
        /// </summary>
        public string? RedirectUri { get; init; }

        /// <summary>
        /// e.g. http://localhost:7891/callback/
        /// </summary>
        public string? PostLogoutRedirectUri { get; init; }

        /// <summary>
        /// e.g "myapp://callback"
        /// </summary>
        public string? CustomUrlScheme { get; init; }
    }
}
