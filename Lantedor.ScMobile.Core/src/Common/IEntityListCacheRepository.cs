/*
 * Declares storage for entity list cache records, each addressed by server, username, root and
 * entity type filter, with deletion at root level or for a whole server.
 */
using System;
using System.Collections.Generic;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// A local Entity Framework repository for the entity list cache.
    /// </summary>
    public interface IEntityListCacheRepository
    {
        EntityListCacheEntity GetEntityCacheData(Guid serverId, string username, Guid root, IEnumerable<EntityTypeDal> entityFilter);

        bool SaveEntityListCache(Guid serverId, string username, Guid root, IEnumerable<EntityTypeDal> entityFilter, EntityListCacheEntity entityListCache);

        /// <summary>
        /// Takes root last, unlike the get and save methods, which take it before the filter.
        /// </summary>
        bool DeleteEntityListCacheRootLevel(Guid serverId, string username, System.Collections.Generic.IEnumerable<EntityTypeDal> entityFilter, Guid root);

        bool DeleteEntityListCacheServerLevel(Guid serverId);
    }
}
