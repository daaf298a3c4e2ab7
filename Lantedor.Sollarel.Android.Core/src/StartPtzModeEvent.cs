/*
 * Bus message carrying a tile view model and the camera selection to open in PTZ mode; the
 * constructor sets both values once and they are read-only afterwards.
 */
using Lantedor.Mobile.Core.Messaging;
using Lantedor.Sollarel.Mobile.Core.ViewModels;

namespace Lantedor.Sollarel.Android.Core
{
    public class StartPtzModeEvent : InternalMessage
    {
        public EntityTileViewModel TileViewModel { get; private set; }

        public CameraSelectionProperties CameraSelectionProperties { get; private set; }

        public StartPtzModeEvent(object sender, EntityTileViewModel tileViewModel, CameraSelectionProperties cameraSelectionProperties)
            : base(sender)
        {
            TileViewModel = tileViewModel;
            CameraSelectionProperties = cameraSelectionProperties;
        }
    }
}
