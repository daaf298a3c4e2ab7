/*
 * Shared cancel marker: the name of the UserCancel result type, which detailed error text is
 * compared against.
 */
namespace Lantedor.Mobile.Core.OpenID;

public static class OidcError
{
    public static readonly string UserCancelled = OidcBrowserResultType.UserCancel.ToString();
}
