using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels
{
    /// <summary>
    /// Base class for Camera and Area ViewModels, basically to execute API requests.
    /// </summary>
    public abstract class EntityTileViewModel : SollarelViewModelBase, IDisposable
    {
        protected bool m_disposed;

        private CancellationTokenSource m_reloginCts;

        private readonly object m_ctsLock = new object();

        /// <summary>
        /// Entity id of camera or area
        /// </summary>
        public Guid ConnectionId { get; private set; }

        /// <summary>
        /// Gets the entity in the viewmodel, like a Camera or an Area
        /// </summary>
        public IEntity Entity { get; private set; }

        /// <summary>
        /// Determines whether or not server side time zone information is available for the current connection.
        /// </summary>
        public bool ServerSideTimeZoneInfoAvailable
        {
            // Each step returns false rather than throwing, so callers can read this before a
            // connection or its server information exists.
            get
            {
                var connInfo = GetConnectionInfo();

                if (connInfo == null)
                {
                    return false;
                }

                var mobileServerInfo = connInfo.ServerInformation;

                if (mobileServerInfo == null)
                {
                    return false;
                }

                // True only when the server reports the time-zone capability; older servers
                // without it fall back to false here.
                return mobileServerInfo.IsApiAvailable(ServerApiCapabilities.TimezoneInfoQuery);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityTileViewModel"/> class.
        /// </summary>
        /// <param name="entity">The entity related to this tile (Camera or Area).</param>
        /// <param name="connectionId">The connection id.</param>
        /// <exception cref="System.ArgumentNullException">If entity is null. </exception>
        protected EntityTileViewModel(IEntity entity, Guid connectionId)
        {
            // Entity is dereferenced later when logging a relogin, so a null entity is rejected up
            // front rather than failing mid-request.
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            Entity = entity;
            ConnectionId = connectionId;
        }

        /// <summary>
        /// Perform application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated calls harmless; this class holds nothing to release, so
            // subclasses override to free their own resources.
            if (!m_disposed)
            {
                m_disposed = true;
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="EntityTileViewModel"/> class. 
        /// </summary>
        ~EntityTileViewModel()
        {
            // SuppressFinalize is called from the finalizer itself, so public Dispose does not
            // stop the finalizer from running later.
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cancels the async operation
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();

            // Only an in-flight relogin is cancelled; the original request in
            // ExecuteAsyncWithRetry receives its own token from the caller.
            lock (m_ctsLock)
            {
                if (m_reloginCts != null)
                {
                    m_reloginCts.Cancel();
                }
            }
        }

        /// <summary>
        /// Executes a REST API call and, if the server answers unauthorized, acquires a new session and retries the call.
        /// </summary>
        /// <typeparam name="T">The type of the query result</typeparam>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="connectionInfo">The connection info to use for the request.</param>
        /// <param name="executeAsyncFunc">The command to execute using a client context</param>
        /// <returns>The TResult</returns>
        protected async Task<RestApiCommandResult<T>> ExecuteAsyncWithRetry<T>(
            CancellationToken cancellationToken,
            ConnectionInfo connectionInfo,
            Func<ConnectionInfo, Task<RestApiCommandResult<T>>> executeAsyncFunc)
        {
            // The first attempt runs with the caller's connection info; only a 401 triggers a
            // second attempt, and any other failure is returned as is.
            var result = await executeAsyncFunc(connectionInfo).ConfigureAwait(false);

            if (!result.Succeeded)
            {
                var error = result.Error as RestApiResponseException;
                // Only an HTTP 401 is treated as an expired session; network errors or other
                // status codes never trigger a relogin.
                if (error != null && error.IsHttpError && error.ErrorCode == Convert.ToInt32(System.Net.HttpStatusCode.Unauthorized))
                {
                    Logger.TraceInformation("channelId: {0} - Received http unauthorized. Calling Relogin for entity {1}", result.ChannelId, Entity.Guid);
                    // The retry happens at most once: the result of ReLogin is returned even if
                    // the retried call fails with 401 again.
                    result = await ReLogin(connectionInfo, executeAsyncFunc);
                }
            }

            return result;
        }

        /// <summary>
        /// Executes a REST API call and, if the server answers unauthorized, acquires a new session and retries the call.
        /// </summary>
        /// <typeparam name="T">The type of the query result</typeparam>
        /// <param name="connectionInfo">The connection info to use for the request.</param>
        /// <param name="executeAsyncFunc">The command to execute using a client context</param>
        /// <returns>The TResult</returns>
        protected async Task<RestApiCommandResult<T>> ExecuteAsyncWithRetry<T>(
            ConnectionInfo connectionInfo,
            Func<ConnectionInfo, Task<RestApiCommandResult<T>>> executeAsyncFunc)
        {
            // This overload passes CancellationToken.None, which the retry path above does not
            // consult anyway.
            return await ExecuteAsyncWithRetry(CancellationToken.None, connectionInfo, executeAsyncFunc);
        }

        /// <summary>
        /// Provides a common way to get connection information based on the connection id used by this view model.
        /// </summary>
        /// <returns>The connection information, or null if there is no connection.</returns>
        protected ConnectionInfo GetConnectionInfo()
        {
            var connection = SollarelAuthenticationProvider.GetConnectionInfo(ConnectionId);

            // The warning fires both when the connection is missing and when it exists without
            // connection info; both cases end up returning null.
            if (connection == null || connection.ConnectionInfo == null)
            {
                Logger.TraceWarning("GetConnectionInfo ConnectionId:{0}, Connection is null. Not Expected!!!!", ConnectionId);
            }

            if (connection == null)
            {
                return null;
            }

            return connection.ConnectionInfo;
        }

        /// <summary>
        /// Acquires a new session and retries the command with the new connection information
        /// </summary> 
        /// <typeparam name="T">The type of the query result</typeparam>
        /// <param name="failedConnectionInfo">The attempted connection information which is outdated</param>
        /// <param name="executeAsyncFunc">The function to retry with the reacquired 'fresh' connection information</param>
        /// <returns>The instance of the query result class</returns>
        private async Task<RestApiCommandResult<T>> ReLogin<T>(
            ConnectionInfo failedConnectionInfo,
            Func<ConnectionInfo, Task<RestApiCommandResult<T>>> executeAsyncFunc)
        {
            // A fresh source per relogin lets Cancel reach the one in progress; the lock pairs
            // with the one in Cancel so it never sees a half-set field.
            lock (m_ctsLock)
            {
                m_reloginCts = new CancellationTokenSource();
            }

            // The token is read outside the lock right after creation; a concurrent relogin on the
            // same instance could replace the field in between.
            var reloginCommandResult = await this.AuthenticationProvider
                .ReLoginAsync(ConnectionId, failedConnectionInfo, m_reloginCts.Token)
                .ConfigureAwait(false);

            lock (m_ctsLock)
            {
                // Clearing the field after the await means a later Cancel has nothing to cancel
                // and does not touch a finished source.
                m_reloginCts = null;
            }

            if (!reloginCommandResult.Succeeded)
            {
                // A failed relogin is reported with the relogin error and an empty channel id, not
                // with the original 401 result.
                return new RestApiCommandResult<T>(reloginCommandResult.Error, "");
            }

            // Only the session id is replaced; username, password and server information are
            // carried over from the failed connection.
            var connectionInfo = new ConnectionInfo(
                    new MobileSession(
                        failedConnectionInfo.MobileSession.Username,
                        failedConnectionInfo.MobileSession.Password,
                        reloginCommandResult.Result.SessionId),
                    failedConnectionInfo.ServerInformation);

            return await executeAsyncFunc(connectionInfo).ConfigureAwait(false);
        }
    }
}
