using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Mobile.Core.RestApi.Commands;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core.ViewModels
{
    /// <summary>
    /// Loads one page of children of Root at a time, serving it from the entity list cache when
    /// possible and otherwise from the server.
    /// </summary>
    public class EntityListViewModel : ViewModelBase, IEntityListViewModel, IDisposable
    {
        private readonly object m_lock = new object();

        private readonly IEntityListCacheManager m_entityListCache;
        private bool m_disposed;
        private SubscriptionToken m_entityCacheSubscriptionToken;
        private MessageBusHandler<EntityListCacheUpdatedNotification> m_entityCacheUpdatedHandler;

        private CancellationTokenSource m_loadPageCts;
        private TaskCompletionSource<int> m_loadPageTaskCompletionSource;

        /// <summary>
        /// The call "LoadPageAsync" is in progress
        /// </summary>
        public bool CallInProgress => m_loadPageCts != null;

        /// <summary>
        /// The current call "LoadPageAsync" has been cancelled
        /// </summary>
        public bool CallWasCancelled { get; private set; }

        public IList<IEntity> Entities { get; private set; }

        /// <summary>
        /// Action delegate fired once the entity cache as been updated
        /// </summary>
        public EventHandler<EntityListCacheUpdatedNotification> EntityCacheUpdatedHandler { get; set; }

        public IList<EntityType> EntityFilter { get; private set; }

        /// <summary>
        /// The number of entity to get from the server in one page
        /// </summary>
        public int PageSize { get; set; }

        public Guid Root { get; set; }

        public int TotalEntities { get; internal set; }

        public EntityListViewModel(int pageSize, Guid connectionGuid = default) : base(connectionGuid)
        {
            PageSize = pageSize;
            Entities = new List<IEntity>();
            EntityFilter = new List<EntityType>();

            m_loadPageCts = null;
            m_loadPageTaskCompletionSource = null;

            // The cache is optional; without a registered manager every load goes to the server
            // and cache-update notifications are never raised.
            if (DependencyResolver.Container.CanResolve<IEntityListCacheManager>())
            {
                m_entityListCache = DependencyResolver.Container.Resolve<IEntityListCacheManager>();
                m_entityCacheUpdatedHandler = new MessageBusHandler<EntityListCacheUpdatedNotification>(OnEntityListCacheUpdated);
                // Notifications arrive on a thread pool thread, so EntityCacheUpdatedHandler must
                // not touch UI state directly.
                m_entityCacheSubscriptionToken = m_entityListCache.MessageBus.SubscribeOnThreadPool(m_entityCacheUpdatedHandler);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // Only managed cleanup happens here; the subscription token is non-null only when
                // the cache manager was resolved.
                if (disposing && m_entityCacheSubscriptionToken != null)
                {
                    m_entityListCache.MessageBus.Unsubscribe<EntityListCacheUpdatedNotification>(m_entityCacheSubscriptionToken);
                    m_entityCacheSubscriptionToken = null;
                }

                m_disposed = true;
            }
        }

        private void OnEntityListCacheUpdated(EntityListCacheUpdatedNotification entityListCacheUpdatedNotification) => EntityCacheUpdatedHandler?.Invoke(this, entityListCacheUpdatedNotification);

        public override void Cancel()
        {
            base.Cancel();

            lock (m_lock)
            {
                if (m_loadPageCts != null)
                {
                    m_loadPageCts.Cancel();
                }
            }
        }

        public override Task CancelAsync()
        {
            var baseTask = base.CancelAsync();

            Task loadPageTask;

            lock (m_lock)
            {
                // Is there a call in progress ?
                if (m_loadPageCts != null)
                {
                    // There should be a 1-1 relationship between m_loadPageCts and m_loadPageTaskCompletionSource
                    if (m_loadPageTaskCompletionSource == null)
                    {
                        throw new Exception("Inconsistent states: m_loadPageCts vs m_loadPageTaskCompletionSource");
                    }

                    // The task is captured before cancelling so the caller can await the end of
                    // the running load, not just the cancellation request.
                    loadPageTask = m_loadPageTaskCompletionSource.Task;

                    // We must trigger the cancellation last as it can have repercussions on the code flow in the thread
                    m_loadPageCts.Cancel();
                }
                else
                {
                    // With no load running there is nothing to wait for, so a completed task
                    // stands in.
                    loadPageTask = Task.FromResult(0);
                }
            }

            // Return a "when all" task that would include all pending tasks that needed to be cancelled
            return Task.WhenAll(baseTask, loadPageTask);
        }

        /// <summary>
        /// Clears all entities in this model, cancels a pending call and , if eraseCache is true, deletes all the stale caches related to the server
        /// </summary>
        /// <param name="eraseCache">true if all caches related to the server have to be deleted</param>
        public void ClearAllEntities(bool eraseCache = true)
        {
            lock (m_lock)
            {
                // Cancel call in progress if any
                if (CallInProgress)
                {
                    // Cancel takes m_lock again; this is allowed because C# monitors are
                    // re-entrant on the same thread.
                    Cancel();
                }

                Entities.Clear();
                TotalEntities = 0;

                // Cache deletion is keyed by server config, so it is skipped when no one is signed
                // in.
                if (eraseCache == true && AuthenticationProvider?.CurrentCredentials != null)
                {
                    m_entityListCache?.DeleteEntityListCacheForServer(AuthenticationProvider.CurrentCredentials.ServerConfigId);
                }
            }
        }

        /// <summary>
        /// Clears all entities associated with this model, cancels a pending call and , if eraseCache is true, deletes the stale cache related to the root
        /// </summary>
        /// <param name="eraseCache">true if all caches related to the root has to be deleted</param>
        public void ClearEntities(bool eraseCache = true)
        {
            lock (m_lock)
            {
                // Cancel call in progress if any
                if (CallInProgress)
                {
                    Cancel();
                }

                Entities.Clear();
                TotalEntities = 0;

                if (eraseCache == true)
                {
                    m_entityListCache?.ClearCache(Root);
                }
            }
        }

        /// <summary>
        /// Execute the get children command
        /// </summary>
        /// <param name="start">First child index to retrieve</param>
        /// <param name="search">Search string to filter the results</param>
        /// <param name="requestId">Request identifier passed to the cache lookup</param>
        /// <returns>
        /// A result representing the command call
        /// </returns>
        /// <remarks>This method will cancel eventual LoadPageAsync calls in progress</remarks>
        public async Task<RestApiCommandResult<ListEntitiesCommandResult>> LoadPageAsync(int start = 0, string search = null, string requestId = null)
        {
            EntityListCacheResult result;
            
            // Should we look if there's something in the cache before attempting a call
            if (m_entityListCache != null && String.IsNullOrEmpty(search))
            {
                // Attempt to fetch from the cache, if it succeeds then just return the result from the cache
                result = await m_entityListCache.FetchFromCache(start, PageSize, Root, EntityFilter, requestId);
                if (result != null)
                {
                    // A cache hit cancels any network load still running so that its page does not
                    // overwrite Entities.
                    if (CallInProgress)
                    {
                        Cancel();
                    }

                    Entities = new List<IEntity>(result.Children);
                    TotalEntities = result.TotalEntities;
                    return new RestApiCommandResult<ListEntitiesCommandResult>(new ListEntitiesCommandResult(result.TotalEntities, result.Children.ToList()), "");
                }
            }

            // Cancel call in progress if any
            if (CallInProgress)
            {
                // Only one load runs at a time; the previous one is cancelled and awaited before
                // the new token source replaces it.
                await CancelAsync();
            }

            var loadPageCts = m_loadPageCts = new CancellationTokenSource();
            var loadPageTcs = m_loadPageTaskCompletionSource = new TaskCompletionSource<int>();

            try
            {
                CallWasCancelled = false;
                var getChildrenCommandResult = await ExecuteAsyncWithRetry(loadPageCts.Token, ScMobileAuthenticationProvider.ConnectionInfo, (conInfo) =>InternalExecuteCommand(conInfo, start, search)).ConfigureAwait(false);

                // A cancelled call still returns its result but leaves Entities and TotalEntities
                // untouched so stale data does not overwrite a newer load.
                if (loadPageCts.Token.IsCancellationRequested)
                {
                    lock (m_lock)
                    {
                        if (m_loadPageCts == loadPageCts)
                        {
                            m_loadPageCts = null;
                            m_loadPageTaskCompletionSource = null;
                        }
                        loadPageTcs.TrySetResult(0);
                    }

                    CallWasCancelled = true;

                    return getChildrenCommandResult;
                }

                if (getChildrenCommandResult.Succeeded)
                {
                    Entities = new List<IEntity>(getChildrenCommandResult.Result.Children);
                    TotalEntities = getChildrenCommandResult.Result.TotalEntities;
                }
                else
                {
                    Logger.TraceError("EntityListViewModel[{0}] LoadPageAsync failed : {1}", Root, getChildrenCommandResult.Error);
                }

                // Completing the task source releases any CancelAsync caller waiting on this load.
                lock (m_lock)
                {
                    if (m_loadPageCts == loadPageCts)
                    {
                        m_loadPageCts = null;
                        m_loadPageTaskCompletionSource = null;
                    }
                    loadPageTcs.TrySetResult(0);
                }

                return getChildrenCommandResult;
            }
            catch (Exception ex)
            {
                Logger.TraceError("EntityListViewModel - LoadPage (start {0}) failed : {1}", start, ex);

                throw;
            }
            finally
            {
                // Covers the exception path too, so a waiting CancelAsync is never left hanging;
                // TrySetResult makes a second completion harmless.
                lock (m_lock)
                {
                    if (m_loadPageCts == loadPageCts)
                    {
                        m_loadPageCts = null;
                        m_loadPageTaskCompletionSource = null;
                    }
                    loadPageTcs.TrySetResult(0);
                }
            }
        }

        private Task<RestApiCommandResult<ListEntitiesCommandResult>> InternalExecuteCommand(ConnectionInfo connectionInfo, int start, string search)
        {
            RestApiCommandBase<ListEntitiesCommandResult> command;

            // An empty Root means the top level, which uses the root command instead of the area
            // command.
            if (Root != Guid.Empty)
            {
                command = new ListAreaEntitiesCommand(connectionInfo, PageSize, start, Root, EntityFilter, search);
            }
            else
            {
                command = new ListRootEntitiesCommand(connectionInfo, PageSize, start, EntityFilter, search);
            }

            // Reads the current m_loadPageCts, so this must only run while the source created by
            // LoadPageAsync is still set.
            return command.ExecuteAsync(m_loadPageCts.Token);
        }
    }
}
