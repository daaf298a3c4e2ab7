/*
 * Whether the sign-in browser is visible or hidden.
 */
namespace Lantedor.Mobile.Core.OpenID
{
    public enum OidcDisplayMode
    {
        Visible,
        Hidden
    }
}
