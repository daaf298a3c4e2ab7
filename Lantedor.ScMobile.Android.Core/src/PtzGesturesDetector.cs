namespace Lantedor.ScMobile.Android.Core
{
    using System;
    using System.Drawing;
    using System.Threading.Tasks;

    using Lantedor.Mobile.Core.Diagnostics;

    using global::Android.Graphics;
    using global::Android.Support.V4.View;
    using global::Android.Util;
    using global::Android.Views;
    using global::Android.Widget;

    using Application = global::Android.App.Application;
    using Point = System.Drawing.Point;

    /// <summary>
    /// This is a custom implementation of a touch listener that listens to certain PTZ (Pan, Tilt and Zoom) gestures.
    /// <remarks>
    /// An instance of this class needs to be set as an OnTouchListener of an <see cref="ImageView" /> descendant so that it can intercept touch events.
    /// </remarks>
    /// </summary>
    public class PtzGesturesDetector : Java.Lang.Object, global::Android.Views.View.IOnTouchListener
    {
        #region Fields

        /// <summary>
        /// OnTouch holds this lock for its whole body, so pointer and notification state is changed
        /// by one touch event at a time.
        /// </summary>
        private readonly object m_lock = new object();

        private IPtzGesturesListener m_listener;

        /// <summary>
        /// At most two pointers are tracked and any further ones are ignored. They are matched by
        /// pointer ID, not by index, because Android keeps an ID stable for the whole gesture while
        /// indexes shift as fingers go down and up.
        /// </summary>
        private ScreenPointerMovement m_firstPointerMovement;
        private ScreenPointerMovement m_secondPointerMovement;

        /// <summary>
        /// Computed once in the constructor from the millimeter constant, so the dead zone has the
        /// same physical size at any screen density. Movement inside it on both axes counts as no
        /// movement.
        /// </summary>
        private float m_movementDeadZonePixels;
        private const float MovementDeadZoneMillimeters = 1.2f;

        /// <summary>
        /// Set once the finger, or either finger of a pinch, has left the dead zone. It separates a
        /// tap from a swipe that came back to its start. It is cleared on Down or cancel.
        /// </summary>
        private bool m_outOfDeadZoneOnce;

        /// <summary>
        /// Where the last in-progress notification was sent. Point.Empty means none has been sent
        /// since the last reset.
        /// </summary>
        private Point m_lastSwipeInProgressNotificationPoint;
        private Point m_lastPinchInProgressNotificationPointer1;
        private Point m_lastPinchInProgressNotificationPointer2;

        /// <summary>
        /// The part of the view the image really covers. It is recomputed on every touch event.
        /// </summary>
        private Rectangle m_currentPtzSurface;

        #endregion

        #region Constructors

        /// <summary>
        /// Every gesture path calls the listener without a null check, so a null listener is
        /// rejected here.
        /// </summary>
        public PtzGesturesDetector(IPtzGesturesListener ptzGesturesListener)
        {
            if (ptzGesturesListener == null)
            {
                throw new ArgumentNullException("ptzGesturesListener");
            }

            this.m_listener = ptzGesturesListener;

            this.m_movementDeadZonePixels = ScreenUtils.ConvertMillimetersToPixels(PtzGesturesDetector.MovementDeadZoneMillimeters);
        }

        #endregion

        #region Event Handler Methods

        /// <summary>
        /// This method is automatically called when touch input is received.
        /// It contains the logic for detecting gestures.
        /// </summary>
        /// <param name="v">The view which received the touch events.</param>
        /// <param name="e">The motion event which contains details of the touch input.</param>
        /// <returns></returns>
        public bool OnTouch(global::Android.Views.View v, MotionEvent e)
        {
            // This code can be called concurrently on many threads so we have to make sure our own code runs sequentially.
            // Only one thread at a time can enter this method.
            lock (this.m_lock)
            {
                var imageView = v as ImageView;

                if (imageView == null || imageView.Drawable == null)
                {
                    return false;
                }

                // The measured bounds of the image need to be initialized before the input event is processed.
                this.InitializeImageBounds(imageView);

                // GetActionMasked strips the pointer index bits, so PointerDown and PointerUp
                // match the enum values whichever finger caused them.
                var action = MotionEventCompat.GetActionMasked(e);

                switch ((MotionEventActions)action)
                {
                    case MotionEventActions.Down:
                        // Down starts a new gesture, so state from the previous one is dropped
                        // before the first pointer is recorded.
                        this.ResetAllPointers();
                        this.StartMovementForPrimaryPointers(e);
                        break;

                    case MotionEventActions.PointerDown:
                        this.StartMovementForSecondaryPointer(e);
                        break;

                    // Move and Up both record end positions. The action passed on below decides
                    // whether the gesture is only reported as in progress or is confirmed.
                    case MotionEventActions.Move:
                        this.EndMovementForPrimaryPointers(e);
                        break;

                    case MotionEventActions.PointerUp:
                        this.EndMovementForSecondaryPointer(e);
                        break;

                    case MotionEventActions.Up:
                        this.EndMovementForPrimaryPointers(e);
                        break;

                    case MotionEventActions.Cancel:
                        // A cancelled touch gesture always cancels the ongoing movement.
                        this.CancelMovement();

                        // Make sure we stop here and don't chain other analysis because we've cancelled movement, so there's no need to do it anymore.
                        return true;
                }

                // Send the action here as an argument instead of using the event argument directly since our events have been filtered sometimes.
                this.AnalyzeAndDispatchPtzEvents(action);

                return true;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Determines if a point in the screen space is located inside the image bounds (ignores empty space surrounding the image when aspect ratio doesn't fill the screen).
        /// </summary>
        /// <param name="x">The pointer's X coordinate in view space.</param>
        /// <param name="y">The pointer's Y coordinate in view space.</param>
        /// <returns></returns>
        private bool PointerIsInsideImageBounds(int x, int y)
        {
            // Check X axis
            if ((x < this.m_currentPtzSurface.Left) || (x > this.m_currentPtzSurface.Left + this.m_currentPtzSurface.Width))
            {
                return false;
            }

            // Check Y axis
            if ((y < this.m_currentPtzSurface.Top) || (y > this.m_currentPtzSurface.Top + this.m_currentPtzSurface.Height))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Calculates the bounds (area) of the image in the view (where the image is currently displayed).
        /// This is where the pointers will be allowed to move relatively to the view (not the full screen).
        /// </summary>
        private void InitializeImageBounds(ImageView imageView)
        {
            var imageBounds = imageView.Drawable.Bounds;
            var imageWidth = imageBounds.Width();
            var imageHeight = imageBounds.Height();

            var imageViewWidth = imageView.MeasuredWidth;
            var imageViewHeight = imageView.MeasuredHeight;

            // These are the scale factors that make the drawable fill the view horizontally and
            // vertically. The smaller one fits the whole image and leaves bars on the other axis.
            // Example: a 1080x1920 view and a 640x480 image give 1.6875 and 4, so the width stays
            // 1080, the height becomes 810 and the image starts at y = (1920 - 810) / 2 = 555.
            var xCenterOffset = imageViewWidth / (float)imageWidth;
            var yCenterOffset = imageViewHeight / (float)imageHeight;

            int finalImageWidth;
            int finalImageHeight;
            int finalImageXStart;
            int finalImageYStart;

            if (xCenterOffset < yCenterOffset)
            {
                finalImageWidth = imageViewWidth;
                finalImageHeight = (int)(xCenterOffset * imageHeight);
                finalImageXStart = 0;
                finalImageYStart = (imageViewHeight - finalImageHeight) / 2;
            }
            else
            {
                finalImageHeight = imageViewHeight;
                finalImageWidth = (int)(yCenterOffset * imageWidth);
                finalImageYStart = 0;
                finalImageXStart = (imageViewWidth - finalImageWidth) / 2;
            }

            this.m_currentPtzSurface = new Rectangle(new Point(finalImageXStart, finalImageYStart), new Size(finalImageWidth, finalImageHeight));
        }

        /// <summary>
        /// Ongoing input as to be differentiated in primary (initial pointers) and secondary (additional pointers) to be able to handle a maximum of two simultaneous pointers.
        /// </summary>
        /// <param name="e"></param>
        private void StartMovementForPrimaryPointers(MotionEvent e)
        {
            // This is the same lock as in OnTouch. Monitor locks are re-entrant, so the calling
            // thread passes straight through.
            lock (this.m_lock)
            {
                int x = 0;
                int y = 0;

                // A pointer that starts outside the image is not tracked. A second slot is filled
                // only if this event already carries a second pointer.
                if (e.PointerCount >= 1)
                {
                    x = (int)e.GetX(0);
                    y = (int)e.GetY(0);
                    int pointerId = e.GetPointerId(0);

                    if (this.PointerIsInsideImageBounds(x, y))
                    {
                        this.m_firstPointerMovement = new ScreenPointerMovement(pointerId, new Point(x, y));
                    }
                }

                if (e.PointerCount >= 2)
                {
                    x = (int)e.GetX(1);
                    y = (int)e.GetY(1);
                    int pointerId = e.GetPointerId(1);

                    if (this.PointerIsInsideImageBounds(x, y))
                    {
                        this.m_secondPointerMovement = new ScreenPointerMovement(pointerId, new Point(x, y));
                    }
                }
            }
        }

        /// <summary>
        /// Will either add the secondary pointer as the starting point of the first or second pointer's movement.
        /// </summary>
        /// <param name="e">The acion event containing position and ID details.</param>
        private void StartMovementForSecondaryPointer(MotionEvent e)
        {
            int index = MotionEventCompat.GetActionIndex(e);

            int x = (int)e.GetX(index);
            int y = (int)e.GetY(index);
            int pointerId = e.GetPointerId(index);

            if (!this.PointerIsInsideImageBounds(x, y))
            {
                return;
            }

            // A new finger takes the first slot when it is empty or holds the same ID. Otherwise
            // it takes the second slot. A third finger is ignored while both slots hold other IDs.
            if (this.m_firstPointerMovement == null || this.m_firstPointerMovement.PointerId == pointerId)
            {
                this.m_firstPointerMovement = new ScreenPointerMovement(pointerId, new Point(x, y));
                return;
            }

            if (this.m_secondPointerMovement == null || this.m_secondPointerMovement.PointerId == pointerId)
            {
                this.m_secondPointerMovement = new ScreenPointerMovement(pointerId, new Point(x, y));
            }
        }

        /// <summary>
        /// Will set either the first or second pointer's end point to the secondary pointer ending point.
        /// </summary>
        /// <param name="e">The acion event containing position and ID details.</param>
        private void EndMovementForSecondaryPointer(MotionEvent e)
        {
            int index = MotionEventCompat.GetActionIndex(e);

            int x = (int)e.GetX(index);
            int y = (int)e.GetY(index);
            int pointerId = e.GetPointerId(index);

            if (!this.PointerIsInsideImageBounds(x, y))
            {
                return;
            }

            // Only the lifted pointer's position is recorded. Its slot stays filled, so the
            // gesture remains a two-finger one until the next Down.
            if (this.m_firstPointerMovement != null && this.m_firstPointerMovement.PointerId == pointerId)
            {
                this.m_firstPointerMovement.UpdateEndPosition(new Point(x, y));
                return;
            }

            if (this.m_secondPointerMovement != null && this.m_secondPointerMovement.PointerId == pointerId)
            {
                this.m_secondPointerMovement.UpdateEndPosition(new Point(x, y));
            }
        }

        /// <summary>
        /// Append or update the position of primary pointers in the screen space (first are second are the only pointers updated).
        /// The remaining pointers still provide input, but they are not taken into account.
        /// </summary>
        /// <param name="e"></param>
        private void EndMovementForPrimaryPointers(MotionEvent e)
        {
            // Iterating through all active pointers is a fail safe system to avoid not ending putting an ending position for ongoing pointers.
            for (int i = 0; i < e.PointerCount; i++)
            {
                int pointerId = e.GetPointerId(i);

                int x = (int)e.GetX(i);
                int y = (int)e.GetY(i);

                if (!this.PointerIsInsideImageBounds(x, y))
                {
                    return;
                }

                // This covers a Move whose Down began outside the image. The movement starts at
                // the first in-bounds position, and its end stays empty until the next event.
                if (this.m_firstPointerMovement == null)
                {
                    this.m_firstPointerMovement = new ScreenPointerMovement(pointerId, new Point(x, y));
                    continue;
                }

                if (this.m_firstPointerMovement != null && this.m_firstPointerMovement.PointerId == pointerId)
                {
                    this.m_firstPointerMovement.UpdateEndPosition(new Point(x, y));
                    continue;
                }

                if (this.m_secondPointerMovement == null)
                {
                    this.m_secondPointerMovement = new ScreenPointerMovement(pointerId, new Point(x, y));
                    continue;
                }

                if (this.m_secondPointerMovement != null && this.m_secondPointerMovement.PointerId == pointerId)
                {
                    this.m_secondPointerMovement.UpdateEndPosition(new Point(x, y));
                }
            }
        }

        /// <summary>
        /// Clear all pointers' coordinates.
        /// Position of all pointers the screen space will be assumed to be non-existent.
        /// </summary>
        private void ResetAllPointers()
        {
            this.m_firstPointerMovement = null;
            this.m_secondPointerMovement = null;

            this.m_lastSwipeInProgressNotificationPoint = Point.Empty;

            this.m_outOfDeadZoneOnce = false;
        }

        /// <summary>
        /// Analyze touch events to detect all possible PTZ gestures.
        /// </summary>
        private void AnalyzeAndDispatchPtzEvents(int currentTouchAction)
        {
            // A lone second pointer with the first slot empty produces no gesture.
            if (this.m_firstPointerMovement != null && this.m_secondPointerMovement == null)
            {
                this.AnalyzeSingleFingerPtzEvents(currentTouchAction);
                return;
            }

            if (this.m_firstPointerMovement != null && this.m_secondPointerMovement != null)
            {
                this.AnalyzeDoubleFingersPtzEvents(currentTouchAction);
                return;
            }
        }

        /// <summary>
        /// Analyze touch events to detect single touch PTZ gestures.
        /// </summary>
        private void AnalyzeSingleFingerPtzEvents(int currentTouchAction)
        {
            // An empty end means no movement has been recorded for this pointer yet, so there is
            // nothing to measure.
            if (this.m_firstPointerMovement.EndPosition == Point.Empty)
            {
                return;
            }

            float xMovement = this.m_firstPointerMovement.EndPosition.X - this.m_firstPointerMovement.StartPosition.X;
            float yMovement = this.m_firstPointerMovement.EndPosition.Y - this.m_firstPointerMovement.StartPosition.Y;

            // Inside the dead zone, Up is a tap only if the finger never left the zone. A finger
            // that left and came back cancels instead of centering.
            if (Math.Abs(xMovement) <= this.m_movementDeadZonePixels && Math.Abs(yMovement) <= this.m_movementDeadZonePixels)
            {
                if ((MotionEventActions)currentTouchAction == MotionEventActions.Up)
                {
                    if (!this.m_outOfDeadZoneOnce)
                    {
                        // Confirmations run on a thread-pool task so the listener call does not
                        // block touch handling. Faults are only logged by the continuation.
                        var tapSurface = this.m_currentPtzSurface;
                        var tapMovement = this.m_firstPointerMovement;
                        Task centerAndClickTask = Task.Factory.StartNew(() =>
                                {
                                    return this.m_listener.OnPtzActionConfirmed(PtzCommand.CenterAndClick, tapSurface, tapMovement, null);
                                });
                       
                        centerAndClickTask.ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                    }
                    else
                    {
                        // Swipe went out of the dead zone once but ended back inside it
                        this.CancelMovement();
                    }
                }

                return;
            }

            // From here the gesture stays a swipe until the next Down, even if the finger returns
            // to the dead zone.
            this.m_outOfDeadZoneOnce = true;
            if ((MotionEventActions)currentTouchAction == MotionEventActions.Up)
            {
                var swipeSurface = this.m_currentPtzSurface;
                var swipeMovement = this.m_firstPointerMovement;
                Task panTiltTask = Task.Factory.StartNew(() =>
                        {
                            return this.m_listener.OnPtzActionConfirmed(PtzCommand.PanTilt, swipeSurface, swipeMovement, null);
                        });

                panTiltTask.ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);

                return;
            }

            // In-progress notifications are throttled: a new one is sent only after the finger
            // moves at least the dead zone on some axis since the last one. They are called
            // synchronously on the touch thread.
            if (this.m_lastSwipeInProgressNotificationPoint != Point.Empty)
            {
                xMovement = this.m_lastSwipeInProgressNotificationPoint.X - this.m_firstPointerMovement.EndPosition.X;
                yMovement = this.m_lastSwipeInProgressNotificationPoint.Y - this.m_firstPointerMovement.EndPosition.Y;

                if (Math.Abs(xMovement) < this.m_movementDeadZonePixels && Math.Abs(yMovement) < this.m_movementDeadZonePixels)
                {
                    return;
                }
            }

            this.m_lastSwipeInProgressNotificationPoint = this.m_firstPointerMovement.EndPosition;
            this.m_listener.OnPtzGestureInProgress(PtzGesture.Swipe, this.m_currentPtzSurface, this.m_firstPointerMovement, null);
        }

        /// <summary>
        /// Cancel all movements.
        /// <remarks>This action can be triggered by system or application generated gestures </remarks>
        /// </summary>
        private void CancelMovement()
        {
            this.ResetAllPointers();
            this.m_listener.OnPtzCancel();
        }

        /// <summary>
        /// Analyze touch events to detect double finger PTZ gestures.
        /// </summary>
        private void AnalyzeDoubleFingersPtzEvents(int currentTouchAction)
        {
            // Both fingers need a recorded end position before a pinch can be measured.
            if (this.m_firstPointerMovement.EndPosition == Point.Empty || this.m_secondPointerMovement.EndPosition == Point.Empty)
            {
                return;
            }

            // Evaluate movement
            float xMovementFinger1 = this.m_firstPointerMovement.EndPosition.X - this.m_firstPointerMovement.StartPosition.X;
            float yMovementFinger1 = this.m_firstPointerMovement.EndPosition.Y - this.m_firstPointerMovement.StartPosition.Y;

            float xMovementFinger2 = this.m_secondPointerMovement.EndPosition.X - this.m_secondPointerMovement.StartPosition.X;
            float yMovementFinger2 = this.m_secondPointerMovement.EndPosition.Y - this.m_secondPointerMovement.StartPosition.Y;

            // A pinch begins only when at least one finger leaves the dead zone on some axis.
            if (Math.Abs(xMovementFinger1) <= this.m_movementDeadZonePixels
                && Math.Abs(yMovementFinger1) <= this.m_movementDeadZonePixels
                && Math.Abs(xMovementFinger2) <= this.m_movementDeadZonePixels
                && Math.Abs(yMovementFinger2) <= this.m_movementDeadZonePixels)
            {
                return;
            }

            this.m_outOfDeadZoneOnce = true;

            if ((MotionEventActions)currentTouchAction == MotionEventActions.Up)
            {
                var pinchSurface = this.m_currentPtzSurface;
                var pinchFirstMovement = this.m_firstPointerMovement;
                var pinchSecondMovement = this.m_secondPointerMovement;
                Task zoomTask = Task.Factory.StartNew(() =>
                        {
                            return this.m_listener.OnPtzActionConfirmed(PtzCommand.Zoom, pinchSurface, pinchFirstMovement, pinchSecondMovement);
                        });

                zoomTask.ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);

                return;
            }

            // Throttling here uses the change in distance between the fingers, not their
            // positions. Two fingers sliding in parallel therefore send no new pinch notification.
            if (this.m_lastPinchInProgressNotificationPointer1 != Point.Empty && this.m_lastPinchInProgressNotificationPointer2 != Point.Empty)
            {
                float lastDistance = PtzMathUtils.GetDistanceBetweenPoints(this.m_lastPinchInProgressNotificationPointer1, this.m_lastPinchInProgressNotificationPointer2);
                float newDistance = PtzMathUtils.GetDistanceBetweenPoints(this.m_firstPointerMovement.EndPosition, this.m_secondPointerMovement.EndPosition);
                float distanceToNotifyingDistanceDelta = Math.Abs(newDistance - lastDistance);

                if (distanceToNotifyingDistanceDelta <= this.m_movementDeadZonePixels)
                {
                    return;
                }
            }

            this.m_lastPinchInProgressNotificationPointer1 = this.m_firstPointerMovement.EndPosition;
            this.m_lastPinchInProgressNotificationPointer2 = this.m_secondPointerMovement.EndPosition;
            this.m_listener.OnPtzGestureInProgress(PtzGesture.Pinch, this.m_currentPtzSurface, this.m_firstPointerMovement, this.m_secondPointerMovement);
        }

        #endregion
    }
}
