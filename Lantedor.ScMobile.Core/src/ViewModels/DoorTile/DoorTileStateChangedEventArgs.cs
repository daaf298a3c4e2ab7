using System;

namespace Lantedor.ScMobile.Core.ViewModels.DoorTile
{
    /// <summary>
    /// EventArgs for Door Tile state change
    /// </summary>
    public class DoorTileStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the current state
        /// </summary>
        public DoorTileStateType StateType { get; private set; }

        /// <summary>
        /// The constructor for DoorTileStateChangedEventArgs
        /// </summary>
        /// <param name="type">The new state type</param>
        public DoorTileStateChangedEventArgs(DoorTileStateType type)
        {
            // Carries the state the tile moved into, for subscribers of the change event.
            StateType = type;
        }
    }
}
