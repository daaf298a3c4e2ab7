/*
 * Draws a horizontal, zoomable and pannable timeline view with labelled major ticks, minor ticks,
 * a playing cursor and a seeking cursor, and turns touch gestures into seek events. FrameTime
 * feeds it the playing time in camera-local time and moves the visible window to follow that time,
 * without letting the window end after "now". Tick times are rebuilt by CalculateTickIntervals
 * whenever the window changes, and pixel positions are computed lazily in OnDraw. Gestures arrive
 * from TimelineGesturesListener and end up as CursorMotion events carrying UTC times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Lantedor.Mobile.Core;

namespace Lantedor.ScMobile.Android.Core
{
    public class OldTimeline : View
    {
        /// <summary>
        /// Bounds for m_currentTimelineRange during pinch zooming: from 30 seconds up to 3 hours.
        /// </summary>
        private static TimeSpan MAX_TIMELINERANGE = TimeSpan.FromHours(3);
        private static TimeSpan MIN_TIMELINERANGE = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Offset in minutes added to UTC to get camera-local time; FireCursorMotion subtracts it
        /// again.
        /// </summary>
        private int m_cameraUtcOffset;
        private const int DefaultTimelineSpanMinutes = 3;

        private DateTime? m_currentTime;
        /// <summary>
        /// Window length used for paging, zooming and panning; m_endTime - m_startTime is set from
        /// it in every path shown.
        /// </summary>
        private TimeSpan m_currentTimelineRange;
        /// <summary>
        /// Set by OnDraw when the playing cursor falls outside the window; while true, FrameTime
        /// leaves the window where the user put it.
        /// </summary>
        private bool m_cursorOutOfBoundsOnLastDraw;
        private bool m_disposed;
        private Drawable m_drawableCursor;
        private Drawable m_drawableSeekingCursor;
        private DateTime m_endTime;
        private Func<DateTime, string> m_funcTimeMarkerFormatter;
        private TimelineGesturesListener m_gesturesListener;
        private bool m_isEnabled;
        /// <summary>
        /// Time under the finger while the cursor is being dragged; null when no drag is in
        /// progress.
        /// </summary>
        private DateTime? m_lastTouchDownCursorTime;
        private TimeSpan m_majorTickMarkEvery;
        private DateTime[] m_majorTickTimes;
        private int[] m_majorTickXPositions;
        private TimeSpan m_minorTickMarkEvery;
        private DateTime[] m_minorTickTimes;
        private int[] m_minorTickXPositions;
        private Paint m_paintText;
        private Paint m_paintTick;
        /// <summary>
        /// Pending seek target after a drag is released; it is cleared once playback comes within 2
        /// seconds of it.
        /// </summary>
        private DateTime? m_seekTime;
        private DateTime m_startTime;
        private int m_textPadding;
        private Color m_tickMarkColor;

        public override bool Enabled
        {
            get { return m_isEnabled; }
            set
            {
                // Repeated assignments of the same value return early and skip the redraw.
                if (m_isEnabled == value)
                {
                    return;
                }
                m_isEnabled = value;
                m_gesturesListener.GesturesEnabled = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Item1 is the playing time in camera-local time; Item2 is the camera UTC offset in
        /// minutes.
        /// </summary>
        public Tuple<DateTime, int> FrameTime
        {
            set
            {
                m_cameraUtcOffset = value.Item2;
                // Current time expressed in the camera's local time.
                var nowTime = DateTime.UtcNow.AddMinutes(m_cameraUtcOffset);

                // First frame: centre a 3-minute window on the frame time, then shift it back if
                // its end lies after now. For example, frame 10:00:00 and now 10:00:30 give
                // 09:58:30–10:01:30, which shifts to 09:57:30–10:00:30.
                if (!m_currentTime.HasValue)
                {
                    m_currentTimelineRange = TimeSpan.FromMinutes(DefaultTimelineSpanMinutes);
                    m_startTime = value.Item1.AddMinutes(-m_currentTimelineRange.TotalMinutes / 2);
                    m_endTime = m_startTime + m_currentTimelineRange;
                    if (m_endTime > nowTime)
                    {
                        m_endTime = nowTime;
                        m_startTime = m_endTime - m_currentTimelineRange;
                    }
                    m_currentTime = value.Item1;
                    CalculateTickIntervals();
                    Invalidate();
                }
                else if (m_currentTime.Value != value.Item1)
                {
                    m_currentTime = value.Item1;
                    if (m_currentTime.Value < m_startTime)
                    {
                        // Despite the name, this is one full range before the current start; a
                        // frame inside that earlier page turns the window back by exactly one
                        // page.
                        var halfNewStartTime = m_startTime - m_currentTimelineRange;
                        if (m_currentTime.Value >= halfNewStartTime)
                        {
                            if (!m_cursorOutOfBoundsOnLastDraw)
                            {
                                m_endTime = m_startTime;
                                m_startTime = halfNewStartTime;
                                CalculateTickIntervals();
                            }
                        }
                        else
                        {
                            // The frame jumped more than a page back, so the window is re-centred
                            // on it instead of being paged.
                            if (!m_cursorOutOfBoundsOnLastDraw)
                            {
                                m_startTime =
                                    m_currentTime.Value.AddMinutes(-m_currentTimelineRange.TotalMinutes / 2);
                                m_endTime = m_startTime + m_currentTimelineRange;
                                CalculateTickIntervals();
                            }
                        }
                    }
                    else if (m_currentTime.Value > m_endTime)
                    {
                        // One full range after the current end; a frame inside it advances the
                        // window by one page, clamped to now.
                        var halfNewEndTime = m_endTime + m_currentTimelineRange;
                        if (m_currentTime.Value < halfNewEndTime)
                        {
                            if (!m_cursorOutOfBoundsOnLastDraw)
                            {
                                m_startTime = m_endTime;
                                m_endTime = halfNewEndTime;
                                if (m_endTime > nowTime)
                                {
                                    m_endTime = nowTime;
                                    m_startTime = m_endTime - m_currentTimelineRange;
                                }
                                CalculateTickIntervals();
                            }
                        }
                        else
                        {
                            // The frame jumped more than a page forward; re-centre on it, then
                            // clamp so the end does not pass now.
                            if (!m_cursorOutOfBoundsOnLastDraw)
                            {
                                m_startTime =
                                    m_currentTime.Value.AddMinutes(-m_currentTimelineRange.TotalMinutes / 2);
                                m_endTime = m_startTime + m_currentTimelineRange;
                                if (m_endTime > nowTime)
                                {
                                    m_endTime = nowTime;
                                    m_startTime = m_endTime - m_currentTimelineRange;
                                }
                                CalculateTickIntervals();
                            }
                        }
                    }
                    // Runs on every changed frame, even when the window did not move, so the
                    // cursor is redrawn at its new time.
                    Invalidate();
                }
            }
        }

        public event EventHandler<TimelineEventArgs> CursorMotion;

        public OldTimeline(Context context) : base(context)
        {
            Build();
        }

        /// <summary>
        /// JNI handle constructor used by the runtime; it does not call Build.
        /// </summary>
        protected OldTimeline(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public OldTimeline(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Build(attrs);
        }

        public OldTimeline(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Build(attrs);
        }

        protected override void Dispose(bool disposing)
        {
            // OnDraw checks this flag and draws nothing after disposal.
            m_disposed = true;
            base.Dispose(disposing);
        }

        protected override void OnConfigurationChanged(Configuration newConfig)
        {
            // Clearing the positions makes OnDraw recompute them for the width after the
            // configuration change.
            m_majorTickXPositions = null;
            base.OnConfigurationChanged(newConfig);
        }

        protected override void OnDraw(Canvas canvas)
        {
            if (m_disposed)
            {
                return;
            }

            // Label text is one fifth of the canvas height; the timeline rectangle leaves a band
            // of that height, plus padding above and below, at the bottom for labels.
            m_paintText.TextSize = canvas.Height / 5F;
            var rectTimeline = new Rect(canvas.ClipBounds.Left, canvas.ClipBounds.Top, canvas.ClipBounds.Right,
                canvas.ClipBounds.Bottom - Convert.ToInt32(m_paintText.TextSize) - m_textPadding*2);
            canvas.DrawRect(rectTimeline, m_paintTick);


            // Positions are computed lazily here because Width may still be 0 when
            // CalculateTickIntervals runs.
            if (m_majorTickXPositions == null)
            {
                CalculateTickPositions();
            }

            // DRAW THE MAJOR TICKS
            if (m_majorTickXPositions != null)
            {
                // Major ticks rise two thirds of the rectangle height from its bottom; each label
                // is centred under its tick.
                int majorTickHeight = rectTimeline.Height()*2/3;
                for (int ii = 0; ii < m_majorTickXPositions.Length; ii++)
                {
                    canvas.DrawLine(m_majorTickXPositions[ii], rectTimeline.Bottom, m_majorTickXPositions[ii],
                        rectTimeline.Bottom - majorTickHeight, m_paintTick);
                    if (m_funcTimeMarkerFormatter != null)
                    {
                        canvas.DrawText(m_funcTimeMarkerFormatter(m_majorTickTimes[ii]), m_majorTickXPositions[ii],
                            canvas.Height - m_textPadding, m_paintText);
                    }
                }
            }

            // DRAW THE MINOR TICKS
            if (m_minorTickXPositions != null)
            {
                // Minor tick times exclude the major times, so no tick is drawn twice.
                int minorTickHeight = rectTimeline.Height()/4;
                for (int ii = 0; ii < m_minorTickXPositions.Length; ii++)
                {
                    canvas.DrawLine(m_minorTickXPositions[ii], rectTimeline.Bottom, m_minorTickXPositions[ii],
                        rectTimeline.Bottom - minorTickHeight, m_paintTick);
                }
            }

            // DRAW THE PLAYING CURSOR       
            if (m_currentTime.HasValue)
            {
                int curX = GetRelativeXPosFor(m_currentTime.Value);
                // The listener gets the cursor x even when it is -1, meaning outside the window.
                m_gesturesListener.CursorPosition = curX;
                // GetRelativeXPosFor returns -1 outside the window; x of exactly 0, meaning the
                // window start, also counts as out of bounds here.
                if (curX > 0)
                {
                    m_cursorOutOfBoundsOnLastDraw = false;
                    // The cursor is scaled to the rectangle height and keeps the drawable's aspect
                    // ratio: an intrinsic 20×60 drawable in a 90-pixel rectangle gets width 30 and
                    // starts 15 pixels left of curX.
                    int cursorWidth =
                        Convert.ToInt32(Convert.ToDouble(m_drawableCursor.IntrinsicWidth)/
                                        Convert.ToDouble(m_drawableCursor.IntrinsicHeight)*rectTimeline.Height());
                    int cursorLeft = curX - cursorWidth/2;
                    m_drawableCursor.SetBounds(cursorLeft, rectTimeline.Top, cursorLeft + cursorWidth,
                        rectTimeline.Bottom);
                    m_drawableCursor.Draw(canvas);
                }
                else
                {
                    m_cursorOutOfBoundsOnLastDraw = true;
                }
            }

            // IF IS SEEKING AND CURSOR IS ON THE SAME SPOT AS THE SEEK POINT, TURN OFF SEEKING
            if (m_currentTime.HasValue && m_seekTime.HasValue)
            {
                var secondsBetweenCursorAndSeekPoint = Math.Abs((m_currentTime.Value - m_seekTime.Value).TotalSeconds);
                // Playback has reached the seek target, so the seek marker is dropped and cursor
                // dragging is allowed again.
                if (secondsBetweenCursorAndSeekPoint < 2)
                {
                    m_seekTime = null;
                    m_gesturesListener.CursorDisabled = false;
                }
            }

            // DRAW THE SEEKING CURSOR
            DateTime? seekTime = m_lastTouchDownCursorTime;
            // A pending seek target takes precedence over the live drag position.
            if (m_seekTime != null)
            {
                seekTime = m_seekTime;
            }

            if (seekTime != null)
            {
                var cursorWidth =
                    Convert.ToInt32(Convert.ToDouble(m_drawableSeekingCursor.IntrinsicWidth)/
                                    Convert.ToDouble(m_drawableSeekingCursor.IntrinsicHeight)*rectTimeline.Height());
                var x = GetRelativeXPosFor(seekTime.Value);
                var cursorLeft = x - cursorWidth/2;
                m_drawableSeekingCursor.SetBounds(cursorLeft, rectTimeline.Top, cursorLeft + cursorWidth,
                    rectTimeline.Bottom);
                m_drawableSeekingCursor.Draw(canvas);
            }

            if (!m_isEnabled)
            {
                // The canvas state is saved, so the original clip is restored after the grey
                // overlay.
                canvas.Save();
                canvas.ClipRect(rectTimeline);
                // Semi-transparent grey over the timeline rectangle only, so the label band stays
                // uncovered.
                canvas.DrawARGB(200, 0x88, 0x88, 0x88);
                canvas.Restore();
            }
        }

        private void OnCursorReleased(object sender, TimelineGestureEventArgs e)
        {
            // A release only seeks when a drag actually produced a time and the view is enabled.
            // The released time becomes the pending seek, and the cursor stays disabled in the
            // listener until OnDraw sees playback arrive or ClearSeekCursor runs.
            if (m_lastTouchDownCursorTime.HasValue && m_isEnabled)
            {
                FireCursorMotion(TimelineEventArgs.TimelineAction.CursorReleased,
                   m_lastTouchDownCursorTime.Value);
                m_seekTime = m_lastTouchDownCursorTime;
                m_gesturesListener.CursorDisabled = true;
            }
            // Any release lets FrameTime move the window to the playing time again.
            m_cursorOutOfBoundsOnLastDraw = false;
            m_lastTouchDownCursorTime = null;
            Invalidate();
        }

        private void OnCursorSlide(object sender, TimelineGestureEventArgs e)
        {
            // A new drag cancels any pending seek.
            m_seekTime = null;
            m_gesturesListener.CursorDisabled = false;
            // GetPosFor clamps the touch to the window, so dragging past either edge reports the
            // window start or end.
            m_lastTouchDownCursorTime = GetPosFor(e.LastTouchPosition);
            FireCursorMotion(TimelineEventArgs.TimelineAction.CursorMoving, m_lastTouchDownCursorTime.Value);
            Invalidate();
        }

        private void OnRulerPinch(object sender, TimelineGestureEventArgs e)
        {
            // Zooming out (factor below 1) is ignored at the maximum range, and zooming in (factor
            // above 1) is ignored at the minimum range.
            if (e.PinchFactor < 1 && m_currentTimelineRange >= MAX_TIMELINERANGE)
            {
                return;
            }
            if (e.PinchFactor > 1 && m_currentTimelineRange <= MIN_TIMELINERANGE)
            {
                return;
            }
            m_lastTouchDownCursorTime = null;
            // The zoom keeps the window centre fixed: a 3-minute range pinched by 2 becomes 90
            // seconds, with the start 45 seconds before the old centre.
            var center = m_startTime + TimeSpan.FromMilliseconds(m_currentTimelineRange.TotalMilliseconds/2);
            m_currentTimelineRange = TimeSpan.FromMilliseconds(m_currentTimelineRange.TotalMilliseconds/e.PinchFactor);
            if (m_currentTimelineRange > MAX_TIMELINERANGE)
            {
                m_currentTimelineRange = MAX_TIMELINERANGE;
            }
            if (m_currentTimelineRange < MIN_TIMELINERANGE)
            {
                m_currentTimelineRange = MIN_TIMELINERANGE;
            }
            m_startTime = center - TimeSpan.FromMilliseconds(m_currentTimelineRange.TotalMilliseconds/2);
            m_endTime = m_startTime + m_currentTimelineRange;
            // The end is only clamped to now once a frame time has arrived, because
            // m_cameraUtcOffset is set by FrameTime.
            if (m_currentTime != null)
            {
                var nowTime = DateTime.UtcNow.AddMinutes(m_cameraUtcOffset);
                if (m_endTime > nowTime)
                {
                    m_endTime = nowTime;
                    m_startTime = m_endTime - m_currentTimelineRange;
                }
            }
            CalculateTickIntervals();
            Invalidate();
        }

        private void OnRulerReleased(object sender, TimelineGestureEventArgs e)
        {
        }

        private void OnRulerSlide(object sender, TimelineGestureEventArgs e)
        {
            // GetSpanFor returns an absolute span. Dragging right, which is a positive change,
            // moves the window earlier; dragging left moves it later.
            var timeChange = GetSpanFor(e.MovementChange);
            if (e.MovementChange > 0)
            {
                m_startTime = m_startTime - timeChange;
            }
            else
            {
                m_startTime = m_startTime + timeChange;
            }
            m_endTime = m_startTime + m_currentTimelineRange;
            if (m_currentTime != null)
            {
                var nowTime = DateTime.UtcNow.AddMinutes(m_cameraUtcOffset);
                if (m_endTime > nowTime)
                {
                    m_endTime = nowTime;
                    m_startTime = m_endTime - m_currentTimelineRange;
                }
            }
            CalculateTickIntervals();
            // Both position arrays are cleared, so OnDraw recomputes them for the moved window.
            m_majorTickXPositions = null;
            m_minorTickXPositions = null;
            Invalidate();
        }

        /// <summary>
        /// Lets the owner cancel a pending seek marker, for example when a seek will not complete.
        /// </summary>
        public void ClearSeekCursor()
        {
            m_seekTime = null;
            m_gesturesListener.CursorDisabled = false;
            Invalidate();
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            return m_gesturesListener.OnTouchEvent(e);
        }

        /// <summary>
        /// Lets the owner make the next changed FrameTime bring the window back to the playing
        /// cursor after the user has panned away.
        /// </summary>
        public void RepositionCursor()
        {
            m_cursorOutOfBoundsOnLastDraw = false;
        }

        /// <summary>
        /// Wires the gesture handlers and builds the paints and drawables that OnDraw uses; every
        /// constructor except the JNI one calls it.
        /// </summary>
        private void Build(IAttributeSet attrs = null)
        {
            m_gesturesListener = new TimelineGesturesListener(Context);
            m_gesturesListener.OnCursorReleased += OnCursorReleased;
            m_gesturesListener.OnCursorSlide += OnCursorSlide;
            m_gesturesListener.OnRulerReleased += OnRulerReleased;
            m_gesturesListener.OnRulerSlide += OnRulerSlide;
            m_gesturesListener.OnRulerPinch += OnRulerPinch;

            m_tickMarkColor = Context.Resources.GetColor(Resource.Color.lantedor_mobile_bluegreen_100Percent);
            m_paintTick = new Paint(PaintFlags.AntiAlias)
            {
                Color = m_tickMarkColor,
                StrokeWidth = ScreenUtils.ConvertToPixels(2)
            };
            m_paintTick.SetStyle(Paint.Style.Stroke);

            m_paintText = new Paint(PaintFlags.AntiAlias)
            {
                Color = m_tickMarkColor,
                TextAlign = Paint.Align.Center
            };
            m_textPadding = ScreenUtils.ConvertToPixels(2);

            m_drawableCursor = Context.Resources.GetDrawable(Resource.Drawable.timeline_cursor);
            m_drawableSeekingCursor = Context.Resources.GetDrawable(Resource.Drawable.timeline_seekingcursor);
        }

        private IEnumerable<DateTime> BuildTickTimes(TimeSpan everySpan)
        {
            // Without a frame time there are no ticks.
            if (m_currentTime == null)
            {
                return new DateTime[] {};
            }

            // Ticks are aligned to multiples of the interval counted from midnight of the start
            // day. For example, start 09:57:30 with 1-minute ticks gives 35,850,000 ms since
            // midnight, 597.5 spans, so the first tick is 598 minutes, which is 09:58:00.
            var dayZero = new DateTime(m_startTime.Year, m_startTime.Month, m_startTime.Day, 0, 0, 0,
                m_currentTime.Value.Kind);
            var sinceDayZeroMilliseconds = (m_startTime - dayZero).TotalMilliseconds;
            var tickSpanMilliseconds = everySpan.TotalMilliseconds;
            var numberOfTickSpansSinceDayZero = Math.Floor(sinceDayZeroMilliseconds/tickSpanMilliseconds);
            // Remainders under 1 ms are floored to 0, so the window start itself is treated as the
            // first tick.
            var moduloMilliseconds = Math.Floor(sinceDayZeroMilliseconds%tickSpanMilliseconds);
            var ticks = new List<DateTime>();
            var tickTime = moduloMilliseconds > 0
                ? dayZero.AddMilliseconds((numberOfTickSpansSinceDayZero + 1)*tickSpanMilliseconds)
                : m_startTime;
            // Ticks run from the first aligned time up to and including m_endTime.
            while (tickTime >= m_startTime && tickTime <= m_endTime)
            {
                ticks.Add(tickTime);
                tickTime = tickTime + everySpan;
            }
            return ticks;
        }

        private void CalculateTickIntervals()
        {
            // Clearing the major positions forces OnDraw to recompute positions for the new tick
            // times.
            m_majorTickTimes = null;
            m_majorTickXPositions = null;
            if (m_currentTime == null)
            {
                return;
            }

            // Intervals and label format are chosen by the visible length; the default 3-minute
            // window falls into the 2:30–4:59 band, which gives 1-minute major ticks, 15-second
            // minor ticks and short-time labels.
            var visibleRange = m_endTime - m_startTime;
            if (visibleRange.TotalMinutes < 1) // UNDER 1 MINUTE
            {
                m_majorTickMarkEvery = TimeSpan.FromSeconds(10);
                m_minorTickMarkEvery = TimeSpan.FromSeconds(2);
                m_funcTimeMarkerFormatter = DateTimeFormat.ToLongTime;
            }
            else if (visibleRange.TotalMinutes >= 1 && visibleRange.TotalMinutes < 2.5) // 1:00 TO 2:29
            {
                m_majorTickMarkEvery = TimeSpan.FromSeconds(30);
                m_minorTickMarkEvery = TimeSpan.FromSeconds(5);
                m_funcTimeMarkerFormatter = DateTimeFormat.ToLongTime;
            }
            else if (visibleRange.TotalMinutes >= 2.5 && visibleRange.TotalMinutes < 5) // 2:30 TO 4:59
            {
                m_majorTickMarkEvery = TimeSpan.FromMinutes(1);
                m_minorTickMarkEvery = TimeSpan.FromSeconds(15);
                m_funcTimeMarkerFormatter = DateTimeFormat.ToShortTime;
            }
            else if (visibleRange.TotalMinutes >= 5 && visibleRange.TotalMinutes < 15) // 5 TO 14
            {
                m_majorTickMarkEvery = TimeSpan.FromMinutes(2);
                m_minorTickMarkEvery = TimeSpan.FromSeconds(30);
                m_funcTimeMarkerFormatter = DateTimeFormat.ToShortTime;
            }
            else if (visibleRange.TotalMinutes >= 15 && visibleRange.TotalMinutes < 30) // 15TO 29
            {
                m_majorTickMarkEvery = TimeSpan.FromMinutes(5);
                m_minorTickMarkEvery = TimeSpan.FromMinutes(1);
                m_funcTimeMarkerFormatter = DateTimeFormat.ToShortTime;
            }
            else if (visibleRange.TotalMinutes >= 30 && visibleRange.TotalHours < 1) // 30 TO 59
            {
                m_majorTickMarkEvery = TimeSpan.FromMinutes(10);
                m_minorTickMarkEvery = TimeSpan.FromMinutes(2);
                m_funcTimeMarkerFormatter = DateTimeFormat.ToShortTime;
            }
            else // 1 HOUR AND ABOVE
            {
                m_majorTickMarkEvery = TimeSpan.FromMinutes(30);
                m_minorTickMarkEvery = TimeSpan.FromMinutes(5);
                m_funcTimeMarkerFormatter = DateTimeFormat.ToShortTime;
            }
            m_majorTickTimes = BuildTickTimes(m_majorTickMarkEvery).ToArray();
            // Minor times that fall on major times are removed, so only the major tick is drawn
            // there.
            m_minorTickTimes = BuildTickTimes(m_minorTickMarkEvery).Except(m_majorTickTimes).ToArray();
        }

        private void CalculateTickPositions()
        {
            // Before layout the width is 0, so nothing is computed and the arrays stay null for
            // OnDraw to try again.
            if (Width <= 0)
            {
                return;
            }

            if (m_majorTickTimes != null)
            {
                m_majorTickXPositions = new int[m_majorTickTimes.Length];
                for (int ii = 0; ii < m_majorTickTimes.Length; ii++)
                {
                    m_majorTickXPositions[ii] = GetRelativeXPosFor(m_majorTickTimes[ii]);
                }
            }

            if (m_minorTickTimes != null)
            {
                m_minorTickXPositions = new int[m_minorTickTimes.Length];
                for (int ii = 0; ii < m_minorTickTimes.Length; ii++)
                {
                    m_minorTickXPositions[ii] = GetRelativeXPosFor(m_minorTickTimes[ii]);
                }
            }
        }

        private void FireCursorMotion(TimelineEventArgs.TimelineAction action, DateTime position = new DateTime())
        {
            // Nothing fires until the first frame time has set the camera offset.
            if (m_currentTime.HasValue)
            {
                // Create the processed time (UTC) if a non void value was passed.

                var procTime = new DateTime();
                // The default DateTime marks "no position" and is sent unchanged; any other value
                // is converted back to UTC, so with offset 120, 14:00 camera time becomes 12:00
                // UTC.
                if (position != new DateTime())
                {
                    // remove the offset to obtain UTC time since position is in camera time.
                    procTime = position.AddMinutes(-m_cameraUtcOffset);
                }

                // Fire the event with the new time! 

                var handler = CursorMotion;
                if (handler != null)
                {
                    handler(this, new TimelineEventArgs(action, procTime));
                }
            }
        }

        private DateTime GetPosFor(int posX)
        {
            // The touch x is made relative by subtracting the view's Left, then clamped to the
            // window ends before the linear mapping.
            var relativeX = posX - Left;
            if (relativeX <= 0)
            {
                return m_startTime;
            }
            if (relativeX >= Width)
            {
                return m_endTime;
            }
            var totalTimeSpanMilliseconds = (m_endTime - m_startTime).TotalMilliseconds;
            var scaledMilliseconds = relativeX*totalTimeSpanMilliseconds/Width;
            return m_startTime.AddMilliseconds(scaledMilliseconds);
        }

        private int GetRelativeXPosFor(DateTime dateTime)
        {
            // -1 marks a time outside the window; callers test for x > 0.
            if (dateTime < m_startTime)
            {
                return -1;
            }
            if (dateTime > m_endTime)
            {
                return -1;
            }
            // Linear mapping: window 09:57:30–10:00:30 at width 900 puts 09:59:00 at 90,000 × 900
            // / 180,000 = 450.
            var totalTimeSpanMilliseconds = (m_endTime - m_startTime).TotalMilliseconds;
            return
                Convert.ToInt32((dateTime - m_startTime).TotalMilliseconds*Width/
                                totalTimeSpanMilliseconds);
        }

        private TimeSpan GetSpanFor(int deltaX)
        {
            deltaX = Math.Abs(deltaX);
            // Milliseconds per pixel come from the range: 180,000 ms over 900 pixels is 200 ms per
            // pixel, so a 45-pixel drag shifts the window 9 seconds.
            var msPerPixel = m_currentTimelineRange.TotalMilliseconds/Width;
            return TimeSpan.FromMilliseconds(deltaX*msPerPixel);
        }
    }
}
