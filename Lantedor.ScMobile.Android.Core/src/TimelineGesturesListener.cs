/*
 * Turns raw touch events on the timeline into cursor and ruler events. OnTouchEvent feeds each
 * MotionEvent to a ScaleGestureDetector and a GestureDetector, and both call back into a private
 * StateMachine. The machine holds a single current state object (none, cursor moving, ruler moving
 * or ruler pinching). That state decides what each gesture callback means and which state follows,
 * and it raises events through this listener's Fire methods. Whether a press grabs the cursor or
 * drags the ruler depends on CursorPosition, which the owner must keep current. GesturesEnabled
 * gates the slide and pinch events but not the release events.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Java.Lang;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Detects user interaction related to the timeline.
    /// </summary>
    public class TimelineGesturesListener
    {
        #region Internal data members

        /// <summary>
        /// Acts as the listener for both detectors and forwards each callback to the current state
        /// object. State changes go through GotoState, and event requests go up to the owning
        /// TimelineGesturesListener.
        /// </summary>
        private class StateMachine : Java.Lang.Object, GestureDetector.IOnGestureListener, ScaleGestureDetector.IOnScaleGestureListener
        {
            #region Data members

            /// <summary>
            /// The owning listener, which supplies CursorDisabled, the cursor hit test and the
            /// public events.
            /// </summary>
            private TimelineGesturesListener m_parent;
            /// <summary>
            /// The current state; it is never null, because the constructor starts in StateNone.
            /// </summary>
            private StateBase m_state;

            #endregion

            #region Public properties 

            internal bool CursorDisabled
            {
                get { return m_parent.CursorDisabled; }
            }

            #endregion

            #region Constructor 

            /// <summary>
            /// Starts in StateNone and calls Enter on it, so the first state gets the same Enter
            /// call as any later one.
            /// </summary>
            public StateMachine(TimelineGesturesListener parent)
            {
                m_parent = parent;
                m_state = new StateNone(this);
                
                LogDebug("Enter state {0}", m_state.GetType().Name);
                m_state.Enter();
            }

            #endregion

            #region IOnGestureListener 

            /// <summary>
            /// Long press is switched off on the GestureDetector, so this callback has nothing to
            /// forward.
            /// </summary>
            public void OnLongPress(MotionEvent e)
            {
            }

            public void OnScaleEnd(ScaleGestureDetector detector)
            {
                LogDebug("{0} -> OnScaleEnd", m_state.GetType().Name);
                m_state.OnScaleEnd(detector);
            }

            public void OnShowPress(MotionEvent e)
            {
                LogDebug("{0} -> OnShowPress", m_state.GetType().Name);
            }

            /// <summary>
            /// OnDown's return value reaches the GestureDetector. StateNone returns true, so the
            /// detector keeps tracking the gesture and delivers the later scroll and tap callbacks.
            /// </summary>
            public bool OnDown(MotionEvent e)
            {
                LogDebug("{0} -> OnDown", m_state.GetType().Name);
                return m_state.OnDown(e);
            }

            /// <summary>
            /// Flings are ignored whatever the state, so a fast release ends through OnActionUp
            /// rather than producing momentum.
            /// </summary>
            public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                LogDebug("{0} -> OnFling", m_state.GetType().Name);
                return false;
            }

            public bool OnScale(ScaleGestureDetector detector)
            {
                LogDebug("{0} -> OnScale", m_state.GetType().Name);
                return m_state.OnScale(detector);
            }

            public bool OnScaleBegin(ScaleGestureDetector detector)
            {
                LogDebug("{0} -> OnScaleBegin", m_state.GetType().Name);
                return m_state.OnScaleBegin(detector);
            }

            public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                LogDebug("{0} -> OnScroll", m_state.GetType().Name);
                return m_state.OnScroll(e1, e2, distanceX, distanceY);
            }

            public bool OnSingleTapUp(MotionEvent e)
            {
                LogDebug("{0} -> OnSingleTapUp", m_state.GetType().Name);
                return m_state.OnSingleTapUp(e);
            }

            #endregion

            /// <summary>
            /// Not a detector callback: OnTouchEvent calls this directly for up events, before the
            /// detectors see the same event.
            /// </summary>
            public bool OnActionUp(MotionEvent e)
            {
                LogDebug("{0} -> OnActionUp", m_state.GetType().Name);
                return m_state.OnActionUp(e);
            }

            internal void FireOnCursorReleased(int positionX)
            {
                m_parent.FireOnCursorReleased(positionX);
            }

            internal void FireOnCursorSlide(int positionX)
            {
                m_parent.FireOnCursorSlide(positionX);
            }

            internal void FireOnRulerPinch(int centerXPosition, double factor)
            {
                m_parent.FireOnRulerPinch(centerXPosition, factor);
            }

            internal void FireOnRulerPinchReleased(int centerXPosition, double factor)
            {
                m_parent.FireOnRulerPinchReleased(centerXPosition, factor);
            }

            internal void FireOnRulerReleased(int positionX)
            {
                m_parent.FireOnRulerReleased(positionX);
            }

            /// <summary>
            /// Android reports scroll distance as previous X minus current X. The sign is flipped
            /// here, so a finger moving 5 px to the right (distanceX = -5) is reported as movement
            /// +5.
            /// </summary>
            internal void FireOnRulerSlide(int movementCursor, int positionX)
            {
                m_parent.FireOnRulerSlide(-movementCursor, positionX);
            }

            internal void GotoStateCursorMoving()
            {
                GotoState(new StateCursorMoving(this));
            }

            internal void GotoStateNone()
            {
                GotoState(new StateNone(this));
            }

            internal void GotoStateRulerMoving()
            {
                GotoState(new StateRulerMoving(this));
            }

            internal void GotoStateRulerPinching()
            {
                GotoState(new StateRulerPinching(this));
            }

            internal bool IsCursorPosition(int touchX)
            {
                return m_parent.IsCursorPosition(touchX);
            }

            #region Private methods 

            private void LogDebug(string format, params object[] args)
            {
            }

            /// <summary>
            /// The new state is assigned before Leave and Enter run, so any callback that arrives
            /// during them already sees the new state.
            /// </summary>
            private void GotoState(StateBase newState)
            {
                // Asking for the state type already current is ignored. The existing instance,
                // with its fields such as the pinch center, stays in place, and the newly built
                // instance is discarded.
                if (m_state.GetType() != newState.GetType())
                {
                    StateBase oldState = m_state;
                    m_state = newState;
                    LogDebug("Leave state {0}", oldState.GetType().Name);
                    oldState.Leave();
                    LogDebug("Enter state {0}", newState.GetType().Name);
                    newState.Enter();
                }
            }

            #endregion

        }

        /// <summary>
        /// Default behaviour for every callback is to do nothing and return false (not handled).
        /// Subclasses override only the gestures that matter in their state. Protected helpers
        /// forward transitions and events to the StateMachine.
        /// </summary>
        private class StateBase
        {
            #region Data members

            private StateMachine m_parent;

            #endregion

            #region Protected properties 

            /// <summary>
            /// Read through the machine from the owning listener, so a change to CursorDisabled
            /// applies to the next gesture.
            /// </summary>
            protected bool CursorDisabled
            {
                get { return m_parent.CursorDisabled; }
            }

            #endregion

            #region Constructor 

            protected StateBase(StateMachine parent)
            {
                m_parent = parent;
            }

            #endregion

            #region GestureDetector delegates 

            public virtual void OnScaleEnd(ScaleGestureDetector detector)
            {
            }

            #endregion

            #region Enter/Leave 

            public virtual void Enter()
            {
            }

            public virtual void Leave()
            {
            }

            #endregion

            public virtual bool OnDown(MotionEvent e)
            {
                return false;
            }

            public virtual bool OnScale(ScaleGestureDetector detector)
            {
                return false;
            }

            public virtual bool OnScaleBegin(ScaleGestureDetector detector)
            {
                return false;
            }

            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                return false;
            }

            public virtual bool OnSingleTapUp(MotionEvent e)
            {
                return false;
            }

            public virtual bool OnActionUp(MotionEvent e)
            {
                return false;
            }

            protected void FireOnCursorReleased(int positionX)
            {
                m_parent.FireOnCursorReleased(positionX);
            }

            protected void FireOnCursorSlide(int positionX)
            {
                m_parent.FireOnCursorSlide(positionX);
            }

            protected void FireOnRulerPinch(int centerXPosition, double factor)
            {
                m_parent.FireOnRulerPinch(centerXPosition, factor);
            }

            protected void FireOnRulerPinchReleased(int centerXPosition, double factor)
            {
                m_parent.FireOnRulerPinchReleased(centerXPosition, factor);
            }

            protected void FireOnRulerReleased(int positionX)
            {
                m_parent.FireOnRulerReleased(positionX);
            }

            protected void FireOnRulerSlide(int movementCursor, int positionX)
            {
                m_parent.FireOnRulerSlide(movementCursor, positionX);
            }

            protected void GotoStateCursorMoving()
            {
                m_parent.GotoStateCursorMoving();
            }

            protected void GotoStateNone()
            {
                m_parent.GotoStateNone();
            }

            protected void GotoStateRulerMoving()
            {
                m_parent.GotoStateRulerMoving();
            }

            protected void GotoStateRulerPinching()
            {
                m_parent.GotoStateRulerPinching();
            }

            protected bool IsCursorPosition(int touchX)
            {
                return m_parent.IsCursorPosition(touchX);
            }
        }

        /// <summary>
        /// The cursor is being dragged. Scroll moves it, and a lift or tap releases it and returns
        /// to StateNone.
        /// </summary>
        private class StateCursorMoving : StateBase
        {
            /// <summary>
            /// A second finger during a cursor drag turns the gesture into a ruler pinch; no
            /// cursor-release event is raised.
            /// </summary>
            public override bool OnScaleBegin(ScaleGestureDetector detector)
            {
                GotoStateRulerPinching();
                return true;
            }

            public StateCursorMoving(StateMachine parent)
                : base(parent)
            {
            }

            /// <summary>
            /// Uses the absolute X of the latest event, not the scroll delta, so the cursor follows
            /// the finger directly.
            /// </summary>
            public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                int positionX = Convert.ToInt32(e2.GetX());
                // Touches left of the view can give negative X, which is clamped to 0 here and in
                // the other states.
                if (positionX < 0) positionX = 0;
                FireOnCursorSlide(positionX);
                return true;
            }

            /// <summary>
            /// The state is reset before the release event, so handlers run with the machine
            /// already idle.
            /// </summary>
            public override bool OnSingleTapUp(MotionEvent e)
            {
                GotoStateNone();

                int positionX = Convert.ToInt32(e.GetX());
                if (positionX < 0) positionX = 0;
                FireOnCursorReleased(positionX);
                return true;
            }

            /// <summary>
            /// A tap may produce both this call and OnSingleTapUp. OnActionUp runs first from
            /// OnTouchEvent and moves to StateNone, whose OnSingleTapUp returns false, so the
            /// release is raised once.
            /// </summary>
            public override bool OnActionUp(MotionEvent e)
            {
                GotoStateNone();

                int positionX = Convert.ToInt32(e.GetX());
                if (positionX < 0) positionX = 0;
                FireOnCursorReleased(positionX);
                return true;
            }
        }

        /// <summary>
        /// Idle state: a new touch decides between dragging the cursor and dragging the ruler, and
        /// a pinch can start directly from here.
        /// </summary>
        private class StateNone : StateBase
        {
            public StateNone(StateMachine parent)
                : base(parent)
            {
            }

            /// <summary>
            /// Returns true even when nothing starts (cursor hit while CursorDisabled), which keeps
            /// the detector delivering this gesture's callbacks to StateNone.
            /// </summary>
            public override bool OnDown(MotionEvent e)
            {
                int positionX = Convert.ToInt32(e.GetX());
                if (positionX < 0) positionX = 0;
                if (IsCursorPosition(positionX))
                {
                    // With the cursor disabled, a touch on it starts neither a cursor drag nor a
                    // ruler drag.
                    if (!CursorDisabled)
                    {
                        GotoStateCursorMoving();
                        FireOnCursorSlide(positionX);
                    }
                }
                else
                {
                    // A touch away from the cursor starts a ruler drag. The zero-movement slide
                    // event reports the touch position before any scroll has happened.
                    GotoStateRulerMoving();
                    FireOnRulerSlide(0, positionX);
                }
                return true;
            }

            public override bool OnScaleBegin(ScaleGestureDetector detector)
            {
                GotoStateRulerPinching();
                return true;
            }
        }

        /// <summary>
        /// The ruler is being dragged. Scroll deltas move it; on lift, a drag that never scrolled
        /// counts as a tap that jumps the cursor to the touch point.
        /// </summary>
        private class StateRulerMoving : StateBase
        {
            #region Data members 

            /// <summary>
            /// A fresh state instance is created on each entry, so this flag starts false for every
            /// ruler gesture.
            /// </summary>
            private bool m_scrollingStarted = false;
            
            #endregion

            public StateRulerMoving(StateMachine parent)
                : base(parent)
            {
            }

            public override bool OnScaleBegin(ScaleGestureDetector detector)
            {
                GotoStateRulerPinching();
                return true;
            }

            public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                m_scrollingStarted = true;

                int positionX = Convert.ToInt32(e2.GetX());
                if (positionX < 0) positionX = 0;
                // The fractional delta is rounded to an int, and the StateMachine then flips its
                // sign before it reaches OnRulerSlide.
                FireOnRulerSlide(Convert.ToInt32(distanceX), positionX);
                return true;
            }

            public override bool OnSingleTapUp(MotionEvent e)
            {
                GotoStateNone();

                int positionX = Convert.ToInt32(e.GetX());
                if (positionX < 0) positionX = 0;

                // Without any scroll the touch was a tap. The cursor slide and release are raised
                // at the touch X even though the press began away from the cursor.
                if (m_scrollingStarted)
                {
                    FireOnRulerReleased(positionX);
                }
                else
                {
                    FireOnCursorSlide(positionX);
                    FireOnCursorReleased(positionX);
                }
                return true;
            }

            public override bool OnActionUp(MotionEvent e)
            {
                GotoStateNone();

                int positionX = Convert.ToInt32(e.GetX());
                if (positionX < 0) positionX = 0;
                if (m_scrollingStarted)
                {
                    FireOnRulerReleased(positionX);
                }
                else
                {
                    FireOnCursorSlide(positionX);
                    FireOnCursorReleased(positionX);
                }

                return true;
            }
        }

        /// <summary>
        /// Two-finger zoom: every scale step is reported against a fixed center, and the end of the
        /// pinch returns to StateNone.
        /// </summary>
        private class StateRulerPinching : StateBase
        {
            #region Data members

            /// <summary>
            /// Null until the first OnScale. A new instance is made on each entry, so each pinch
            /// captures its own center.
            /// </summary>
            private int? m_centerXPosition = null;

            #endregion

            public StateRulerPinching(StateMachine parent)
                : base(parent)
            {
            }

            /// <summary>
            /// The release event uses the detector's current focus X, not the stored center, and
            /// goes out through FireOnRulerPinchReleased.
            /// </summary>
            public override void OnScaleEnd(ScaleGestureDetector detector)
            {
                GotoStateNone();
                FireOnRulerPinchReleased(Convert.ToInt32(detector.FocusX), detector.ScaleFactor);
            }

            public override bool OnScale(ScaleGestureDetector detector)
            {
                // The focus captured on the first scale step is kept for the whole pinch, so the
                // zoom stays anchored where the fingers started even if they drift.
                if (!m_centerXPosition.HasValue)
                {
                    m_centerXPosition = Convert.ToInt32(detector.FocusX);
                }
                FireOnRulerPinch(m_centerXPosition.Value, detector.ScaleFactor);
                return true;
            }
        }

        #endregion

        #region Constants

        /// <summary>
        /// Half-width of the band around the cursor that counts as touching it, before conversion
        /// to pixels.
        /// </summary>
        private const int TouchWidthCursorDpi = 10;
        
        #endregion

        #region Internal static data members 

        /// <summary>
        /// Computed once for all instances by the static constructor; IsCursorPosition uses it as
        /// the distance on each side of CursorPosition.
        /// </summary>
        private static readonly int s_touchWidthCursorPixels;

        #endregion

        #region Data members  

        /// <summary>
        /// Shared by both detectors, so scroll and scale callbacks update one state.
        /// </summary>
        StateMachine m_touchStateMachine;

        private GestureDetector m_gestureDetector;
        private ScaleGestureDetector m_scaleGestureDetector;

        #endregion

        #region Events

        /// <summary>
        /// Raised when the cursor has been released.
        /// </summary>
        public event EventHandler<TimelineGestureEventArgs> OnCursorReleased;

        /// <summary>
        /// Raised when the cursor is moving.
        /// </summary>
        public event EventHandler<TimelineGestureEventArgs> OnCursorSlide;

        /// <summary>
        /// Raised when a pinch has been detected.
        /// </summary>
        public event EventHandler<TimelineGestureEventArgs> OnRulerPinch;

        /// <summary>
        /// Raised when the ruler has been released.
        /// </summary>
        public event EventHandler<TimelineGestureEventArgs> OnRulerReleased;

        /// <summary>
        /// Raised when the ruler is moving.
        /// </summary>
        public event EventHandler<TimelineGestureEventArgs> OnRulerSlide;

        #endregion 

        #region Properties 

        /// <summary>
        /// Gets or sets whether the cursor moves should be ignored.
        /// </summary>
        public bool CursorDisabled { get; set; }

        /// <summary>
        /// Gets or sets whether the listener should raise events when there's an interaction with the timeline.
        /// </summary>
        public bool GesturesEnabled { get; set; }

        /// <summary>
        /// Gets or sets the current position of the cursor.
        /// </summary>
        public int CursorPosition { get; set; }

        #endregion

        #region Static constructor 

        /// <summary>
        /// Converts the constant through ScreenUtils.ConvertToPixels once, so the hit band is a
        /// fixed pixel width from then on.
        /// </summary>
        static TimelineGesturesListener()
        {
            s_touchWidthCursorPixels = ScreenUtils.ConvertToPixels(TimelineGesturesListener.TouchWidthCursorDpi);
        }

        #endregion

        #region Constructor 

        /// <summary>
        /// Gestures start enabled and the cursor starts enabled, with no cursor position (-1).
        /// Until the owner sets CursorPosition, every press drags the ruler.
        /// </summary>
        public TimelineGesturesListener(Context context)
        {
            GesturesEnabled = true;
            CursorDisabled = false;
            CursorPosition = -1;

            m_touchStateMachine = new StateMachine(this) { };
            // Long press is disabled so that holding a finger still and then moving it keeps
            // producing scroll callbacks instead of ending in a long press.
            m_gestureDetector = new GestureDetector(context, m_touchStateMachine) {  IsLongpressEnabled = false };
            m_scaleGestureDetector = new ScaleGestureDetector(context, m_touchStateMachine);
        }

        #endregion

        #region Public methods 

        /// <summary>
        /// Returns true if any stage handled the event.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            bool handled = false;

            // Up handling is skipped while several pointers are down, so a finger lifted mid-pinch
            // does not release the cursor or ruler. The check uses HasFlag on the masked action.
            if (e.PointerCount <= 1)
            {
                MotionEventActions actions = e.ActionMasked;
                if ((actions.HasFlag(MotionEventActions.Up)))
                {
                    handled = m_touchStateMachine.OnActionUp(e);
                }
            }

            // The non-short-circuit |= makes sure both detectors see every event, even when an
            // earlier stage already handled it.
            handled |= m_scaleGestureDetector.OnTouchEvent(e);
            handled |= m_gestureDetector.OnTouchEvent(e);
            return handled;
        }

        #endregion

        #region Internal methods 

        /// <summary>
        /// The handler is copied to a local before the null check, so an unsubscribe between check
        /// and call cannot cause a null invocation. Release events are not gated by
        /// GesturesEnabled.
        /// </summary>
        internal void FireOnCursorReleased(int positionX)
        {
            var handler = OnCursorReleased;
            if (handler != null)
            {
                handler(this, new TimelineGestureEventArgs(positionX));
            }
        }

        /// <summary>
        /// While GesturesEnabled is false, slide events are dropped. The state machine still
        /// changes state, so a later release event still arrives.
        /// </summary>
        internal void FireOnCursorSlide(int positionX)
        {
            if (GesturesEnabled)
            {
                var handler = OnCursorSlide;
                if (handler != null)
                {
                    handler(this, new TimelineGestureEventArgs(positionX));
                }
            }
        }

        internal void FireOnRulerPinch(int centerXPosition, double factor)
        {
            if (GesturesEnabled)
            {
                var handler = OnRulerPinch;
                if (handler != null)
                {
                    handler(this, new TimelineGestureEventArgs(centerXPosition, factor));
                }
            }
        }

        /// <summary>
        /// Raises OnRulerReleased with only the focus X; the factor argument is not passed into the
        /// event args.
        /// </summary>
        internal void FireOnRulerPinchReleased(int centerXPosition, double factor)
        {
            var handler = OnRulerReleased;
            if (handler != null)
            {
                handler(this, new TimelineGestureEventArgs(centerXPosition));
            }
        }

        internal void FireOnRulerReleased(int positionX)
        {
            var handler = OnRulerReleased;
            if (handler != null)
            {
                handler(this, new TimelineGestureEventArgs(positionX));
            }
        }

        /// <summary>
        /// The movement arrives here already sign-flipped by the StateMachine.
        /// </summary>
        internal void FireOnRulerSlide(int movementCursor, int positionX)
        {
            if (GesturesEnabled)
            {
                var handler = OnRulerSlide;
                if (handler != null)
                {
                    handler(this, new TimelineGestureEventArgs(movementCursor, positionX));
                }
            }
        }

        /// <summary>
        /// A negative CursorPosition means no cursor, so no touch can hit it.
        /// </summary>
        internal bool IsCursorPosition(int touchX)
        {
            if (CursorPosition < 0)
            {
                return false;
            }
            // Both bounds are strict. With a hypothetical band of 20 px and the cursor at 100,
            // touches at 81 through 119 hit it, while 80 and 120 drag the ruler.
            return ((touchX > (CursorPosition - s_touchWidthCursorPixels)) && (touchX < (CursorPosition + s_touchWidthCursorPixels)));
        }

        #endregion
    }
}
