/*
 * Bus message asking for a tile to go full screen, carrying the tile and a video timestamp.
 */
using System;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core;


namespace Lantedor.ScMobile.Android.Core
{
    public class LogicalViewFullScreenEvent : InternalMessage
    {
        public EntityTileViewModel TileViewModel { get; private set; }

        /// <summary>
        /// The two-argument constructor sets this to the current UTC time.
        /// </summary>
        public DateTime VideoTimestamp { get; private set; }


        public LogicalViewFullScreenEvent(object sender, EntityTileViewModel tileViewModel)
            : this(sender, tileViewModel, DateTime.UtcNow)
        {
        }


        public LogicalViewFullScreenEvent(object sender, EntityTileViewModel tileViewModel, DateTime videoTimestamp)
            : base(sender)
        {
            TileViewModel = tileViewModel;
            VideoTimestamp = videoTimestamp;
        }
    }
}
