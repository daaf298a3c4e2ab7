using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.RestCommands.Portal;
using Lantedor.Sollarel.Mobile.Core.RestCommands.Portal.V2;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.Sollarel.Mobile.Core.Authentication.V2
{
    /// <summary>
    /// The sollarel authentication provider.
    /// </summary>
    public sealed class SollarelAuthenticationProvider : ISollarelAuthenticationProvider
    {
        /// <summary>
        /// Gets all connections.
        /// </summary>
        public ConcurrentDictionary<Guid, MobileUserConnectionInfo> Connections => m_connections;

        /// <summary>
        /// Gets or sets current credentials.
        /// </summary>
        public ILoginCredentials CurrentCredentials { get; set; }

        /// <summary>
        /// Gets or sets Current <see cref="ISollarelLoginCredentials"/>.
        /// </summary>
        public ISollarelLoginCredentials CurrentSollarelCredentials { get; set; }

        /// <summary>
        /// Gets or sets the Sollarel Api, used to create portal requests.
        /// </summary>
        [Dependency] 
        public IPortalApiProvider PortalApi { get; set; }

        /// <summary>
        /// Resolved by ResolveAllDependencies in the constructor, so it is null until that call has
        /// run.
        /// </summary>
        [Dependency]
        private IIdentityService IdentityService { get; set; }

        /// <summary>
        /// Exposes the live dictionary rather than a copy, so readers must hold m_lock like every
        /// writer in this class.
        /// </summary>
        internal Dictionary<Guid, List<TaskCompletionSource<RestApiCommandResult<LoginCommandResult>>>> PendingReLoginTasks => m_pendingReLoginTasks;

        private readonly ConcurrentDictionary<Guid, MobileUserConnectionInfo> m_connections = new ConcurrentDictionary<Guid, MobileUserConnectionInfo>();

        /// <summary>
        /// Guards m_pendingReLoginTasks and m_reloginCancellationTokenSources, which are plain
        /// dictionaries and need this lock for every access.
        /// </summary>
        private readonly object m_lock = new object();

        /// <summary>
        /// One list of waiting completion sources per connection id; every concurrent ReLoginAsync
        /// caller for the same id adds one entry, and a single re-login result is pushed to all of
        /// them.
        /// </summary>
        private readonly Dictionary<Guid, List<TaskCompletionSource<RestApiCommandResult<LoginCommandResult>>>> m_pendingReLoginTasks = new Dictionary<Guid, List<TaskCompletionSource<RestApiCommandResult<LoginCommandResult>>>>();

        /// <summary>
        /// An entry present for a connection id means a re-login is already running for it;
        /// ReLoginInternalAsync removes it when done, which lets the next request start a fresh
        /// one.
        /// </summary>
        private readonly Dictionary<Guid, CancellationTokenSource> m_reloginCancellationTokenSources = new Dictionary<Guid, CancellationTokenSource>();

        /// <summary>
        /// The relogin failed event.
        /// </summary>
        public event SollarelReloginFailedDelegate ReloginFailed;

        /// <summary>
        /// The login successful handler.
        /// </summary>
        public event EventHandler<MobileServerLogonSucceeded> LoginSuccessfulHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="SollarelAuthenticationProvider"/> class.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="Exception"></exception>
        public SollarelAuthenticationProvider()
        {
            // Fills the [Dependency] properties such as PortalApi and IdentityService; members
            // that use them fail if this does not run first.
            this.ResolveAllDependencies();
        }

        /// <summary>
        /// Forces the sdk to logout from sollarel and mobile servers
        /// </summary>
        public void ForceLogout(bool clearPersistentData)
        {
            var connectionIds = m_connections.Keys;
            var connections = new List<ConnectionInfo>();

            foreach (var connectionId in connectionIds)
            {
                var mobileUser = m_connections[connectionId];
                connections.Add(mobileUser.ConnectionInfo);

                // Waiting ReLoginAsync callers are cancelled here so they stop waiting for the
                // session being dropped.
                lock (m_lock)
                {
                    if (m_pendingReLoginTasks.ContainsKey(connectionId))
                    {
                        foreach (var taskCompletionSource in m_pendingReLoginTasks[connectionId].ToList())
                        {
                            taskCompletionSource.TrySetCanceled();
                        }
                    }
                }
            }

            // Connections are cleared before credentials are nulled, so a later
            // LoginToMobileServerAsync throws AuthenticationException instead of reusing a dropped
            // session.
            m_connections.Clear();
            CurrentSollarelCredentials = null;
            IdentityService.ForgetToken();

            // The stored credential is only removed when asked and when a persistent store is
            // registered; with no store registered this step is skipped.
            if (clearPersistentData && DependencyResolver.Container.TryResolve<IPersistentStore>(out var persistentStore))
            {
                persistentStore.Remove<SollarelCredential>(nameof(SollarelCredential));
            }
        }

        /// <summary>
        /// Gets all connection ids.
        /// </summary>
        /// <returns>The all connection ids.</returns>
        public ICollection<Guid> GetAllConnectionIds()
        {
            var connectionIds = new HashSet<Guid>();
            // The field is readonly and set at construction, so this check never fails; the result
            // is a copy of the ids taken at this moment.
            if (m_connections != null)
            {
                foreach (var key in m_connections.Keys)
                {
                    connectionIds.Add(key);
                }
            }

            return connectionIds;
        }

        /// <summary>
        /// Gets the connection info of a mobile server by its connection id.
        /// </summary>
        /// <param name="connectionId">The connection id.</param>
        /// <returns>
        /// The <see cref="ConnectionInfo"/> matching the connection id.
        /// </returns>
        public MobileUserConnectionInfo GetConnectionInfo(Guid connectionId)
        {
            // Returns null for an unknown or removed id instead of throwing.
            return m_connections.TryGetValue(connectionId, out var connectionInfo)
                ? connectionInfo
                : null;
        }

        /// <summary>
        /// Log in to the Sollarel admin portal.
        /// Request a security token.
        /// Request the list of accounts associated with the user.
        /// Store the credentials, if successful, for futur calls to the admin portal and to mobile servers.
        /// </summary>
        /// <param name="credentials">The credentials used to login to the admin portal.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Returns the list of accounts owned by this user.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="AuthenticationException"></exception>
        public async Task<RestApiCommandResult<GetClientAccountsCommandResult>> LoginToAdminPortalAsync(SollarelLoginCredentials credentials, CancellationToken cancellationToken)
        {
            if (credentials == null) throw new ArgumentNullException(nameof(credentials));

            // The accounts request runs first; on failure its result is returned as is and the
            // stored credentials stay unchanged.
            var result = await PortalApi.GetClientAccountsAsync(credentials, null, cancellationToken: cancellationToken);

            if (result.Succeeded)
            {
                try
                {
                    // Credentials are kept only once both the account list and a security token
                    // succeed, so a caller never gets accounts back with
                    // CurrentSollarelCredentials left unset.
                    if (await IdentityService.GetSecurityTokenAsync(credentials) != null)
                    {
                        CurrentSollarelCredentials = credentials;
                    }
                    else
                    {
                        return new RestApiCommandResult<GetClientAccountsCommandResult>(new Exception("Login Error getting security token"));
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the token request becomes a failed result, so callers
                    // never see an exception here after a successful account query.
                    return new RestApiCommandResult<GetClientAccountsCommandResult>(new Exception("Login Error getting security token", ex));
                }
            }

            return result;
        }

        /// <summary>
        /// Log-in to a specific account.
        /// Retrieve the connection information(mobile server address + port) from the cloud.
        /// Create a mobile login command using those credentials.
        /// Validate if the credentials are already used to connect to the same server.
        /// If so, the existing connection is returned. If not, execute the command.
        /// If successful, add the credentials to the list of <see cref="m_connections"/>.
        /// </summary>
        /// <param name="userId">The user Id</param>
        /// <param name="accountId">The account id</param>
        /// <param name="accountName">The account name</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <exception cref="AuthenticationException"></exception>
        /// <returns>Returns the result of the login</returns>
        public async Task<RestApiCommandResult<LoginCommandResult>> LoginToMobileServerAsync(int userId, int accountId, string accountName, CancellationToken cancellationToken)
        {
            if (CurrentSollarelCredentials == null)
               throw new AuthenticationException("Current credentials are null");

            // Asks the portal, asynchronously, for the mobile server connection information
            var credentialResult = await PortalApi.GetSecurityCenterCredentialAsync(CurrentSollarelCredentials, userId, accountId, cancellationToken);
            // Failure to fetch mobile server credentials is reported as a portal failure, which
            // keeps it apart from a rejected mobile server login below.
            if (!credentialResult.Succeeded)
            {
                SendReloginFailedEvent(isPortalFailure: true, credentialResult.Error);
                return new RestApiCommandResult<LoginCommandResult>(credentialResult.Error);
            }

            var credential = credentialResult.Result.Credential;

            var mobileServer = credential.MobileServer;
            if (mobileServer.EndsWith("/"))
                mobileServer = mobileServer.Remove(mobileServer.Length - 1, 1);

            var serverUrl = new Uri($"{mobileServer}:{credential.Port}");

            // Reuses a session only when account, user, username, password and server URL all
            // match; if any of them changed, a new connection id is created.
            var existingCredential = m_connections.FirstOrDefault(x => 
                                    x.Value.AccountId == accountId 
                                    && x.Value.UserId == userId 
                                    && x.Value.ConnectionInfo.MobileSession.Username == credential.UserName && x.Value.ConnectionInfo.MobileSession.Password == credential.Password 
                                    && x.Value.ConnectionInfo.ServerInformation.ServerUrl == serverUrl);  
           
            if (existingCredential.Value != null)
			{
                return new RestApiCommandResult<LoginCommandResult>(new LoginCommandResult
                {
                    ConnectionId = existingCredential.Key,
                    ServerApiVersion = existingCredential.Value.ConnectionInfo.ServerInformation.ApiVersion,
                    SessionId = existingCredential.Value.ConnectionInfo.MobileSession.Id
                });
            }

            var command = new LoginCommand(new ScMobileLoginCredentials(
                credential.UserName,
                credential.Password,
                passwordVerified: true,
                pushAlarms: false,
                serverUri: serverUrl));

            // The trace call is started and not awaited, so its failures never block or fail the
            // login; TraceAccountLogonAsync also catches its own exceptions.
            _ = TraceAccountLogonAsync(accountId, accountName);

            var resultCommand = await command.ExecuteAsync(cancellationToken);
            if (resultCommand.Succeeded)
            {
                // We are only saving the necessary information to execute commands. This object is also sent to RestApiCommands,
                // but uses what it needs to build requests.
                var connectionInfo = new ConnectionInfo(new MobileSession(credential.UserName, credential.Password, resultCommand.Result.SessionId), 
                    new ScMobileServerInformation(serverUrl, resultCommand.Result.ServerApiVersion, resultCommand.Result.ApiLevel, resultCommand.Result.FullVersion));

                // Each new mobile session gets a fresh id, so AddOrUpdate here acts as an add.
                var guid = Guid.NewGuid();
                var mobileConnectionInfo = new MobileUserConnectionInfo(userId, accountId, accountName, connectionInfo);

                m_connections.AddOrUpdate(guid, mobileConnectionInfo, (key, oldValue) => mobileConnectionInfo);

                // The caller receives the new connection id inside the result; later ReLoginAsync
                // calls need it.
                resultCommand.Result.ConnectionId = guid;
                Logger.TraceInformation($"channelId: {resultCommand.ChannelId} - Successfully logged-in to {serverUrl.Host} (apiLevel {resultCommand.Result.ApiLevel})({(string.IsNullOrEmpty(resultCommand.Result.FullVersion) ? "unknown version" : resultCommand.Result.FullVersion)})");

                // Allow to report analytics about a successful login.
                LoginSuccessfulHandler?.Invoke(this, new MobileServerLogonSucceeded(this));
            }
            else
            {
                Logger.TraceWarning($"channelId: {resultCommand.ChannelId} - Could not login to {serverUrl.ToString()}");
                SendReloginFailedEvent(isPortalFailure: false, resultCommand.Error);
            }

            return resultCommand;
        }

        /// <summary>
        /// Logout from all the mobile servers.
        /// Clears the stored credentials about sollarel in general.
        /// </summary>
        /// <returns>Returns the result of the logout. Just returns the first failure out of all logouts.</returns>
        public async Task<RestApiCommandResult<LogoutCommandResult>> LogoutAsync()
        {
            var resultCommands = new List<RestApiCommandResult<LogoutCommandResult>>();
            // The copy of the connection ids and connection infos is taken before clearing, because the
            // logout commands below still need each session.
            var connectionIds = m_connections.Keys;
            var connections = new List<ConnectionInfo>();

            foreach (var connectionId in connectionIds)
            {
                var mobileUser = m_connections[connectionId];
                connections.Add(mobileUser.ConnectionInfo);

                lock (m_lock)
                {
                    if (m_pendingReLoginTasks.ContainsKey(connectionId))
                    {
                        foreach (var taskCompletionSource in m_pendingReLoginTasks[connectionId].ToList())
                        {
                            taskCompletionSource.TrySetCanceled();
                        }
                    }
                }
            }

            m_connections.Clear();
            CurrentSollarelCredentials = null;
            // Local state is wiped before any server logout runs, so even if a server logout
            // fails, this client is already signed out.
            DependencyResolver.Container.Resolve<IIdentityService>().ForgetToken();

            if (DependencyResolver.Container.TryResolve<IPersistentStore>(out var persistentStore))
            {
                persistentStore.Remove<SollarelCredential>(nameof(SollarelCredential));
            }

            foreach (var connection in connections)
            {
                // Logouts run one after another, and every server is tried even when an earlier
                // one failed.
                var result = await new LogoutCommand(connection).ExecuteAsync();
                resultCommands.Add(result);
            }

            // Only the first failure is returned; with no connections, or when all succeed, an
            // empty success result is returned.
            return resultCommands.FirstOrDefault(x => !x.Succeeded)
                    ?? new RestApiCommandResult<LogoutCommandResult>(new LogoutCommandResult());
        }

        /// <summary>
        /// Performs a concurrent-safe re-login from a mobile server attempting to recover from a failed connection.
        /// Will bundle multiple re-login requests for a server to a single one and will send the response to all concurrent re-login requests.
        /// This allows us to group commands that failed because of the same reason.
        /// It is possible to cancel the re-login using the CancellationToken.
        /// </summary>
        /// <param name="connectionId">The connection Id</param>
        /// <param name="failedConnectionInfo">The previous connection info with the mobile server</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <exception cref="AuthenticationException"></exception>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        /// <returns>Returns the result of the login</returns>
        public Task<RestApiCommandResult<LoginCommandResult>> ReLoginAsync(Guid connectionId, ConnectionInfo failedConnectionInfo, CancellationToken cancellationToken)
        {
            // Guid.Empty means LoginToMobileServerAsync never produced an id for this caller.
            if (connectionId == Guid.Empty)
                throw new AuthenticationException("Must have called LoginAsync before calling ReLoginAsync.");
            if (failedConnectionInfo == null)
                throw new AuthenticationException("Must have a prior connection to the mobile server before calling ReLoginAsync.");

            lock (m_lock)
            {
                // Each caller gets its own wrapper task, so cancelling one caller's token does not
                // cancel the others' waits.
                var reloginTask = GetReloginTaskWrapper(connectionId, cancellationToken);
                // Only the first caller for an id starts the actual re-login; later callers just
                // join the pending list under the same lock.
                if (!m_reloginCancellationTokenSources.ContainsKey(connectionId))
                {
                    m_reloginCancellationTokenSources[connectionId] = new CancellationTokenSource();
                    // The inner task returned by ReLoginInternalAsync is not unwrapped; faults are
                    // logged by the continuation and not passed on to callers. It is started
                    // without the shared token, so its cleanup runs even when the last waiter has
                    // already cancelled that token.
                    Task.Factory.StartNew(() =>
                    {
                        return ReLoginInternalAsync(connectionId).ContinueWith(t =>
                        {
                            Logger.TraceError(t.Exception);
                        }, TaskContinuationOptions.OnlyOnFaulted);
                    });
                }
                return reloginTask;
            }
        }

        /// <summary>
        /// Does nothing when error is null or nobody is subscribed; exceptions from subscribers are
        /// logged and swallowed so they cannot break a login path.
        /// </summary>
        public void SendReloginFailedEvent(bool isPortalFailure, Exception error)
        {
            if (ReloginFailed != null && error != null)
            {
                try
                {
                    ReloginFailed(isPortalFailure, error);
                }
                catch (Exception e)
                {
                    Logger.TraceError($"Error when sending ReloginFailedEvent: {e.ToString()}");
                }
            }
        }

        private Task<RestApiCommandResult<LoginCommandResult>> GetReloginTaskWrapper(Guid connectionId, CancellationToken cancellationToken)
        {
            var parentTask = new TaskCompletionSource<RestApiCommandResult<LoginCommandResult>>();
            // The child completion source is the one the shared re-login completes; the parent is
            // what the caller awaits, so a caller-side cancel can end as a result instead of an
            // exception.
            var childTask = new TaskCompletionSource<RestApiCommandResult<LoginCommandResult>>(cancellationToken);
            if (!m_pendingReLoginTasks.ContainsKey(connectionId))
            {
                m_pendingReLoginTasks[connectionId] = new List<TaskCompletionSource<RestApiCommandResult<LoginCommandResult>>>();
            }
            m_pendingReLoginTasks[connectionId].Add(childTask);

            // Blocks a thread-pool thread until either the shared result arrives or this caller's
            // token is cancelled.
            Task.Factory.StartNew(() =>
            {
                // If childTask is done and wasn't canceled by LogOut or something similar, reloginCommand executed and we got a result.
                // If cancellationToken is cancelled, that means a command was completed and the re-login was no longer necessary.
                if (Task.WaitAny(childTask.Task, cancellationToken.AsTask()) == 0 && !childTask.Task.IsCanceled)
                {
                    // Result is read only after the child task ended without cancellation;
                    // ReLoginInternalAsync always completes it with a result, so this does not
                    // throw.
                    parentTask.TrySetResult(childTask.Task.Result);
                }
                else
                {
                    lock (m_lock)
                    {
                        if (m_pendingReLoginTasks.ContainsKey(connectionId))
                        {
                            // When the last waiter for an id leaves, the running re-login is
                            // cancelled because nobody needs its result anymore.
                            m_pendingReLoginTasks[connectionId].Remove(childTask);
                            if (m_pendingReLoginTasks[connectionId].Count == 0 && m_reloginCancellationTokenSources.ContainsKey(connectionId))
                            {
                                m_reloginCancellationTokenSources[connectionId].Cancel();
                            }
                        }
                    }
                    // Cancellation, whether from the caller or from logout, is returned as a
                    // failed result carrying OperationCanceledException instead of a cancelled
                    // task.
                    parentTask.TrySetResult(new RestApiCommandResult<LoginCommandResult>(new OperationCanceledException()));
                }
            }).ContinueWith(t =>
            {
                Logger.TraceError(t.Exception);
            }, TaskContinuationOptions.OnlyOnFaulted);

            return parentTask.Task;
        }

        private async Task ReLoginInternalAsync(Guid connectionId)
        {
            // A throw here, for example from a connection removed by logout or a credential request
            // that fails, becomes the result of every waiter, so the cleanup below always runs.
            RestApiCommandResult<LoginCommandResult> commandResult;
            try
            {
                var mobileUser = m_connections[connectionId];

                // Asks the API about the server info
                var credentialResult = await PortalApi.GetSecurityCenterCredentialAsync(CurrentSollarelCredentials, mobileUser.UserId, mobileUser.AccountId, m_reloginCancellationTokenSources[connectionId].Token);
                if (credentialResult.Succeeded)
                {
                    var mobileServer = credentialResult.Result.Credential.MobileServer;
                    if (mobileServer.EndsWith("/"))
                        mobileServer = mobileServer.Remove(mobileServer.Length - 1, 1);

                    var serverUrl = new Uri($"{mobileServer}:{credentialResult.Result.Credential.Port}");

                    var loginInfo = new ScMobileLoginCredentials(
                        credentialResult.Result.Credential.UserName,
                        credentialResult.Result.Credential.Password,
                        passwordVerified: true,
                        pushAlarms: false,
                        serverUri: serverUrl);

                    // Uses the shared token source, so the login is abandoned once every waiter has
                    // gone.
                    commandResult = await new LoginCommand(loginInfo).ExecuteAsync(m_reloginCancellationTokenSources[connectionId].Token);
                    if (commandResult.Succeeded)
                    {
                        var newConnectionInfo = new ConnectionInfo(
                            new MobileSession(loginInfo.Username, loginInfo.Password, commandResult.Result.SessionId),
                            new ScMobileServerInformation(loginInfo.ServerUri, commandResult.Result.ServerApiVersion, commandResult.Result.ApiLevel, commandResult.Result.FullVersion));

                        Logger.TraceInformation($"channelId: {commandResult.ChannelId} - Successfully logged-in to {loginInfo.ServerUri.Host} (apiLevel {commandResult.Result.ApiLevel})({(string.IsNullOrEmpty(commandResult.Result.FullVersion) ? "unknown version" : commandResult.Result.FullVersion)})");

                        mobileUser.ConnectionInfo = newConnectionInfo;
                        // Keeps the same connection id, so callers holding that id go on using it with
                        // the new session.
                        m_connections[connectionId] = mobileUser;

                        commandResult.Result.ConnectionId = connectionId;

                        // Allow analytics to report a successful login.
                        LoginSuccessfulHandler?.Invoke(this, new MobileServerLogonSucceeded(this));
                    }
                    else
                    {
                        Logger.TraceWarning($"channelId: {commandResult.ChannelId} - Could not login to {loginInfo.ServerUri.ToString()}");
                        SendReloginFailedEvent(isPortalFailure: false, commandResult.Error);
                    }
                }
                else
                {
                    commandResult = new RestApiCommandResult<LoginCommandResult>(credentialResult.Error);
                    SendReloginFailedEvent(isPortalFailure: true, credentialResult.Error);
                }
            }
            catch (Exception ex)
            {
                commandResult = new RestApiCommandResult<LoginCommandResult>(ex);
            }

            lock (m_lock)
            {
                // Completes every waiter with the same result; ToList allows the list to be
                // cleared afterwards. TrySetResult skips a source that logout already cancelled.
                foreach (var taskCompletionSource in m_pendingReLoginTasks[connectionId].ToList())
                {
                    taskCompletionSource.TrySetResult(commandResult);
                }
                m_pendingReLoginTasks[connectionId].Clear();
                m_pendingReLoginTasks.Remove(connectionId);
                // Removing the token source lets the next ReLoginAsync for this id start a new
                // attempt.
                m_reloginCancellationTokenSources.Remove(connectionId);
            }
        }

        // Notify the cloud that the user logged in to the mobile server
        private async Task<RestApiCommandResult<TraceAccountActivityCommandResult>> TraceAccountLogonAsync(int accountId, string accountName)
        {
            try
            {
                return await PortalApi.TraceAccountActivityAsync(CurrentSollarelCredentials, accountId, accountName, TraceableActivity.Logon, CancellationToken.None);
            }
            catch (Exception ex)
            {
                //we do not handle this exception as it is a simple tracer and not the responsibility of this class
                Logger.TraceDebug("SollarelAuthenticationProvider- TraceAccountActivityAsync failed : {0}", ex);
                return new RestApiCommandResult<TraceAccountActivityCommandResult>(ex);
            }
        }
    }
}
