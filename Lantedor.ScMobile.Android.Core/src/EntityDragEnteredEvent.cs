/*
 * A bus message reporting that a dragged entity has entered the tile with the given id.
 */
using Lantedor.Mobile.Core.Messaging;

namespace Lantedor.ScMobile.Android.Core
{
    public class EntityDragEnteredEvent : InternalMessage
    {
        public int TileId { get; private set; }

        public EntityDragEnteredEvent(object sender, int tileId) : base(sender)
        {
            TileId = tileId;
        }
    }
}
