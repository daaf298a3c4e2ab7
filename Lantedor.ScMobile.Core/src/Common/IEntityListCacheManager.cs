/*
 * Declares a contract for reading pages of cached entity lists under a root, filtered by entity
 * type, and for clearing that cache per root or for a whole server.
 */
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Entities;
using System;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// A class that manage the entity list cache
    /// </summary>
    public interface IEntityListCacheManager
    {
        Task<EntityListCacheResult> FetchFromCache(int start, int count, Guid root, System.Collections.Generic.IEnumerable<EntityType> entityFilter, string requestId);

        void DeleteEntityListCacheForServer(Guid serverId);

        void ClearCache(Guid parent);

        IMessageBus MessageBus { get; }
    }
}
