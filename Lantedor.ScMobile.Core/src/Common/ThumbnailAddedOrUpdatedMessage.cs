using System;
using Lantedor.Mobile.Core.Messaging;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// Message indicating if a thumbnail was added for an entity or updated for an entity
    /// </summary>
    public class ThumbnailAddedOrUpdatedMessage : InternalMessage
    {
        /// <summary>
        /// The id of entity the thumbnail is added for
        /// </summary>
        public Guid EntityId { get; private set; }
        /// <summary>
        /// The id of the server the entity is hosted into
        /// </summary>
        public Guid ServerId { get; private set; }
        /// <summary>
        /// The thumbnail bytes
        /// </summary>
        public byte[] ThumbnailBytes { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sender">The sender of the message</param>
        /// <param name="serverId">The id of the server the entity is hosted into</param>
        /// <param name="entityId">The id of the entity for which the thumbnail is added</param>
        /// <param name="thumbnailBytes">Th thumbnail bytes.</param>
        public ThumbnailAddedOrUpdatedMessage(object sender, Guid serverId, Guid entityId, byte[] thumbnailBytes) : base(sender)
        {
            // Both ids must be non-empty. An empty byte array is accepted; only null is rejected.
            if (serverId == Guid.Empty)
                throw new ArgumentException("serverId");

            if (entityId == Guid.Empty)
                throw new ArgumentException("entityId");

            if (thumbnailBytes == null)
                throw new ArgumentNullException("thumbnailBytes");

            ServerId = serverId;
            EntityId = entityId;
            // The array is stored by reference, so later writes to it by the sender show through
            // the message.
            ThumbnailBytes = thumbnailBytes;
        }
    }
}
