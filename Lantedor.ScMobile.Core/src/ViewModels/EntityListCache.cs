namespace Lantedor.ScMobile.Core.ViewModels
{
    using Lantedor.Mobile.Core.Diagnostics;
    using Lantedor.ScMobile.Core.Common;
    using Lantedor.ScMobile.Core.Entities;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A cache meant to reduce network call for lists that don't change often
    /// The server provides details about the last time the lists changed as part of the GetStatus command (Sure_update_status->EntityCountersCompactTimestamp)
    /// If the server values don't change, it's unlikely that data that was captured before will change so we cache it to avoid unnecessary network calls and speed up reload
    ///
    /// Known issue : proper resync of the cache won't occur if the user is unable to trigger an explicit refresh.
    ///               For instance when the connection is lost but he just changes window in AL
    ///               Possible next steps:
    ///               - Implement a watchdog that regularly verify if the last refresh is too old
    ///               - Implement a timer for each cache entry that has been refreshed and verify if its age is still appropriate
    /// </summary>
    public class EntityListCache : IEntityListCache
    {
        /// <summary>
        /// One entry per parent; every access below locks on this dictionary, so it is the only
        /// lock guarding the cache.
        /// </summary>
        private IDictionary<Guid, CachedResult> m_cacheEntityLists = new Dictionary<Guid, CachedResult>();

        /// <summary>
        /// Sparse page store for one parent: slot i holds child i once that page has been fetched,
        /// null until then, so a lookup can tell a fully cached range from a partial one.
        /// </summary>
        private class CachedResult
        {
            internal IEnumerable<EntityType> EntityTypes { get; private set; }

            internal int TotalEntities { get; private set; }

            private IEntity[] m_childEntities;

            internal CachedResult(int totalEntities, IEnumerable<EntityType> entityTypes)
            {
                TotalEntities = totalEntities;
                // Types are kept sorted so a lookup matches regardless of the order the caller
                // lists them in; {B, A} and {A, B} hit the same entry.
                EntityTypes = entityTypes.OrderBy(e => e).ToArray();

                // Slots start null and stay null until a page fills them; FetchFromCache treats
                // any null in the requested range as a miss.
                m_childEntities = new IEntity[totalEntities];
                for (int i = 0; i < m_childEntities.Length; i++)
                {
                    m_childEntities[i] = null;
                }
            }

            /// <summary>
            /// Builds an entry and stores one page at its absolute position, e.g. index 50 with 25
            /// children fills slots 50..74 of a list of 100.
            /// </summary>
            internal CachedResult(int totalEntities, IEnumerable<EntityType> entityTypes, int index, IEnumerable<IEntity> children) : this(totalEntities, entityTypes)
            {
                // Rejects a page that would run past the end, which would otherwise throw
                // IndexOutOfRangeException partway through copying.
                if (index + children.Count() > totalEntities)
                {
                    throw new ArgumentException("Inconsistencies between the count of children and the values index and totalEntities");
                }

                var enumerator = children.GetEnumerator();
                int currentIndex = index;

                while (enumerator.MoveNext())
                {
                    m_childEntities[currentIndex] = enumerator.Current;
                    currentIndex++;
                }
            }

            /// <summary>
            /// Returns null when start is at or beyond the end, so an empty or exhausted list
            /// counts as a miss rather than an empty hit.
            /// </summary>
            internal IEnumerable<IEntity> TakeChildEntities(int start, int count)
            {
                if (start >= TotalEntities)
                {
                    return null;
                }

                // Clamps the last page, e.g. total 60, start 50, count 25 gives 10 items.
                if (start + count > TotalEntities)
                {
                    count = TotalEntities - start;
                }

                IEntity[] res = new IEntity[count];

                Array.Copy(m_childEntities, start, res, 0, count);

                return res;
            }

            /// <summary>
            /// Returns false, leaving the entry unchanged, when the total or the type set differs;
            /// the caller then replaces the whole entry, since slot positions from a list of
            /// another size or filter no longer line up.
            /// </summary>
            internal bool Update(IEnumerable<EntityType> entityTypes, int totalEntities, int index, IEnumerable<IEntity> children)
            {
                if (TotalEntities != totalEntities)
                {
                    return false;
                }

                var orderedEntityTypes = entityTypes.OrderBy(e => e).ToArray();
                if (!EntityTypes.SequenceEqual(orderedEntityTypes))
                {
                    return false;
                }

                // Checked only after the consistency tests, so a page that does not fit a stale
                // entry still leads to a rebuild, which then applies the same bounds check.
                if (index + children.Count() > totalEntities)
                {
                    throw new ArgumentException("Inconsistencies between the count of children and the values index and totalEntities");
                }

                var enumerator = children.GetEnumerator();
                int currentIndex = index;

                while (enumerator.MoveNext())
                {
                    m_childEntities[currentIndex] = enumerator.Current;
                    currentIndex++;
                }

                return true;
            }
        }

        /// <summary>
        /// Cleanup the content od the cache
        /// </summary>
        public void ClearAllCache()
        {
            lock (m_cacheEntityLists)
            {
                m_cacheEntityLists.Clear();
            }

            if(Logger.CurrentTraceLevel == Mobile.Core.Diagnostics.LogType.Debug)
            {
                Logger.TraceDebug("EntityListCache -> ClearAllCache");
            }
        }

        /// <summary>
        /// Cleanup the content of the cache for a given parent
        /// </summary>
        /// <param name="parent">parent for which the cache content will be wiped out</param>
        public void ClearCache(Guid parent)
        {
            lock (m_cacheEntityLists)
            {
                if (m_cacheEntityLists.ContainsKey(parent))
                {
                    m_cacheEntityLists.Remove(parent);
                }
            }

            if (Logger.CurrentTraceLevel == Mobile.Core.Diagnostics.LogType.Debug)
            {
                Logger.TraceDebug($"EntityListCache -> ClearCache, parent={parent:D}");
            }
        }

        /// <summary>
        /// Look for the specific entries in the cache identified with the parent, the start index, the count and the entity types and return the result
        /// from the cache if they exists. Returns null if they don't
        /// </summary>
        /// <param name="start"></param>
        /// <param name="count"></param>
        /// <param name="parent"></param>
        /// <param name="entityTypes">must not be null, can be empty</param>
        /// <returns></returns>
        public EntityListCacheResult FetchFromCache(int start, int count, Guid parent, IEnumerable<EntityType> entityTypes)
        {
            // Checked before taking the lock because the null test of the type list needs no
            // shared state.
            if (entityTypes == null)
            {
                throw new ArgumentNullException("entityTypes");
            }

            lock (m_cacheEntityLists)
            {
                if (m_cacheEntityLists.ContainsKey(parent))
                {
                    var cachedResult = m_cacheEntityLists[parent];
                    var currentEntityTypes = entityTypes.OrderBy(e => e).ToArray();

                    if (cachedResult.EntityTypes.SequenceEqual(currentEntityTypes))
                    {
                        var cacheTake = cachedResult.TakeChildEntities(start, count);

                        if (cacheTake != null)
                        {
                            // A range is served only if every slot in it is filled; one missing
                            // child forces the network call.
                            if (cacheTake.All(c => c != null))
                            {
                                if (Logger.CurrentTraceLevel == Mobile.Core.Diagnostics.LogType.Debug)
                                {
                                    Logger.TraceDebug($"EntityListCache hit, parent={parent:D}, start={start}, count={count}");
                                }
                                
                                // The returned array is a fresh copy, so later updates to the
                                // entry do not change what the caller received.
                                return new EntityListCacheResult(cachedResult.TotalEntities, cacheTake.ToList());
                            }
                        }
                    }
                }

                if (Logger.CurrentTraceLevel == Mobile.Core.Diagnostics.LogType.Debug)
                {
                    Logger.TraceDebug($"EntityListCache miss, parent={parent:D}, start={start}, count={count}");
                }

                return null;
            }
        }

        /// <summary>
        /// Update the context after a network call
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="entityTypes"></param>
        /// <param name="totalEntities"></param>
        /// <param name="index"></param>
        /// <param name="children"></param>
        /// <exception cref="ArgumentException">children.Count() > totalEntities</exception>
        /// <exception cref="ArgumentNullException">entityTypes == null || children == null</exception>
        public void UpdateCacheFromResult(Guid parent, IEnumerable<EntityType> entityTypes, int totalEntities, int index, IEnumerable<IEntity> children)
        {
            // Consistency check
            if (entityTypes == null)
            {
                throw new ArgumentNullException("entityTypes");
            }

            if (children == null)
            {
                throw new ArgumentNullException("children");
            }

            // children is enumerated several times here and below, so a lazy sequence is evaluated
            // again on each pass.
            if (totalEntities < children.Count())
            {
                throw new ArgumentException("Count on children cannot exceed the value of totalEntities");
            }

            // An empty page is not stored: it would create an all-null entry that can never
            // produce a hit.
            if (!children.Any())
            {
                if (Logger.CurrentTraceLevel == Mobile.Core.Diagnostics.LogType.Debug)
                {
                    Logger.TraceDebug($"EntityListCache skipping update, empty children list");
                }
                
                return;
            }

            // Actually update the cache
            lock (m_cacheEntityLists)
            {
                if (m_cacheEntityLists.ContainsKey(parent))
                {
                    if (!m_cacheEntityLists[parent].Update(entityTypes, totalEntities, index, children))
                    {
                        if (Logger.CurrentTraceLevel == Mobile.Core.Diagnostics.LogType.Debug)
                        {
                            Logger.TraceDebug($"EntityListCache resetting entry because of inconsistent update, parent={parent:D}, totalEntities={totalEntities}, index={index}, count={children.Count()}");
                        }

                        // Replacing the entry drops every page cached under the old total or
                        // filter, so only the new page is kept.
                        m_cacheEntityLists[parent] = new CachedResult(totalEntities, entityTypes, index, children);
                    }
                    else
                    {
                        if (Logger.CurrentTraceLevel == Mobile.Core.Diagnostics.LogType.Debug)
                        {
                            Logger.TraceDebug($"EntityListCache existing entry updated, parent={parent:D}, totalEntities={totalEntities}, index={index}, count={children.Count()}");
                        }
                    }
                }
                else
                {
                    if (Logger.CurrentTraceLevel == Mobile.Core.Diagnostics.LogType.Debug)
                    {
                        Logger.TraceDebug($"EntityListCache new entry, parent={parent:D}, totalEntities={totalEntities}, index={index}, count={children.Count()}");
                    }

                    m_cacheEntityLists.Add(parent, new CachedResult(totalEntities, entityTypes, index, children));
                }
            }
        }
    }
}
