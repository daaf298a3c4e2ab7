using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.ViewModels
{
    /// <summary>
    /// MonitoringTasks view model
    /// </summary>
    public class MonitoringTasksViewModel : ViewModelBase, IMonitoringTasksViewModel
    {
        /// <summary>
        /// Guards m_loadPageCts and m_loadPageTaskCompletionSource, which are always set and
        /// cleared together; CancelAsync throws if one is set without the other.
        /// </summary>
        private readonly object m_lock = new object();
        private CancellationTokenSource m_loadPageCts;
        private TaskCompletionSource<int> m_loadPageTaskCompletionSource;

        /// <summary>
        /// Whether or not the server can be queried for monitoring tasks
        /// </summary>
        public bool MonitoringCommandSupported
        {
            get { return ScMobileApiLevelHelper.CanQueryMonitoringTasks(ScMobileAuthenticationProvider.ConnectionInfo.ServerInformation.ApiLevel); }
        }

        /// <summary>
        /// Gets whether this viewmodel is waiting at least one service call in array to complete.
        /// </summary>
        public bool CallInProgress
        {
            // A non-null token source marks a page load in flight, so LoadPageAsync and
            // ClearEntities refuse to start while it is set.
            get { return m_loadPageCts != null; }
        }

        /// <summary>
        /// Gets whether the last call to the service was cancelled.
        /// </summary>
        public bool CallWasCancelled { get; private set; }

        /// <summary>
        /// The number of monitoring tasks per page
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Gets the list of monitoring tasks of the loaded page.
        /// </summary>
        public IList<MonitoringTask> Tasks { get; private set; }

        /// <summary>
        /// Gets the number of tasks available
        /// </summary>
        public int TotalTasks { get; internal set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MonitoringTasksViewModel"/> class, with a specified page size
        /// </summary>
        /// <param name="pageSize">The number of monitoring task per page</param>
        /// <param name="connectionGuid">The connection's unique identifier.</param>
        public MonitoringTasksViewModel(int pageSize, Guid connectionGuid = new Guid())
            : base(connectionGuid)
        {
            PageSize = pageSize;
            Tasks = new List<MonitoringTask>();
            m_loadPageCts = null;
            m_loadPageTaskCompletionSource = null;
        }

        /// <summary>
        /// Synchronous cancellation of any pending operation
        /// </summary>
        public override void Cancel()
        {
            // Cancels any relogin first, then the page load, so a retry started by the load cannot
            // outlive the cancel.
            base.Cancel();

            lock (m_lock)
            {
                // Order is important !! 
                if (m_loadPageCts != null)
                {
                    m_loadPageCts.Cancel();
                }
            }
        }

        /// <summary>
        /// Asynchronous cancellation of any pending operation
        /// </summary>
        public override Task CancelAsync()
        {
            var task = base.CancelAsync();
            Task callCancelledTask;

            lock (m_lock)
            {
                // Order is important !! 
                if (m_loadPageCts == null)
                {
                    callCancelledTask = Task.FromResult(0);
                }
                else
                {
                    // Both fields are set together under the lock in LoadPageAsync, so a source
                    // without a completion source means the pairing was broken.
                    if (m_loadPageTaskCompletionSource == null)
                        throw new Exception("Inconsistent states: m_loadPageCts vs m_loadPageTaskCompletionSource");

                    // Captured before cancelling so the caller waits until LoadPageAsync has
                    // released its state, not just until the token fires.
                    callCancelledTask = m_loadPageTaskCompletionSource.Task;
                    m_loadPageCts.Cancel();
                }
            }

            return Task.WhenAll(task, callCancelledTask);
        }

        /// <summary>
        /// Clears data from model
        /// </summary>
        public void ClearEntities()
        {
            lock (m_lock)
            {
                // Clearing during a load would be overwritten when the load finishes and replaces
                // Tasks.
                if (CallInProgress)
                {
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before calling this method.");
                }

                Tasks.Clear();
                TotalTasks = 0;
            }
        }

        /// <summary>
        /// Gets the next child page of monitoring tasks for camera events. Range depends on a paging parameter and call to this client-side method is non re-entrant. If currently waiting for a call to
        /// complete, an InvalidOperationException will be thrown.
        /// </summary>
        public async Task<RestApiCommandResult<ListMonitoringTasksCommandResult>> LoadPageAsync(int pageIndex = 1)
        {
            // Returns a failed result instead of throwing when the server API level cannot list
            // tasks; no call state is touched.
            if (!MonitoringCommandSupported)
            {
                return new RestApiCommandResult<ListMonitoringTasksCommandResult>(new NotSupportedException("The Server does not support querying for monitoring tasks"), "");
            }

            lock (m_lock)
            {
                if (CallInProgress)
                {
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");
                }

                // Created under the lock so two concurrent calls cannot both pass the in-progress
                // check.
                m_loadPageCts = new CancellationTokenSource();
                m_loadPageTaskCompletionSource = new TaskCompletionSource<int>();
            }

            try
            {
                CallWasCancelled = false;
                // Retry can relogin after a 401 or refresh settings after a network error, then
                // rerun the command with the new session.
                var result = await ExecuteAsyncWithRetry(m_loadPageCts.Token, ScMobileAuthenticationProvider.ConnectionInfo, conInfo => InternalExecuteCommand(conInfo, pageIndex, PageSize)).ConfigureAwait(false);

                // A cancelled load leaves Tasks and TotalTasks unchanged and completes the waiter
                // so CancelAsync returns.
                if (m_loadPageCts.Token.IsCancellationRequested)
                {
                    lock (m_lock)
                    {
                        m_loadPageCts = null;
                        m_loadPageTaskCompletionSource.TrySetResult(0);
                        m_loadPageTaskCompletionSource = null;
                    }
                    CallWasCancelled = true;
                    return result;
                }

                if (result.Succeeded)
                {
                    // Replaces the list rather than filling it, so a caller holding the old list
                    // never sees it change underneath.
                    Tasks = new List<MonitoringTask>(result.Result.MonitoringTasks);
                    TotalTasks = result.Result.TotalTasks;
                }
                else
                {
                    Logger.TraceError("MonitoringTasksViewModel LoadPageAsync failed : {0}", result.Error.ToString());
                }

                // Don't wait for callbacks, just reset internal states so as to ensure no deadlock condition (shouldn't be any, but let's not take any chances, ok ?)
                lock (m_lock)
                {
                    m_loadPageCts = null;
                    m_loadPageTaskCompletionSource.TrySetResult(0);
                    m_loadPageTaskCompletionSource = null;
                }

                return result;
            }
            catch (Exception e)
            {
                Logger.TraceError("MonitoringTasksViewModel - LoadPage (start {0}) failed : {1}", pageIndex, e);
                // Any exception becomes a failed result, so callers only see exceptions from the
                // in-progress check.
                return new RestApiCommandResult<ListMonitoringTasksCommandResult>(new NotSupportedException($"MonitoringTasksViewModel - LoadPage (start {pageIndex}) failed : {e}"), "");
            }
            finally
            {
                // Runs on every path, including exceptions; TrySetResult is harmless if an earlier
                // block already completed the source.
                lock (m_lock)
                {
                    m_loadPageCts = null;
                    if (m_loadPageTaskCompletionSource != null)
                    {
                        m_loadPageTaskCompletionSource.TrySetResult(0);
                    }
                    m_loadPageTaskCompletionSource = null;
                }
            }
        }

        private Task<RestApiCommandResult<ListMonitoringTasksCommandResult>> InternalExecuteCommand(ConnectionInfo connectionInfo, int pageIndex, int pageSize)
        {

            // Reads m_loadPageCts when invoked; a retry after relogin runs while the field is
            // still set, so it uses the same token.
            return new ListMonitoringTasksCommand(connectionInfo, "Usertasks", pageIndex, pageSize)
                       .ExecuteAsync(m_loadPageCts.Token);
        }
    }
}
