/*
 * A message that carries a device orientation translated into the tile pattern's two orientations.
 * The fragment publishes it when the configuration changes.
 */
using Android.Content.Res;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.TilePatterns;

namespace Lantedor.Sollarel.Android.Core
{
    public class OrientationChangedEvent : InternalMessage
    {
        public TilePattern.Orientation NewOrientation { get; private set; }

        public OrientationChangedEvent(object sender, Orientation orientation)
            : base(sender)
        {
            switch (orientation)
            {
                case Orientation.Landscape:
                    NewOrientation = TilePattern.Orientation.Landscape;
                    break;
                // Square has no tile counterpart and is treated as portrait. Any other value,
                // including undefined, throws.
                case Orientation.Portrait: case Orientation.Square:
                    NewOrientation = TilePattern.Orientation.Portrait;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(orientation));
            }
        }

        public OrientationChangedEvent(object sender, TilePattern.Orientation newOrientation)
            : base(sender)
        {
            NewOrientation = newOrientation;
        }
    }
}
