/*
 * Holds one identity provider entry from the discovery request; its Directory and Id are used to
 * build the sign-in URL and the login_hint.
 */
namespace Lantedor.Mobile.Core.Services
{
    public sealed class OidcProviderData
    {
        public OidcProviderData(string directory, string displayName, string id)
        {
            Directory = directory;
            DisplayName = displayName;
            Id = id;
        }

        public string Directory { get; set; }
        public string DisplayName { get; set; }
        public string Id { get; set; }
    }
}
