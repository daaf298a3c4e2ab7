using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Message asking to leave PTZ mode. The tile is relayed back to the previous screen.
    /// </summary>
    public class StopPtzModeEvent : InternalMessage
    {
        public EntityTileViewModel TileViewModel { get; private set; }

        public StopPtzModeEvent(object sender, EntityTileViewModel tileViewModel) : base(sender)
        {
            TileViewModel = tileViewModel;
        }
    }
}
