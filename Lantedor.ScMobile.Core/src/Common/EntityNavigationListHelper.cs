/*
 * Finds the entity before or after a given one in a per-root list of cameras and doors that is
 * fetched page by page, and wraps around at both ends. Each root Guid maps to an
 * EntityListCacheModel that is created on first request and kept in a dictionary guarded by
 * m_lock. The model pages through its own EntityListViewModel and appends each page to one growing
 * list. A request first makes sure one page is loaded, then searches for the given entity, loading
 * more pages until it is found or none remain. It then steps one position, loading further pages
 * when the step would cross the loaded end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.ViewModels;

namespace Lantedor.ScMobile.Core.Common
{
    public class EntityNavigationListHelper : IEntityNavigationListHelper
    {
        /// <summary>
        /// Maps a root Guid to its paged cache. Entries stay until ClearCache or
        /// ClearAllCachedEntities removes them.
        /// </summary>
        private Dictionary<Guid, EntityListCacheModel> m_entitiesDictionaryCache = new Dictionary<Guid, EntityListCacheModel>();
        private object m_lock = new object();
        private readonly Guid m_connectionGuid;

        public EntityNavigationListHelper(Guid root, Guid connectionGuid = default(Guid))
        {
            // Every entry, including roots added later by GetEntityListCacheModel, is built with
            // connectionGuid.
            m_connectionGuid = connectionGuid;
            EntityListCacheModel mainEntityCache = new EntityListCacheModel(Guid.Empty, connectionGuid);
            m_entitiesDictionaryCache.Add(Guid.Empty, mainEntityCache);

            // Guid.Empty already has its entry, and adding it a second time would make
            // Dictionary.Add throw.
            if (root != Guid.Empty)
            {
                EntityListCacheModel entityCache = new EntityListCacheModel(root, connectionGuid);
                m_entitiesDictionaryCache.Add(root, entityCache);
            }
        }

        public void ClearAllCachedEntities()
        {
            lock (m_lock)
            {
                // This also drops the Guid.Empty entry. A later lookup recreates it with the
                // connection Guid.
                m_entitiesDictionaryCache.Clear();
            }
        }
        public void ClearCache(Guid root)
        {
            lock (m_lock)
            {
                // The next lookup for this root creates a fresh model, which reloads from the
                // first page.
                if (m_entitiesDictionaryCache.ContainsKey(root))
                {
                    m_entitiesDictionaryCache.Remove(root);
                }
            }
        }

        public async Task<IEntity> GetNextEntityAsync(Guid root, IEntity entity)
        {
            IEntity nextEntity = null;

            // Creates and stores an empty model if this root has none yet.
            EntityListCacheModel entityCacheModel = GetEntityListCacheModel(root);

            if (entityCacheModel.EntityCacheList.Count > 0)
            {
                nextEntity = await GetNextAsync(entityCacheModel, entity).ConfigureAwait(false);
            }
            else
            {
                // An empty list gets its first page here; if that load fails, the result is null.
                if (await entityCacheModel.LoadNextPageAsync().ConfigureAwait(false))
                {
                    nextEntity = await GetNextAsync(entityCacheModel, entity).ConfigureAwait(false);
                }
            }

            return nextEntity;
        }

        public async Task<IEntity> GetPreviousEntityAsync(Guid root, IEntity entity)
        {
            IEntity previousEntity = null;
            EntityListCacheModel entityCacheModel = GetEntityListCacheModel(root);

            if (entityCacheModel.EntityCacheList.Count > 0)
            {
                previousEntity = await GetPreviousAsync(entityCacheModel, entity).ConfigureAwait(false);
            }
            else
            {
                // Only the first page is loaded here; GetPreviousAsync loads the rest if it has to
                // wrap.
                if (await entityCacheModel.LoadNextPageAsync().ConfigureAwait(false))
                {
                    previousEntity = await GetPreviousAsync(entityCacheModel, entity).ConfigureAwait(false);
                }
            }

            return previousEntity;
        }

        /// <summary>
        /// Returns the live dictionary itself, not a copy.
        /// </summary>
        internal Dictionary<Guid, EntityListCacheModel> GetEntityCollection()
        {
            return m_entitiesDictionaryCache;
        }

        /// <summary>
        /// This method is used to get the entity from the EntityCache. If the entity found was not available then it load the next page entities and tries to search the entity.
        /// </summary>
        /// <param name="entityCacheModel">Current Item's cache model reference</param>
        /// <param name="entity">Entity for which the next/previous entity should be found.</param>
        /// <returns>Entity found in Cache</returns>
        private async Task<IEntity> GetEntityFromCacheAsync(EntityListCacheModel entityCacheModel, IEntity entity)
        {
            // The list instance never changes and LoadNextPageAsync appends to it, so this local
            // sees each newly loaded page.
            List<IEntity> entitiesCache = entityCacheModel.EntityCacheList;

            IEntity entityMatch = entitiesCache.FirstOrDefault(x => x.Guid == entity.Guid);
            if (entityMatch == null)
            {
                // The entity hasn't been found in the cache, try loading the next page if more entities exist.
                while (entityCacheModel.HasMoreEntities)
                {
                    // A failed load ends the search, so a page that keeps failing cannot keep the
                    // loop spinning.
                    if (!await entityCacheModel.LoadNextPageAsync().ConfigureAwait(false))
                    {
                        break;
                    }

                    entityMatch = entitiesCache.FirstOrDefault(x => x.Guid == entity.Guid);

                    if (entityMatch != null)
                    {
                        break;
                    }
                }

                // Reached when all pages are loaded, or a load failed, without the entity
                // appearing.
                if (entityMatch == null)
                {
                    Logger.TraceDebug("Could not find entity {0} in the cache.", entity.Guid);
                    return null;
                }
            }

            return entityMatch;
        }

        /// <summary>
        /// Lookup and insertion share one lock, so two callers asking for a new root get the same
        /// model.
        /// </summary>
        private EntityListCacheModel GetEntityListCacheModel(Guid root)
        {
            EntityListCacheModel entityCacheModel;

            lock (m_lock)
            {
                if (m_entitiesDictionaryCache.ContainsKey(root))
                {
                    Logger.TraceDebug("Found entity cache for root {0}.", root);
                    entityCacheModel = m_entitiesDictionaryCache[root];
                }
                else
                {
                    Logger.TraceDebug("Did not find entity cache for root {0}. Adding it to the dictionary.", root);
                    // Created with the same connection Guid as the entries made in the
                    // constructor.
                    entityCacheModel = new EntityListCacheModel(root, m_connectionGuid);
                    m_entitiesDictionaryCache.Add(root, entityCacheModel);
                }
            }

            return entityCacheModel;
        }

        private async Task<IEntity> GetNextAsync(EntityListCacheModel entityCacheModel, IEntity entity)
        {
            IEntity nextEntity = null;

            List<IEntity> entitiesCache = entityCacheModel.EntityCacheList;

            if (entitiesCache.Count > 0)
            {
                Logger.TraceDebug("Got entities in the cache. Count is {0}.", entitiesCache.Count);

                IEntity entityMatch = await GetEntityFromCacheAsync(entityCacheModel, entity).ConfigureAwait(false);
                if (entityMatch == null)
                {
                    return null;
                }

                // Example: with 50 of 120 entities loaded and the match at index 49, nextIndex is
                // 50, which equals Count, so another page is needed.
                int entityIndex = entitiesCache.IndexOf(entityMatch);
                int nextIndex = entityIndex + 1;

                if (nextIndex == entitiesCache.Count)
                {
                    // With one more page loaded, Count becomes 100 and index 50 is returned. If no
                    // page is added, nextIndex still equals Count and the step wraps to index 0;
                    // with all 120 loaded and the match at 119, the first entity is returned.
                    if (entityCacheModel.HasMoreEntities)
                    {
                        await entityCacheModel.LoadNextPageAsync().ConfigureAwait(false);
                    }

                    // This is the same list instance as before the load, so the assignment only
                    // re-reads it.
                    entitiesCache = entityCacheModel.EntityCacheList;
                    if (nextIndex == entitiesCache.Count)
                    {
                        nextEntity = entitiesCache[0];
                    }
                    else
                    {
                        nextEntity = entitiesCache[nextIndex];
                    }
                }
                else
                {
                    nextEntity = entitiesCache[nextIndex];
                }
            }
            else
            {
                // Reached when a successful load still left the list empty.
                Logger.TraceDebug("Still no entities in the cache even after a load.");
            }

            return nextEntity;
        }

        private async Task<IEntity> GetPreviousAsync(EntityListCacheModel entityCacheModel, IEntity entity)
        {
            IEntity previousEntity = null;

            List<IEntity> entitiesCache = entityCacheModel.EntityCacheList;

            if (entitiesCache.Count > 0)
            {
                Logger.TraceDebug("Got entities in the cache. Count is {0}.", entitiesCache.Count);

                IEntity entityMatch = await GetEntityFromCacheAsync(entityCacheModel, entity).ConfigureAwait(false);
                if (entityMatch == null)
                {
                    return null;
                }

                int entityIndex = entitiesCache.IndexOf(entityMatch);
                int previousIndex;

                // Wrapping backwards needs the true last entity, so every remaining page is loaded
                // first. Example: with 120 entities in pages of 50, the match at index 0 and 50
                // loaded, two more loads bring Count to 120 and index 119 is returned.
                if (entityIndex == 0)
                {
                    while (entityCacheModel.HasMoreEntities)
                    {
                        if (!await entityCacheModel.LoadNextPageAsync().ConfigureAwait(false))
                        {
                            break;
                        }
                    }

                    // EntityCacheList is the same list that entitiesCache refers to, so this index
                    // is valid for the read below.
                    previousIndex = entityCacheModel.EntityCacheList.Count - 1;
                }
                else
                {
                    previousIndex = entityIndex - 1;
                }

                previousEntity = entitiesCache[previousIndex];
            }
            else
            {
                Logger.TraceDebug("Still no entities in the cache even after a load.");
            }

            return previousEntity;
        }

        /// <summary>
        /// Holds one root's list, loaded in pages of DefaultPageSize through its own
        /// EntityListViewModel, which is filtered to cameras and doors.
        /// </summary>
        internal class EntityListCacheModel
        {
            private const int DefaultPageSize = 50;
            private int m_currentPage;
            private List<IEntity> m_entitiesCache;
            private EntityListViewModel m_entityListViewModel;
            /// <summary>
            /// Starts true so the first search always tries a load.
            /// </summary>
            private bool m_hasMoreEntities;

            public List<IEntity> EntityCacheList { get { return m_entitiesCache; } }
            public bool HasMoreEntities { get { return m_hasMoreEntities; } }

            /// <summary>
            /// Guards the list and paging counters during an update, while m_loadSemaphore
            /// separately allows only one load at a time.
            /// </summary>
            private object m_lock = new object();
            private readonly SemaphoreSlim m_loadSemaphore = new SemaphoreSlim(1, 1);

            public EntityListCacheModel(Guid root, Guid connectionGuid = default(Guid))
            {
                m_entityListViewModel = new EntityListViewModel(DefaultPageSize, connectionGuid);
                m_entityListViewModel.EntityFilter.Add(EntityType.Camera);
                m_entityListViewModel.EntityFilter.Add(EntityType.Door);
                m_entityListViewModel.Root = root;
                m_currentPage = 0;
                m_entitiesCache = new List<IEntity>();
                m_hasMoreEntities = true;
            }

            public async Task<bool> LoadNextPageAsync()
            {
                bool success = false;

                // A SemaphoreSlim is used instead of lock because the load awaits. Concurrent
                // callers queue up, and each fetches the page after the one the previous caller
                // loaded.
                await m_loadSemaphore.WaitAsync().ConfigureAwait(false);
                // The offset is m_currentPage * 50, so the third load starts at 100. A failed load
                // leaves m_currentPage unchanged, so the next call asks for the same offset again.
                try
                {
                    // We need to load the current page.
                    var result = await m_entityListViewModel.LoadPageAsync(m_currentPage * DefaultPageSize, null, null).ConfigureAwait(false);

                    // If load is successful.
                    if (result.Succeeded)
                    {
                        lock (m_lock)
                        {
                            m_entitiesCache.AddRange(m_entityListViewModel.Entities);
                            // Example: with 120 in total, loads of 50, 50 and 20 bring the count
                            // to 120, which ends paging.
                            m_currentPage++;
                            // More pages are expected until the loaded count reaches the TotalEntities
                            // last reported, or until a page comes back empty.
                            m_hasMoreEntities = m_entityListViewModel.Entities.Count > 0 && m_entitiesCache.Count < m_entityListViewModel.TotalEntities;
                        }
                        success = true;
                    }
                }
                finally
                {
                    // Released in finally so that an exception from LoadPageAsync, which reaches
                    // the caller, does not block later loads.
                    m_loadSemaphore.Release();
                }

                return success;
            }

            internal EntityListViewModel GetEntityListViewModel()
            {
                return m_entityListViewModel;
            }
        }
    }
}
