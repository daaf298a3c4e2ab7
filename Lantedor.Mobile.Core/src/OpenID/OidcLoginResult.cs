namespace Lantedor.Mobile.Core.OpenID;

internal class OidcLoginResult : IOidcLoginResult
{
    /// <summary>
    /// Set only by FromCancelledState. UserCancelled is also true when DetailedError equals
    /// OidcError.UserCancelled.
    /// </summary>
    private bool _cancelled;

    public bool IsError { get; init; }

    public bool IsResultValid { get; init; }

    public string AccessToken { get; init; }

    public string Username { get; init; }

    public string Error { get; init; }

    public string DetailedError { get; init; }

    /// <summary>
    /// Gets a value indicating whether user cancelled the web view.
    /// </summary>
    public bool UserCancelled => _cancelled || DetailedError == OidcError.UserCancelled;

    /// <summary>
    /// Gets a result representing an error state.
    /// </summary>
    /// <param name="errorMessage">The error message.</param>
    /// <param name="detailedError">The detailed error.</param>
    /// <returns>The failed result.</returns>
    internal static OidcLoginResult FromErrorState(string errorMessage, string detailedError)
    {
        // Error results are still marked valid, so callers must check IsError rather than
        // IsResultValid.
        return new OidcLoginResult() { IsResultValid = true, IsError = true, Error = errorMessage, DetailedError = detailedError };
    }

    /// <summary>
    /// Gets a result representing a cancelled user.
    /// </summary>
    /// <returns>Create a result representing a cancelled user.</returns>
    internal static OidcLoginResult FromCancelledState()
    {
        // A cancelled result leaves IsResultValid and IsError false and all strings null.
        return new OidcLoginResult() { _cancelled = true };
    }
}
