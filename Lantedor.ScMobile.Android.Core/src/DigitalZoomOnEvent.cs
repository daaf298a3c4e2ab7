/*
 * A message derived from InternalMessage that carries a camera tile's view model, the camera
 * selection properties and a live overview flag, all fixed at construction.
 */
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.ViewModels;

namespace Lantedor.ScMobile.Android.Core
{
    internal class DigitalZoomOnEvent : InternalMessage
    {
        /// <summary>
        /// Callers that omit the last argument get LiveOverviewEnabled set to false.
        /// </summary>
        public DigitalZoomOnEvent(object sender, CameraTileViewModel tileViewModel, CameraSelectionProperties cameraSelectionProperties, bool liveOverviewEnabled = false) : base(sender)
        {
            TileViewModel = tileViewModel;
            CameraSelectionProperties = cameraSelectionProperties;
            LiveOverviewEnabled = liveOverviewEnabled;
        }

        public CameraSelectionProperties CameraSelectionProperties { get; private set; }
        public bool LiveOverviewEnabled { get; private set; }
        public CameraTileViewModel TileViewModel { get; private set; }
    }
}
