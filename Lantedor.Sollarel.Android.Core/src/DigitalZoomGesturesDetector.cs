/*
 * Turns raw touch events on a camera tile into tap, pan and pinch callbacks for a digital zoom
 * listener. A single finger becomes a pan only after it has been down longer than a short delay
 * and has moved past a small physical distance. A second finger starts a pinch, and the pinch
 * reports the change in finger spread between events as an incremental magnification. Lifting one
 * finger of a pinch hands over to panning with the remaining finger, and a touch that never became
 * a pan or pinch is reported as a tap. Pan and pinch callbacks are sent only while the last
 * reported camera state is Streaming.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;

using Math = System.Math;

namespace Lantedor.Sollarel.Android.Core
{
    public class DigitalZoomGesturesDetector : Java.Lang.Object, IDigitalZoomTouchListener, View.IOnTouchListener
    {
        /// <summary>
        /// Minimum time before allowing panning action.
        /// </summary>
        private readonly TimeSpan MinimumSpanBeforeMove;
        private const int MinimumSpanBeforeMoveMs = 100;

        /// <summary>
        /// Minimum distance before allowing panning.
        /// </summary>
        private const int MinimumTravelBeforeMoveMillimeters = 2;
        /// <summary>
        /// Computed once in the constructor from the millimetre threshold, so the pan threshold is
        /// a physical distance rather than a fixed pixel count.
        /// </summary>
        private readonly float MinimumTravelBeforeMovePixels;

        private enum CurrentGesture
        {
            None,
            Move,
            Magnify,
        }

        private bool IsMagnificationInProgress
        {
            get { return m_gestureState == CurrentGesture.Magnify; }
        }

        private bool IsMoveInProgress
        {
            get { return m_gestureState == CurrentGesture.Move; }
        }

        /// <summary>
        /// Last camera state reported through OnVideoStateChanged; it decides whether pan and pinch
        /// callbacks are sent.
        /// </summary>
        private Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States.CameraTileStateType m_cameraState;

        private CurrentGesture m_gestureState;
        private float m_initialDistance;
        private IDigitalZoomGesturesListener m_listener;
        private float m_previousMagnification;
        private float m_previousX;
        private float m_previousY;
        private DateTime m_timeOfDownAction;

        public DigitalZoomGesturesDetector(IDigitalZoomGesturesListener listener)
        {
            MinimumTravelBeforeMovePixels = ScreenUtils.ConvertMillimetersToPixels(MinimumTravelBeforeMoveMillimeters);
            MinimumSpanBeforeMove = TimeSpan.FromMilliseconds(MinimumSpanBeforeMoveMs);
            m_listener = listener;
        }

        /// <summary>
        /// Update the current video state - used to prevent illogical zooming
        /// </summary>
        public void OnVideoStateChanged(Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States.CameraTileStateType stateType)
        {
            if (m_cameraState != stateType)
            {
                m_cameraState = stateType;
            }
        }

        public bool OnTouch(View view, MotionEvent motionEvent)
        {
            // Three or more pointers are not handled, and the event is returned as not consumed.
            if (motionEvent.PointerCount > 2)
            {
                return false;
            }

            // Compared through Action rather than a masked action, so pointer up and pointer down
            // events carry the pointer index; the Pointer2Up and Pointer2Down checks below match
            // the second pointer's variants.
            if (motionEvent.Action == MotionEventActions.Move)
            {
                // One finger pans only when no pinch is in progress.
                if (motionEvent.PointerCount == 1 && !IsMagnificationInProgress)
                {
                    var x = motionEvent.GetX(0);
                    var y = motionEvent.GetY(0);

                    var deltaX = x - m_previousX;
                    var deltaY = y - m_previousY;

                    // During a pan the reference point advances with every event, so each callback
                    // gets the delta since the previous event.
                    if (IsMoveInProgress)
                    {
                        m_previousX = x;
                        m_previousY = y;

                        FireDeltaMove(view, deltaX, deltaY);
                    }
                    else
                    {
                        // Before a pan starts, the reference point stays where the finger landed,
                        // so travel is measured from the down position.
                        var travelDistance = CalculateDistance(x, y, m_previousX, m_previousY);

                        // Both thresholds must be exceeded. A finger that travels far within the
                        // first 100 ms only starts panning on a later move, and that first pan
                        // delta covers the whole travel since the finger landed.
                        if (DateTime.Now - m_timeOfDownAction > MinimumSpanBeforeMove && travelDistance > MinimumTravelBeforeMovePixels)
                        {
                            m_previousX = x;
                            m_previousY = y;
                            m_gestureState = CurrentGesture.Move;

                            FireDeltaMove(view, deltaX, deltaY);
                        }
                    }
                }
                else if (motionEvent.PointerCount == 2)
                {
                    var x0 = motionEvent.GetX(0);
                    var y0 = motionEvent.GetY(0);
                    var x1 = motionEvent.GetX(1);
                    var y1 = motionEvent.GetY(1);

                    var currentDistance = CalculateDistance(x0, y0, x1, y1);

                    // The ratio is the current finger spread relative to the spread at pinch
                    // start, and dividing by the previous ratio gives the change since the last
                    // event. Example: spreads of 100, 120 and 150 px give ratios 1.2 and 1.5 and
                    // deltas 1.2 and 1.25, whose product is the total of 1.5.
                    var ratio = currentDistance / m_initialDistance;
                    var deltaMagnification = ratio / m_previousMagnification;
                    m_previousMagnification = ratio;

                    FireDeltaMagnification(deltaMagnification);
                }
            }
            else if (motionEvent.Action == MotionEventActions.Down)
            {
                // A new touch resets the gesture and stores the landing point and time that the
                // pan thresholds and the tap check rely on.
                m_timeOfDownAction = DateTime.Now;
                m_gestureState = CurrentGesture.None;
                m_previousMagnification = 1;
                m_previousX = motionEvent.GetX(0);
                m_previousY = motionEvent.GetY(0);
            }
            else if (motionEvent.Action == MotionEventActions.Up)
            {
                // Up arrives for the last finger; a touch that never became a pan or pinch is
                // reported as a tap, however long it lasted.
                if (!IsMagnificationInProgress && !IsMoveInProgress)
                {
                    FireSingleTap();
                }

                m_gestureState = CurrentGesture.None;
            }
            else if (motionEvent.Action == MotionEventActions.PointerUp || motionEvent.Action == MotionEventActions.Pointer2Up)
            {
                // Lifting one finger of a pinch switches straight to panning and skips the
                // thresholds. The down time is reset, the magnification baseline returns to 1 for
                // a later pinch, and the reference point is taken from the remaining finger.
                if (IsMagnificationInProgress)
                {
                    var upIndex = motionEvent.ActionIndex;
                    m_timeOfDownAction = DateTime.Now;
                    m_gestureState = CurrentGesture.Move;
                    m_previousMagnification = 1;

                    // ActionIndex is the lifted pointer, so the other of the two indices is the
                    // finger that stays down.
                    if (upIndex == 0)
                    {
                        m_previousX = motionEvent.GetX(1);
                        m_previousY = motionEvent.GetY(1);
                    }
                    else
                    {
                        m_previousX = motionEvent.GetX(0);
                        m_previousY = motionEvent.GetY(0);
                    }
                }
            }
            else if (motionEvent.Action == MotionEventActions.PointerDown || motionEvent.Action == MotionEventActions.Pointer2Down)
            {
                // A second finger starts a pinch unless one is already active. The midpoint of the
                // two fingers is passed on as the zoom focus, in view coordinates.
                if (!IsMagnificationInProgress)
                {
                    var x0 = motionEvent.GetX(0);
                    var y0 = motionEvent.GetY(0);
                    var x1 = motionEvent.GetX(1);
                    var y1 = motionEvent.GetY(1);

                    var focusX = (x0 + x1) / 2f;
                    var focusY = (y0 + y1) / 2f;

                    m_gestureState = CurrentGesture.Magnify;
                    // This is the spread at pinch start, used as the denominator for every later
                    // ratio.
                    m_initialDistance = CalculateDistance(x0, y0, x1, y1);
                    FireMagnificationStart(focusX, focusY);
                }
            }

            // Every event with one or two pointers is consumed, so the view keeps receiving the
            // rest of the gesture.
            return true;
        }

        private float CalculateDistance(float x1, float y1, float x2, float y2)
        {
            var x = x2 - x1;
            var y = y2 - y1;

            if (x == 0 && y == 0)
            {
                return 0;
            }

            return Convert.ToSingle(Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2)));
        }

        private void FireDeltaMagnification(float deltaMagnification)
        {
            var listener = m_listener;
            // The listener is copied to a local before the check, and the pinch change is dropped
            // unless the camera is streaming.
            if (listener != null && m_cameraState == CameraTileStateType.Streaming)
            {
                listener.OnMagnificationChanged(deltaMagnification);
            }
        }

        private void FireDeltaMove(View view, float deltaXpx, float deltaYpx)
        {
            var listener = m_listener;
            if (listener != null && m_cameraState == CameraTileStateType.Streaming)
            {
                var viewWidth = view.Width;
                var viewHeight = view.Height;

                // Moves on a view that has not been laid out yet are dropped.
                if (viewWidth <= 0 || viewHeight <= 0)
                {
                    return;
                }

                // The vertical delta is passed first, matching the listener's (deltaTop,
                // deltaLeft) parameter order.
                listener.OnPositionChanged(deltaYpx, deltaXpx);
            }
        }

        private void FireMagnificationStart(float focusX, float focusY)
        {
            var listener = m_listener;
            if (listener != null && m_cameraState == CameraTileStateType.Streaming)
            {
                listener.OnMagnificationStart(focusX, focusY);
            }
        }

        private void FireSingleTap()
        {
            // Taps do not depend on the camera state, unlike pan and pinch.
            var listener = m_listener;
            if (listener != null)
            {
                listener.OnSingleTap();
            }
        }
    }
}
