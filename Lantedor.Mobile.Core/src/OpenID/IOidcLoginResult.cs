/*
 * Read-only sign-in outcome: error flags and messages, the access token, the username, and whether
 * the user cancelled.
 */
namespace Lantedor.Mobile.Core.OpenID
{
    public interface IOidcLoginResult
    {
        bool IsError { get; }

        bool IsResultValid { get; }

        string AccessToken { get; }

        string Username { get; }

        string Error { get; }

        string DetailedError { get; }

        bool UserCancelled { get; }
    }
}
