/*
 * A bus message, visible only inside this assembly, reporting that a dragged entity has left the
 * tile with the given id.
 */
using Lantedor.Mobile.Core.Messaging;

namespace Lantedor.ScMobile.Android.Core
{
    internal class EntityDragExitedEvent : InternalMessage
    {
        public int TileId
        {
            get;
            private set;
        }

        public EntityDragExitedEvent(object sender, int tileId) : base(sender)
        {
            TileId = tileId;
        }
    }
}
