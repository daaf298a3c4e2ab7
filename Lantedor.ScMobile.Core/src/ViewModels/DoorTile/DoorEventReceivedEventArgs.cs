using System;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core.ViewModels.DoorTile
{
    /// <summary>
    /// EventArgs for Door Event Received (for Door Event Monitoring)
    /// </summary>
    public class DoorEventReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the door associated with the door data
        /// </summary>
        public Door DoorEvent { get; private set; }


        /// <summary>
        /// Constructor
        /// </summary>
        public DoorEventReceivedEventArgs(Door doorEvent)
        {
            // Holds the door passed in; no copy is made.
            DoorEvent = doorEvent;
        }
    }
}
