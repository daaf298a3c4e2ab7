using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Message bus event used to request a normal screen event for a tile.
    /// </summary>
    class LogicalViewNormalScreenEvent : InternalMessage
    {
        /// <summary>
        /// Tile whose normal (non-full-screen) layout is requested.
        /// </summary>
        public EntityTileViewModel TileViewModel { get; private set; }

        public LogicalViewNormalScreenEvent(object sender, EntityTileViewModel tileViewModel) : base(sender)
        {
            TileViewModel = tileViewModel;
        }
    }
}
