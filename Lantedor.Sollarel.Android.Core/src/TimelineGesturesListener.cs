/*
 * Turns raw timeline touches into cursor and ruler events. OnTouchEvent passes each MotionEvent to
 * an Android GestureDetector and a ScaleGestureDetector, and both report to one StateMachine. The
 * machine forwards each callback to its current state object, which chooses the event to raise and
 * the next state. A touch down near CursorPosition starts a cursor drag, a touch elsewhere starts
 * a ruler drag, and a scale begin starts a pinch. A lift or tap ends a drag, and a scale end ends
 * a pinch, each returning to the idle state. The states and fire methods read CursorDisabled,
 * GesturesEnabled and CursorPosition on every event.
 */
using Android.Content;
using Android.Views;
using System;

namespace Lantedor.Sollarel.Android.Core
{
    public class TimelineGesturesListener
    {
        /// <summary>
        /// Base for every state. Each callback ignores the event and returns false, so a state
        /// overrides only the gestures it reacts to. The protected helpers pass calls to the
        /// StateMachine, which passes them on to the outer listener.
        /// </summary>
        class StateBase
        {
            private StateMachine m_parent;

            /// <summary>
            /// Read through the machine from the listener on each access, so a change to the flag
            /// affects the very next touch.
            /// </summary>
            protected bool CursorDisabled
            {
                get { return m_parent.CursorDisabled; }
            }

            protected StateBase(StateMachine parent)
            {
                m_parent = parent;
            }

            public virtual void OnScaleEnd(ScaleGestureDetector detector) { }
            public virtual void Enter() { }
            public virtual void Leave() { }
            public virtual bool OnDown(MotionEvent e) { return false; }
            public virtual bool OnScale(ScaleGestureDetector detector) { return false; }
            public virtual bool OnScaleBegin(ScaleGestureDetector detector) { return false; }
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) { return false; }
            public virtual bool OnSingleTapUp(MotionEvent e) { return false; }
            public virtual bool OnActionUp(MotionEvent e) { return false; }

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
        /// Active while a finger drags the cursor. Scroll moves are reported as cursor slides at
        /// the finger's x, and the end of the touch releases the cursor at that x.
        /// </summary>
        class StateCursorMoving : StateBase
        {
            public StateCursorMoving(StateMachine parent)
                : base(parent) { }

            /// <summary>
            /// A second finger starting a scale turns the cursor drag into a ruler pinch, and no
            /// cursor release is raised for the drag.
            /// </summary>
            public override bool OnScaleBegin(ScaleGestureDetector detector)
            {
                GotoStateRulerPinching();
                return true;
            }

            public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                // The float x is rounded to int and then clamped at 0, because a finger dragged
                // past the left edge reports a negative x. For example, -3.4 becomes -3 and then
                // 0. There is no upper clamp.
                int x = Convert.ToInt32(e2.GetX());
                if (x < 0)
                {
                    x = 0;
                }

                FireOnCursorSlide(x);
                return true;
            }

            /// <summary>
            /// The state changes to idle before the release is raised. A lift usually reaches
            /// OnActionUp first, so by the time the detector reports a tap up the machine is
            /// already in StateNone.
            /// </summary>
            public override bool OnSingleTapUp(MotionEvent e)
            {
                GotoStateNone();

                int x = Convert.ToInt32(e.GetX());
                if (x < 0)
                {
                    x = 0;
                }

                FireOnCursorReleased(x);
                return true;
            }

            /// <summary>
            /// Called directly by the listener's OnTouchEvent before either detector sees the up
            /// event. Because the state returns to idle here, StateNone then ignores the tap-up
            /// callback for the same lift, and the cursor release is raised once.
            /// </summary>
            public override bool OnActionUp(MotionEvent e)
            {
                GotoStateNone();

                int x = Convert.ToInt32(e.GetX());
                if (x < 0)
                {
                    x = 0;
                }

                FireOnCursorReleased(x);
                return true;
            }
        }

        /// <summary>
        /// The single listener object registered with both detectors. It derives from
        /// Java.Lang.Object so it can implement the Java listener interfaces. Each callback is
        /// delegated to m_state, and the Fire and Goto helpers let the states reach the outer
        /// listener without holding a reference to it.
        /// </summary>
        class StateMachine : Java.Lang.Object, GestureDetector.IOnGestureListener, ScaleGestureDetector.IOnScaleGestureListener
        {
            private TimelineGesturesListener m_parent;
            /// <summary>
            /// Never null: it starts as StateNone and is replaced only in GotoState.
            /// </summary>
            private StateBase m_state;

            internal bool CursorDisabled
            {
                get { return m_parent.CursorDisabled; }
            }


            public StateMachine(TimelineGesturesListener parent)
            {
                m_parent = parent;
                m_state = new StateNone(this);

                LogDebug("Enter state {0}", m_state.GetType().Name);
                m_state.Enter();
            }

            /// <summary>
            /// Long press is switched off on the GestureDetector in the listener's constructor, and
            /// this callback does nothing.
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

            public bool OnDown(MotionEvent e)
            {
                LogDebug("{0} -> OnDown", m_state.GetType().Name);
                return m_state.OnDown(e);
            }

            /// <summary>
            /// Flings are not passed to any state. The finger lift that ends a fling still reaches
            /// OnActionUp through the listener.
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

            /// <summary>
            /// This method is not part of either Android listener interface. The outer OnTouchEvent
            /// calls it for up events that have at most one pointer.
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
            /// The sign is flipped here. The detector's distanceX is the previous x minus the
            /// current x, so negating it gives the finger's own movement. For example, a drag of 12
            /// px to the right arrives as -12 and is raised as +12.
            /// </summary>
            internal void FireOnRulerSlide(int movementCursor, int positionX)
            {
                m_parent.FireOnRulerSlide(0 - movementCursor, positionX);
            }

            /// <summary>
            /// A new state instance is built on every call, and GotoState throws it away if the
            /// machine is already in a state of that type.
            /// </summary>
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

            /// <summary>
            /// Empty, so none of the debug calls in the machine produce any output.
            /// </summary>
            private void LogDebug(string format, params object[] args)
            {
            }

            /// <summary>
            /// When the type changes, m_state already points to the new state before Leave runs on
            /// the old one, and Enter runs last. No state here overrides Enter or Leave. A
            /// same-type request keeps per-state fields such as the pinch centre and the scrolling
            /// flag.
            /// </summary>
            private void GotoState(StateBase newState)
            {
                // Only change state if it's different. If it's the same, keep current internal state.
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
        }

        /// <summary>
        /// The idle state between gestures. The first down or scale begin decides between a cursor
        /// drag, a ruler drag and a pinch.
        /// </summary>
        class StateNone : StateBase
        {
            public StateNone(StateMachine parent)
                : base(parent) { }

            public override bool OnDown(MotionEvent e)
            {
                int x = Convert.ToInt32(e.GetX());
                if (x < 0)
                {
                    x = 0;
                }

                // A down inside the cursor's touch band starts a cursor drag and a first slide at
                // x. If the cursor is disabled, the touch is consumed but the state stays idle and
                // no event is raised. Any other down starts a ruler drag and reports a
                // zero-movement ruler slide at x.
                if (IsCursorPosition(x))
                {
                    if (!CursorDisabled)
                    {
                        GotoStateCursorMoving();
                        FireOnCursorSlide(x);
                    }
                }
                else
                {
                    GotoStateRulerMoving();
                    FireOnRulerSlide(0, x);
                }

                // Returning true for every down makes OnTouchEvent report the down as used, which
                // an Android view needs in order to keep receiving the rest of the touch.
                return true;
            }

            public override bool OnScaleBegin(ScaleGestureDetector detector)
            {
                GotoStateRulerPinching();
                return true;
            }
        }

        /// <summary>
        /// Active while a finger drags the ruler. If the finger lifts before any scroll, the touch
        /// is treated as a tap that places the cursor.
        /// </summary>
        class StateRulerMoving : StateBase
        {
            /// <summary>
            /// Set by the first scroll and never cleared. A new instance is created on each entry
            /// from another state, so the flag starts false for every drag.
            /// </summary>
            private Boolean m_scrollingStarted;

            public StateRulerMoving(StateMachine parent)
                : base(parent) { }

            public override bool OnScaleBegin(ScaleGestureDetector detector)
            {
                GotoStateRulerPinching();
                return true;
            }

            public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                m_scrollingStarted = true;

                int x = Convert.ToInt32(e2.GetX()); 
                if (x < 0)
                {
                    x = 0;
                }

                // distanceX is rounded to int on each callback, so small moves are lost. For
                // example, 0.4 px becomes 0 and 0.6 px becomes 1.
                FireOnRulerSlide(Convert.ToInt32(distanceX), x);
                return true;
            }

            public override bool OnSingleTapUp(MotionEvent e)
            {
                GotoStateNone();

                int x = Convert.ToInt32(e.GetX());
                if (x < 0)
                {
                    x = 0;
                }

                // A tap with no scroll becomes a cursor placement: a slide and then a release at
                // the tap x, the same pair a short cursor drag produces. When GesturesEnabled is
                // false the slide is suppressed but the release is still raised.
                if (m_scrollingStarted == true)
                {
                    FireOnRulerReleased(x);
                }
                else
                {
                    FireOnCursorSlide(x);
                    FireOnCursorReleased(x);
                }

                return true;
            }

            /// <summary>
            /// Runs for the same lift before OnSingleTapUp. It returns to idle here, so StateNone
            /// ignores the later tap-up callback and the release or placement is raised once.
            /// </summary>
            public override bool OnActionUp(MotionEvent e)
            {
                GotoStateNone();

                int x = Convert.ToInt32(e.GetX());
                if (x < 0)
                {
                    x = 0;
                }

                if (m_scrollingStarted == true)
                {
                    FireOnRulerReleased(x);
                }
                else
                {
                    FireOnCursorSlide(x);
                    FireOnCursorReleased(x);
                }

                return true;
            }
        }

        /// <summary>
        /// Active during a two-finger scale. It reports each scale step and a final release, and it
        /// ignores scroll, tap and up callbacks until the scale ends.
        /// </summary>
        class StateRulerPinching : StateBase
        {
            /// <summary>
            /// Empty until the first OnScale of the pinch. From then on it holds the focus x from
            /// that first step, so every step is anchored at the same centre even if the fingers
            /// drift.
            /// </summary>
            private int? m_centerXPosition = new int?();

            public StateRulerPinching(StateMachine parent)
                : base(parent) { }

            public override void OnScaleEnd(ScaleGestureDetector detector)
            {
                GotoStateNone();
                // The release uses the detector's current focus x, not the stored centre, and its
                // factor is the last step's ScaleFactor.
                FireOnRulerPinchReleased(Convert.ToInt32(detector.FocusX), detector.ScaleFactor);
            }

            public override bool OnScale(ScaleGestureDetector detector)
            {
                if (m_centerXPosition.HasValue == false)
                {
                    m_centerXPosition = Convert.ToInt32(detector.FocusX);
                }

                // Each ScaleFactor is relative to the previous scale event, not to the start of
                // the pinch. For example, two steps of 1.1 mean about 1.21 overall.
                FireOnRulerPinch(m_centerXPosition.Value, detector.ScaleFactor);
                return true;
            }
        }


        /// <summary>
        /// Half-width in pixels of the touch band around the cursor. The static constructor
        /// converts it once from TouchWidthCursorDpi, and every instance shares it.
        /// </summary>
        private static readonly int s_touchWidthCursorPixels;
        private const int TouchWidthCursorDpi = 10;

        /// <summary>
        /// This machine is the listener for both detectors, so gesture callbacks and scale
        /// callbacks share one current state.
        /// </summary>
        private StateMachine m_touchStateMachine;
        private GestureDetector m_gestureDetector;
        private ScaleGestureDetector m_scaleGestureDetector;

        /// <summary>
        /// Event raised when the cursor position is released 
        /// </summary>
        public event EventHandler<TimelineGestureEventArgs> OnCursorReleased;

        /// <summary>
        /// Event raised when the cursor is sliding
        /// </summary>
        public event EventHandler<TimelineGestureEventArgs> OnCursorSlide;

        /// <summary>
        /// Event raised when the ruler is pinching
        /// </summary>
        public event EventHandler<TimelineGestureEventArgs> OnRulerPinch;

        /// <summary>
        /// Event raised when the ruler is released
        /// </summary>
        public event EventHandler<TimelineGestureEventArgs> OnRulerReleased;

        /// <summary>
        /// Event raised when the ruler is sliding
        /// </summary>
        public event EventHandler<TimelineGestureEventArgs> OnRulerSlide;


        /// <summary>
        /// Gets / sets a flag indicating whether the cursor can be moved or not.
        /// </summary>
        public Boolean CursorDisabled { get; set; }

        /// <summary>
        /// Gets / sets a flag indicating whether the ruler can be scrolled or not.
        /// </summary>
        public Boolean GesturesEnabled { get; set; }

        /// <summary>
        /// Gets / sets the cursor position on the ruler.
        /// </summary>
        public int CursorPosition { get; set; }


        static TimelineGesturesListener()
        {
            s_touchWidthCursorPixels = ScreenUtils.ConvertToPixels(TouchWidthCursorDpi);
        }

        public TimelineGesturesListener(Context context)
        {
            GesturesEnabled = true;
            CursorDisabled = false;
            // -1 means no cursor position is known yet, and IsCursorPosition then treats every
            // touch as a ruler touch.
            CursorPosition = -1;
            m_touchStateMachine = new StateMachine(this);
            // With long press off, a finger held still does not become a long press, which would
            // keep the detector from reporting a tap up for that touch.
            m_gestureDetector = new GestureDetector(context, m_touchStateMachine) { IsLongpressEnabled = false };
            m_scaleGestureDetector = new ScaleGestureDetector(context, m_touchStateMachine);
        }
   
        /// <summary>
        /// Processes a touch event to update the state and raise the appropriate events.
        /// Returns true if the event has been used.
        /// </summary>
        public Boolean OnTouchEvent(MotionEvent e)
        {
            bool processed = false;

            // Only events with a single pointer are checked, so a finger that lifts while another
            // stays down does not end the gesture here.
            if (e.PointerCount <= 1)
            {
                MotionEventActions action = e.ActionMasked;
                // HasFlag tests bit 1 of the masked action. Up (1) and Cancel (3) both match,
                // while Down (0) and Move (2) do not, so a cancelled single touch ends like a
                // lift.
                if (action.HasFlag(MotionEventActions.Up))
                {
                    processed = m_touchStateMachine.OnActionUp(e);
                }
            }

            // Both detectors always see the event, and |= combines their results without
            // short-circuiting. The gesture detector therefore still runs when the scale detector
            // has already used the event.
            processed |= m_scaleGestureDetector.OnTouchEvent(e);
            processed |= m_gestureDetector.OnTouchEvent(e);

            return processed;
        }

        /// <summary>
        /// Releases are raised even when GesturesEnabled is false, while slides and pinch steps are
        /// suppressed, so a gesture already under way still gets its end event.
        /// </summary>
        internal void FireOnCursorReleased(int positionX)
        {
            if (OnCursorReleased != null)
            {
                OnCursorReleased(this, new TimelineGestureEventArgs(positionX));
            }
        }

        internal void FireOnCursorSlide(int positionX)
        {
            if (GesturesEnabled)
            {
                if (OnCursorSlide != null)
                {
                    OnCursorSlide(this, new TimelineGestureEventArgs(positionX));
                }
            }
        }

        internal void FireOnRulerPinch(int centerXPosition, double factor)
        {
            if (GesturesEnabled)
            {
                if (OnRulerPinch != null)
                {
                    OnRulerPinch(this, new TimelineGestureEventArgs(centerXPosition, factor));
                }
            }
        }

        /// <summary>
        /// Raised through OnRulerReleased with only the centre x. The factor is not stored in the
        /// event arguments, whose PinchFactor stays 1.
        /// </summary>
        internal void FireOnRulerPinchReleased(int centerXPosition, double factor)
        {
            if (OnRulerReleased != null)
            {
                OnRulerReleased(this, new TimelineGestureEventArgs(centerXPosition));
            }
        }        

        internal void FireOnRulerReleased(int positionX)
        {
            if (OnRulerReleased != null)
            {
                OnRulerReleased(this, new TimelineGestureEventArgs(positionX));
            }
        }

        /// <summary>
        /// movementCursor has already been negated by the machine, so a positive value means the
        /// finger moved right.
        /// </summary>
        internal void FireOnRulerSlide(int movementCursor, int positionX)
        {
            if (GesturesEnabled)
            {
                if (OnRulerSlide != null)
                {
                    OnRulerSlide(this, new TimelineGestureEventArgs(movementCursor, positionX));
                }
            }
        }

        internal bool IsCursorPosition(int touchX)
        {
            if (CursorPosition < 0) // If the cursor isn't set yet, no touch is considered to be on the cursor
            {
                return false;
            }

            // Both bounds are exclusive. With CursorPosition 100 and a half-width of 30, touches
            // at 71 to 129 hit the cursor, but 70 and 130 do not.
            return touchX > CursorPosition - s_touchWidthCursorPixels && 
                touchX < CursorPosition + s_touchWidthCursorPixels;
        }
    }
}
