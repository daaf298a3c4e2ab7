/*
 * A bus message carrying the dropped entity and the id of the tile it was dropped onto, both fixed
 * at construction.
 */
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Android.Core
{
    public class EntityDroppedEvent : InternalMessage
    {
        public IEntity Entity { get; private set; }

        public int TileId { get; private set; }

        public EntityDroppedEvent(object sender, int tileId, IEntity entity) : base(sender)
        {
            TileId = tileId;
            Entity = entity;
        }
    }
}
