/*
 * Handles two-stage sign-in: a portal login stores the credentials, then per-account Mobile Server
 * logins and relogins run on credentials fetched from the portal. The resulting connections are
 * kept in an immutable dictionary keyed by a generated connection Guid, which readers use without
 * locking. Concurrent LoginToMobileServerAsync calls for the same user, account and name share one
 * internal attempt, and so do ReLoginAsync calls for the same connection Guid. Each caller waits
 * on its own TaskCompletionSource in a pending list, and each list has its own shared
 * CancellationTokenSource. The Post methods complete those waiters, the cancel callbacks drop
 * single waiters, and ForceLogout cancels and clears everything.
 */
using AutoMapper;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Mobile.Core.RestApi.Commands;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.RestCommands.Portal.V2;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.Sollarel.Mobile.Core.Authentication.V2
{
    /// <summary>
    /// Provides authentication to Sollarel servers by using both portal and Mobile Server credentials.
    /// </summary>
    public class SollarelAuthenticationProviderNexGen : ISollarelAuthenticationProvider
    {
        /// <summary>
        /// One caller waiting on a shared Mobile Server login. The caller awaits its own
        /// TaskCompletionSource, so its token can drop just this waiter while the shared attempt
        /// keeps running for the others.
        /// </summary>
        internal class PendingMobileServerConnection
        {
            public PendingMobileServerConnection(PendingMobileServerConnectionKey key, CancellationToken cancellationToken, Action<PendingMobileServerConnection> actionOnCancellation)
            {
                Key = key;
                CancellationToken = cancellationToken;
                TaskCompletionSource = new TaskCompletionSource<RestApiCommandResult<LoginCommandResult>>();

                // With a non-null callback, cancelling the caller's token calls it with this
                // waiter; both callers in this file pass a method that removes the waiter and
                // completes it with a cancelled result.
                if (actionOnCancellation != null)
                {
                    cancellationToken.Register(() => actionOnCancellation.Invoke(this));
                }
            }

            public CancellationToken CancellationToken { get; }
            public PendingMobileServerConnectionKey Key { get; }
            public TaskCompletionSource<RestApiCommandResult<LoginCommandResult>> TaskCompletionSource { get; }
        }

        /// <summary>
        /// Value key that groups concurrent Mobile Server logins; two keys are equal when user Id,
        /// account Id and account name all match.
        /// </summary>
        internal class PendingMobileServerConnectionKey
        {
            private readonly int m_accountId;
            private readonly string m_accountName;
            private readonly int m_userId;

            public PendingMobileServerConnectionKey(int userId, int accountId, string accountName)
            {
                // A blank or whitespace-only name is rejected with ArgumentNullException, so
                // GetHashCode can always call m_accountName.GetHashCode without a null check.
                if (string.IsNullOrWhiteSpace(accountName))
                {
                    throw new ArgumentNullException(nameof(accountName));
                }

                m_userId = userId;
                m_accountId = accountId;
                m_accountName = accountName;
            }

            public override bool Equals(object obj)
            {
                var other = obj as PendingMobileServerConnectionKey;

                // The name comparison is string.Equals on two strings, so it is ordinal and
                // case-sensitive; "Main" and "main" form separate pending groups.
                return other != null &&
                    m_accountId == other.m_accountId &&
                    m_userId == other.m_userId &&
                    string.Equals(m_accountName, other.m_accountName);
            }

            public override int GetHashCode()
            {
                // ORs the three values, so equal keys always hash equally, as Equals requires;
                // different keys can also collide, e.g. accountId 4 | userId 2 gives the same bits
                // as accountId 6 | userId 0, and Equals then separates them.
                return m_accountId | m_userId | m_accountName.GetHashCode();
            }
        }

        /// <summary>
        /// One caller waiting on a shared relogin, grouped by connection Guid rather than by user
        /// and account.
        /// </summary>
        internal class PendingRelogin
        {
            public PendingRelogin(Guid connectionId, CancellationToken cancellationToken, Action<PendingRelogin> actionOnCancellation)
            {
                ConnectionId = connectionId;
                CancellationToken = cancellationToken;
                TaskCompletionSource = new TaskCompletionSource<RestApiCommandResult<LoginCommandResult>>();

                if (actionOnCancellation != null)
                {
                    cancellationToken.Register(() => actionOnCancellation.Invoke(this));
                }
            }

            public CancellationToken CancellationToken { get; }
            public Guid ConnectionId { get; }
            public TaskCompletionSource<RestApiCommandResult<LoginCommandResult>> TaskCompletionSource { get; }
        }

        public event EventHandler<MobileServerLogonSucceeded> LoginSuccessfulHandler;
        /// <summary>
        /// Raised through SendReloginFailedEvent by both the first Mobile Server login and
        /// relogins; the first argument is true when the portal credential fetch failed.
        /// </summary>
        public event SollarelReloginFailedDelegate ReloginFailed;

        /// <summary>
        /// One token source per pending login key. It is created by the first caller and cancelled
        /// when the last waiter cancels or on ForceLogout, and removed by the Post method only if
        /// it is still the same instance.
        /// </summary>
        private readonly IDictionary<PendingMobileServerConnectionKey, CancellationTokenSource> m_dictCancellationInternalLoginToMobileServer = new Dictionary<PendingMobileServerConnectionKey, CancellationTokenSource>();
        private readonly IDictionary<Guid, CancellationTokenSource> m_dictCancellationRelogin = new Dictionary<Guid, CancellationTokenSource>();
        /// <summary>
        /// The waiters for each in-flight login key. This dictionary and the token-source
        /// dictionary above are only changed together, under m_lockPendingLoginToMobileServer.
        /// </summary>
        private readonly IDictionary<PendingMobileServerConnectionKey, ICollection<PendingMobileServerConnection>> m_dictPendingLoginToMobileServer = new Dictionary<PendingMobileServerConnectionKey, ICollection<PendingMobileServerConnection>>();
        private readonly Dictionary<Guid, ICollection<PendingRelogin>> m_dictPendingRelogin = new Dictionary<Guid, ICollection<PendingRelogin>>();
        /// <summary>
        /// Two locks, one for each pair of pending dictionaries, so logins and relogins never block
        /// each other.
        /// </summary>
        private readonly object m_lockPendingLoginToMobileServer = new object();
        private readonly object m_lockPendingRelogin = new object();
        /// <summary>
        /// Replaced as a whole, never changed in place: writers use
        /// ImmutableInterlocked.AddOrUpdate or assign Empty, so a reader that copies the field gets
        /// a consistent snapshot without a lock.
        /// </summary>
        private ImmutableDictionary<Guid, MobileUserConnectionInfo> m_connections = ImmutableDictionary<Guid, MobileUserConnectionInfo>.Empty;
        [Dependency]
        private IIdentityService IdentityService { get; set; }

        [Dependency]
        public IPortalApiProvider PortalApi { get; set; }

        /// <summary>
        /// Unit test hook to wait before logging into the Mobile Server.
        /// </summary>
        internal Task UnitTestHook_PreLoginToMobileServer { get; set; }

        /// <summary>
        /// ResolveAllDependencies runs at construction; the [Dependency] properties IdentityService
        /// and PortalApi are later dereferenced without null checks.
        /// </summary>
        public SollarelAuthenticationProviderNexGen()
        {
            this.ResolveAllDependencies();
        }

        /// <summary>
        /// Runs from the caller's token registration. It removes one waiter and, if that was the
        /// last one, cancels and disposes the shared token source so the internal login stops. The
        /// waiter's task is completed outside the lock.
        /// </summary>
        private void OnLoginToMobileServerCancelled(PendingMobileServerConnection cancelledPendingMobileServerConnection)
        {
            TaskCompletionSource<RestApiCommandResult<LoginCommandResult>> tcs = null;

            lock (m_lockPendingLoginToMobileServer)
            {
                ICollection<PendingMobileServerConnection> list;
                if (m_dictPendingLoginToMobileServer.TryGetValue(cancelledPendingMobileServerConnection.Key, out list))
                {
                    list.Remove(cancelledPendingMobileServerConnection);

                    tcs = cancelledPendingMobileServerConnection.TaskCompletionSource;

                    // Only the last waiter to leave stops the shared attempt; while anyone still
                    // waits, the internal login goes on for them.
                    if (list.Count == 0)
                    {
                        m_dictPendingLoginToMobileServer.Remove(cancelledPendingMobileServerConnection.Key);
                        m_dictCancellationInternalLoginToMobileServer[cancelledPendingMobileServerConnection.Key].Cancel();
                        m_dictCancellationInternalLoginToMobileServer[cancelledPendingMobileServerConnection.Key].Dispose();
                        m_dictCancellationInternalLoginToMobileServer.Remove(cancelledPendingMobileServerConnection.Key);
                    }
                }
            }

            // The caller gets a failed result holding OperationCanceledException rather than a
            // cancelled task. TrySetResult is a no-op if a Post method or ForceLogout completed it
            // first.
            tcs?.TrySetResult(new RestApiCommandResult<LoginCommandResult>(new OperationCanceledException(), String.Empty));
        }

        /// <summary>
        /// Same steps as OnLoginToMobileServerCancelled, applied to the relogin dictionaries keyed
        /// by connection Guid.
        /// </summary>
        private void OnReLoginCancelled(PendingRelogin cancelledRelogin)
        {
            TaskCompletionSource<RestApiCommandResult<LoginCommandResult>> tcs = null;

            lock (m_lockPendingRelogin)
            {
                ICollection<PendingRelogin> list;
                if (m_dictPendingRelogin.TryGetValue(cancelledRelogin.ConnectionId, out list))
                {
                    list.Remove(cancelledRelogin);

                    tcs = cancelledRelogin.TaskCompletionSource;

                    if (list.Count == 0)
                    {
                        m_dictPendingRelogin.Remove(cancelledRelogin.ConnectionId);
                        m_dictCancellationRelogin[cancelledRelogin.ConnectionId].Cancel();
                        m_dictCancellationRelogin[cancelledRelogin.ConnectionId].Dispose();
                        m_dictCancellationRelogin.Remove(cancelledRelogin.ConnectionId);
                    }
                }
            }

            tcs?.TrySetResult(new RestApiCommandResult<LoginCommandResult>(new OperationCanceledException(), String.Empty));
        }

        /// <summary>
        /// Force a LogOut attempt
        /// </summary>
        /// <param name="clearPersistentData">Should we clear the persisted credentials</param>
        public void ForceLogout(bool clearPersistentData)
        {
            //Clear local
            m_connections = ImmutableDictionary<Guid, MobileUserConnectionInfo>.Empty;

            //Clear pending logins
            lock (m_lockPendingLoginToMobileServer)
            {
                // Cancelling the shared sources stops running internal attempts. Their Post
                // methods then find no matching token source and leave the already cleared lists
                // alone.
                foreach (var pendingLoginToMobileServerCancellation in m_dictCancellationInternalLoginToMobileServer.Values)
                {
                    pendingLoginToMobileServerCancellation.Cancel();
                    pendingLoginToMobileServerCancellation.Dispose();
                }

                m_dictCancellationInternalLoginToMobileServer.Clear();

                foreach (var pendingLoginToMobileServer in m_dictPendingLoginToMobileServer.Values)
                {
                    // The waiting lists are completed while the lock is still held. TrySetCanceled
                    // is used because a waiter may already have been completed by its own token.
                    pendingLoginToMobileServer.ForEach(pending => pending.TaskCompletionSource.TrySetCanceled());
                }

                m_dictPendingLoginToMobileServer.Clear();
            }

            //Clear pending relogins
            lock (m_lockPendingRelogin)
            {
                // Same teardown for relogins, under their own lock.
                foreach (var pendingReloginCancellation in m_dictCancellationRelogin.Values)
                {
                    pendingReloginCancellation.Cancel();
                    pendingReloginCancellation.Dispose();
                }

                m_dictCancellationRelogin.Clear();

                foreach (var pendingRelogin in m_dictPendingRelogin.Values)
                {
                    pendingRelogin.ForEach(pending => pending.TaskCompletionSource.TrySetCanceled());
                }

                m_dictPendingRelogin.Clear();
            }

            //Ignore credentials
            CurrentSollarelCredentials = null;

            //Forget token
            IdentityService.ForgetToken();

            //Clear remote credentials
            if (clearPersistentData && DependencyResolver.Container.TryResolve(out IPersistentStore persistentStore))
            {
                // Runs only when asked to clear persisted data and an IPersistentStore can be
                // resolved; otherwise the stored credential stays.
                persistentStore.Remove<SollarelCredential>("SollarelCredential");
            }
        }

        /// <summary>
        /// Gets all of the connection are registered in the service.
        /// </summary>
        /// <returns> Returns all of the connection from the service.</returns>
        public ICollection<Guid> GetAllConnectionIds()
        {
            // Copies the field once, so the loop sees a single snapshot even if a login replaces
            // m_connections meanwhile. The returned collection is new and does not track later
            // changes.
            var immutableConnections = m_connections;
            var returnValue = new Collection<Guid>();

            immutableConnections.ForEach(con => returnValue.Add(con.Key));

            return returnValue;
        }

        /// <summary>
        /// Gets a specific connection info from the Sollarel ConnectionId.
        /// </summary>
        /// <param name="connectionId">The Sollarel connection ID.</param>
        /// <returns>The found <see cref="MobileUserConnectionInfo"/> or null if not found.</returns>
        public MobileUserConnectionInfo GetConnectionInfo(Guid connectionId)
        {
            // Returns null for an unknown Guid, including after ForceLogout has emptied the
            // dictionary.
            return m_connections.TryGetValue(connectionId, out var connectionInfo) ? connectionInfo : null;
        }

        /// <summary>
        /// Set by LoginToAdminPortalAsync only after a security token is obtained, required by
        /// LoginToMobileServerAsync, read for every portal credential fetch, and set to null by
        /// ForceLogout.
        /// </summary>
        public ISollarelLoginCredentials CurrentSollarelCredentials { get; set; }
        public ILoginCredentials CurrentCredentials { get; set; }

        /// <summary>
        /// Checks the credentials by listing client accounts, then fetches a security token. Only
        /// when both succeed are the credentials kept as CurrentSollarelCredentials. A failed
        /// account listing is returned as is; a missing or throwing token call turns into a failed
        /// result wrapping the error.
        /// </summary>
        public async Task<RestApiCommandResult<GetClientAccountsCommandResult>> LoginToAdminPortalAsync(SollarelLoginCredentials credentials, CancellationToken cancellationToken)
        {
            if (credentials == null)
            {
                throw new ArgumentNullException(nameof(credentials));
            }

            // We must get the user's available accounts to figure the current user ID
            var result = await PortalApi.GetClientAccountsAsync(credentials, null, cancellationToken, 1, 10);

            if (result.Succeeded)
            {
                try
                {
                    var securityData = await IdentityService.GetSecurityTokenAsync(credentials);

                    if (securityData == null)
                    {
                        return new RestApiCommandResult<GetClientAccountsCommandResult>(new Exception("Login Error getting security token"), String.Empty);
                    }

                    // Stored only after a non-null security token, so a half-finished portal login
                    // never lets a Mobile Server login run.
                    CurrentSollarelCredentials = credentials;
                }
                catch (Exception e)
                {
                    return new RestApiCommandResult<GetClientAccountsCommandResult>(new Exception("Login Error getting security token",e), String.Empty);
                }
            }

            // On success the result is the account listing from the portal; the token itself is
            // not returned.
            return result;
        }

        /// <summary>
        /// Login to an existing account on a specific Mobile Server.
        /// </summary>
        /// <param name="userId">The user Id.</param>
        /// <param name="accountId">The account Id.</param>
        /// <param name="accountName">The account name.</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>The Sollarel connection Id if succeeded.</returns>
        public async Task<RestApiCommandResult<LoginCommandResult>> LoginToMobileServerAsync(int userId, int accountId, string accountName, CancellationToken cancellationToken)
        {
            // A portal login must come first; without it this throws instead of returning a failed
            // result.
            if (CurrentSollarelCredentials == null)
            {
                throw new AuthenticationException("Current credentials are null");
            }

            // Built before the lock, so a blank account name throws ArgumentNullException before
            // any pending state is touched.
            var key = new PendingMobileServerConnectionKey(userId, accountId, accountName);

            Task<RestApiCommandResult<LoginCommandResult>> task;
            var internalToken = CancellationToken.None;
            var firstOne = false;
            CancellationTokenSource cts = null;
            
            // The first caller for a key creates the waiter list and a fresh token source and will
            // start the internal login; later callers with an equal key only add a waiter to that
            // list.
            lock (m_lockPendingLoginToMobileServer)
            {
                if (!m_dictPendingLoginToMobileServer.TryGetValue(key, out var pendingLoginToMobileServerList))
                {
                    pendingLoginToMobileServerList = new List<PendingMobileServerConnection>();
                    cts = new CancellationTokenSource();
                    internalToken = cts.Token;
                    m_dictPendingLoginToMobileServer.Add(key, pendingLoginToMobileServerList);
                    m_dictCancellationInternalLoginToMobileServer.Add(key, cts);
                    firstOne = true;
                }

                // Every caller, the first included, gets its own waiter tied to its own token, so
                // one caller cancelling never cancels the others.
                var pendingLoginToMobileServer = new PendingMobileServerConnection(key, cancellationToken, OnLoginToMobileServerCancelled);

                pendingLoginToMobileServerList.Add(pendingLoginToMobileServer);

                task = pendingLoginToMobileServer.TaskCompletionSource.Task;
            }

            // The internal attempt runs on the shared internal token, not on any caller's token.
            // The Post method hands its outcome to all waiters, and a fault thrown by the Post
            // method itself is logged by the last continuation.
            if (firstOne)
            {
                InternalLoginToMobileServerAsync(userId, accountId, accountName, internalToken)
                    .ContinueWith(t => PostInternalLoginToMobileServerAsync(t, userId, accountId, accountName, cts))
                    .ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }

            // Completes when the Post method, the caller's cancellation callback or ForceLogout
            // sets this waiter's task.
            return await task;
        }

        /// <summary>
        /// Logs out from Sollarel and all associated Mobile Servers.
        /// </summary>
        /// <returns>A <see cref="RestApiCommandResult{T}"/> with a <see cref="LogoutCommandResult"/> if the logout worked.</returns>
        public async Task<RestApiCommandResult<LogoutCommandResult>> LogoutAsync()
        {
            //Immutable copy
            var connectionList = m_connections;

            //Clear data
            ForceLogout(clearPersistentData: true);

            // The connections were captured before ForceLogout emptied m_connections, so each
            // server still gets a LogoutCommand built from its old ConnectionInfo.
            var tasksMobileServerLogout = new Task<RestApiCommandResult<LogoutCommandResult>>[connectionList.Count];
            
            int i = 0;
            foreach (var connection in connectionList.Values)
            {
                tasksMobileServerLogout[i] = new LogoutCommand(connection.ConnectionInfo).ExecuteAsync();
                i++;
            }

            //Wait for all to finish
            await Task.WhenAll(tasksMobileServerLogout);

            //Find the failure
            var failedLogout = tasksMobileServerLogout.FirstOrDefault(t => t.IsFaulted);

            if (failedLogout != null)
            {
                return new RestApiCommandResult<LogoutCommandResult>(failedLogout.Exception, String.Empty);
            }

            // Returns the first result that did not succeed, else an empty success. With no
            // connections the array is empty, Task.WhenAll completes at once and the success
            // result is returned.
            return tasksMobileServerLogout.FirstOrDefault(t => !t.Result.Succeeded)?.Result ?? new RestApiCommandResult<LogoutCommandResult>(new LogoutCommandResult(), String.Empty);
        }

        /// <summary>
        /// Logs in again for an existing connection Guid. If the stored session already differs
        /// from the failed one, it returns the stored session at once. Otherwise concurrent calls
        /// for the same Guid share one internal relogin, coalesced like LoginToMobileServerAsync.
        /// </summary>
        public async Task<RestApiCommandResult<LoginCommandResult>> ReLoginAsync(Guid connectionId, ConnectionInfo failedConnectionInfo, CancellationToken cancellationToken)
        {
            if (connectionId == Guid.Empty)
            {
                throw new AuthenticationException("Must have called LoginAsync before calling ReLoginAsync.");
            }

            if (failedConnectionInfo == null)
            {
                throw new AuthenticationException("Must have a prior connection to the mobile server before calling ReLoginAsync.");
            }

            // The immutable dictionary indexer throws KeyNotFoundException for a Guid not in
            // m_connections, e.g. after ForceLogout.
            var mobileUserConnectionInfo = m_connections[connectionId];

            //if the session Ids are different, we've been logged-in while trying to re-connect. There is no need trying to relogin
            if (!string.Equals(mobileUserConnectionInfo.ConnectionInfo.MobileSession.Id, failedConnectionInfo.MobileSession.Id))
            {
                // No new login is made: the result mirrors the stored session, so a caller holding
                // a stale session just picks up the current one.
                return new RestApiCommandResult<LoginCommandResult>(new LoginCommandResult
                {
                    ApiLevel = mobileUserConnectionInfo.ConnectionInfo.ServerInformation.ApiLevel,
                    ConnectionId = connectionId,
                    FullVersion = mobileUserConnectionInfo.ConnectionInfo.ServerInformation.FullVersion,
                    ServerApiVersion = mobileUserConnectionInfo.ConnectionInfo.ServerInformation.ApiVersion,
                    SessionId = mobileUserConnectionInfo.ConnectionInfo.MobileSession.Id
                }, string.Empty);
            }

            Task<RestApiCommandResult<LoginCommandResult>> task;
            var internalToken = CancellationToken.None;
            var firstOne = false;
            CancellationTokenSource cts = null;

            // The first caller for this Guid creates the list and token source; the user, account
            // and name passed to the internal relogin come from the stored connection read above.
            lock (m_lockPendingRelogin)
            {
                if (!m_dictPendingRelogin.TryGetValue(connectionId, out var pendingReloginList))
                {
                    pendingReloginList = new List<PendingRelogin>();
                    cts = new CancellationTokenSource();
                    internalToken = cts.Token;
                    m_dictPendingRelogin.Add(connectionId, pendingReloginList);
                    m_dictCancellationRelogin.Add(connectionId, cts);
                    firstOne = true;
                }

                var pendingRelogin = new PendingRelogin(connectionId, cancellationToken, OnReLoginCancelled);

                pendingReloginList.Add(pendingRelogin);

                task = pendingRelogin.TaskCompletionSource.Task;
            }

            if (firstOne)
            {
                InternalReloginAsync(
                    connectionId,
                    mobileUserConnectionInfo.UserId,
                    mobileUserConnectionInfo.AccountId,
                    mobileUserConnectionInfo.AccountName,
                    internalToken).ContinueWith(t => PostInternalReloginAsync(t, connectionId, cts))
                    .ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }

            return await task;
        }

        /// <summary>
        /// A null error raises nothing. An exception thrown by a ReloginFailed handler is logged
        /// and swallowed, so it never reaches the login flow that called this.
        /// </summary>
        public void SendReloginFailedEvent(bool isPortalFailure, Exception error)
        {
            if (error != null)
            {
                try
                {
                    ReloginFailed?.Invoke(isPortalFailure, error);
                }
                catch (Exception e)
                {
                    //Not much we can do here
                    Logger.TraceError("Error when sending ReloginFailedEvent: {0}", e.ToString());
                }
            }
        }

        /// <summary>
        /// Same atomic add-or-replace as the login paths use, so tests can seed a connection that
        /// ReLoginAsync and the lookup in InternalLoginToMobileServerAsync will find.
        /// </summary>
        internal void UnitTestInject_Connection(Guid connectionId, MobileUserConnectionInfo connectionInfo)
        {
            ImmutableInterlocked.AddOrUpdate(ref m_connections, connectionId, connectionInfo, (k, v) => connectionInfo);
        }

        /// <summary>
        /// Fetches the Mobile Server credential from the portal, reuses an existing connection that
        /// matches user, account, server credentials and URL, or else logs in, stores the new
        /// connection under a new Guid and raises LoginSuccessfulHandler.
        /// </summary>
        private async Task<RestApiCommandResult<LoginCommandResult>> InternalLoginToMobileServerAsync(int userId, int accountId, string accountName, CancellationToken cancellationToken)
        {
            // Usually, this would be null
            if (UnitTestHook_PreLoginToMobileServer != null)
            {
                // Awaited before any portal call, so a test can hold the attempt open while more
                // callers join the same pending list.
                await UnitTestHook_PreLoginToMobileServer;
            }

            var credentialResult = await PortalApi.GetSecurityCenterCredentialAsync(CurrentSollarelCredentials, userId, accountId, cancellationToken);

            // Read before the Succeeded check but only used after it, so a null Result on failure
            // is never dereferenced.
            var credential = credentialResult.Result?.Credential; 
            if (!credentialResult.Succeeded)
            {
                SendReloginFailedEvent(true, credentialResult.Error);
                return new RestApiCommandResult<LoginCommandResult>(credentialResult.Error, String.Empty);
            }

            // Check if we already have this information
            var mobileServerName = credential.MobileServer;
            // Only one trailing slash is removed, so the port is appended straight after the
            // server name, giving server:port rather than server/:port; a value ending in two
            // slashes keeps one.
            if (mobileServerName.EndsWith("/"))
            {
                mobileServerName = mobileServerName.Remove(mobileServerName.Length - 1, 1);
            }
            var serverUrl = new Uri($"{mobileServerName}:{credential.Port}");
            // FirstOrDefault over the dictionary yields a default pair with a null Value when
            // nothing matches, which the check below tests.
            var connection = m_connections.FirstOrDefault(x =>
                x.Value.AccountId == accountId &&
                x.Value.UserId == userId &&
                x.Value.ConnectionInfo.MobileSession.Username == credential.UserName &&
                x.Value.ConnectionInfo.MobileSession.Password == credential.Password &&
                x.Value.ConnectionInfo.ServerInformation.ServerUrl == serverUrl);

            // Have info
            if (connection.Value != null)
            {
                // Reuse returns the existing Guid and session without a server call or
                // LoginSuccessfulHandler; ApiLevel and FullVersion are left unset in this result.
                return new RestApiCommandResult<LoginCommandResult>(new LoginCommandResult
                {
                    ConnectionId = connection.Key,
                    ServerApiVersion = connection.Value.ConnectionInfo.ServerInformation.ApiVersion,
                    SessionId = connection.Value.ConnectionInfo.MobileSession.Id
                } ,String.Empty);
            }

            // Logon
            var loginInfo = new ScMobileLoginCredentials(
                credential.UserName,
                credential.Password,
                true,
                false,
                serverUrl);

            var loginCommand = new LoginCommand(loginInfo);

            // Not awaited: activity tracing runs alongside the login. TraceAccountLogonAsync
            // catches its own exceptions, so the fault continuation only logs failures outside
            // that try.
            TraceAccountLogonAsync(accountId, accountName)
                .ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);

            // Uses the shared internal token, so it is cancelled only when every waiter has left
            // or on ForceLogout.
            var logonResult = await loginCommand.ExecuteAsync(cancellationToken);

            if (logonResult.Succeeded)
            {
                var connectionInfo = new ConnectionInfo(
                    new MobileSession(
                        credential.UserName,
                        credential.Password,
                        logonResult.Result.SessionId),
                    new ScMobileServerInformation(
                        serverUrl,
                        logonResult.Result.ServerApiVersion,
                        logonResult.Result.ApiLevel,
                        logonResult.Result.FullVersion));

                // A new Guid for every new session, unlike InternalReloginAsync, which keeps the
                // caller's Guid.
                var connectionId = Guid.NewGuid();

                var mobileConnectionInfo = new MobileUserConnectionInfo(userId, accountId, accountName, connectionInfo);

                //Add connection to data
                ImmutableInterlocked.AddOrUpdate(ref m_connections, connectionId, mobileConnectionInfo, (key, oldValue) => mobileConnectionInfo);

                // The Guid is written into the result that is handed to every waiter.
                logonResult.Result.ConnectionId = connectionId;

                Logger.TraceInformation(
                    "channelId: {0} - Successfully logged-in to {1} (apiLevel {2})({3})",
                    loginCommand.ChannelId,
                    serverUrl.Host,
                    logonResult.Result.ApiLevel,
                    string.IsNullOrEmpty(logonResult.Result.FullVersion) ? "unknown version" : logonResult.Result.FullVersion);

                // Raised only after the connection is in m_connections, so handlers can already
                // look it up by its Guid.
                LoginSuccessfulHandler?.Invoke(this, new MobileServerLogonSucceeded(this));
            }
            else
            {
                // A server-side login failure is reported with isPortalFailure false, and the
                // failed result is returned unchanged.
                Logger.TraceWarning("channelId: {0} - Could not login to {1}", loginCommand.ChannelId, serverUrl.ToString());

                SendReloginFailedEvent(false, logonResult.Error);
            }

            return logonResult;
        }

        /// <summary>
        /// Like InternalLoginToMobileServerAsync but with no reuse check: it always logs in with
        /// freshly fetched credentials and stores the new session under the existing connection
        /// Guid.
        /// </summary>
        private async Task<RestApiCommandResult<LoginCommandResult>> InternalReloginAsync(Guid connectionId, int userId, int accountId, string accountName, CancellationToken cancellationToken)
        {
            // A new portal credential is fetched on every relogin, so changed Mobile Server
            // credentials or addresses are picked up.
            var credentialResult = await PortalApi.GetSecurityCenterCredentialAsync(CurrentSollarelCredentials, userId, accountId, cancellationToken);

            if (!credentialResult.Succeeded)
            {
                SendReloginFailedEvent(true, credentialResult.Error);
                return new RestApiCommandResult<LoginCommandResult>(credentialResult.Error, String.Empty);
            }

            var mobileServerName = credentialResult.Result.Credential.MobileServer;
            if (mobileServerName.EndsWith("/"))
            {
                mobileServerName = mobileServerName.Remove(mobileServerName.Length - 1, 1);
            }
            // Same single-slash trim and server:port form as the first login.
            var serverUrl = new Uri($"{mobileServerName}:{credentialResult.Result.Credential.Port}");

            var loginInfo = new ScMobileLoginCredentials(
                credentialResult.Result.Credential.UserName,
                credentialResult.Result.Credential.Password,
                true,
                false,
                serverUrl);

            var loginCommand = new LoginCommand(loginInfo);

            var logonResult = await loginCommand.ExecuteAsync(cancellationToken);

            // On failure the stored connection is left as it was, so its old session Id stays in
            // m_connections.
            if (!logonResult.Succeeded)
            {
                Logger.TraceWarning("channelId: {0} - Could not login to {1}", logonResult.ChannelId, loginInfo.ServerUri.ToString());
                SendReloginFailedEvent(false, logonResult.Error);
                return new RestApiCommandResult<LoginCommandResult>(logonResult.Error, string.Empty);
            }

            var connectionInfo = new ConnectionInfo(
                new MobileSession(loginInfo.Username, loginInfo.Password, logonResult.Result.SessionId),
                new ScMobileServerInformation(loginInfo.ServerUri, logonResult.Result.ServerApiVersion, logonResult.Result.ApiLevel, logonResult.Result.FullVersion));

            Logger.TraceInformation(
                "channelId: {0} - Successfully logged-in to {1} (apiLevel {2})({3})",
                logonResult.ChannelId,
                loginInfo.ServerUri.Host,
                logonResult.Result.ApiLevel,
                String.IsNullOrEmpty(logonResult.Result.FullVersion) ? "unknown version" : logonResult.Result.FullVersion);

            var newMobileUserConnectionInfo = new MobileUserConnectionInfo(userId, accountId, accountName, connectionInfo);

            // Replaces the entry under the same Guid, so callers keep their connection Id while
            // the session Id changes; a later ReLoginAsync with the old session then returns
            // early.
            ImmutableInterlocked.AddOrUpdate(ref m_connections, connectionId, newMobileUserConnectionInfo, (k, v) => newMobileUserConnectionInfo);

            // The result carries the unchanged Guid rather than a new one.
            logonResult.Result.ConnectionId = connectionId;

            LoginSuccessfulHandler?.Invoke(this, new MobileServerLogonSucceeded(this));

            return logonResult;
        }

        /// <summary>
        /// Detaches the waiting list and the shared token source for this key under the lock, then
        /// completes every waiter outside the lock with the outcome of the internal task. A later
        /// call with the same key will then start a fresh attempt. If the list is already gone
        /// because of cancellation or a forced logout, there is nothing to complete; if a fresh
        /// attempt has replaced it, it holds another token source and is left to that attempt.
        /// </summary>
        private Task PostInternalLoginToMobileServerAsync(Task<RestApiCommandResult<LoginCommandResult>> previousTask, int userId, int accountId, string accountName, CancellationTokenSource cts)
        {
            ICollection<PendingMobileServerConnection> list = null;

            var key = new PendingMobileServerConnectionKey(userId, accountId, accountName);

            lock (m_lockPendingLoginToMobileServer)
            {
                // Compares the token source by reference: only the attempt that created the source
                // currently registered for this key may detach the list, so a newer attempt for an
                // equal key keeps its waiters.
                var ownAttempt = m_dictCancellationInternalLoginToMobileServer.TryGetValue(key, out var current) && current == cts;

                if (ownAttempt && m_dictPendingLoginToMobileServer.TryGetValue(key, out list))
                {
                    m_dictPendingLoginToMobileServer.Remove(key);
                }

                if (ownAttempt)
                {
                    m_dictCancellationInternalLoginToMobileServer[key].Dispose();
                    m_dictCancellationInternalLoginToMobileServer.Remove(key);
                }
            }

            // The outcome is applied to a list already detached from the dictionary, so this runs
            // without the lock; a null list completes nothing.
            if (previousTask.IsCanceled)
            {
                list?.ForEach(t => t.TaskCompletionSource.TrySetCanceled());
            }
            else if (previousTask.IsFaulted)
            {
                // Waiters awaiting their task receive the internal task's AggregateException
                // itself, not its inner exception.
                list?.ForEach(t => t.TaskCompletionSource.TrySetException(previousTask.Exception));
            }
            else
            {
                // A result that did not succeed, e.g. a portal failure, is still delivered as a
                // normal result, not as an exception.
                list?.ForEach(t => t.TaskCompletionSource.TrySetResult(previousTask.Result));
            }

            // Returns an already completed task; all the work is done synchronously above.
            return Task.FromResult(0);
        }

        /// <summary>
        /// Relogin counterpart of PostInternalLoginToMobileServerAsync, keyed by connection Guid
        /// and checked against the token source created for that attempt.
        /// </summary>
        private Task PostInternalReloginAsync(Task<RestApiCommandResult<LoginCommandResult>> previousTask, Guid connectionId, CancellationTokenSource cts)
        {
            ICollection<PendingRelogin> list = null;

            lock (m_lockPendingRelogin)
            {
                var ownAttempt = m_dictCancellationRelogin.TryGetValue(connectionId, out var current) && current == cts;

                if (ownAttempt && m_dictPendingRelogin.TryGetValue(connectionId, out list))
                {
                    m_dictPendingRelogin.Remove(connectionId);
                }

                if (ownAttempt)
                {
                    m_dictCancellationRelogin[connectionId].Dispose();
                    m_dictCancellationRelogin.Remove(connectionId);
                }
            }

            if (previousTask.IsCanceled)
            {
                list?.ForEach(t => t.TaskCompletionSource.TrySetCanceled());
            }
            else if (previousTask.IsFaulted)
            {
                list?.ForEach(t => t.TaskCompletionSource.TrySetException(previousTask.Exception));
            }
            else
            {
                list?.ForEach(t => t.TaskCompletionSource.TrySetResult(previousTask.Result));
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// Records a logon activity on the portal. Any exception becomes a failed result after a
        /// debug log, so callers that do not await it never see it thrown.
        /// </summary>
        private async Task<RestApiCommandResult<TraceAccountActivityCommandResult>> TraceAccountLogonAsync(int accountId, string accountName)
        {
            try
            {
                //It is ok to use CancellationToken.None here, this command will die by itself after 30 seconds regardless token.
                return await PortalApi.TraceAccountActivityAsync(CurrentSollarelCredentials, accountId, accountName, TraceableActivity.Logon, CancellationToken.None);
            }
            catch (Exception e)
            {
                Logger.TraceDebug("SollarelAuthenticationProvider- TraceAccountActivityAsync failed : {0}", e);

                return new RestApiCommandResult<TraceAccountActivityCommandResult>(e, String.Empty);
            }
        }
    }
}
