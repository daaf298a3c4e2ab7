/*
 * Gives callers one async method per portal REST operation, and each follows the same path: reject
 * null credentials, build connection info from the credentials and the portal endpoint, wrap it
 * with the call's arguments in a command object, then run that command and return its typed
 * result. The class keeps no state between calls, and the endpoint is resolved afresh for every
 * request through the dependency container. The cancellation token reaches only the command's
 * execution, not the endpoint lookup.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.RestCommands.Portal.V2;

namespace Lantedor.Sollarel.Mobile.Core.RestApi.V2
{
    public class PortalApiProvider : IPortalApiProvider
    {
        public async Task<RestApiCommandResult<GetClientAccountByIdCommandResult>> GetClientAccountByIdAsync(ISollarelLoginCredentials loginCredentials,
            int accountId, CancellationToken cancellationToken)
        {
            // Because the method is async, this exception is stored in the returned task rather
            // than thrown at the call site, so callers see it when they await.
            if (loginCredentials == null)
            {
                throw new ArgumentNullException(nameof(loginCredentials));
            }

            // ConfigureAwait(false) lets the rest of the method continue on any thread, and
            // nothing after it relies on the caller's context.
            var connectionInfo = await GetConnectionInfoAsync(loginCredentials)
                .ConfigureAwait(false);

            var apiCommand = new GetClientAccountByIdCommand(connectionInfo, accountId);

            // Failures and cancellation from the command reach the caller through this await,
            // because nothing here catches them.
            return await apiCommand.ExecuteAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<RestApiCommandResult<GetClientAccountsCommandResult>> GetClientAccountsAsync(ISollarelLoginCredentials loginCredentials, int? userId, CancellationToken cancellationToken,
                int pageNumber = 1, int pageSize = 10)
        {
            if (loginCredentials == null)
            {
                throw new ArgumentNullException(nameof(loginCredentials));
            }
            var connectionInfo = await GetConnectionInfoAsync(loginCredentials)
                .ConfigureAwait(false);

            // The userId may be null, and the paging values are passed on unchecked; when they are
            // omitted, page 1 with 10 items is requested.
            var apiCommand = new GetClientAccountsCommand(connectionInfo, userId, pageNumber, pageSize);

            return await apiCommand.ExecuteAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<RestApiCommandResult<GetSecurityCenterCredentialCommandResult>> GetSecurityCenterCredentialAsync(ISollarelLoginCredentials loginCredentials,
            int userId, int accountId, CancellationToken cancellationToken)
        {
            if (loginCredentials == null)
            {
                throw new ArgumentNullException(nameof(loginCredentials));
            }

            var connectionInfo = await GetConnectionInfoAsync(loginCredentials)
                .ConfigureAwait(false);
            var apiCommand = new GetSecurityCenterCredentialCommand(connectionInfo, userId, accountId);

            return await apiCommand.ExecuteAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<RestApiCommandResult<GetUserSitesCommandResult>> GetUserSitesAsync(ISollarelLoginCredentials loginCredentials, CancellationToken cancellationToken,
            int pageNumber = 1, int pageSize = 10)
        {
            if (loginCredentials == null)
            {
                throw new ArgumentNullException(nameof(loginCredentials));
            }

            var connectionInfo = await GetConnectionInfoAsync(loginCredentials)
                .ConfigureAwait(false);
            var apiCommand = new GetUserSitesCommand(connectionInfo, pageNumber, pageSize);

            return await apiCommand.ExecuteAsync(cancellationToken).ConfigureAwait(false);
        }

        public async Task<RestApiCommandResult<TraceAccountActivityCommandResult>> TraceAccountActivityAsync(ISollarelLoginCredentials loginCredentials, int accountId, string accountName,
            TraceableActivity activity, CancellationToken cancellationToken)
        {
            if (loginCredentials == null)
            {
                throw new ArgumentNullException(nameof(loginCredentials));
            }

            var connectionInfo = await GetConnectionInfoAsync(loginCredentials)
                .ConfigureAwait(false);
            var apiCommand = new TraceAccountActivityCommand(connectionInfo, accountId, accountName, activity);

            return await apiCommand.ExecuteAsync(cancellationToken).ConfigureAwait(false);
        }

        private async Task<SollarelConnectionInfo> GetConnectionInfoAsync(ISollarelLoginCredentials credentials)
        {
            // The provider is resolved from the global container on each call, so every request
            // uses whatever portal endpoint it returns at that moment.
            var endPointProvider = DependencyResolver.Container.Resolve<IEndPointProvider>();

            var endPoint = await endPointProvider.GetPortalEndPointAsync().ConfigureAwait(false);

            // Username and password are read from the credentials at call time, and every
            // connection gets the fixed values application/xml and en alongside the endpoint's
            // REST URL.
            return new SollarelConnectionInfo(credentials.Username, credentials.Password,
                endPoint.RestUrl,
                "application/xml",
                "en",
                String.Empty);
        }
    }

}
