using System;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Contains informations related to the gestures that are currently applied on the timeline control.
    /// </summary>
    public class TimelineGestureEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the last position of the user's finger accorder to the screen
        /// </summary>
        public int LastTouchPosition { get; private set; }

        /// <summary>
        /// Gets the number of pixel contained in the gesture radius. 
        /// </summary>
        public int MovementChange { get; private set; }

        /// <summary>
        /// Gets the pinch factor.
        /// </summary>
        public double PinchFactor { get; private set; }

        /// <summary>
        /// A PinchFactor of 1.0 means no zoom, so pinch handlers can treat cursor and ruler events
        /// as neutral.
        /// </summary>
        public TimelineGestureEventArgs(int lastTouchPosition)
        {
            PinchFactor = 1.0;
            MovementChange = 0;
            LastTouchPosition = lastTouchPosition;
        }

        public TimelineGestureEventArgs(int movementChange, int lastTouchPosition)
        {
            PinchFactor = 1.0;
            MovementChange = movementChange;
            LastTouchPosition = lastTouchPosition;
        }

        /// <summary>
        /// Overload choice depends on the second argument's type: (5, 2) picks the movement
        /// overload, so pass a double such as 2.0 for a pinch.
        /// </summary>
        public TimelineGestureEventArgs(int centerXPosition, double pinchFactor)
        {
            PinchFactor = pinchFactor;
            MovementChange = 0;
            LastTouchPosition = centerXPosition;
        }
    }
}
