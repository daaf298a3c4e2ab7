/*
 * Portal API calls that each take the login credentials and return a RestApiCommandResult. They
 * cover paged lists of user sites and client accounts, one client account by id, Security Center
 * credentials for a user and account, and an activity trace for an account. Paging defaults to
 * page 1 with 10 items.
 */
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.RestCommands.Portal.V2;

namespace Lantedor.Sollarel.Mobile.Core.RestApi
{
    public interface IPortalApiProvider
    {
        Task<RestApiCommandResult<GetUserSitesCommandResult>> GetUserSitesAsync(ISollarelLoginCredentials loginCredentials, CancellationToken cancellationToken, int pageNumber = 1, int pageSize = 10);

        /// <summary>
        /// userId is nullable, so this call can be made without a user id.
        /// </summary>
        Task<RestApiCommandResult<GetClientAccountsCommandResult>> GetClientAccountsAsync(ISollarelLoginCredentials loginCredentials, int? userId, CancellationToken cancellationToken, int pageNumber = 1, int pageSize = 10);

        Task<RestApiCommandResult<GetClientAccountByIdCommandResult>> GetClientAccountByIdAsync(ISollarelLoginCredentials loginCredentials, int accountId, CancellationToken cancellationToken);

        Task<RestApiCommandResult<GetSecurityCenterCredentialCommandResult>> GetSecurityCenterCredentialAsync(ISollarelLoginCredentials loginCredentials, int userId, int accountId, CancellationToken cancellationToken);

        /// <summary>
        /// TraceableActivity currently holds only Logon, valued zero.
        /// </summary>
        Task<RestApiCommandResult<TraceAccountActivityCommandResult>> TraceAccountActivityAsync(ISollarelLoginCredentials loginCredentials, int accountId, string accountName, TraceableActivity activity, CancellationToken cancellationToken);
    }
}
