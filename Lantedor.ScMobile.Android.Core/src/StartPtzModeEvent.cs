using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Message asking to enter PTZ mode for a tile, carrying the camera selection to show.
    /// </summary>
    public class StartPtzModeEvent : InternalMessage
    {
        public EntityTileViewModel TileViewModel { get; private set; }

        public CameraSelectionProperties CameraSelectionProperties { get; private set; }

        /// <summary>
        /// Without a selection, the tile's camera is selected live (PTZ works on live video).
        /// </summary>
        public StartPtzModeEvent(object sender, EntityTileViewModel tileViewModel, CameraSelectionProperties cameraSelectionProperties = null)
            : base(sender)
        {
            TileViewModel = tileViewModel;
            CameraSelectionProperties = cameraSelectionProperties
                ?? new CameraSelectionProperties(tileViewModel.Entity, true, new DateTimeInformation(System.DateTime.MinValue, null));
        }
    }
}
