/*
 * Keeps the client's authenticated connection state (the session, the server information and a
 * connection id) and coordinates the login, logout, re-login and server address probes that change
 * it. All reads and writes of that state and of the two pending-waiter lists happen under one
 * lock, while network calls run outside it. Re-login and settings updates are coalesced: each
 * caller gets its own wrapper task registered in a pending list, and at most one background
 * request runs per kind. That request's result is handed to every waiter still registered. When
 * the last waiter cancels, the shared request's token source is cancelled.
 */
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Mobile.Core.RestApi.Commands;
using Lantedor.ScMobile.Core.Configuration;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core.Authentication
{
    public sealed class AuthenticationProvider : IScMobileAuthenticationProvider
    {
        /// <summary>
        /// One completion source per ReLoginAsync caller still waiting. GetReloginTaskWrapper adds
        /// it; ReLoginInternalAsync completes and removes it, or the wrapper removes it when the
        /// caller gives up.
        /// </summary>
        private readonly List<TaskCompletionSource<RestApiCommandResult<LoginCommandResult>>> m_pendingReLoginTasks
            = new List<TaskCompletionSource<RestApiCommandResult<LoginCommandResult>>>();

        /// <summary>
        /// Same role as the re-login list, for callers of UpdateCommunicationSettingsAsync;
        /// UpdateConnectionSettingsInternalAsync drains it.
        /// </summary>
        private readonly List<TaskCompletionSource<RestApiCommandResult<ServerApiCommandResult>>> m_pendingServerApiTasks =
            new List<TaskCompletionSource<RestApiCommandResult<ServerApiCommandResult>>>();

        /// <summary>
        /// LoginAsync sets this under the lock so that a second concurrent LoginAsync fails instead
        /// of sending a parallel request.
        /// </summary>
        private bool m_loginInProgress;
        /// <summary>
        /// Non-null while a shared re-login is pending, so it also serves as the marker
        /// ReLoginAsync checks before starting another; ReLoginInternalAsync sets it back to null.
        /// </summary>
        private CancellationTokenSource m_reloginCancellationTokenSource;
        /// <summary>
        /// Same marker role for the server address probe; it is reset to null once the probe has
        /// delivered its result.
        /// </summary>
        private CancellationTokenSource m_serverApiCts;
        private readonly object m_lock = new object();

        #region Overrides of IAuthenticationProvider

        /// <summary>
        /// Guid.Empty means not logged in; LoginAsync and the re-login path both test this value.
        /// </summary>
        public Guid ConnectionId { get; set; }
        public ConnectionInfo ConnectionInfo { get; set; }
        public ILoginCredentials CurrentCredentials { get; set; }

        /// <summary>
        /// Drops the session locally without sending a logout request and cancels every pending
        /// re-login waiter. Their wrappers then remove them from the list and answer the callers
        /// with a cancelled result.
        /// </summary>
        public void ForceLogout()
        {
            lock (m_lock)
            {
                this.ConnectionInfo = null;
                this.ConnectionId = Guid.Empty;
                foreach (var item in this.m_pendingReLoginTasks.ToList())
                {
                    item.SetCanceled();
                }
            }
        }

        /// <summary>
        /// Performs the first login and fails fast if a connection already exists or another login
        /// is running, so it cannot overwrite an active connection.
        /// </summary>
        public async Task<RestApiCommandResult<LoginCommandResult>> LoginAsync(ScMobileLoginCredentials loginInfo, CancellationToken cancellationToken)
        {
            ScMobileLoginCredentials scMobileLoginInfo = loginInfo as ScMobileLoginCredentials;
            if (scMobileLoginInfo == null)
            {
                throw new ArgumentException("Invalid type for loginInfo, should be ScMobileLoginInfo");
            }

            lock (m_lock)
            {
                if (this.ConnectionId != Guid.Empty)
                {
                    throw new AuthenticationException("Already logged in. Logout before logging in.");
                }

                if (this.m_loginInProgress)
                {
                    throw new AuthenticationException("Login already in progress. Cancel previous task or wait for the current one to complete.");
                }

                // The flag is claimed inside the same lock as the checks, so two callers cannot
                // both pass them.
                this.m_loginInProgress = true;
            }

            try
            {
                // The request runs outside the lock so other members stay usable while it is in
                // flight.
                RestApiCommandResult<LoginCommandResult> apiCommandResult = await new LoginCommand(scMobileLoginInfo).ExecuteAsync(cancellationToken);

                lock (m_lock)
                {
                    // On failure no state changes, and the failed result is returned as is so the
                    // caller can read the error.
                    if (apiCommandResult.Succeeded)
                    {
                        MobileSession mobileSession = new MobileSession(scMobileLoginInfo.Username, scMobileLoginInfo.Password, apiCommandResult.Result.SessionId);
                        this.ConnectionInfo = new ConnectionInfo(mobileSession, new ScMobileServerInformation(scMobileLoginInfo.ServerUri, apiCommandResult.Result.ServerApiVersion, apiCommandResult.Result.ApiLevel, apiCommandResult.Result.FullVersion));
                        // A fresh id is generated on each successful login and copied into the
                        // result, giving the caller the id that ReLoginAsync takes.
                        this.ConnectionId = Guid.NewGuid();
                        apiCommandResult.Result.ConnectionId = this.ConnectionId;
                        CurrentCredentials = loginInfo;
                    }
                }
                return apiCommandResult;
            }
            finally
            {
                // Runs on success, failure, cancellation or exception, so a failed attempt does
                // not block the next LoginAsync.
                this.m_loginInProgress = false;
            }
        }

        public async Task<RestApiCommandResult<LogoutCommandResult>> LogoutAsync()
        {
            LogoutCommand logoutCommand;
            lock (m_lock)
            {
                // Nothing to log out from: returns a result wrapping an empty LogoutCommandResult
                // without contacting the server.
                if (this.ConnectionInfo == null)
                {
                    return new RestApiCommandResult<LogoutCommandResult>(new LogoutCommandResult(), "");
                }

                // The command is built from the current ConnectionInfo before it is cleared, so
                // the request still carries the old session; local state is gone even if that
                // request fails.
                logoutCommand = new LogoutCommand(this.ConnectionInfo);

                this.ConnectionInfo = null;
                this.ConnectionId = Guid.Empty;
                foreach (var item in this.m_pendingReLoginTasks.ToList())
                {
                    item.SetCanceled();
                }
            }

            return await logoutCommand.ExecuteAsync();
        }

        /// <summary>
        /// Concurrent callers share one login request. Example: three calls arriving while a
        /// re-login is pending register three waiters but start only one LoginCommand, and all
        /// three receive the same result. Only the connectionId argument is checked; the login
        /// itself uses the provider's current ConnectionInfo.
        /// </summary>
        public Task<RestApiCommandResult<LoginCommandResult>> ReLoginAsync(Guid connectionId, ConnectionInfo failedConnectionInfo, CancellationToken cancellationToken)
        {
            lock (m_lock)
            {
                if (connectionId == Guid.Empty)
                {
                    throw new AuthenticationException("Must login before calling relogin.");
                }

                // The waiter is registered before the shared request can start, so it cannot miss
                // the result.
                Task<RestApiCommandResult<LoginCommandResult>> retryTask = this.GetReloginTaskWrapper(cancellationToken);

                // A null source means no re-login is pending; otherwise this caller just joins the
                // running one.
                if (this.m_reloginCancellationTokenSource == null)
                {
                    this.m_reloginCancellationTokenSource = new CancellationTokenSource();

                    // ReLogin in Task.Factory.StartNew and not with await inside this lock 
                    // block since StartNew will run async. It is started without the shared token,
                    // so the source is cleared even when the last waiter has already cancelled it.
                    Task.Factory.StartNew(() =>
                    {
                        // ConnectionInfo is read when the started task runs, and faults of the
                        // inner task are logged.
                        return this.ReLoginInternalAsync(this.ConnectionInfo).ContinueWith(
                            t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                    });
                }

                return retryTask;
            }
        }

        /// <summary>
        /// Coalesces address probes the same way ReLoginAsync coalesces logins. A caller joining a
        /// running probe gets that probe's result, which is based on the config passed by the
        /// caller that started it.
        /// </summary>
        public Task<RestApiCommandResult<ServerApiCommandResult>> UpdateCommunicationSettingsAsync(ServerConfigurationModel config, CancellationToken cancellationToken)
        {
            lock (m_lock)
            {
                var retryTask = this.GetUpdateCommunicationSettingsTaskWrapper(cancellationToken);

                if (this.m_serverApiCts == null)
                {
                    // StartNew receives this token, so if every waiter cancels before the delegate
                    // starts, the probe does not run.
                    this.m_serverApiCts = new CancellationTokenSource();

                    // UpdateConnectionSettings in Task.Factory.StartNew and not with await inside this lock 
                    // block since StartNew will run async.
                    Task.Factory.StartNew(() =>
                    {
                        return this.UpdateConnectionSettingsInternalAsync(config).ContinueWith(
                            t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                    }, this.m_serverApiCts.Token);
                }

                return retryTask;
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Builds two completion sources: the shared request completes the child, and the caller
        /// awaits the parent. A started task blocks until either the child finishes or the caller's
        /// token fires. This code only ever sets a result on the parent; on cancellation that
        /// result wraps an OperationCanceledException.
        /// </summary>
        private Task<RestApiCommandResult<LoginCommandResult>> GetReloginTaskWrapper(CancellationToken cancellationToken)
        {
            var parentTask = new TaskCompletionSource<RestApiCommandResult<LoginCommandResult>>();

            var childTask = new TaskCompletionSource<RestApiCommandResult<LoginCommandResult>>(cancellationToken);

            // Keep the child task so that when the token is canceled we know which task to remove from the pending tasks.
            this.m_pendingReLoginTasks.Add(childTask);

            Task.Factory.StartNew(() =>
            {
                // WaitAny returns 0 when the child finished first. A child completed by
                // SetCanceled, as ForceLogout and LogoutAsync do, still takes the cancel path.
                if (Task.WaitAny(new[] { childTask.Task, cancellationToken.AsTask() }) == 0 && !childTask.Task.IsCanceled)
                {
                    parentTask.TrySetResult(childTask.Task.Result);
                }
                else
                {
                    // Example: waiters A and B share a re-login. A cancels, the count drops to 1,
                    // and the login continues for B; when B also cancels, the count reaches 0 and
                    // the shared token is cancelled.
                    lock (m_lock)
                    {
                        // Remove the task since the caller has canceled it.
                        this.m_pendingReLoginTasks.Remove(childTask);

                        // If no one uses the result of our login command, we can cancel
                        if (this.m_pendingReLoginTasks.Count == 0)
                        {
                            // The null check covers the case where ReLoginInternalAsync has
                            // already finished and cleared the source.
                            this.m_reloginCancellationTokenSource?.Cancel();
                        }
                    }

                    parentTask.TrySetResult(new RestApiCommandResult<LoginCommandResult>(new OperationCanceledException(), ""));
                }
            }).ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);

            return parentTask.Task;
        }

        /// <summary>
        /// Same wrapper scheme as GetReloginTaskWrapper, for the address probe waiters.
        /// </summary>
        private Task<RestApiCommandResult<ServerApiCommandResult>> GetUpdateCommunicationSettingsTaskWrapper(CancellationToken cancellationToken)
        {
            var parentTask = new TaskCompletionSource<RestApiCommandResult<ServerApiCommandResult>>();
            var childTask = new TaskCompletionSource<RestApiCommandResult<ServerApiCommandResult>>(cancellationToken);
            this.m_pendingServerApiTasks.Add(childTask);

            Task.Factory.StartNew(() =>
            {
                if (Task.WaitAny(new[] { childTask.Task, cancellationToken.AsTask() }) == 0 && !childTask.Task.IsCanceled)
                {
                    parentTask.TrySetResult(childTask.Task.Result);
                }
                else
                {
                    lock (this.m_lock)
                    {
                        // Remove the task since the caller has canceled it.
                        this.m_pendingServerApiTasks.Remove(childTask);

                        // If no one uses the result of our server API command, we can cancel
                        if (this.m_pendingServerApiTasks.Count == 0)
                        {
                            this.m_serverApiCts.Cancel();
                        }
                    }

                    parentTask.TrySetResult(
                        new RestApiCommandResult<ServerApiCommandResult>(new OperationCanceledException(), ""));
                }
            }).ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);

            return parentTask.Task;
        }

        /// <summary>
        /// Runs the shared re-login for all registered waiters. Each normal path ends by clearing
        /// the token source under the lock, which lets the next ReLoginAsync start a new one.
        /// </summary>
        private async Task ReLoginInternalAsync(ConnectionInfo connectionInfo)
        {
            LoginCommand loginCommand;
            ScMobileLoginCredentials loginInfo;
            lock (this.m_lock)
            {
                // A logout happened before this ran, so every waiter is cancelled instead of
                // logging in with a dropped session.
                if (this.ConnectionId == Guid.Empty)
                {
                    foreach (var item in this.m_pendingReLoginTasks.ToList())
                    {
                        item.TrySetCanceled();
                        this.m_pendingReLoginTasks.Remove(item);
                    }

                    this.m_reloginCancellationTokenSource = null;
                    return;
                }

                // Credentials are rebuilt from the stored session and current server URL, so a
                // re-login reuses the username and password of that session.
                loginInfo = new ScMobileLoginCredentials(
                    connectionInfo.MobileSession.Username,
                    connectionInfo.MobileSession.Password,
                    true,
                    false,
                    connectionInfo.ServerInformation.ServerUrl);

                loginCommand = new LoginCommand(loginInfo);
            }

            // Awaited outside the lock; the shared token lets the last departing waiter cancel it.
            RestApiCommandResult<LoginCommandResult> loginCommandResult =
                await loginCommand.ExecuteAsync(this.m_reloginCancellationTokenSource.Token);

            lock (this.m_lock)
            {
                // Unlike LoginAsync, success only replaces ConnectionInfo; ConnectionId stays the
                // same.
                if (loginCommandResult.Succeeded)
                {
                    MobileSession mobileSession = new MobileSession(loginInfo.Username, loginInfo.Password, loginCommandResult.Result.SessionId);
                    this.ConnectionInfo = new ConnectionInfo(mobileSession, new ScMobileServerInformation(loginInfo.ServerUri, loginCommandResult.Result.ServerApiVersion, loginCommandResult.Result.ApiLevel, loginCommandResult.Result.FullVersion));
                }

                // Every waiter receives the same result object, whether it succeeded or failed.
                foreach (var item in this.m_pendingReLoginTasks.ToList())
                {
                    item.TrySetResult(loginCommandResult);
                    this.m_pendingReLoginTasks.Remove(item);
                }

                this.m_reloginCancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Probes the configured address over HTTPS and HTTP at once and prefers HTTPS. It then
        /// stores the winning URL and version data in ConnectionInfo and hands the result to every
        /// pending waiter.
        /// </summary>
        private async Task UpdateConnectionSettingsInternalAsync(ServerConfigurationModel config)
        {
            var cancellationToken = new CancellationTokenSource();
            Task<RestApiCommandResult<ServerApiCommandResult>> httpTask = null;

            var serverApiTasks = new List<Task<RestApiCommandResult<ServerApiCommandResult>>>();

            var httpsCommand = new ServerApiCommand(new Uri(string.Format("https://{0}", config.Address)));
            // HTTPS starts via Task.Run and HTTP starts directly below, so both requests run
            // concurrently and share one local token source.
            var httpsTask = Task.Run(() => httpsCommand.ExecuteAsync(cancellationToken.Token));

            serverApiTasks.Add(httpsTask);

            httpTask =
                new ServerApiCommand(new Uri(string.Format("http://{0}", config.Address))).ExecuteAsync(
                    cancellationToken.Token);

            serverApiTasks.Add(httpTask);

            Task<RestApiCommandResult<ServerApiCommandResult>> finishedTask = null;

            // Prefer HTTPS; fall back to HTTP only when the server does not answer over HTTPS.
            finishedTask = httpsTask;
            // Example: if HTTPS fails and HTTP succeeds, finishedTask becomes the HTTP task and
            // the stored URL gets the http scheme. If both fail, the HTTP result is the one handed
            // out.
            if (!(await httpsTask).Succeeded)
            {
                finishedTask = httpTask;
                await httpTask;
            }

            // Whatever remains in the list is the request whose result is not used.
            serverApiTasks.Remove(finishedTask);
            if (finishedTask.Result.Succeeded)
            {
                // The other request is signalled only after a success; when HTTPS failed, both
                // requests have already finished by now.
                cancellationToken.Cancel();
            }

            foreach (Task<RestApiCommandResult<ServerApiCommandResult>> nonSucceededTask in
                serverApiTasks) // at this point only non-succeeded tasks remain
            {
                // Faults of the unused request are written at debug level, and only when an
                // ILogger is registered.
                nonSucceededTask.ContinueWith(
                    t =>
                    {
                        AggregateException aggregateException = t.Exception;
                        if (DependencyResolver.Container.CanResolve<ILogger>())
                        {
                            DependencyResolver.Container.Resolve<ILogger>().TraceDebug(aggregateException.ToString());
                        }
                    }, TaskContinuationOptions.OnlyOnFaulted);
            }
            var resultTask = await finishedTask; // this will be the HTTPS task if it succeeded, otherwise the HTTP task. 
            lock (this.m_lock)
            {
                if (resultTask.Succeeded) // if a task was finished but failed, ignore it
                {
                    // The scheme comes from whichever request won, for example https followed by
                    // config.Address when HTTPS succeeded.
                    var uri = new Uri(string.Format("{0}://{1}", finishedTask == httpsTask ? "https" : "http", config.Address));
                    this.ConnectionInfo.UpdateServerUrl(uri, resultTask.Result.ApiVersion, resultTask.Result.ApiLevel, resultTask.Result.FullVersion);
                }

                foreach (var item in this.m_pendingServerApiTasks.ToList()) // resolve all waiting tasks
                {
                    // Failed results are delivered too, so waiters see the error. Clearing the
                    // source afterwards lets the next call start a fresh probe.
                    item.SetResult(resultTask);
                    this.m_pendingServerApiTasks.Remove(item);
                }

                this.m_serverApiCts = null;
            }
        }
        #endregion
    }
}
