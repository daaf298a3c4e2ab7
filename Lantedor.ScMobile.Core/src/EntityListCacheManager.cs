/*
 * Caches pages of entity lists in memory, keyed by server id, then lowercased username, then root
 * id, and mirrors each entry to EntityListCacheRepository. FetchFromCache tries memory first. If
 * that misses, it loads the persisted entry into memory. Otherwise it loads from the server
 * through LoadPageAsync, which writes the result in through UpdateCacheFromResult. When memory
 * holds only part of a page, or the entry is older than 30 minutes, a background load fetches more
 * and publishes an EntityListCacheUpdatedNotification on the message bus. Before a new load
 * starts, it cancels and awaits any pending one; m_lock guards the pending-load fields
 * m_loadPageCts and m_loadPageTaskCompletionSource together with the cache dictionaries.
 */
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Extensions;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Entities.Automapper;
using Lantedor.ScMobile.Core.RestCommands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Mobile.Core.RestApi.Commands;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core
{
    public class EntityListCacheManager : IEntityListCacheManager
    {
        #region Constants

        /// <summary>
        /// Age in minutes beyond which a memory hit still returns its data but also starts a
        /// background reload.
        /// </summary>
        private const int TimeAllowedUntilNextReloadInMinutes = 30;

        #endregion

        #region Fields

        /// <summary>
        /// Guards the cache dictionaries and the pending-load fields; nested calls take it again on
        /// the same thread, which Monitor locks allow.
        /// </summary>
        private readonly object m_lock = new object();
        /// <summary>
        /// Used only for the one-time lookup of the message bus.
        /// </summary>
        private readonly object m_lockMessageBus = new object();

        /// <summary>
        /// Token source of the pending load; non-null means a load is in progress, and it is set
        /// and cleared together with m_loadPageTaskCompletionSource.
        /// </summary>
        private CancellationTokenSource m_loadPageCts;
        /// <summary>
        /// Completed with 0 when the pending load ends, however it ends, so CancelAsync can wait
        /// for it.
        /// </summary>
        private TaskCompletionSource<int> m_loadPageTaskCompletionSource;

        private IMessageBus m_messageBus;
        /// <summary>
        /// Set after the first lookup whether or not it found a bus, so a missing bus is not looked
        /// up again and MessageBus then returns null.
        /// </summary>
        private bool m_messageBusInitialized;

        /// <summary>
        /// Maps server id to lowercased username to root id to the cached list for that root.
        /// </summary>
        private IDictionary<Guid, Dictionary<string, Dictionary<Guid, EntityListCacheModel>>> m_serverCacheCollection;

        #endregion

        #region Properties

        public bool CallInProgress
        {
            // True while a load's token source is installed; each load clears it when it ends
            // unless a newer load has replaced it.
            get { return m_loadPageCts != null; }
        }

        /// <summary>
        /// Reset to false at the start of each load and set to true when a load finds its token
        /// cancelled after the server call.
        /// </summary>
        public bool CallWasCancelled { get; private set; }

        public IMessageBus MessageBus
        {
            get
            {
                // Double-checked: the flag is tested again under the lock so only one thread runs
                // the lookup.
                if (!m_messageBusInitialized)
                {
                    lock (m_lockMessageBus)
                    {
                        if (!m_messageBusInitialized)
                        {
                            if (DependencyResolver.Container.TryResolve(out IMessageBus messageBus))
                            {
                                m_messageBus = messageBus;
                            }

                            m_messageBusInitialized = true;
                        }
                    }
                }

                return m_messageBus;
            }
        }

        /// <summary>
        /// Required to properly read the provider's fields (since it can be an SC provider)
        /// </summary>
        protected IScMobileAuthenticationProvider ScMobileAuthenticationProvider => AuthenticationProvider as IScMobileAuthenticationProvider;

        [Dependency]
        internal IAuthenticationProvider AuthenticationProvider { get; private set; }

        [Dependency]
        internal IEntityListCacheRepository EntityListCacheRepository { get; private set; }

        #endregion

        #region Constructor

        public EntityListCacheManager()
        {
            this.ResolveAllDependencies();
            m_loadPageCts = null;
            m_loadPageTaskCompletionSource = null;
            // Starts empty; entries appear only from persisted data or from server loads.
            m_serverCacheCollection = new Dictionary<Guid, Dictionary<string, Dictionary<Guid, EntityListCacheModel>>>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Cancels a pending load without waiting for it, then drops the server's in-memory
        /// entries; when the server has no in-memory entry it returns before the repository delete,
        /// so persisted data is removed only for servers present in memory.
        /// </summary>
        public void DeleteEntityListCacheForServer(Guid serverId)
        {
            if (CallInProgress)
            {
                Logger.TraceWarning("A command is already in progress when clearing the cache. Cancelling the current operation...");
                Cancel();
            }

            lock (m_lock)
            {
                if (!m_serverCacheCollection.ContainsKey(serverId))
                {
                    return;
                }
                m_serverCacheCollection.Remove(serverId);
            }
            EntityListCacheRepository.DeleteEntityListCacheServerLevel(serverId);
        }

        /// <summary>
        /// Unlike DeleteEntityListCacheForServer, this returns while a load is pending instead of
        /// cancelling it. It removes the current user's entry for one root from memory, then
        /// deletes the matching persisted entry.
        /// </summary>
        public void ClearCache(Guid root)
        {
            if (CallInProgress)
            {
                Logger.TraceWarning("A command is already in progress. Cancel the current operation before calling this method.");
                return;
            }

            if (AuthenticationProvider.CurrentCredentials == null)
            {
                return;
            }

            var serverId = AuthenticationProvider.CurrentCredentials.ServerConfigId;
            // Lowercased to match the lowercased keys the cache is filled with.
            var username = AuthenticationProvider.CurrentCredentials.Username?.ToLowerInvariant();

            IEnumerable<EntityType> entityTypes;
            lock (m_lock)
            {
                if (!m_serverCacheCollection.ContainsKey(serverId))
                {
                    Logger.TraceWarning("ClearCache - this server does not exist in the cache");
                    return;
                }

                var serverDictionary = m_serverCacheCollection[serverId];
                if (!serverDictionary.ContainsKey(username))
                {
                    Logger.TraceWarning("ClearCache - this server for this user does not exist in the cache");
                    return;
                }

                var usernameDictionary = serverDictionary[username];
                if (!usernameDictionary.ContainsKey(root))
                {
                    Logger.TraceWarning("ClearCache - this server for this user at this root does not exist in the cache");
                    return;
                }

                // Copied before the entry is removed so the repository delete, run outside the
                // lock, still knows which typed entry to remove.
                entityTypes = usernameDictionary[root].EntityTypes.OrderBy(e => e).ToArray();

                usernameDictionary.Remove(root);
            }

            var entityEntitiesDal = ConvertEntityTypeToDal(entityTypes);
            EntityListCacheRepository.DeleteEntityListCacheRootLevel(serverId, username, entityEntitiesDal, root);
        }

        /// <summary>
        /// Returns null when there are no credentials, the server id is empty or the username is
        /// empty, or when nothing could be read or loaded. A memory hit can return fewer items than
        /// count; the rest arrive later through the notification.
        /// </summary>
        public async Task<EntityListCacheResult> FetchFromCache(int start, int count, Guid root, IEnumerable<EntityType> entityFilter, string requestId)
        {
            if (entityFilter == null)
            {
                throw new ArgumentNullException(nameof(entityFilter));
            }

            if (AuthenticationProvider.CurrentCredentials == null)
            {
                return null;
            }

            var serverId = AuthenticationProvider.CurrentCredentials.ServerConfigId;
            var username = AuthenticationProvider.CurrentCredentials.Username;

            if (serverId == Guid.Empty || string.IsNullOrEmpty(username))
            {
                return null;
            }

            username = username.ToLowerInvariant();

            // Materialized once so the filter is not enumerated again by each later step.
            var entityTypes = entityFilter as IList<EntityType> ?? entityFilter.ToList();
            // Sorted because cached entries store their types sorted and are compared with
            // SequenceEqual.
            var entityTypesArray = entityTypes.OrderBy(e => e).ToArray();

            var result = GetRequestFromCacheInMemory(serverId, root, username, start, count, entityTypesArray, requestId);
            if (result != null)
            {
                return result;
            }

            // A persisted entry is copied into memory and read back; if it holds less than the
            // page, that read starts a background load for the rest.
            if (LoadCacheFromPersistence(serverId, root, username, entityTypesArray))
            {
                result = GetRequestFromCacheInMemory(serverId, root, username, start, count, entityTypesArray, requestId);
            }
            else
            {
                // Loads every item from the start of the list to the end of the requested page,
                // then reads the result back from the cache it was written into.
                var loadPageResult = await LoadPageAsync(root, start + count, entityTypes, serverId, username);

                // For start 20 and count 10 the load above asked for 30 items from index 0; if it
                // did not succeed, result stays null.
                if (loadPageResult.Succeeded)
                {
                    result = GetRequestFromCacheInMemory(serverId, root, username, start, count, entityTypes, requestId);
                }
            }

            return result;
        }

        #endregion

        #region Cache Manipulation

        /// <summary>
        /// Returns the live nested dictionary, not a copy, so callers see and change the same data
        /// the manager uses.
        /// </summary>
        internal IDictionary<Guid, Dictionary<string, Dictionary<Guid, EntityListCacheModel>>> GetCacheCollection()
        {
            return m_serverCacheCollection;
        }

        /// <summary>
        /// Replaces the dictionary every other method reads and writes; it does not take m_lock.
        /// </summary>
        internal void SetCacheCollection(IDictionary<Guid, Dictionary<string, Dictionary<Guid, EntityListCacheModel>>> cache)
        {
            m_serverCacheCollection = cache;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Only requests cancellation; the load itself clears the pending-load state when it ends.
        /// </summary>
        private void Cancel()
        {
            lock (m_lock)
            {
                m_loadPageCts?.Cancel();
            }
        }

        /// <summary>
        /// Returns a completed task when nothing is pending; otherwise cancels the pending load and
        /// returns a task that completes once that load has finished and released its state.
        /// </summary>
        private Task CancelAsync()
        {
            Task task;
            lock (m_lock)
            {
                // Immediately return if nothing is pending
                if (m_loadPageCts == null)
                {
                    task = Task.FromResult(0);
                }
                else
                {
                    if (m_loadPageTaskCompletionSource == null)
                    {
                        // The two fields are set and cleared together, so one without the other is
                        // treated as a broken state.
                        throw new Exception("Inconsistent states: m_loadPageCts vs m_loadPageTaskCompletionSource");
                    }

                    task = m_loadPageTaskCompletionSource.Task;
                    m_loadPageCts.Cancel();
                }
            }
            return Task.WhenAll(task);
        }

        /// <summary>
        /// Maps each type with the shared mapper, keeping the input order, so sorted input gives
        /// sorted output.
        /// </summary>
        private IEnumerable<EntityTypeDal> ConvertEntityTypeToDal(IEnumerable<EntityType> entityTypes)
        {
            var entitiesDal = new List<EntityTypeDal>();
            foreach (var entityType in entityTypes)
            {
                var entityTypeDal = AutoMapperFactory.SharedMapperInstance.Map<EntityType, EntityTypeDal>(entityType);
                entitiesDal.Add(entityTypeDal);
            }
            return entitiesDal;
        }

        /// <summary>
        /// Returns null unless the server, username and root exist and the entry holds exactly the
        /// requested types; otherwise returns what memory has for the page and may start background
        /// loads.
        /// </summary>
        private EntityListCacheResult GetRequestFromCacheInMemory(Guid serverId, Guid root, string username, int start, int count,
            IEnumerable<EntityType> entityTypes, string requestId)
        {
            EntityListCacheResult result = null;

            lock (m_lock)
            {
                if (m_serverCacheCollection.ContainsKey(serverId))
                {
                    var serverDictionary = m_serverCacheCollection[serverId];
                    if (serverDictionary.ContainsKey(username))
                    {
                        var usernameDictionary = serverDictionary[username];
                        if (usernameDictionary.ContainsKey(root))
                        {
                            var entityListCacheModel = usernameDictionary[root];
                            var orderedEntityTypes = entityTypes.OrderBy(e => e).ToArray();

                            // Compare two sequences to verify that the cache model contains the correct entityTypes
                            if (entityListCacheModel.EntityTypes.SequenceEqual(orderedEntityTypes))
                            {
                                var cachedList = entityListCacheModel.Children.ToList();
                                // Clamps the copy start so a start past the cached end yields an
                                // empty page instead of an out-of-range copy.
                                var loadStart = Math.Min(start, cachedList.Count);

                                // Example: with 25 cached, start 20 and count 10, 30 > 25, so
                                // endIndex is 5 and items 20 to 24 are returned. With start 30,
                                // loadStart is 25 and endIndex 0, giving an empty page.
                                if (start + count > cachedList.Count) // We need to perform an online update
                                {
                                    var endIndex = Math.Max(0, cachedList.Count - start);
                                    var resultList = new IEntity[endIndex];

                                    Array.Copy(cachedList.ToArray(), loadStart, resultList, 0, endIndex);

                                    // Even if we only have part of this result ready, we still return what we know.
                                    // When the task completes, the controller will perform a check and issue a followup request to get the new data until done.

                                    result = new EntityListCacheResult(entityListCacheModel.TotalEntities, resultList);

                                    // Skipped when the cached list already holds every entity,
                                    // since the short page is then the true end of the list.
                                    if (cachedList.Count != entityListCacheModel.TotalEntities)
                                    {
                                        Logger.TraceInformation("EntityListCacheManager - Found cache data but need to fetch more from server");

                                        // Loads from loadStart up to the page end: with 25 cached,
                                        // start 20 and count 10, it loads 10 items from index 20,
                                        // which UpdateCacheFromResult writes over the cached tail.
                                        // Not awaited; faults are only logged.
                                        LoadPageAsync(root, start + count - loadStart, entityTypes, serverId, username, loadStart, requestId: requestId, sendNotification: true).ContinueWith(t =>
                                        {
                                            Logger.TraceError(t.Exception);

                                        }, TaskContinuationOptions.OnlyOnFaulted);
                                    }
                                }
                                else
                                {
                                    // The whole page is in memory, so it is returned directly.
                                    var resultList = cachedList.GetRange(start, count);
                                    result = new EntityListCacheResult(entityListCacheModel.TotalEntities, resultList);
                                }

                                // Checked on every hit, full or partial. When the partial-page
                                // load above was also started, this second load cancels that one
                                // as it starts.
                                var timeLapsed = DateTime.UtcNow - entityListCacheModel.LastSaveTimestamp;

                                if (timeLapsed.TotalMinutes > TimeAllowedUntilNextReloadInMinutes)
                                {
                                    Logger.TraceInformation("EntityListCacheManager - Found cache data data is stale");

                                    // Uses the same range; with loadStart 0, UpdateCacheFromResult
                                    // clears the list first, so the refreshed entry holds only the
                                    // reloaded items.
                                    LoadPageAsync(root, start + count - loadStart, entityTypes, serverId, username, loadStart, requestId: requestId, sendNotification: true).ContinueWith(t =>
                                    {
                                        Logger.TraceError(t.Exception);

                                    }, TaskContinuationOptions.OnlyOnFaulted);
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the area listing command when a root is given and the root listing otherwise; the
        /// command runs with the token read from m_loadPageCts at call time.
        /// </summary>
        private Task<RestApiCommandResult<ListEntitiesCommandResult>> InternalExecuteCommand(ConnectionInfo connectionInfo, Guid root, int start, int count, IEnumerable<EntityType> entityFilter, string search)
        {
            RestApiCommandBase<ListEntitiesCommandResult> restApiCommand;

            if (root != Guid.Empty)
            {
                restApiCommand = new ListAreaEntitiesCommand(ScMobileAuthenticationProvider.ConnectionInfo, count, start, root, entityFilter.ToList(), search);
            }
            else
            {
                restApiCommand = new ListRootEntitiesCommand(connectionInfo, count, start, entityFilter.ToList(), search);
            }

            return restApiCommand.ExecuteAsync(m_loadPageCts.Token);
        }

        /// <summary>
        /// Returns false when the repository has no entry for these keys. Otherwise writes the
        /// entry into memory at index 0 through UpdateCacheFromResult, which also stamps it with
        /// the current time and saves it again, so it counts as fresh for the next 30 minutes.
        /// </summary>
        private bool LoadCacheFromPersistence(Guid serverId, Guid root, string username, IEnumerable<EntityType> entityTypes)
        {
            var entityTypesDal = ConvertEntityTypeToDal(entityTypes);
            var cachedData = EntityListCacheRepository.GetEntityCacheData(serverId, username, root, entityTypesDal);

            if (cachedData == null)
            {
                Logger.TraceInformation("EntityListCacheManager - No persisted cache data found");
                return false;
            }

            var entityListCachedModel = AutoMapperFactory.SharedMapperInstance.Map<EntityListCacheEntity, EntityListCacheModel>(cachedData);
            lock (m_lock)
            {
                UpdateCacheFromResult(serverId, username, root, entityTypes, entityListCachedModel.TotalEntities, 0, entityListCachedModel.Children);
            }

            Logger.TraceInformation("EntityListCacheManager - Found persisted cache data");
            return true;
        }

        /// <summary>
        /// Loads count items from start and, unless a search is given, writes them into the cache.
        /// With sendNotification it also publishes the new data when the same server and user are
        /// still signed in. Returns the command result, failed or cancelled ones included.
        /// </summary>
        private async Task<RestApiCommandResult<ListEntitiesCommandResult>> LoadPageAsync(Guid root, int count, IEnumerable<EntityType> entityFilter, Guid serverId, string username,
            int start = 0, string search = null, string requestId = null, bool sendNotification = false)
        {
            // If there is already a pending operation, cancel it.
            if (CallInProgress)
            {
                // Waits for the earlier load to end before this one installs its own state.
                await CancelAsync();
            }

            CancellationTokenSource loadPageCts;
            TaskCompletionSource<int> loadPageTcs;
            lock (m_lock)
            {
                m_loadPageCts = new CancellationTokenSource();
                m_loadPageTaskCompletionSource = new TaskCompletionSource<int>();
                // Local copies let the later checks tell whether a newer load has replaced this
                // one.
                loadPageCts = m_loadPageCts;
                loadPageTcs = m_loadPageTaskCompletionSource;
            }

            try
            {
                CallWasCancelled = false;

                var connectionInfo = ScMobileAuthenticationProvider.ConnectionInfo;
                var result = await RestApiCallHelper.ExecuteAsyncWithRetry(serverId, connectionInfo, loadPageCts.Token,
                    conInfo => InternalExecuteCommand(conInfo, root, start, count, entityFilter, search)).ConfigureAwait(false);

                // A cancelled load caches nothing and publishes nothing; it clears its state and
                // reports the cancellation through CallWasCancelled.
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
                    return result;
                }

                if (result.Succeeded)
                {
                    // We have loaded a page. Save the result to the cache.
                    // Never cache the result of a search query.
                    if (string.IsNullOrEmpty(search))
                    {
                        // Lowercased so the entry lands under the same key FetchFromCache reads.
                        UpdateCacheFromResult(serverId, username.ToLowerInvariant(), root, entityFilter, result.Result.TotalEntities, start, result.Result.Children);

                        // Publishes only if a connection exists and the signed-in server and user
                        // still match the ones this load ran for; the username check ignores case.
                        if (sendNotification
                            && AuthenticationProvider.CurrentCredentials != null
                            && (ScMobileAuthenticationProvider.ConnectionInfo != null && AuthenticationProvider.CurrentCredentials.ServerConfigId == serverId)
                            && AuthenticationProvider.CurrentCredentials.Username.Equals(username, StringComparison.OrdinalIgnoreCase))
                        {
                            // Send an update to the ViewModel so the screen gets updated with new data, in case It's still active
                            var notification = new EntityListCacheUpdatedNotification(this, serverId, username, root, entityFilter, result.Result.TotalEntities, start, result.Result.Children, requestId);
                            MessageBus.Publish(notification);
                        }
                    }
                }
                else
                {
                    Logger.TraceError("EntityListCacheManager[{0}] LoadPageAsync failed : {1}", root, result.Error);
                }

                // Releases any CancelAsync waiter; the state is cleared only if no newer load has
                // replaced it.
                lock (m_lock)
                {
                    if (m_loadPageCts == loadPageCts)
                    {
                        m_loadPageCts = null;
                        m_loadPageTaskCompletionSource = null;
                    }
                    loadPageTcs.TrySetResult(0);
                }

                return result;
            }
            catch (Exception exception)
            {
                Logger.TraceError("EntityListCacheManager - LoadPage (start {0}) failed : {1}", start, exception);
                throw;
            }
            finally
            {
                // Also runs after an exception. The identity check skips the paths that have
                // already cleared the state, and leaves the state of a newer load alone.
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

        /// <summary>
        /// Writes children into the cached list at index, replacing everything after it, and saves
        /// the entry; when the stored types differ from the new ones the list is rebuilt from index
        /// 0. index must be at most the cached count, since InsertRange rejects larger values;
        /// callers pass 0 or a start clamped to the cached count.
        /// </summary>
        private void UpdateCacheFromResult(Guid serverId, string username, Guid root, IEnumerable<EntityType> entityTypes, int totalEntities, int index, IEnumerable<IEntity> children)
        {
            var entityTypesArray = entityTypes.OrderBy(e => e).ToArray();
            EntityListCacheModel newEntityListCache = null;

            lock (m_lock)
            {
                // Creates any missing level of the nested dictionaries.
                if (!m_serverCacheCollection.ContainsKey(serverId))
                {
                    m_serverCacheCollection.Add(serverId, new Dictionary<string, Dictionary<Guid, EntityListCacheModel>>());
                }

                var serverDictionary = m_serverCacheCollection[serverId];
                if (!serverDictionary.ContainsKey(username))
                {
                    serverDictionary.Add(username, new Dictionary<Guid, EntityListCacheModel>());
                }

                var usernameDictionary = serverDictionary[username];
                if (!usernameDictionary.ContainsKey(root))
                {
                    // A new entry has no types, so any non-empty type set below counts as a
                    // change, and no persisted entry is deleted.
                    usernameDictionary.Add(root, new EntityListCacheModel(0, new List<IEntity>(), new List<EntityType>()));
                }

                var entityListCacheModel = usernameDictionary[root];

                var indexToInsert = index;

                // Compare two sequences to verify that the cache model contains the same entityTypes
                if (!entityListCacheModel.EntityTypes.SequenceEqual(entityTypesArray))
                {
                    // The entity types must be different than what was cached. We will discard the cached children by resetting the index to "page 1".
                    indexToInsert = 0;

                    // Also remove any presisted cache
                    if (entityListCacheModel.EntityTypes.Any())
                    {
                        var entityTypesDal = ConvertEntityTypeToDal(entityListCacheModel.EntityTypes);
                        EntityListCacheRepository.DeleteEntityListCacheRootLevel(serverId, username, entityTypesDal, root);
                    }
                }

                // Works on a copy of the children; the stored model is replaced, not changed in
                // place.
                var childrenList = entityListCacheModel.Children.ToList();

                if (indexToInsert == 0)
                {
                    // Discard all the cached children
                    childrenList.Clear();
                }
                else if (childrenList.Count > indexToInsert)
                {
                    // Discard the items after the inserted block (in case of a forced refresh or entity types change).
                    var count = childrenList.Count;
                    // Example: with 25 cached and index 20, items 20 to 24 are removed, then 10
                    // new items make 30.
                    childrenList.RemoveRange(indexToInsert, count - indexToInsert);
                }

                childrenList.InsertRange(indexToInsert, children);
                newEntityListCache = new EntityListCacheModel(totalEntities, childrenList, entityTypesArray);
                usernameDictionary[root] = newEntityListCache;
                serverDictionary[username] = usernameDictionary;
                m_serverCacheCollection[serverId] = serverDictionary;
                // Stamped on every write, including one from persisted data, which restarts the
                // 30-minute staleness check.
                newEntityListCache.LastSaveTimestamp = DateTime.UtcNow;
            }

            // The save runs outside the lock, using the model just stored.
            var saveEntityListCache = AutoMapperFactory.SharedMapperInstance.Map<EntityListCacheModel, EntityListCacheEntity>(newEntityListCache);
            var entityTypeDal = ConvertEntityTypeToDal(entityTypesArray);
            EntityListCacheRepository.SaveEntityListCache(serverId, username, root, entityTypeDal, saveEntityListCache);
        }

        #endregion
    }
}
