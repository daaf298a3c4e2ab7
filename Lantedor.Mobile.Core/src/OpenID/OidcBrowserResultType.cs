/*
 * Five browser outcomes: success, HTTP error, user cancel, timeout and unknown error.
 */
namespace Lantedor.Mobile.Core.OpenID
{
    public enum OidcBrowserResultType
    {
        Success,
        HttpError,
        UserCancel,
        Timeout,
        UnknownError
    }
}
