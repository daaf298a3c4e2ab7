using System.Threading.Tasks;

namespace Lantedor.Sollarel.Mobile.Core.Authentication.V2
{
    using Common;

    /// <summary>
    /// Defines the api of the Dependency Service used internally to get security token.
    /// </summary>
    public interface IIdentityService
    {
        /// <summary>
        /// Send command to login sts and fetch new token
        /// </summary>
        /// <returns><see cref="SollarelSecurityToken"/> that is the login to the server.</returns>
        Task<SollarelSecurityToken> GetSecurityTokenAsync(ISollarelLoginCredentials credentials);

        /// <summary>
        /// Clear any STS token consumed by this provider and used by the server to authenticate the user
        /// </summary>
        void ForgetToken();
    }
}
