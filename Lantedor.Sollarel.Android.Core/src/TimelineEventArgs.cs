/*
 * Event data that pairs a timeline action with a position in time, both fixed at construction.
 */
using System;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Argument for a timeline event
    /// </summary>
    public class TimelineEventArgs : EventArgs
    {
        public enum TimelineAction
        {
            CursorMoving,
            CursorReleased,
            Cancelled
        }

        public TimelineAction Action { get; private set; }

        /// <summary>
        /// The constructor stores the value as given and does not check its DateTime.Kind.
        /// </summary>
        public DateTime PositionUtc { get; private set; }

        public TimelineEventArgs(TimelineAction action, DateTime positionUtc)
        {
            Action = action;
            PositionUtc = positionUtc;
        }
    }
}
