using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;

namespace Lantedor.ScMobile.Core.ViewModels
{
    /// <summary>
    /// Simple interface to handle RESTCommands.
    /// Uses Dependency injection to resolve commands that the model can use. 
    /// </summary>
    public abstract class ViewModelBase
    {
        [Dependency]
        public ISecurityCenterPersistentStore ConfigStore { get; set; }

        [Dependency]
        protected IAuthenticationProvider AuthenticationProvider { get; set; }

        /// <summary>
        /// Null when the injected provider is not the ScMobile kind; callers that need it check for
        /// null.
        /// </summary>
        protected IScMobileAuthenticationProvider ScMobileAuthenticationProvider => AuthenticationProvider as IScMobileAuthenticationProvider;

        private readonly object m_ctsLock = new object();
        private CancellationTokenSource m_reloginCts;
        private TaskCompletionSource<int> m_reloginTaskCompletionSource;
        private CancellationTokenSource m_serverApiCts;

        /// <summary>
        /// Gets the connection's unique identifier
        /// </summary>
        public Guid ConnectionId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelBase"/> class.
        /// Default implementation resolves all the rest api command objects.
        /// </summary>
        protected ViewModelBase(Guid connectionId)
        {
            // Dependencies are resolved first because the empty-id fallback reads the
            // authentication provider.
            this.ResolveAllDependencies();
            ConnectionId = connectionId;
            // An empty Guid, the parameter default, means use the provider's current connection
            // id.
            if (connectionId == Guid.Empty
                && ScMobileAuthenticationProvider != null)
            {
                ConnectionId = ScMobileAuthenticationProvider.ConnectionId;
            }
        }

        /// <summary>
        /// Synchronous cancellation of any pending operation
        /// </summary>
        public virtual void Cancel()
        {
            lock (m_ctsLock)
            {
                // Order is important !! 
                if (m_serverApiCts != null)
                {
                    m_serverApiCts.Cancel();
                }
                if (m_reloginCts != null)
                {
                    m_reloginCts.Cancel();
                }
            }
        }

        /// <summary>
        /// Asynchronous cancellation of any pending operation
        /// </summary>
        public virtual Task CancelAsync()
        {
            // Returns a task that finishes once ReLogin has released its state, or one already
            // completed if no relogin is running.
            lock (m_ctsLock)
            {
                // Order is important !!
                if (m_reloginCts == null)
                {
                    // No relogin in progress, so let's say the Cancel returns immediately
                    return Task.FromResult(0);
                }

                if (m_reloginTaskCompletionSource == null)
                    throw new Exception("Inconsistent states: m_reloginCts vs m_reloginTaskCompletionSource");

                // If relogin is in progress, we'll wait for its cancellation completion
                var reloginCancelledTask = m_reloginTaskCompletionSource.Task;
                m_reloginCts.Cancel();
                return reloginCancelledTask;
            }
        }

        /// <summary>
        /// Retries at most once: only a 401 response or a non-cancelled network failure triggers
        /// relogin and one rerun; any other failure is returned as is.
        /// </summary>
        protected async Task<RestApiCommandResult<T>> ExecuteAsyncWithRetry<T>(
            CancellationToken cancellationToken, ConnectionInfo connectionInfo,
            Func<ConnectionInfo, Task<RestApiCommandResult<T>>> executeAsyncFunc)
        {
            var result = await executeAsyncFunc(connectionInfo).ConfigureAwait(false);
            if (!result.Succeeded)
            {
                // Check if an error is caused by an expired session.
                var restApiException = result.Error as RestApiResponseException;
                if (restApiException != null
                    && restApiException.IsHttpError
                    && restApiException.ErrorCode == (int)System.Net.HttpStatusCode.Unauthorized)
                {
                    result = await ReLogin(connectionInfo, executeAsyncFunc);
                }
                else if (!cancellationToken.IsCancellationRequested
                         && (result.Error is TaskCanceledException
                             || result.Error is HttpException))
                {
                    // The request failed due to a network error, try to reconnect and retry if this is not a cancellation
                    // NOTE: Not doing this test could result in a connection storm when many clients do a Cancel
                    // NOTE (2): should not call this if the request was canceled, otherwise an exception will be thrown in XWT...
                    if (ScMobileAuthenticationProvider != null)
                    {
                        // Settings are refreshed before relogin so the new login goes to the
                        // updated server address or ports.
                        await UpdateCommunicationSettings();
                        result = await ReLogin(connectionInfo, executeAsyncFunc);
                    }
                }
            }
            return result;
        }

        protected async Task<RestApiCommandResult<T>> ExecuteAsyncWithRetry<T>(ConnectionInfo connectionInfo, Func<ConnectionInfo, Task<RestApiCommandResult<T>>> executeAsyncFunc)
        {
            return await ExecuteAsyncWithRetry(CancellationToken.None, connectionInfo, executeAsyncFunc);
        }

        private async Task<RestApiCommandResult<T>> ReLogin<T>(ConnectionInfo connectionInfo, Func<ConnectionInfo, Task<RestApiCommandResult<T>>> executeAsyncFunc)
        {
            TaskCompletionSource<int> ownTaskCompletionSource;
            CancellationToken reloginToken;
            lock (m_ctsLock)
            {
                // Both fields are replaced unguarded, so a second concurrent relogin takes them
                // over; each relogin keeps its own token and completion source locally.
                m_reloginTaskCompletionSource = new TaskCompletionSource<int>();
                m_reloginCts = new CancellationTokenSource();
                ownTaskCompletionSource = m_reloginTaskCompletionSource;
                reloginToken = m_reloginCts.Token;
            }

            var reloginResult =
                await
                    AuthenticationProvider.ReLoginAsync(ConnectionId, connectionInfo, reloginToken)
                        .ConfigureAwait(false);

            lock (m_ctsLock)
            {
                // Cleared only if no later relogin took the fields over. The source is completed
                // outside the lock, so continuations of CancelAsync never run while it is held.
                if (m_reloginTaskCompletionSource == ownTaskCompletionSource)
                {
                    m_reloginCts = null;
                    m_reloginTaskCompletionSource = null;
                }
            }
            ownTaskCompletionSource.TrySetResult(0);

            if (!reloginResult.Succeeded)
                return new RestApiCommandResult<T>(reloginResult.Error, "");

            // Keeps the stored username, password and server information and swaps only the
            // session id from the relogin.
            var newConnectionInfo = new ConnectionInfo(
                new MobileSession(connectionInfo.MobileSession.Username,
                    connectionInfo.MobileSession.Password,
                    reloginResult.Result.SessionId),
                connectionInfo.ServerInformation);

            return await executeAsyncFunc(newConnectionInfo).ConfigureAwait(false);
        }

        /// <summary>
        /// Updates the settings for the CommunicationProvider (handles server failovers, opened ports, etc.)
        /// </summary>
        private async Task UpdateCommunicationSettings()
        {
            // Uses the most recently stored server configuration.
            ServerConfigurationModel serverConfigurations = ConfigStore.ServerConfigurations.LastConfiguration;

            // Do not communicate with the server if the user wants to use HTTPS. Not doing so prevents us from having to ask him credentials.
            // Also, depending on the server configuration (ex: default ports replaced by others), we may fail to contact it during a failover.
            if (serverConfigurations.Https == false)
            {
                var serverApiCts = new CancellationTokenSource();
                lock (m_ctsLock)
                {
                    m_serverApiCts = serverApiCts;
                }

                await ScMobileAuthenticationProvider.UpdateCommunicationSettingsAsync(serverConfigurations,
                    serverApiCts.Token);

                lock (m_ctsLock)
                {
                    if (m_serverApiCts == serverApiCts)
                    {
                        m_serverApiCts = null;
                    }
                }
            }
        }
    }
}
