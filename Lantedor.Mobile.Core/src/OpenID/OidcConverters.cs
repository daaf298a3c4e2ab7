/*
 * Translates between the IdentityModel OidcClient types and this library's own OIDC types. Browser
 * options from the client become OidcBrowserOptions, and an OidcBrowserResult going back becomes
 * the client's BrowserResult. Both enum mappings are one to one and throw
 * ArgumentOutOfRangeException for any value not listed.
 */
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;

namespace Lantedor.Mobile.Core.OpenID;

internal static class OidcConverters
{
    /// <summary>
    /// The result is marked valid even when the client reports an error, and IsError and Error are
    /// copied through unchanged. Username is the value of the user's first claim, or null when
    /// there is no user or no claims.
    /// </summary>
    internal static OidcLoginResult ToValidOidcLoginResult(this LoginResult loginResult)
    {
        return new OidcLoginResult()
        {
            IsResultValid = true,
            IsError = loginResult.IsError,
            Error = loginResult.Error,
            AccessToken = loginResult.AccessToken,
            Username = loginResult.User?.Claims?.FirstOrDefault()?.Value
        };
    }

    internal static OidcBrowserOptions ToOidcBrowserOptions(this BrowserOptions options)
    {
        return new OidcBrowserOptions(options.StartUrl, options.EndUrl)
        {
            DisplayMode = options.DisplayMode.ToOidcDisplayMode(),
            Timeout = options.Timeout
        };
    }

    internal static BrowserResult ToBrowserResult(this OidcBrowserResult result)
    {
        return new BrowserResult()
        {
            Error = result.Error,
            ErrorDescription = result.ErrorDescription,
            Response = result.Response,
            ResultType = result.ResultType.ToBrowserResultType()
        };
    }

    /// <summary>
    /// Only Visible and Hidden are mapped; any other display mode stops the options conversion with
    /// an exception.
    /// </summary>
    private static OidcDisplayMode ToOidcDisplayMode(this DisplayMode displayMode) => displayMode switch
    {
        DisplayMode.Visible => OidcDisplayMode.Visible,
        DisplayMode.Hidden => OidcDisplayMode.Hidden,
        _ => throw new ArgumentOutOfRangeException(nameof(displayMode), displayMode, null)
    };

    private static BrowserResultType ToBrowserResultType(this OidcBrowserResultType resultType) => resultType switch
    {
        OidcBrowserResultType.Success => BrowserResultType.Success,
        OidcBrowserResultType.HttpError => BrowserResultType.HttpError,
        OidcBrowserResultType.UserCancel => BrowserResultType.UserCancel,
        OidcBrowserResultType.Timeout => BrowserResultType.Timeout,
        OidcBrowserResultType.UnknownError => BrowserResultType.UnknownError,
        _ => throw new ArgumentOutOfRangeException(nameof(resultType), resultType, null)
    };
}
