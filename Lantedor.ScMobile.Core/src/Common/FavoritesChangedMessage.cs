/*
 * Message published when an entity is added to or removed from favorites. IsFavorite is true after
 * an add, and an empty entity Guid is rejected with ArgumentException.
 */
using Lantedor.Mobile.Core.Messaging;
using System;

namespace Lantedor.ScMobile.Core.Common
{
    public class FavoritesChangedMessage : InternalMessage
    {
        public Guid EntityId { get; private set; }

        public bool IsFavorite { get; private set; }

        public FavoritesChangedMessage(object sender, Guid entityId, bool isFavorite) : base (sender)
        {
            if (entityId == Guid.Empty)
            {
                throw new ArgumentException("entityId");
            }

            EntityId = entityId;
            IsFavorite = isFavorite;
        }
    }
}
