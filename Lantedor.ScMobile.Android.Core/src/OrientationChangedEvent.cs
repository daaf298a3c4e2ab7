using System;
using Android.Content.Res;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.TilePatterns;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// An event sent when the orientation of an entity tile has changed.
    /// </summary>
    public class OrientationChangedEvent : InternalMessage
    {
        /// <summary>
        /// Gets the new orientation.
        /// </summary>
        /// <value>
        /// The new orientation.
        /// </value>
        public TilePattern.Orientation NewOrientation { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OrientationChangedEvent" /> class.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="newOrientation">The new orientation.</param>
        public OrientationChangedEvent(object sender, TilePattern.Orientation newOrientation) : base(sender)
        {
            NewOrientation = newOrientation;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OrientationChangedEvent" /> class.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="orientation">The new orientation.</param>
        public OrientationChangedEvent(object sender, Orientation orientation) : base(sender)
        {
            // Square is mapped to portrait.
            switch (orientation)
            {
                case Orientation.Portrait:
                case Orientation.Square:
                    NewOrientation = TilePattern.Orientation.Portrait;
                    break;
                case Orientation.Landscape:
                    NewOrientation = TilePattern.Orientation.Landscape;
                    break;
                // Any other value, including Undefined, throws.
                default:
                    throw new ArgumentOutOfRangeException("orientation");
            }
        }
    }
}
