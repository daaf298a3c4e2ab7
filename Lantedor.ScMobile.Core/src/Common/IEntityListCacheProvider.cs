using Lantedor.Mobile.Core.Messaging;
using System;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// A class to cache basic entity like Camera, Area, Door, Alarm.
    /// </summary>
    public interface IEntityListCacheProvider
    {
        /// <summary>
        /// Gets the message bus.
        /// </summary>
        /// <value>
        /// The message bus.
        /// </value>
        IMessageBus MessageBus { get; }

        /// <summary>
        /// Reads one page of cached entities for a server, user and root.
        /// </summary>
        EntityListCacheEntity GetEntitiesFromRepository(Guid serverId, string username, Guid root, int start, int pageSize);

        /// <summary>
        /// Returns false when the page could not be stored.
        /// </summary>
        bool TryAddUpdateEntity(Guid serverId, string username, Guid root, int page, EntityListCacheEntity entityListCache);
    }
}
