using System;
using Lantedor.ScMobile.Core.RestCommands.Xml.Door;

namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Door
{
    /// <summary>
    /// Event args for DoorEvent event
    /// </summary>
    public class DoorEventEventArgs : EventArgs
    {
        /// <summary>
        /// Event stream data
        /// </summary>
        public DoorEventNotification DoorEvent { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DoorEventEventArgs(DoorEventNotification doorEvent)
        {
            // This is set once here. The private setter keeps handlers from replacing it.
            DoorEvent = doorEvent;
        }
    }
}
