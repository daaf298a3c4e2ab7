/*
 * Three message types report drag-and-drop activity on a tile. Each one carries the tile id and
 * hands its sender to the InternalMessage base. The drop message also carries the entity that was
 * dropped. Every value is set once in the constructor and is read-only afterwards.
 */
using Android.Views;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.Sollarel.Android.Core
{

    public class EntityDragEnteredEvent : InternalMessage
    {
        public int TileId { get; private set; }

        public EntityDragEnteredEvent(object sender, int tileId)
            : base(sender)
        {
            TileId = tileId;
        }
    }


    /// <summary>
    /// Declared internal, unlike the enter and drop messages, so only this assembly can create it
    /// or refer to it.
    /// </summary>
    internal class EntityDragExitedEvent : InternalMessage
    {
        public int TileId { get; private set; }

        public EntityDragExitedEvent(object sender, int tileId)
            : base(sender)
        {
            TileId = tileId;
        }
    }


    public class EntityDroppedEvent : InternalMessage
    {
        public int TileId { get; private set; }
        
        public IEntity Entity { get; private set; }

        public EntityDroppedEvent(object sender, int tileId, IEntity entity)
            : base(sender)
        {
            TileId = tileId;
            Entity = entity;
        }
    }

}
