using Lantedor.Mobile.Core.Messaging;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Message that turns digital zoom off for the given tile.
    /// </summary>
    internal class DigitalZoomOffEvent : InternalMessage
    {
        public DigitalZoomOffEvent(object sender, CameraTileViewModel tileViewModel) : base(sender)
        {
            TileViewModel = tileViewModel;
        }

        public CameraTileViewModel TileViewModel { get; private set; }
    }
}
