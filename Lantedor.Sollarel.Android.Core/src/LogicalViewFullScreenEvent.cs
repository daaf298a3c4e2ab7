using System;

using Lantedor.Mobile.Core.Messaging;
using Lantedor.Sollarel.Mobile.Core.ViewModels;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Message requesting that a tile of the LogicalView be shown in fullscreen.
    /// </summary>
    public class LogicalViewFullScreenEvent : InternalMessage
    {
        /// <summary>
        /// View model of the tile to show in fullscreen.
        /// </summary>
        public EntityTileViewModel TileViewModel { get; private set; }

        /// <summary>
        /// Event containing information about video timestamp.
        /// </summary>
        public DateTime VideoTimestamp { get; private set; }

        /// <summary>
        /// Constructs an event using the current UTC time as video timestamp.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="tileViewModel">View model of the tile to show in fullscreen.</param>
        public LogicalViewFullScreenEvent(object sender, EntityTileViewModel tileViewModel) : this(sender, tileViewModel, DateTime.UtcNow)
        {
        }

        /// <summary>
        /// Constructs an event with a video timestamp.
        /// </summary>
        /// <param name="sender">Object raising the event.</param>
        /// <param name="tileViewModel">View model of the tile to show in fullscreen.</param>
        /// <param name="videoTimestamp">Event containing information about video timestamp.</param> 
        public LogicalViewFullScreenEvent(object sender, EntityTileViewModel tileViewModel, DateTime videoTimestamp) : base(sender)
        {
            // The tile view model is stored as given; null is not rejected.
            TileViewModel = tileViewModel;
            // The timestamp is stored without converting its kind; the shorter constructor
            // supplies a UTC value.
            VideoTimestamp = videoTimestamp;
        }
    }
}
