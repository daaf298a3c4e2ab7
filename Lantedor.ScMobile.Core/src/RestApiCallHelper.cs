using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Runs a REST call and, on failure, signs in again once and repeats the call.
    /// </summary>
    public static class RestApiCallHelper
    {
        /// <summary>
        /// Guards the static sign-in state, which is shared by all calls.
        /// </summary>
        private static readonly object m_ctsLock = new object();
        private static CancellationTokenSource m_reloginCts;
        private static TaskCompletionSource<int> m_reloginTaskCompletionSource;
        private static CancellationTokenSource m_serverApiCts;

        /// <summary>
        /// Cancels the currently executing ReLogin command and the Re-Execution of the main command.
        /// </summary>
        public static void Cancel()
        {
            lock (m_ctsLock)
            {
                // Does nothing when no sign-in is in progress.
                if (m_reloginCts != null)
                {
                    m_reloginCts.Cancel();
                }
            }
        }

        /// <summary>
        /// Cancels the currently executing ReLogin command and the Re-Execution of the main command.
        /// </summary>
        /// <returns>A task that can be awaited for, to make sure the cancellation has indeed taken effect</returns>
        public static Task CancelAsync()
        {
            lock (m_ctsLock)
            {
                if (m_reloginCts == null)
                {
                    return Task.FromResult(0);
                }
                // m_reloginCts and m_reloginTaskCompletionSource are always set and cleared
                // together under the lock, so only one being null is an error.
                if (m_reloginTaskCompletionSource == null)
                {
                    throw new Exception("Inconsistent states: m_reloginCts vs m_reloginTaskCompletionSource");
                }

                var reloginTask = m_reloginTaskCompletionSource.Task;
                // The returned task completes once ReLogin has finished and cleared its state.
                m_reloginCts.Cancel();
                return reloginTask;
            }
        }

        /// <summary>
        /// Executes a rest api call async that can be retried one time if an AccessDenied occured (Relogin is attempted if authentication was done and accountType.IsAnonymous = false).
        /// </summary>
        /// <param name="connectionId">The connection id.</param>
        /// <param name="connectionInfo">A valid <see cref="ConnectionInfo"/> object.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="executeAsyncFunc">The function to execute async.</param>
        /// <typeparam name="T">The type of <see cref="RestApiCommandResult{T}.Result"/>.</typeparam>
        /// <returns><see cref="RestApiCommandResult{T}"/> object.</returns>
        public static async Task<RestApiCommandResult<T>> ExecuteAsyncWithRetry<T>(Guid connectionId, ConnectionInfo connectionInfo, CancellationToken cancellationToken, Func<ConnectionInfo, Task<RestApiCommandResult<T>>> executeAsyncFunc)
        {
            // The first attempt uses the caller's connection info unchanged.
            var resultToReturn = await executeAsyncFunc(connectionInfo).ConfigureAwait(false);

            if (!resultToReturn.Succeeded)
            {
                var resultError = resultToReturn.Error as RestApiResponseException;
                // An HTTP 401 leads straight to signing in again and retrying once.
                if (resultError != null && resultError.IsHttpError && resultError.ErrorCode == (int)System.Net.HttpStatusCode.Unauthorized)
                {
                    //Authenticate.
                    resultToReturn = await ReLogin(connectionId, connectionInfo, executeAsyncFunc);
                }
                else if (!cancellationToken.IsCancellationRequested && resultToReturn.Error is TaskCanceledException || resultToReturn.Error is HttpException)
                {
                    //We use direct calls to Container rather than DependencyResolver.Resolve because we don't want to have an exception thrown.
                    //If this resolve fails, we should just keep to the previous behavior (No Relogin)
                    if (DependencyResolver.Container.Resolve<IAuthenticationProvider>() is IScMobileAuthenticationProvider)
                    {
                        // Communication settings are refreshed before signing in again, so the
                        // retry uses the new ones.
                        await UpdateCommunicationSettings();

                        //Authenticate with new communication settings
                        resultToReturn = await ReLogin(connectionId, connectionInfo, executeAsyncFunc);
                    }
                }
            }

            return resultToReturn;
        }

        private static async Task<RestApiCommandResult<T>> ReLogin<T>(Guid connectionId, ConnectionInfo connectionInfo, Func<ConnectionInfo, Task<RestApiCommandResult<T>>> executeAsyncFunc)
        {
            TaskCompletionSource<int> tcs = new TaskCompletionSource<int>();
            CancellationTokenSource cts = new CancellationTokenSource();
            lock (m_ctsLock)
            {
                // Each sign-in replaces the shared sources. With two at once, the later one
                // overwrites the earlier one.
                m_reloginTaskCompletionSource = tcs;
                m_reloginCts = cts;
            }

            RestApiCommandResult<LoginCommandResult> resultToReturn =
                await (DependencyResolver.Container.Resolve<IAuthenticationProvider>() as AuthenticationProvider).ReLoginAsync(connectionId, connectionInfo, cts.Token).ConfigureAwait(false);

            lock (m_ctsLock)
            {
                if (m_reloginTaskCompletionSource == tcs)
                {
                    m_reloginCts = null;
                    m_reloginTaskCompletionSource = null;
                }
            }
            // Completed outside the lock, so continuations of CancelAsync do not run while the
            // lock is held.
            tcs.TrySetResult(0);

            if (!resultToReturn.Succeeded)
            {
                // A failed sign-in returns its error, typed as the caller's result, without
                // retrying the call.
                return new RestApiCommandResult<T>(resultToReturn.Error);
            }

            //We just succeeded to authenticate the user, execute again the the current command with the new connectionInfo.
            ConnectionInfo updatedConnectionInfo = new ConnectionInfo(
                new MobileSession(
                    connectionInfo.MobileSession.Username, connectionInfo.MobileSession.Password, resultToReturn.Result.SessionId),
                    connectionInfo.ServerInformation);

            // The retry keeps the username, password and server information, and uses the new
            // session id.
            return await executeAsyncFunc.Invoke(updatedConnectionInfo).ConfigureAwait(false);
        }

        private static async Task UpdateCommunicationSettings()
        {
            // Get the user connection information.
            ServerConfigurationModel settingModel = DependencyResolver.Container.Resolve<ISecurityCenterPersistentStore>().ServerConfigurations.LastConfiguration;

            // Only refreshed when the last configuration is not HTTPS. A null LastConfiguration
            // would throw here.
            if (!settingModel.Https)
            {
                //update the communication settings
                CancellationTokenSource serverApiCts = new CancellationTokenSource();
                lock (m_ctsLock)
                {
                    m_serverApiCts = serverApiCts;
                }
                await (DependencyResolver.Container.Resolve<IAuthenticationProvider>() as IScMobileAuthenticationProvider).UpdateCommunicationSettingsAsync(settingModel, serverApiCts.Token);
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
