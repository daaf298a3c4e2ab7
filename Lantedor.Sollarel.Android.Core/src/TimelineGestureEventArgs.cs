/*
 * Gesture data for timeline handlers: a touch x position, a scroll movement and a pinch scale
 * factor. Each constructor fills the values its gesture does not use with neutral ones: movement 0
 * and factor 1.
 */
using System;

namespace Lantedor.Sollarel.Android.Core
{
    public class TimelineGestureEventArgs : EventArgs
    {
        public int LastTouchPosition { get; private set; }
        public int MovementChange { get; private set; }
        public double PinchFactor { get; private set; }

        public TimelineGestureEventArgs(int lastTouchPosition)
        {
            PinchFactor = 1;
            MovementChange = 0;
            LastTouchPosition = lastTouchPosition;
        }

        /// <summary>
        /// Overload resolution picks this constructor for two ints, because int to int is an exact
        /// match. For example, (5, 10) sets MovementChange to 5 and LastTouchPosition to 10.
        /// </summary>
        public TimelineGestureEventArgs(int movementChange, int lastTouchPosition)
        {
            PinchFactor = 1;
            MovementChange = movementChange;
            LastTouchPosition = lastTouchPosition;
        }

        /// <summary>
        /// The double second argument selects this overload. The pinch centre is stored in
        /// LastTouchPosition, so every gesture exposes its x position through the same property.
        /// </summary>
        public TimelineGestureEventArgs(int centerXPosition, double pinchFactor)
        {
            PinchFactor = pinchFactor;
            MovementChange = 0;
            LastTouchPosition = centerXPosition;
        }
    }
}
