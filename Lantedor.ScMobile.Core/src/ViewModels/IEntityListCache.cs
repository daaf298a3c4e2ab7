using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using System;
using System.Collections.Generic;

namespace Lantedor.ScMobile.Core.ViewModels
{
    /// <summary>
    /// Class providing access to an entity list cache.
    /// </summary>
    public interface IEntityListCache
    {
        /// <summary>
        /// Returns a page of count items starting at start, limited to entityTypes.
        /// </summary>
        EntityListCacheResult FetchFromCache(int start, int count, Guid parent, System.Collections.Generic.IEnumerable<EntityType> entityTypes);

        /// <summary>
        /// Clears all parents, unlike ClearCache, which clears one.
        /// </summary>
        void ClearAllCache();

        /// <summary>
        /// Clears the cache since the source may have changed.
        /// </summary>
        /// <param name="parent">The parent.</param>
        void ClearCache(Guid parent);

        /// <summary>
        /// Stores children beginning at index, with totalEntities as the full list size.
        /// </summary>
        void UpdateCacheFromResult(Guid parent, IEnumerable<EntityType> entityTypes, int totalEntities, int index, IEnumerable<IEntity> children);
    }
}
