/*
 * Describes a logout outcome as an error flag, error text and raw response.
 */
namespace Lantedor.Mobile.Core.OpenID
{
    public interface IOidcLogoutResult
    {
        bool IsError { get; }
        string Error { get; }
        string Response { get; }
    }
}
