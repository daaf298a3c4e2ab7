namespace Lantedor.Sollarel.Android.Core
{
  using System;
  using System.Drawing;
  using System.Threading.Tasks;
  using global::Android.Runtime;
  using global::Android.Support.V4.View;
  using global::Android.Views;
  using global::Android.Widget;
  using Lantedor.Mobile.Core.Diagnostics;

  /// <summary>
  /// Detects PTZ gestures
  /// </summary>
  public class PtzGesturesDetector : Java.Lang.Object, View.IOnTouchListener
  {
    #region Private Member Variables

    /// <summary>
    /// Serialises OnTouch; StartMovementForPrimaryPointers re-enters this same lock, which works
    /// because Monitor locks are reentrant on the same thread.
    /// </summary>
    private readonly object m_lock = new object();
    private IPtzGesturesListener m_listener;
    private ScreenPointerMovement m_firstPointerMovement;
    private ScreenPointerMovement m_secondPointerMovement;

    /// <summary>
    /// Dead-zone size in screen pixels, converted once from MovementDeadZoneMillimeters so the
    /// threshold is the same physical distance on every screen density.
    /// </summary>
    private float m_movementDeadZonePixels;
    private const float MovementDeadZoneMillimeters = 1.2f; // Arbitrary value that seems to work, maybe this can be set by parameters in the future
    /// <summary>
    /// Set once any pointer leaves the dead zone during a gesture; on Up it turns the gesture into
    /// a cancel instead of a tap. Only ResetAllPointers clears it.
    /// </summary>
    private bool m_outOfDeadZoneOnce;

    /// <summary>
    /// Finger positions at the last pinch-in-progress notification, used to throttle notifications.
    /// Point.Empty means none has been sent yet. These are never reset between gestures.
    /// </summary>
    private Point m_lastPinchInProgressNotificationPointer1;
    private Point m_lastPinchInProgressNotificationPointer2;
    /// <summary>
    /// Rectangle the picture occupies inside the view, in view coordinates; recomputed on every
    /// touch event.
    /// </summary>
    private Rectangle m_currentPtzSurface;

    #endregion

    #region Ctor

    /// <summary>
    /// Initializes a new instance of the <see cref="PtzGesturesDetector"/> class.
    /// </summary>
    /// <param name="ptzGesturesListener">The listener that will receive PTZ events.</param>
    /// <exception cref="ArgumentNullException"><paramref name="ptzGesturesListener"/> is <c>null</c>.</exception>
    public PtzGesturesDetector(IPtzGesturesListener ptzGesturesListener)
    {
      // The listener is called on every gesture outcome without further null checks, so it is
      // required here.
      if (ptzGesturesListener == null)
      {
        throw new ArgumentNullException("ptzGesturesListener");
      }

      m_listener = ptzGesturesListener;
      m_movementDeadZonePixels = ScreenUtils.ConvertMillimetersToPixels(MovementDeadZoneMillimeters);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Method called upon a touch event on the surface.
    /// </summary>
    /// <param name="v">The view that triggered the event.</param>
    /// <param name="e">The motion event.</param>
    public bool OnTouch(View v, MotionEvent e)
    {
      lock (m_lock)
      {
        var imageView = v as ImageView;
        if (imageView == null || imageView.Drawable == null)
        {
          return false;
        }

        // Bounds are recomputed before pointer handling because the view size or picture size can
        // change between events.
        InitializeImageBounds(imageView);

        int actionMasked = MotionEventCompat.GetActionMasked(e);

        switch (actionMasked)
        {
          // Down opens a new gesture, so state left from an interrupted multi-touch sequence is
          // cleared before the first finger is recorded.
          case (int)MotionEventActions.Down: // App loses focus in the process of multi touches, we need to respond with one finger down
            ResetAllPointers();
            StartMovementForPrimaryPointers(e);
            break;
          case (int)MotionEventActions.PointerDown:
            StartMovementForSecondaryPointer(e);
            break;
          // Move and Up both go through EndMovementForPrimaryPointers, which refreshes the end
          // position of every tracked finger.
          case (int)MotionEventActions.Move:
            EndMovementForPrimaryPointers(e);
            break;
          case (int)MotionEventActions.PointerUp:
            EndMovementForSecondaryPointer(e);
            break;

          case (int)MotionEventActions.Up:
            EndMovementForPrimaryPointers(e);
            break;
          case (int)MotionEventActions.Cancel:
            CancelMovement();
            // Cancel returns before analysis because CancelMovement has already cleared the
            // pointers and told the listener.
            return true;
        }

        // Runs after every handled action, including unlisted ones, which still reach analysis
        // with the current pointer state.
        AnalyzeAndDispatchPtzEvents(actionMasked);

        return true;
      }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Returns a value indicating whether the specified point is located on the PTZ control surface.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    /// <returns></returns>
    private bool PointerIsInsideImageBounds(int x, int y)
    {
      // Both edges count as inside, so Left + Width is still accepted.
      if (x < m_currentPtzSurface.Left || x > (m_currentPtzSurface.Left + m_currentPtzSurface.Width))
      {
        return false;
      }

      if (y < m_currentPtzSurface.Top || y > (m_currentPtzSurface.Top + m_currentPtzSurface.Height))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Initializes the image bounds with the new parent size.
    /// </summary>
    private void InitializeImageBounds(ImageView imageView)
    {
      // Works out where the picture lands in the view when it is scaled to fit with its aspect
      // ratio kept, so touches on the letterbox bands can be ignored.
      var bitmapBounds = imageView.Drawable.Bounds;

      int imagePosX, imagePosY;
      int imageWidth, imageHeight;

      int bitmapWidth = bitmapBounds.Width();
      int bitmapHeight = bitmapBounds.Height();

      int viewWidth = imageView.MeasuredWidth;
      int viewHeight = imageView.MeasuredHeight;

      // This is the width ratio (view width / picture width) and the next one
      // is the height ratio. A picture with zero width or height gives an infinite or NaN ratio.
      float widthScaleRatio = (float)viewWidth / bitmapWidth;
      float heightScaleRatio = (float)viewHeight / bitmapHeight;

      // The smaller ratio limits the scale. Example: a 1000x500 view and a 400x300 picture give
      // 2.5 and about 1.67, so the picture is 666x500 and centred at x = 167.
      if (widthScaleRatio < heightScaleRatio)
      {
        imageWidth = viewWidth;
        imageHeight = (int)(widthScaleRatio * bitmapHeight);

        imagePosX = 0;
        imagePosY = (viewHeight - imageHeight) / 2;
      }
      else
      {
        imageWidth = (int)(heightScaleRatio * bitmapWidth);
        imageHeight = viewHeight;

        imagePosY = 0;
        imagePosX = (viewWidth - imageWidth) / 2;
      }

      m_currentPtzSurface = new Rectangle(new Point(imagePosX, imagePosY), new Size(imageWidth, imageHeight));
    }

    /// <summary>
    /// Starts the movement with a primary pointer (usually one finger pressed)
    /// </summary>
    /// <param name="e">The motion event.</param>
    private void StartMovementForPrimaryPointers(MotionEvent e)
    {
      lock (m_lock)
      {
        int x = 0;
        int y = 0;
        int pointerId;

        // Any pointer that starts outside the picture is not tracked, so a gesture that begins on
        // the bands produces no command.
        if (e.PointerCount >= 1)
        {
          x = (int)e.GetX(0);
          y = (int)e.GetY(0);
          pointerId = e.GetPointerId(0);

          if (PointerIsInsideImageBounds(x, y))
          {
            m_firstPointerMovement = new ScreenPointerMovement(pointerId, new Point(x, y));
          }
        }

        if (e.PointerCount >= 2)
        {
          x = (int)e.GetX(1);
          y = (int)e.GetY(1);
          pointerId = e.GetPointerId(1);

          if (PointerIsInsideImageBounds(x, y))
          {
            m_secondPointerMovement = new ScreenPointerMovement(pointerId, new Point(x, y));
          }
        }
      }
    }

    /// <summary>
    /// Starts the movement with a secondary pointer (for example, a second finger on the surface).
    /// </summary>
    /// <param name="e">The motion event.</param>
    private void StartMovementForSecondaryPointer(MotionEvent e)
    {
      // For PointerDown and PointerUp, the action index gives the finger that changed; this can
      // differ from index 0.
      var actionIndex = MotionEventCompat.GetActionIndex(e);
      var x = (int)e.GetX(actionIndex);
      var y = (int)e.GetY(actionIndex);
      var pointerId = e.GetPointerId(actionIndex);

      if (!PointerIsInsideImageBounds(x, y))
      {
        return;
      }

      // The first free slot, or the slot already holding this id, is used. A third finger is
      // ignored when both slots belong to other ids.
      if (m_firstPointerMovement == null || m_firstPointerMovement.PointerId == pointerId)
      {
        m_firstPointerMovement = new ScreenPointerMovement(pointerId, new Point(x, y));
      }
      else if (m_secondPointerMovement == null || m_secondPointerMovement.PointerId == pointerId)
      {
        m_secondPointerMovement = new ScreenPointerMovement(pointerId, new Point(x, y));
      }
    }

    /// <summary>
    /// Ends the movement with a secondary pointer (for example, a finger lifted while another remains on the surface)
    /// </summary>
    /// <param name="e">The motion event.</param>
    private void EndMovementForSecondaryPointer(MotionEvent e)
    {
      var actionIndex = MotionEventCompat.GetActionIndex(e);
      var x = (int)e.GetX(actionIndex);
      var y = (int)e.GetY(actionIndex);
      var pointerId = e.GetPointerId(actionIndex);

      // A finger lifted outside the picture keeps its last end position.
      if (!PointerIsInsideImageBounds(x, y))
      {
        return;
      }

      if (m_firstPointerMovement != null && m_firstPointerMovement.PointerId == pointerId)
      {
        m_firstPointerMovement.UpdateEndPosition(new Point(x, y));
      }
      else if (m_secondPointerMovement != null && m_secondPointerMovement.PointerId == pointerId)
      {
        m_secondPointerMovement.UpdateEndPosition(new Point(x, y));
      }
    }

    /// <summary>
    /// Ends the movement with a primary pointer (for example, the last remaining finger on the surface)
    /// </summary>
    /// <param name="e">The motion event.</param>
    private void EndMovementForPrimaryPointers(MotionEvent e)
    {
      // Stops at the first pointer outside the picture, so pointers after it are not updated for
      // this event.
      for (var i = 0; i < e.PointerCount; i++)
      {
        var pointerId = e.GetPointerId(i);
        var x = (int)e.GetX(i);
        var y = (int)e.GetY(i);

        if (!PointerIsInsideImageBounds(x, y))
        {
          return;
        }

        // If a finger starts outside the picture and later moves in, it is adopted here, with its
        // current position as the start.
        if (m_firstPointerMovement == null)
        {
          m_firstPointerMovement = new ScreenPointerMovement(pointerId, new Point(x, y));
        }
        else if (m_firstPointerMovement != null && m_firstPointerMovement.PointerId == pointerId)
        {
          m_firstPointerMovement.UpdateEndPosition(new Point(x, y));
        }
        else if (m_secondPointerMovement == null)
        {
          m_secondPointerMovement = new ScreenPointerMovement(pointerId, new Point(x, y));
        }
        else if (m_secondPointerMovement != null && m_secondPointerMovement.PointerId == pointerId)
        {
          m_secondPointerMovement.UpdateEndPosition(new Point(x, y));
        }
      }
    }

    /// <summary>
    /// Resets all the pointers.
    /// </summary>
    private void ResetAllPointers()
    {
      // Reset temporary variables
      m_firstPointerMovement = null;
      m_secondPointerMovement = null;
      m_outOfDeadZoneOnce = false;
    }

    /// <summary>
    /// Analyzes the pointers positions and dispatch PTZ commands if needed.
    /// </summary>
    private void AnalyzeAndDispatchPtzEvents(int currentTouchAction)
    {
      // Single press
      if (m_firstPointerMovement != null && m_secondPointerMovement == null)
      {
        AnalyzeSingleFingerPtzEvents(currentTouchAction);
      }
      else if (m_firstPointerMovement != null && m_secondPointerMovement != null)
      {
        // Two fingers down
        AnalyzeDoubleFingersPtzEvents(currentTouchAction);
      }
    }

    /// <summary>
    /// Analyzes single finger PTZ events (pan/tilt).
    /// </summary>
    /// <param name="currentTouchAction">The current touch action.</param>
    private void AnalyzeSingleFingerPtzEvents(int currentTouchAction)
    {
      // We received movement of a source that may be useful for making PTZ
      if (m_firstPointerMovement.EndPosition != Point.Empty)
      {
        // Integer deltas between start and latest position; Point.Empty means the finger has not
        // moved since it was recorded.
        float deltaX = m_firstPointerMovement.EndPosition.X - m_firstPointerMovement.StartPosition.X;
        float deltaY = m_firstPointerMovement.EndPosition.Y - m_firstPointerMovement.StartPosition.Y;

        // There was a movement of the finger since start of movement, check if it's not in the dead zone
        if (Math.Abs(deltaX) > m_movementDeadZonePixels || Math.Abs(deltaY) > m_movementDeadZonePixels)
        {
          m_outOfDeadZoneOnce = true;
          return;
        }

        // If a user has done a single tap, send a center and click PTZ command
        if (currentTouchAction == (int)MotionEventActions.Up)
        {
          // The finger has been raised. If it has been out of the dead zone once since the press, then cancel the movement
          // if not, it means it was a tap so we do a center and click
          if (m_outOfDeadZoneOnce)
          {
            CancelMovement();
          }
          else
          {
            // Tap confirmation runs on a worker task so the touch thread is not blocked. Faults
            // are logged by the continuation and never reach the UI.
            var tapSurface = m_currentPtzSurface;
            var tapMovement = m_firstPointerMovement;
            Task task = Task.Factory.StartNew(() => m_listener.OnPtzActionConfirmed(PtzCommand.CenterAndClick, tapSurface, tapMovement, null));
            task.ContinueWith(t => Logger.TraceError((Exception)t.Exception), TaskContinuationOptions.OnlyOnFaulted);
          }
        }
      }
    }

    private void CancelMovement()
    {
      ResetAllPointers();
      m_listener.OnPtzCancel();
    }

    /// <summary>
    /// Analyzes two fingers PTZ events (zoom in/zoom out).
    /// </summary>
    /// <param name="currentTouchAction">The current touch action.</param>
    private void AnalyzeDoubleFingersPtzEvents(int currentTouchAction)
    {
      // Zoom is analysed only after both fingers have reported a position; until then the pinch is
      // ignored.
      if (m_firstPointerMovement.EndPosition != Point.Empty && m_secondPointerMovement.EndPosition != Point.Empty)
      {
        float deltaX1 = m_firstPointerMovement.EndPosition.X - m_firstPointerMovement.StartPosition.X;
        float deltaY1 = m_firstPointerMovement.EndPosition.Y - m_firstPointerMovement.StartPosition.Y;

        float deltaX2 = m_secondPointerMovement.EndPosition.X - m_secondPointerMovement.StartPosition.X;
        float deltaY2 = m_secondPointerMovement.EndPosition.Y - m_secondPointerMovement.StartPosition.Y;

        if (Math.Abs(deltaX1) > m_movementDeadZonePixels || Math.Abs(deltaY1) > m_movementDeadZonePixels || Math.Abs(deltaX2) > m_movementDeadZonePixels ||
            Math.Abs(deltaY2) > m_movementDeadZonePixels)
        {
          m_outOfDeadZoneOnce = true;

          // If a user has do end the gesture let's zoom
          if (currentTouchAction == (int)MotionEventActions.Up)
          {
            var pinchSurface = m_currentPtzSurface;
            var pinchFirstMovement = m_firstPointerMovement;
            var pinchSecondMovement = m_secondPointerMovement;
            Task task = Task.Factory.StartNew(() => m_listener.OnPtzActionConfirmed(PtzCommand.Zoom, pinchSurface, pinchFirstMovement, pinchSecondMovement));
            task.ContinueWith(t => Logger.TraceError((Exception)t.Exception), TaskContinuationOptions.OnlyOnFaulted);
          }
          else // Otherwise, we need to check the distance between the two pointers.  If it's the same as before, there's nothing to do so return.
          {
            // Check to prevent too many notifications dispatched
            if (m_lastPinchInProgressNotificationPointer1 != Point.Empty && m_lastPinchInProgressNotificationPointer2 != Point.Empty)
            {
              float lastDistance = PtzMathUtils.GetDistanceBetweenPoints(m_lastPinchInProgressNotificationPointer1, m_lastPinchInProgressNotificationPointer2);
              float newDistance = PtzMathUtils.GetDistanceBetweenPoints(m_firstPointerMovement.EndPosition, m_secondPointerMovement.EndPosition);

              if (Math.Abs(newDistance - lastDistance) <= m_movementDeadZonePixels)
              {
                return;
              }
            }

            m_lastPinchInProgressNotificationPointer1 = m_firstPointerMovement.EndPosition;
            m_lastPinchInProgressNotificationPointer2 = m_secondPointerMovement.EndPosition;

            // Unlike confirmations, this is called synchronously on the touch thread while the
            // lock is held.
            m_listener.OnPtzGestureInProgress(PtzGesture.Pinch, m_currentPtzSurface, m_firstPointerMovement, m_secondPointerMovement);
          }
        }
      }
    }

    #endregion
  }
}
