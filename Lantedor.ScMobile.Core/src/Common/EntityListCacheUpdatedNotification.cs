using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Entities;
using System;
using System.Collections.Generic;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    ///     Message for notification of entity list cache change.
    /// </summary>
    public class EntityListCacheUpdatedNotification : InternalMessage
    {
        /// <summary>
        ///     The list of child entities of the root that was changed.
        /// </summary>
        public IList<IEntity> Children { get; private set; }

        /// <summary>
        ///     The entity types of child entities of the root that was changed.
        /// </summary>
        public IEnumerable<EntityType> EntityFilter { get; private set; }

        /// <summary>
        ///     The root of the list of entities that was changed.
        /// </summary>
        public Guid Root { get; private set; }

        /// <summary>
        ///     The server's identifier.
        /// </summary>
        public Guid ServerId { get; private set; }

        /// <summary>
        ///     The starting index.
        /// </summary>
        public int Start { get; private set; }

        /// <summary>
        ///     The total number of entities in the entity list cache.
        /// </summary>
        public int TotalEntities { get; private set; }

        /// <summary>
        ///     The username of the current user.
        /// </summary>
        public string Username { get; private set; }

        /// <summary>
        ///     Read the Request Identifer of the request that triggered theis cache update
        /// </summary>
        public string RequestId { get; private set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="EntityListCacheUpdatedNotification" /> class.
        /// </summary>
        public EntityListCacheUpdatedNotification(object sender, Guid serverId, string username, Guid root, IEnumerable<EntityType> entityFilter, int totalEntities, int start, IList<IEntity> children, string requestId)
            : base(sender)
        {
            // Values are stored as given, with no checks. Children and EntityFilter keep the
            // caller's collection references, so later changes to those collections show through
            // this message.
            ServerId = serverId;
            Username = username;
            Root = root;
            EntityFilter = entityFilter;
            TotalEntities = totalEntities;
            Start = start;
            Children = children;
            RequestId = requestId;
        }
    }
}
