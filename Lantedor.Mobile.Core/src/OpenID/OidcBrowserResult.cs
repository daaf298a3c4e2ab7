/*
 * Init-only data for a browser login outcome: the result type, the raw response and the error
 * details.
 */
namespace Lantedor.Mobile.Core.OpenID;

public sealed class OidcBrowserResult
{
    public OidcBrowserResultType ResultType { get; init; }
    public string Response { get; init; }
    public string Error { get; init; }
    public string ErrorDescription { get; init; }
}
