using System;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Contains informations related to the cursor/ruler interaction with the timeline control.
    /// </summary>
    public class TimelineEventArgs : EventArgs
    {
        /// <summary>
        /// Indicates the actions that currently takes place on the timeline.
        /// </summary>
        public enum TimelineAction
        {
            /// <summary>
            /// The cursor is currently moving.
            /// </summary>
            CursorMoving,

            /// <summary>
            /// The cursor's been released.
            /// </summary>
            CursorReleased,

            /// <summary>
            /// Whatever the timeline was doing, it's been cancelled.
            /// </summary>
            Cancelled
        }

        /// <summary>
        /// Gets the current action on the timeline control.
        /// </summary>
        public TimelineAction Action { get; private set; }

        /// <summary>
        /// Gets the date corresponding to the position of the cursor.
        /// </summary>
        public DateTime PositionUtc { get; private set; }

        /// <summary>
        /// Initializes a new instance of the TimelineEventArgs class.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="positionUtc"></param>
        public TimelineEventArgs(TimelineAction action, DateTime positionUtc)
        {
            // Both values are fixed here, so every handler of one raise sees the same action and
            // time. Cancelled still carries a PositionUtc, which handlers can ignore.
            Action = action;
            PositionUtc = positionUtc;
        }
    }
}
