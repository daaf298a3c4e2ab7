/*
 * Draws a horizontal time ruler for video playback: a UTC window from m_startTimeUtc to
 * m_endTimeUtc is mapped across the view's width, showing recording blocks, motion levels,
 * bookmarks, hatched ranges without data, a shaded future period, tick marks with local-time
 * labels, a playback cursor and a seeking cursor. The host feeds frame times through FrameTimeUtc
 * and query results through TimelineQueryState. It receives data requests through the handler
 * given to RegisterTimelineDataQueryHandler and cursor events through CursorMotion. Gesture
 * callbacks pan, zoom and seek by moving the window. Every window change replaces the pixel cache
 * and starts an asynchronous tick rebuild, whose result is stored on the UI thread before a
 * redraw. Initialize must supply the time zone helper before frames arrive, because tick building
 * needs it for UTC-to-local conversions, which are cached in an immutable dictionary filled in the
 * background.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// State is changed by property setters and gesture callbacks, while tick markers and time
    /// conversions are produced by tasks and handed back through RunOnUiThread before the view is
    /// invalidated.
    /// </summary>
    public class Timeline : View
    {
        /// <summary>
        /// Window length used when the first frame time arrives; half of it is placed on each side
        /// of that frame.
        /// </summary>
        private const int DefaultTimelineSpanMinutes = 3;
        /// <summary>
        /// Upper and lower limits on the visible range enforced by OnRulerPinch, assigned in the
        /// static constructor as 3 hours and 30 seconds.
        /// </summary>
        private static TimeSpan MAX_TIMELINERANGE;
        private static TimeSpan MIN_TIMELINERANGE;

        private Drawable m_availableRecording;
        private int m_bookmarkHeightPixels;
        private int m_bookmarkWidthPixels;
        /// <summary>
        /// Pixel x positions per UTC time for the current window and width. GetRelativeXPosFor
        /// returns a cached value before checking bounds, so every change of start, end or width
        /// must replace this dictionary or stale positions would be drawn.
        /// </summary>
        private Dictionary<DateTime, int> m_cachedXPosForDateTimes;
        /// <summary>
        /// Length of the visible window; set by the first frame and by pinching, while panning,
        /// paging and repositioning keep it unchanged.
        /// </summary>
        private TimeSpan m_currentTimelineRange;
        /// <summary>
        /// Last frame time set through FrameTimeUtc; null until the first frame, which is what
        /// makes FrameTimeUtc build the initial window.
        /// </summary>
        private DateTime? m_currentTimeUtc;
        /// <summary>
        /// Set by OnDraw when the playback cursor fell outside the window. While true, FrameTimeUtc
        /// does not move the window to follow the frame, so a ruler panned away from the cursor
        /// stays where it is; OnCursorReleased clears it.
        /// </summary>
        private bool m_cursorOutOfBoundsOnLastDraw;
        private bool m_disposed;
        private Drawable m_drawableBookmark;
        private Drawable m_drawableCursor;
        private Drawable m_drawableFuture;
        private Drawable m_drawableMotion;
        private Drawable m_drawableSeekingCursor;
        /// <summary>
        /// Visible window bounds in UTC; wherever the window moves, both ends are reassigned
        /// together so their difference stays m_currentTimelineRange.
        /// </summary>
        private DateTime m_endTimeUtc;
        private Func<TimeZoneHelper> m_funcFetchTzHelper;
        /// <summary>
        /// Time after which the ruler is shaded as future: the later of the clock time at the last
        /// DataAvailable result and the end of its latest recording sequence.
        /// </summary>
        private DateTime m_futureTimeBoundaryUtc;
        private TimelineGesturesListener m_gesturesListener;
        private bool m_isEnabled;
        /// <summary>
        /// Time under the finger while the cursor is being dragged; null when no drag is in
        /// progress.
        /// </summary>
        private DateTime? m_lastTouchDownCursorTimeUtc;
        private Paint m_paintInProgress;
        private Paint m_paintText;
        private Paint m_paintTick;
        /// <summary>
        /// Limits the data query made when frames cross m_futureTimeBoundaryUtc to one; reset when
        /// the next DataAvailable result arrives.
        /// </summary>
        private bool m_queryForFutureLaunched;
        private Color m_queryInProgressColor;
        /// <summary>
        /// Time the cursor was released at, shown with the seeking cursor until playback comes
        /// within 2 seconds of it or ClearSeekCursor runs.
        /// </summary>
        private DateTime? m_seekTimeUtc;
        private DateTime m_startTimeUtc;
        private int m_textPadding;
        private Color m_tickMarkColor;
        /// <summary>
        /// Tick marks for the current window, replaced as a whole on the UI thread; null means
        /// OnDraw must start a rebuild.
        /// </summary>
        private IEnumerable<TickMarker> m_tickMarkers;
        /// <summary>
        /// UTC to entity-local conversions already fetched. The dictionary is immutable and swapped
        /// whole, so background writers and the UI thread each read a consistent snapshot.
        /// </summary>
        private IImmutableDictionary<DateTime, DateTime> m_timeConversionsToLocal;
        private Action<DateTime, DateTime> m_timelineDataQueryHandler;
        /// <summary>
        /// Latest accepted query result; the setter of TimelineQueryState decides which results may
        /// replace it.
        /// </summary>
        private TimelineDataQueryResult m_timelineQueryState;
        /// <summary>
        /// One-shot timer that delays the tick rebuild after size changes.
        /// </summary>
        private Timer m_timerSizeChangeDebounce;

        public override bool Enabled
        {
            get { return m_isEnabled; }
            // Disabling turns gestures off at once, but enabling only redraws; gestures come back
            // on with the next FrameTimeUtc, which copies m_isEnabled to the listener.
            set
            {
                if (m_isEnabled != value)
                {
                    m_isEnabled = value;
                    if (value == false)
                    {
                        m_gesturesListener.GesturesEnabled = value;
                    }
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Set the cursor's position.
        /// </summary>
        /// <value>The frame time.</value>
        public DateTime FrameTimeUtc
        {
            set
            {
                // Without a time zone helper no ticks can be placed, so frames are ignored until
                // Initialize supplies a function that returns one.
                if (TimeZoneHelper == null)
                {
                    return;
                }

                // Upper limit for the window end: the device clock plus the allowed drift, so the
                // window can reach slightly past the local clock.
                var currentServerDateTime = DateTime.UtcNow + PlaybackSeekViewModelWrapper.MaxAllowedClockDrift;

                var state = m_timelineQueryState;
                // A query is needed while none has been answered yet; Build starts the state as
                // None for this reason.
                var needUpdate = state.State == TimelineDataQueryState.None;
                // Once data is available, a frame beyond the future boundary asks once for fresh
                // data so that newer recordings can appear; the flag blocks repeats until a new
                // DataAvailable result resets it.
                if (!m_queryForFutureLaunched && state.State == TimelineDataQueryState.DataAvailable)
                {
                    if (value > m_futureTimeBoundaryUtc)
                    {
                        m_queryForFutureLaunched = true;
                        needUpdate = true;
                    }
                }

                if (!m_currentTimeUtc.HasValue)
                {
                    // First frame: center a 3-minute window on it. Example: value 10:00:00 gives
                    // 09:58:30 to 10:01:30; if server time is 10:01:00, the window shifts to
                    // 09:58:00 to 10:01:00, keeping its length.
                    m_currentTimelineRange = TimeSpan.FromMinutes(DefaultTimelineSpanMinutes);
                    m_startTimeUtc = value.AddMinutes(-(m_currentTimelineRange.TotalMinutes/2));
                    m_endTimeUtc = m_startTimeUtc + m_currentTimelineRange;
                    if (m_endTimeUtc > currentServerDateTime)
                    {
                        m_endTimeUtc = currentServerDateTime;
                        m_startTimeUtc = m_endTimeUtc - m_currentTimelineRange;
                    }

                    m_currentTimeUtc = value;
                    needUpdate = true;

                    // New start time and end time => New cache to populate
                    m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
                    CalculateTickPositionsAsync(m_startTimeUtc, m_endTimeUtc, m_currentTimeUtc)
                        .ContinueWith(x => { Logger.TraceError(x.Exception); }, TaskContinuationOptions.OnlyOnFaulted);
                }
                else if (m_currentTimeUtc.Value != value)
                {
                    m_currentTimeUtc = value;

                    // Cursor moved before the window. If it is within one range before the start,
                    // the window pages back by exactly one range; otherwise it is re-centered on
                    // the cursor. Both are skipped while the cursor was out of bounds on the last
                    // draw.
                    if (m_currentTimeUtc.Value < m_startTimeUtc)
                    {
                        var newStartTimeUtc = m_startTimeUtc - m_currentTimelineRange;
                        if (m_currentTimeUtc.Value >= newStartTimeUtc)
                        {
                            if (m_cursorOutOfBoundsOnLastDraw == false)
                            {
                                // Paging back: the old start becomes the new end. Example: window
                                // 10:00 to 10:03 and cursor 09:58 gives 09:57 to 10:00.
                                m_endTimeUtc = m_startTimeUtc;
                                m_startTimeUtc = newStartTimeUtc;

                                needUpdate = true;

                                // New start time and end time => New cache to populate
                                m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
                                CalculateTickPositionsAsync(m_startTimeUtc, m_endTimeUtc, m_currentTimeUtc)
                                    .ContinueWith(x => { Logger.TraceError(x.Exception); },
                                        TaskContinuationOptions.OnlyOnFaulted);
                            }
                        }
                        else
                        {
                            if (m_cursorOutOfBoundsOnLastDraw == false)
                            {
                                // The cursor jumped more than one range back, so the window is
                                // re-centered on it with the current range.
                                m_startTimeUtc =
                                    m_currentTimeUtc.Value.AddMinutes(-(m_currentTimelineRange.TotalMinutes/2));
                                m_endTimeUtc = m_startTimeUtc + m_currentTimelineRange;

                                // Change in time range => new cache to populate
                                needUpdate = true;
                                m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
                                CalculateTickPositionsAsync(m_startTimeUtc, m_endTimeUtc, m_currentTimeUtc)
                                    .ContinueWith(x => { Logger.TraceError(x.Exception); },
                                        TaskContinuationOptions.OnlyOnFaulted);
                            }
                        }
                    }
                    else if (m_currentTimeUtc.Value > m_endTimeUtc)
                    {
                        // Forward movement mirrors the backward case, but the new end is clamped
                        // to the server time so the window never extends past it.
                        var newEndTimeUtc = m_endTimeUtc + m_currentTimelineRange;
                        if (m_currentTimeUtc.Value < newEndTimeUtc)
                        {
                            if (m_cursorOutOfBoundsOnLastDraw == false)
                            {
                                // Example: window 10:00 to 10:03 and cursor 10:04 gives 10:03 to
                                // 10:06, or, with server time 10:05, 10:02 to 10:05.
                                m_startTimeUtc = m_endTimeUtc;
                                m_endTimeUtc = newEndTimeUtc;

                                if (m_endTimeUtc > currentServerDateTime)
                                {
                                    m_endTimeUtc = currentServerDateTime;
                                    m_startTimeUtc = m_endTimeUtc - m_currentTimelineRange;
                                }

                                // New start time and end time => New cache to populate
                                m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
                                needUpdate = true;
                                CalculateTickPositionsAsync(m_startTimeUtc, m_endTimeUtc, m_currentTimeUtc)
                                    .ContinueWith(x => { Logger.TraceError(x.Exception); },
                                        TaskContinuationOptions.OnlyOnFaulted);
                            }
                        }
                        else
                        {
                            if (m_cursorOutOfBoundsOnLastDraw == false)
                            {
                                // The cursor jumped more than one range ahead: re-center on it,
                                // then clamp to server time as above.
                                m_startTimeUtc =
                                    m_currentTimeUtc.Value.AddMinutes(-(m_currentTimelineRange.TotalMinutes/2));
                                m_endTimeUtc = m_startTimeUtc + m_currentTimelineRange;
                                if (m_endTimeUtc > currentServerDateTime)
                                {
                                    m_endTimeUtc = currentServerDateTime;
                                    m_startTimeUtc = m_endTimeUtc - m_currentTimelineRange;
                                }

                                // New start time and end time => New cache to populate
                                m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
                                needUpdate = true;
                                CalculateTickPositionsAsync(m_startTimeUtc, m_endTimeUtc, m_currentTimeUtc)
                                    .ContinueWith(x => { Logger.TraceError(x.Exception); },
                                        TaskContinuationOptions.OnlyOnFaulted);
                            }
                        }
                    }

                    // A redraw happens only when the frame time changed; an equal value just
                    // reapplies gesture state and the query check.
                    Invalidate();
                }
                // Reapplied on every frame, which is how gestures get enabled after Build turned
                // them off and after Enabled is set back to true.
                m_gesturesListener.GesturesEnabled = m_isEnabled;

                // At most one query per frame, covering the whole current window plus margins.
                if (needUpdate)
                {
                    QueryTimelineData();
                }
            }
        }

        /// <summary>
        /// Set the code when updating the timeline.
        /// </summary>
        /// <value>The state of the timeline query.</value>
        public TimelineDataQueryResult TimelineQueryState
        {
            get { return m_timelineQueryState; }
            set
            {
                // A DataAvailable result resets the future-query flag and recomputes the boundary.
                // Example: clock 12:00:00 and latest sequence end 12:00:05 gives 12:00:05; with no
                // sequences the boundary is the clock time.
                if (value.State == TimelineDataQueryState.DataAvailable)
                {
                    m_queryForFutureLaunched = false;
                    m_futureTimeBoundaryUtc = DateTime.UtcNow;
                    if (value.RecordingSequences != null && value.RecordingSequences.Any())
                    {
                        var max = value.RecordingSequences.Select(b => b.EndTimeUtc).Max();
                        m_futureTimeBoundaryUtc = (max > m_futureTimeBoundaryUtc) ? max : m_futureTimeBoundaryUtc;
                    }
                }

                // Once data is shown, only another DataAvailable result replaces it, and other
                // states are dropped so the drawn data stays until new data arrives. Before that,
                // any state is accepted and drawn.
                if (m_timelineQueryState.State == TimelineDataQueryState.DataAvailable)
                {
                    if (value.State == TimelineDataQueryState.DataAvailable)
                    {
                        m_timelineQueryState = value;
                        Invalidate();
                    }
                }
                else
                {
                    m_timelineQueryState = value;
                    Invalidate();
                }
            }
        }

        private TimeZoneHelper TimeZoneHelper
        {
            // Evaluated on each access, so it is null until Initialize is called and afterward is
            // whatever the function returns at that moment.
            get { return m_funcFetchTzHelper?.Invoke(); }
        }

        /// <summary>
        /// Raised with CursorMoving on each drag step and with CursorReleased when the dragged
        /// cursor is let go.
        /// </summary>
        public event EventHandler<TimelineEventArgs> CursorMotion;

        static Timeline()
        {
            MAX_TIMELINERANGE = TimeSpan.FromHours(3);
            MIN_TIMELINERANGE = TimeSpan.FromSeconds(30);
        }

        /// <summary>
        /// Every constructor that takes a Context creates the pixel cache and an empty conversion
        /// map, then Build creates paints, drawables, gesture handling and the timer.
        /// </summary>
        public Timeline(Context context) : base(context)
        {
            m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
            m_timeConversionsToLocal = ImmutableDictionary<DateTime, DateTime>.Empty;

            Build();
        }

        public Timeline(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
            m_timeConversionsToLocal = ImmutableDictionary<DateTime, DateTime>.Empty;

            Build(attrs);
        }

        public Timeline(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
            m_timeConversionsToLocal = ImmutableDictionary<DateTime, DateTime>.Empty;

            Build(attrs);
        }

        /// <summary>
        /// Used when the runtime wraps an existing Java object; it does not call Build, so paints,
        /// drawables, the gesture listener and the timer are not created here.
        /// </summary>
        protected Timeline(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
            m_timeConversionsToLocal = ImmutableDictionary<DateTime, DateTime>.Empty;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // m_disposed makes cleanup run once, and posted UI actions read it to skip Invalidate
            // after disposal.
            if (m_disposed == false)
            {
                m_disposed = true;
                if (disposing)
                {
                    // The field is cleared before disposing so OnTimerSizeChangeDebounce, which
                    // reads it, sees null instead of a disposed timer.
                    var timer = m_timerSizeChangeDebounce;
                    m_timerSizeChangeDebounce = null;
                    timer?.Dispose();
                }
            }
        }

        protected override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            // Null tick markers make the next OnDraw rebuild them for the new layout.
            m_tickMarkers = null;

            // Calls OnSizeChanged that handles drawing
            base.OnConfigurationChanged(newConfig);
        }

        /// <summary>
        /// Paint.
        /// </summary>
        /// <param name="canvas">canvas.</param>
        protected override void OnDraw(Canvas canvas)
        {
            // Label text takes a fifth of the canvas height, and the background box leaves room
            // below it for the text plus padding on both sides. Example: canvas height 100 px and
            // padding 4 px give text 20 px and a box bottom 28 px above the canvas bottom.
            m_paintText.TextSize = canvas.Height/5f;
            var backgroundBound = new Rect(canvas.ClipBounds.Left, canvas.ClipBounds.Top, canvas.ClipBounds.Right,
                canvas.ClipBounds.Bottom - Convert.ToInt32(m_paintText.TextSize) - m_textPadding*2);

            var state = m_timelineQueryState;

            // Layers are drawn in order so later ones cover earlier ones: future shading, hatching
            // outside the covered range, recordings, motion, then bookmarks.
            if (state != null && state.State == TimelineDataQueryState.DataAvailable)
            {
                DrawFutureTimePeriod(canvas, m_futureTimeBoundaryUtc, backgroundBound);

                DrawDataUnavailableBlocks(canvas, state, backgroundBound);

                // Recording blocks stored in DB
                DrawRecordingBlocks(canvas, state.RecordingSequences, backgroundBound);

                DrawMotionEvents(canvas, state.MotionBlocks, backgroundBound);

                DrawBookmarks(canvas, state.Bookmarks, backgroundBound);
            }
            else if (state != null && state.State != TimelineDataQueryState.DataAvailable &&
                     state.State != TimelineDataQueryState.ServiceNotProvidedByServer)
            {
                DrawUnavailableData(canvas, backgroundBound);
            }

            // Draw boundary box
            canvas.DrawRect(backgroundBound, m_paintTick);

            // Read once into a local because it is replaced from posted actions. When null, a
            // rebuild is started and drawing stops here, so the cursors and the disabled overlay
            // wait for the redraw the rebuild posts.
            var tickMarkers = m_tickMarkers;
            if (tickMarkers == null)
            {
                CalculateTickPositionsAsync(m_startTimeUtc, m_endTimeUtc, m_currentTimeUtc)
                    .ContinueWith(x => { Logger.TraceError(x.Exception); }, TaskContinuationOptions.OnlyOnFaulted);
                return;
            }

            // Draw timestamp ruler
            tickMarkers.ForEach(tickMarker =>
            {
                // Positions of 0 and the -1 out-of-window value are skipped.
                if (tickMarker.Position > 0)
                {
                    if (tickMarker.IsMajorTick)
                    {
                        // Major ticks reach two thirds of the box height and carry a label
                        // centered on the tick at the bottom; minor ticks reach a quarter and have
                        // no label.
                        var tickHeight = backgroundBound.Height()*2/3;

                        canvas.DrawLine(tickMarker.Position, backgroundBound.Bottom, tickMarker.Position,
                            backgroundBound.Bottom - tickHeight, m_paintTick);

                        canvas.DrawText(tickMarker.FormattedLocalTime, tickMarker.Position,
                            canvas.Height - m_textPadding, m_paintText);
                    }
                    else
                    {
                        var tickHeight = backgroundBound.Height()/4;

                        canvas.DrawLine(tickMarker.Position, backgroundBound.Bottom, tickMarker.Position,
                            backgroundBound.Bottom - tickHeight, m_paintTick);
                    }
                }
            });

            if (m_currentTimeUtc.HasValue)
            {
                // GetRelativeXPosFor returns -1 outside the window, so a position above zero
                // counts as visible; the value is passed to the gesture listener as the cursor
                // position either way.
                var currentTimeCursorPosX = GetRelativeXPosFor(m_currentTimeUtc.Value);
                m_gesturesListener.CursorPosition = currentTimeCursorPosX;
                if (currentTimeCursorPosX > 0)
                {
                    m_cursorOutOfBoundsOnLastDraw = false;

                    // Draw cursor
                    var width =
                        Convert.ToInt32(Convert.ToDouble(m_drawableCursor.IntrinsicWidth)/
                                        Convert.ToDouble(m_drawableCursor.IntrinsicHeight)*backgroundBound.Height());
                    // The cursor keeps the drawable's aspect ratio at the box height. Example:
                    // intrinsic 20 by 80 in a 60 px box gives 15 px wide, with left set 7 px
                    // before the cursor x.
                    var left = currentTimeCursorPosX - width/2;
                    m_drawableCursor.SetBounds(left, backgroundBound.Top, (left + width), backgroundBound.Bottom);
                    m_drawableCursor.Draw(canvas);
                }
                else
                {
                    m_cursorOutOfBoundsOnLastDraw = true;
                }

                //
                // Auto clear the seeking cursor when it's really close to
                // the current time (this maybe should be it's own event)
                //
                if (m_seekTimeUtc.HasValue)
                {
                    // Within 2 seconds of the seek target, playback is taken as arrived: the seek
                    // marker is removed and cursor gestures are allowed again.
                    if (Math.Abs((m_currentTimeUtc.Value - m_seekTimeUtc.Value).TotalSeconds) < 2)
                    {
                        m_seekTimeUtc = null;
                        m_gesturesListener.CursorDisabled = false;
                    }
                }
            }

            // A pending seek target takes precedence over a drag in progress when choosing where
            // to draw the seeking cursor.
            var showSeekCursorAt = m_lastTouchDownCursorTimeUtc;
            if (m_seekTimeUtc.HasValue)
            {
                showSeekCursorAt = m_seekTimeUtc;
            }

            if (showSeekCursorAt.HasValue)
            {
                var width =
                    Convert.ToInt32(Convert.ToDouble(m_drawableSeekingCursor.IntrinsicWidth)/
                                    Convert.ToDouble(m_drawableSeekingCursor.IntrinsicHeight)*backgroundBound.Height());
                var left = GetRelativeXPosFor(showSeekCursorAt.Value) - width/2;
                m_drawableSeekingCursor.SetBounds(left, backgroundBound.Top, (left + width), backgroundBound.Bottom);
                m_drawableSeekingCursor.Draw(canvas);
            }

            // Disabled state: a mostly opaque grey layer covers the box only, and Restore removes
            // the clip afterward.
            if (!m_isEnabled)
            {
                canvas.Save();
                canvas.ClipRect(backgroundBound);
                canvas.DrawARGB(200, 0x88, 0x88, 0x88);
                canvas.Restore();
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        /// <summary>
        /// Size has changed.
        /// </summary>
        /// <param name="w">width.</param>
        /// <param name="h">height (unchanged).</param>
        /// <param name="oldw">oldw.</param>
        /// <param name="oldh">Oldh.</param>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            // The main thread is saturated right now (while repositioning the ruler)
            // re-calculate the tick positions as soon as we are a bit more idle

            m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();

            // A period of -1 makes the timer fire once after 250 ms; each size change restarts the
            // wait, so ticks are rebuilt only after the size has settled.
            m_timerSizeChangeDebounce.Change(250, -1);

            base.OnSizeChanged(w, h, oldw, oldh);
        }

        private void OnCursorReleased(object sender, TimelineGestureEventArgs e)
        {
            // A release without a preceding slide, or while disabled, fires no event.
            if (m_lastTouchDownCursorTimeUtc.HasValue && m_isEnabled)
            {
                // The released time becomes the seek target, and the listener's cursor stays
                // disabled until playback reaches it or ClearSeekCursor runs.
                FireCursorMotion(TimelineEventArgs.TimelineAction.CursorReleased, m_lastTouchDownCursorTimeUtc.Value);
                m_seekTimeUtc = m_lastTouchDownCursorTimeUtc;
                m_gesturesListener.CursorDisabled = true;
            }

            // Clearing the flag lets the next frame move the window again after a seek.
            m_cursorOutOfBoundsOnLastDraw = false;
            m_lastTouchDownCursorTimeUtc = null;
            Invalidate();
        }

        private void OnCursorSlide(object sender, TimelineGestureEventArgs e)
        {
            // A new drag replaces any pending seek target and re-enables the cursor.
            m_seekTimeUtc = null;
            m_gesturesListener.CursorDisabled = false;

            // Maps the touch x to a time within the window and reports it on every move.
            m_lastTouchDownCursorTimeUtc = GetPosFor(e.LastTouchPosition);
            FireCursorMotion(TimelineEventArgs.TimelineAction.CursorMoving, m_lastTouchDownCursorTimeUtc.Value);
            Invalidate();
        }

        private void OnRulerPinch(object sender, TimelineGestureEventArgs e)
        {
            // No pinching before the first frame, because there is no window yet.
            if (m_currentTimeUtc.HasValue == false)
            {
                return;
            }

            // Zoom out
            if (e.PinchFactor < 1 && m_currentTimelineRange >= MAX_TIMELINERANGE)
            {
                return;
            }

            // Zoom in
            if (e.PinchFactor > 1 && m_currentTimelineRange <= MIN_TIMELINERANGE)
            {
                return;
            }

            m_lastTouchDownCursorTimeUtc = null;

            // Zooming keeps the window center fixed. Example: window 10:00:00 to 10:03:00 and
            // factor 2 give 90 seconds around 10:01:30, that is 10:00:45 to 10:02:15; a factor
            // below 1 widens the window.
            var oldCenter = m_startTimeUtc + TimeSpan.FromMilliseconds(m_currentTimelineRange.TotalMilliseconds/2);
            m_currentTimelineRange = TimeSpan.FromMilliseconds(m_currentTimelineRange.TotalMilliseconds/e.PinchFactor);
            // The guards above stop only a pinch that starts at a reached limit; one large pinch
            // can overshoot, so the result is clamped to 30 seconds through 3 hours.
            if (m_currentTimelineRange > MAX_TIMELINERANGE)
            {
                m_currentTimelineRange = MAX_TIMELINERANGE;
            }
            if (m_currentTimelineRange < MIN_TIMELINERANGE)
            {
                m_currentTimelineRange = MIN_TIMELINERANGE;
            }

            m_startTimeUtc = oldCenter - TimeSpan.FromMilliseconds(m_currentTimelineRange.TotalMilliseconds/2);
            m_endTimeUtc = m_startTimeUtc + m_currentTimelineRange;

            m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
            if (m_currentTimeUtc.HasValue)
            {
                // The window end is kept at or before the server time by shifting the whole window
                // back; no data query is made here, only on ruler release.
                var currentServerDateTime = DateTime.UtcNow + PlaybackSeekViewModelWrapper.MaxAllowedClockDrift;
                if (m_endTimeUtc > currentServerDateTime)
                {
                    m_endTimeUtc = currentServerDateTime;
                    m_startTimeUtc = m_endTimeUtc - m_currentTimelineRange;
                }
            }

            CalculateTickPositionsAsync(m_startTimeUtc, m_endTimeUtc, m_currentTimeUtc)
                .ContinueWith(x => { Logger.TraceError(x.Exception); }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void OnRulerReleased(object sender, TimelineGestureEventArgs e)
        {
            // Data for a panned or zoomed window is requested only when the ruler is released and
            // the view is enabled; the redraw happens either way.
            if (m_isEnabled)
            {
                QueryTimelineData();
            }
            Invalidate();
        }

        private void OnRulerSlide(object sender, TimelineGestureEventArgs e)
        {
            // Positive movement shifts the window to earlier times and negative to later ones,
            // keeping the range. Example: 45 px on a 900 px view showing 3 minutes moves it 9
            // seconds.
            var movementAsTimeSpan = GetSpanFor(e.MovementChange);

            if (e.MovementChange > 0)
            {
                m_startTimeUtc -= movementAsTimeSpan;
            }
            else
            {
                m_startTimeUtc += movementAsTimeSpan;
            }

            m_endTimeUtc = m_startTimeUtc + m_currentTimelineRange;

            // The clamp to server time applies only once a frame has arrived.
            if (m_currentTimeUtc.HasValue)
            {
                var currentServerDateTime = DateTime.UtcNow + PlaybackSeekViewModelWrapper.MaxAllowedClockDrift;
                if (m_endTimeUtc > currentServerDateTime)
                {
                    m_endTimeUtc = currentServerDateTime;
                    m_startTimeUtc = m_endTimeUtc - m_currentTimelineRange;
                }
            }

            m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();

            // Change in start/end time - Update tick marks
            CalculateTickPositionsAsync(m_startTimeUtc, m_endTimeUtc, m_currentTimeUtc)
                .ContinueWith(x => { Logger.TraceError(x.Exception); }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void OnTimerSizeChangeDebounce(object state)
        {
            // Timer callbacks run on a pool thread, so the work is posted to the UI thread.
            RunOnUiThread(() =>
            {
                // This forces recalculation of tick markers on the foreground thread when the timeline size changes
                m_tickMarkers = null;
                var timer = m_timerSizeChangeDebounce;
                // Nothing is redrawn after disposal, when the timer field is null.
                if (m_disposed == false && timer != null)
                {
                    Invalidate();
                }
            });
        }

        public void ClearSeekCursor()
        {
            // Removes the pending seek target and lets the cursor be dragged again.
            m_seekTimeUtc = null;
            m_gesturesListener.CursorDisabled = false;
            Invalidate();
        }

        public void Initialize(Func<TimeZoneHelper> funcFetchTzHelper)
        {
            // Must be called before frames are set, because FrameTimeUtc and tick building need
            // the helper.
            m_funcFetchTzHelper = funcFetchTzHelper;
        }

        public override bool OnTouchEvent(global::Android.Views.MotionEvent e)
        {
            if (m_disposed)
            {
                return false;
            }
            // Touches are not consumed after disposal or when no gesture listener was built.
            return m_gesturesListener?.OnTouchEvent(e) ?? false;
        }

        public void RegisterTimelineDataQueryHandler(Action<DateTime, DateTime> handler)
        {
            // Only one handler is kept, and a later call replaces it; it receives the padded UTC
            // range built by QueryTimelineData.
            m_timelineDataQueryHandler = handler;
        }

        /// <summary>
        /// Uses for synchronization in dashboard.
        /// </summary>
        /// <param name="positionUtc">position in utc.</param>
        public void RepositionCursor(DateTime positionUtc)
        {
            // Re-centers the window on the given time with the current range, clamps it to server
            // time once a frame is known, rebuilds ticks and queries data; the playback cursor
            // time itself is unchanged.
            m_startTimeUtc = positionUtc - TimeSpan.FromMilliseconds(m_currentTimelineRange.TotalMilliseconds/2);
            m_endTimeUtc = m_startTimeUtc + m_currentTimelineRange;

            if (m_currentTimeUtc.HasValue)
            {
                var currentServerDateTime = DateTime.UtcNow + PlaybackSeekViewModelWrapper.MaxAllowedClockDrift;
                if (m_endTimeUtc > currentServerDateTime)
                {
                    m_endTimeUtc = currentServerDateTime;
                    m_startTimeUtc = m_endTimeUtc - m_currentTimelineRange;
                }
            }

            // Change in start/end time, update tick marks
            m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
            CalculateTickPositionsAsync(m_startTimeUtc, m_endTimeUtc, m_currentTimeUtc)
                .ContinueWith(x => { Logger.TraceError(x.Exception); }, TaskContinuationOptions.OnlyOnFaulted);

            QueryTimelineData();
        }

        #region Private methods

        private void Build(IAttributeSet attrs = null)
        {
            // Gesture listener
            m_gesturesListener = new TimelineGesturesListener(Context);
            m_gesturesListener.OnCursorReleased += OnCursorReleased;
            m_gesturesListener.OnCursorSlide += OnCursorSlide;
            m_gesturesListener.OnRulerReleased += OnRulerReleased;
            m_gesturesListener.OnRulerSlide += OnRulerSlide;
            m_gesturesListener.OnRulerPinch += OnRulerPinch;
            // Gestures start off until FrameTimeUtc turns them on, and the query state set next
            // starts as None so the first frame requests data.
            m_gesturesListener.GesturesEnabled = false;

            // Query init
            m_timelineQueryState = new TimelineDataQueryResult(TimelineDataQueryState.None, default(DateTime),
                default(DateTime));

            // Tick drawing
            m_tickMarkColor = Context.Resources.GetColor(Resource.Color.lantedor_mobile_bluegreen_100Percent);
            m_paintTick = new Paint(PaintFlags.AntiAlias)
            {
                Color = m_tickMarkColor,
                StrokeWidth = ScreenUtils.ConvertToPixels(2)
            };
            // Stroke style makes DrawRect outline the background box rather than fill it.
            m_paintTick.SetStyle(Paint.Style.Stroke);

            //paint progress mode
            m_queryInProgressColor = Context.Resources.GetColor(Resource.Color.lantedor_mobile_darkred_100Percent);
            // Paint for the diagonal hatching of ranges without data.
            m_paintInProgress = new Paint(PaintFlags.AntiAlias)
            {
                Color = m_queryInProgressColor,
                StrokeWidth = ScreenUtils.ConvertToPixels(1)
            };

            m_paintText = new Paint(PaintFlags.AntiAlias)
            {
                Color = m_tickMarkColor,
                TextAlign = Paint.Align.Center
            };
            m_textPadding = ScreenUtils.ConvertToPixels(2);
            m_drawableCursor = ContextCompat.GetDrawable(Context, Resource.Drawable.timeline_cursor);
            m_drawableSeekingCursor = ContextCompat.GetDrawable(Context, Resource.Drawable.timeline_seekingcursor);
            m_drawableFuture = ContextCompat.GetDrawable(Context, Resource.Drawable.timeline_future);
            m_availableRecording = ContextCompat.GetDrawable(Context, Resource.Drawable.available_recording);
            m_drawableMotion = ContextCompat.GetDrawable(Context, Resource.Drawable.motion);
            m_drawableBookmark = ContextCompat.GetDrawable(Context, Resource.Drawable.timeline_bookmark);

            m_bookmarkHeightPixels = ScreenUtils.ConvertToPixels(15);
            // Bookmark icons are 15 dp tall and keep the drawable's aspect ratio. Example: if 15
            // dp is 45 px and the drawable is 30 by 45, the icon is 30 px wide.
            var bookmarkSizeRatio = m_drawableBookmark.IntrinsicWidth/(double) m_drawableBookmark.IntrinsicHeight;
            m_bookmarkWidthPixels = Convert.ToInt32(bookmarkSizeRatio*m_bookmarkHeightPixels);

            // Created with no due time; OnSizeChanged arms it.
            m_timerSizeChangeDebounce = new Timer(OnTimerSizeChangeDebounce);
        }

        private async Task<IEnumerable<TickMarker>> BuildTickTimesAsync(TimeSpan majorTickMarkEvery,
            TimeSpan minorTickMarkEvery,
            Func<DateTime, string> funcTimeMarkerFormatter, TimeZoneHelper tzHelper, DateTime? currentTimeUtc,
            DateTime startTimeUtc, DateTime endTimeUtc)
        {
            // No ticks are built until a frame time is known.
            if (!currentTimeUtc.HasValue)
            {
                return new TickMarker[0];
            }

            // The start's local date is needed at once, so a cached conversion is used, or one is
            // awaited and cached immediately.
            var cachedStartTimeLocal = ConvertUtcToLocal(startTimeUtc);

            var startTimeLocal = cachedStartTimeLocal ??
                                 await tzHelper.ConvertToEntityLocalAsync(startTimeUtc);

            // Cache this conversion right away since we need it
            if (cachedStartTimeLocal == null)
            {
                var timeConversions = m_timeConversionsToLocal;
                if (!timeConversions.ContainsKey(startTimeUtc))
                    m_timeConversionsToLocal = timeConversions.Add(startTimeUtc, startTimeLocal);
            }

            // Ticks are aligned to local midnight of the start's day, converted back to UTC, so
            // they fall on round local times.
            var dayBeginTimeLocal = new DateTime(startTimeLocal.Year, startTimeLocal.Month, startTimeLocal.Day, 0, 0, 0);
            var dayBeginTimeUtc = await tzHelper.ConvertToUtcAsync(dayBeginTimeLocal);

            // Example with 15-second minor ticks: a start at 10:00:07 after midnight is 36,007,000
            // ms; dividing by 15,000 gives 2400 with 7,000 left, so the first tick is midnight
            // plus 2401 times 15 seconds, 10:00:15. With no remainder, the start itself is the
            // first tick.
            var deltaTime = startTimeUtc - dayBeginTimeUtc;
            var deltaTimeMsec = deltaTime.TotalMilliseconds;
            var spanTime = minorTickMarkEvery.TotalMilliseconds;
            var beginSpanTime = Math.Floor(deltaTimeMsec/spanTime);
            var fractionalPart = Math.Floor(deltaTimeMsec%spanTime);

            var majorTimes = new List<DateTime>();

            var minorTimes = new List<DateTime>();

            var timeMarkUtcBegin = fractionalPart > 0
                ? dayBeginTimeUtc.AddMilliseconds((beginSpanTime + 1)*spanTime)
                : startTimeUtc;
            var timeMarkUtc = timeMarkUtcBegin;

            // Ticks are added while inside the window, with both bounds inclusive.
            while (timeMarkUtc >= startTimeUtc && timeMarkUtc <= endTimeUtc)
            {
                minorTimes.Add(timeMarkUtc);
                timeMarkUtc += minorTickMarkEvery;
            }

            // Major ticks use the same midnight alignment. Each major interval chosen in
            // CalculateTickPositionsAsync is a whole multiple of its minor interval, so every
            // major time also appears among the minor times.
            spanTime = majorTickMarkEvery.TotalMilliseconds;
            beginSpanTime = Math.Floor(deltaTimeMsec/spanTime);
            fractionalPart = Math.Floor(deltaTimeMsec%spanTime);

            timeMarkUtcBegin = fractionalPart > 0
                ? dayBeginTimeUtc.AddMilliseconds((beginSpanTime + 1)*spanTime)
                : startTimeUtc;
            timeMarkUtc = timeMarkUtcBegin;

            while (timeMarkUtc >= startTimeUtc && timeMarkUtc <= endTimeUtc)
            {
                majorTimes.Add(timeMarkUtc);
                timeMarkUtc += majorTickMarkEvery;
            }

            // And builds the list of tickmarkers
            var tickTimes = new List<TickMarker>();
            foreach (var minorTime in minorTimes)
            {
                var relXPos = GetRelativeXPosFor(minorTime);
                // A minor time is marked major when it equals a major time exactly, so only minor
                // times produce markers.
                var isMajorTick = majorTimes.Contains(minorTime);
                tickTimes.Add(new TickMarker(minorTime, isMajorTick, relXPos, funcTimeMarkerFormatter,
                    ConvertUtcToLocal));
            }

            // Labels for times not yet converted depend on a background batch conversion; markers
            // read the cache lazily, so labels appear once ContinuationUtcConversionToLocal stores
            // the results and redraws.
            if (minorTimes.Where(t => !m_timeConversionsToLocal.ContainsKey(t)).Any())
            {
                tzHelper.ConvertToEntityLocalAsync(minorTimes)
                    .ContinueWith(ContinuationUtcConversionToLocal);
            }

            return tickTimes;
        }

        private async Task CalculateTickPositionsAsync(DateTime startTimeUtc, DateTime endTimeUtc,
            DateTime? currentTimeUtc)
        {
            // Nothing is built before layout gives a width or while start or end still has its
            // default value.
            if (base.Width <= 0 || startTimeUtc == default(DateTime) || endTimeUtc == default(DateTime))
            {
                return;
            }

            var delta = endTimeUtc - startTimeUtc;

            // Labels stay empty when no frame time is known.
            Func<DateTime, string> funcTimeMarkerFormatter = d => string.Empty;
            TimeSpan majorTickMarkEvery;
            TimeSpan minorTickMarkEvery;

            // Windows under 1 minute get 10-second major and 2-second minor ticks. The default
            // 3-minute window falls in the 2.5 to 5 minute band, with 1-minute major and 15-second
            // minor ticks. One hour and above, up to the 3-hour maximum, uses 30-minute and
            // 5-minute ticks.
            if (delta.TotalMinutes < 1)
            {
                majorTickMarkEvery = TimeSpan.FromSeconds(10);
                minorTickMarkEvery = TimeSpan.FromSeconds(2);
                if (currentTimeUtc != null)
                {
                    funcTimeMarkerFormatter = DateTimeFormat.ToLongTime;
                }
            }
            else if (delta.TotalMinutes >= 1 && delta.TotalMinutes < 2.5)
            {
                // > 1min < 2.5mins
                majorTickMarkEvery = TimeSpan.FromSeconds(30);
                minorTickMarkEvery = TimeSpan.FromSeconds(5);
                if (currentTimeUtc != null)
                {
                    funcTimeMarkerFormatter = DateTimeFormat.ToLongTime;
                }
            }
            else if (delta.TotalMinutes >= 2.5 && delta.TotalMinutes < 5)
            {
                // > 2.5mins < 5mins
                majorTickMarkEvery = TimeSpan.FromMinutes(1);
                minorTickMarkEvery = TimeSpan.FromSeconds(15);
                if (currentTimeUtc != null)
                {
                    funcTimeMarkerFormatter = DateTimeFormat.ToShortTime;
                }
            }
            else if (delta.TotalMinutes >= 5 && delta.TotalMinutes < 15)
            {
                // > 5mins < 15 mins
                majorTickMarkEvery = TimeSpan.FromMinutes(2);
                minorTickMarkEvery = TimeSpan.FromSeconds(30);
                if (currentTimeUtc != null)
                {
                    funcTimeMarkerFormatter = DateTimeFormat.ToShortTime;
                }
            }
            else if (delta.TotalMinutes >= 15 && delta.TotalMinutes < 30)
            {
                // > 15mins < 30 mins
                majorTickMarkEvery = TimeSpan.FromMinutes(5);
                minorTickMarkEvery = TimeSpan.FromMinutes(1);
                if (currentTimeUtc != null)
                {
                    funcTimeMarkerFormatter = DateTimeFormat.ToShortTime;
                }
            }
            else if (delta.TotalMinutes >= 30 && delta.TotalHours < 1)
            {
                // > 30mins < 1 hrs
                majorTickMarkEvery = TimeSpan.FromMinutes(10);
                minorTickMarkEvery = TimeSpan.FromMinutes(2);
                if (currentTimeUtc != null)
                {
                    funcTimeMarkerFormatter = DateTimeFormat.ToShortTime;
                }
            }
            else
            {
                // >=1hrs
                majorTickMarkEvery = TimeSpan.FromMinutes(30);
                minorTickMarkEvery = TimeSpan.FromMinutes(5);
                if (currentTimeUtc != null)
                {
                    funcTimeMarkerFormatter = DateTimeFormat.ToShortTime;
                }
            }

            var tzHelper = TimeZoneHelper;
            if (tzHelper == null)
            {
                // The exception faults the returned task; every caller in this class attaches an
                // OnlyOnFaulted continuation that logs it.
                throw new Exception("Timezone helper not ready for use");
            }

            var newTickMarkers = await BuildTickTimesAsync(majorTickMarkEvery, minorTickMarkEvery,
                funcTimeMarkerFormatter, tzHelper, currentTimeUtc, startTimeUtc, endTimeUtc);

            // The marker list is swapped on the UI thread, where OnDraw reads it, and the redraw
            // is skipped after disposal.
            RunOnUiThread(() =>
            {
                m_tickMarkers = newTickMarkers;
                if (!m_disposed)
                {
                    Invalidate();
                }
            });
        }

        private void ContinuationUtcConversionToLocal(Task<IEnumerable<TimeZoneHelper.ConversionResult>> t)
        {
            // Canceled conversions are ignored and failed ones are logged, leaving the cache as it
            // was.
            if (t.IsCanceled)
            {
                return;
            }

            if (t.IsFaulted)
            {
                Logger.TraceError(t.Exception);
                return;
            }

            var timeConversions = m_timeConversionsToLocal;

            // We don't care if this somehow accidentally gets wrong due to lack of atomicity.
            // This is only an optimization
            t.Result?.ForEach(r =>
            {
                if (!timeConversions.ContainsKey(r.UtcTime))
                    timeConversions = timeConversions.Add(r.UtcTime, r.LocalTime);
            });

            // The merged map is published in one assignment, then a redraw lets tick labels pick
            // up their local times.
            m_timeConversionsToLocal = timeConversions;
            RunOnUiThread(() =>
            {
                if (!m_disposed)
                {
                    Invalidate();
                }
            });
        }

        private DateTime? ConvertUtcToLocal(DateTime utc)
        {
            var timeConversions = m_timeConversionsToLocal;
            // Returns null for times not yet converted; callers either await a conversion or retry
            // on a later read.
            return timeConversions.ContainsKey(utc) ? timeConversions[utc] : new DateTime?();
        }

        private void DrawBookmarks(Canvas canvas, IEnumerable<Bookmark> bookmarks, Rect backgroundBound)
        {
            if (bookmarks != null)
            {
                bookmarks.ForEach(bookmark =>
                {
                    // Bookmarks outside the window are skipped; each icon hangs from the top of
                    // the box, centered on its time.
                    if (bookmark.TimestampUtc < m_startTimeUtc || bookmark.TimestampUtc > m_endTimeUtc)
                    {
                        return;
                    }

                    var posX = GetRelativeXPosFor(bookmark.TimestampUtc);
                    if (posX < 0)
                    {
                        return;
                    }

                    var left = posX - m_bookmarkWidthPixels/2;
                    var right = left + m_bookmarkWidthPixels;

                    m_drawableBookmark.Bounds = new Rect(left, backgroundBound.Top, right,
                        (backgroundBound.Top + m_bookmarkHeightPixels));
                    m_drawableBookmark.Draw(canvas);
                });
            }
        }

        private void DrawDataUnavailableBlocks(Canvas canvas, TimelineDataQueryResult timelineQueryState,
            Rect backgroundBound)
        {
            // All blocks outside of the query range -> All unavailable
            if (m_endTimeUtc <= timelineQueryState.QueryRangeFromUtc ||
                m_startTimeUtc >= timelineQueryState.QueryRangeToUtc)
            {
                // When the whole window is outside the range the result covers, the entire box is
                // hatched.
                DrawUnavailableData(canvas, backgroundBound);
                return;
            }

            // Between StartTimeUtc and QueryRangeFromUtc -> in progress
            if (m_startTimeUtc < timelineQueryState.QueryRangeFromUtc)
            {
                // The window starts before the covered range: hatch from the left edge to where
                // coverage begins, or the whole box if that point is outside the window.
                var availableStartX = GetRelativeXPosFor(timelineQueryState.QueryRangeFromUtc);

                if (availableStartX >= 0)
                {
                    var missingBound = new Rect(backgroundBound.Left, backgroundBound.Top, availableStartX,
                        backgroundBound.Bottom);
                    DrawUnavailableData(canvas, missingBound);
                }
                else
                {
                    DrawUnavailableData(canvas, backgroundBound);
                }
            }

            // Between QueryRangeToUtc and EndTimeUtc -> in progress
            if (m_endTimeUtc > timelineQueryState.QueryRangeToUtc)
            {
                // Same at the right end: hatch from where coverage stops to the right edge, or the
                // whole box if that point is outside the window.
                var availableEndX = GetRelativeXPosFor(timelineQueryState.QueryRangeToUtc);

                if (availableEndX >= 0)
                {
                    var missingBound = new Rect(availableEndX, backgroundBound.Top, backgroundBound.Right,
                        backgroundBound.Bottom);

                    DrawUnavailableData(canvas, missingBound);
                }
                else
                {
                    DrawUnavailableData(canvas, backgroundBound);
                }
            }
        }

        private void DrawFutureTimePeriod(Canvas canvas, DateTime utcFutureStartTime, Rect backgroundBound)
        {
            // Nothing is shaded when the boundary is after the window; a boundary before the
            // window start shades the whole box.
            if (utcFutureStartTime > m_endTimeUtc)
            {
                return;
            }

            var startX = GetRelativeXPosFor(utcFutureStartTime);
            if (startX < 0)
            {
                startX = backgroundBound.Left;
            }

            var endX = backgroundBound.Right;

            m_drawableFuture.SetBounds(startX, backgroundBound.Top, endX, backgroundBound.Bottom);
            m_drawableFuture.Draw(canvas);
        }

        private void DrawMotionEvents(Canvas canvas,
            IEnumerable<Lantedor.ScMobile.Core.RestCommands.Xml.MotionEvent> motionBlocks, Rect backgroundBound)
        {
            if (motionBlocks != null)
            {
                motionBlocks.ForEach(motion =>
                {
                    var motionStart = motion.TimestampUtc;
                    if (motionStart > m_endTimeUtc)
                    {
                        return;
                    }

                    var motionEnd = motionStart + motion.Duration;
                    if (motionEnd < m_startTimeUtc)
                    {
                        return;
                    }

                    // Bar height is Level percent of the box height, for example 40 px for level
                    // 50 in an 80 px box, drawn up from the bottom; ends outside the window snap
                    // to the box edges.
                    var motionLevel = Convert.ToInt32((backgroundBound.Bottom - backgroundBound.Top)*motion.Level/100);
                    var startX = GetRelativeXPosFor(motionStart);
                    if (startX < 0)
                    {
                        startX = backgroundBound.Left;
                    }

                    var startY = backgroundBound.Bottom - motionLevel;

                    var endX = GetRelativeXPosFor(motionEnd);
                    if (endX < 0)
                    {
                        endX = backgroundBound.Right;
                    }

                    m_drawableMotion.Bounds = new Rect(startX, startY, endX, backgroundBound.Bottom);
                    m_drawableMotion.Draw(canvas);
                });
            }
        }

        private void DrawRecordingBlocks(Canvas canvas, IEnumerable<VideoSequenceTimeRange> recordingSequences,
            Rect backgroundBound)
        {
            if (recordingSequences != null)
            {
                // Only sequences overlapping the window are drawn, each as its own block; ends
                // outside the window snap to the box edges.
                recordingSequences.ForEach(sequence =>
                {
                    //Can be partial, so we draw it stand alone

                    var startTimeUtc = sequence.StartTimeUtc;

                    if (startTimeUtc > m_endTimeUtc)
                    {
                        //next sequence
                        return;
                    }
                    var startX = GetRelativeXPosFor(startTimeUtc);
                    if (startX < 0)
                    {
                        startX = backgroundBound.Left;
                    }

                    var timeUtcEnd = sequence.EndTimeUtc;
                    if (timeUtcEnd < m_startTimeUtc)
                    {
                        //next recording, for sure
                        return;
                    }

                    var endX = GetRelativeXPosFor(timeUtcEnd);
                    if (endX < 0)
                    {
                        endX = backgroundBound.Right;
                    }

                    m_availableRecording.SetBounds(startX, backgroundBound.Top, endX, backgroundBound.Bottom);
                    m_availableRecording.Draw(canvas);
                });
            }
        }

        private void DrawUnavailableData(Canvas canvas, Rect bounds)
        {
            var height = bounds.Height();
            canvas.Save();
            canvas.ClipRect(bounds);

            // Lines rise at 45 degrees from bottom-left to top-right, 5 dp apart. Starting one box
            // height left of the bounds fills the left corner, and the clip trims any overshoot.
            for (int y = bounds.Left - height; y < bounds.Right; y += ScreenUtils.ConvertToPixels(5))
            {
                canvas.DrawLine(y, bounds.Bottom, y + height, bounds.Top, m_paintInProgress);
            }

            canvas.Restore();
        }

        private void FireCursorMotion(TimelineEventArgs.TimelineAction action, DateTime position = new DateTime())
        {
            // When no position is passed, the event carries DateTime's default value.
            CursorMotion?.Invoke(this, new TimelineEventArgs(action, position));
        }

        private DateTime GetPosFor(int posX)
        {
            // Inverse of GetRelativeXPosFor, clamped to the window, with x taken relative to the
            // view's Left. Example: a 900 px width, a 3-minute window and 300 px from the left
            // give start plus 60 seconds.
            var fromLeft = posX - base.Left;
            if (fromLeft <= 0)
            {
                return m_startTimeUtc;
            }
            if (fromLeft >= base.Width)
            {
                return m_endTimeUtc;
            }

            var rangeInMs = (m_endTimeUtc - m_startTimeUtc).TotalMilliseconds;
            var deltaInMs = fromLeft*rangeInMs/base.Width;
            return m_startTimeUtc.AddMilliseconds(deltaInMs);
        }

        private int GetRelativeXPosFor(DateTime dateTimeUtc)
        {
            // A cached value is returned before the bounds checks; otherwise times outside the
            // window give -1. Example: a 900 px width and a 3-minute window put start plus 60
            // seconds at 60,000 times 900 over 180,000, which is 300.
            if (m_cachedXPosForDateTimes.ContainsKey(dateTimeUtc))
            {
                return m_cachedXPosForDateTimes[dateTimeUtc];
            }

            if (dateTimeUtc < m_startTimeUtc)
            {
                return -1;
            }

            if (dateTimeUtc > m_endTimeUtc)
            {
                return -1;
            }

            var rangeInMs = (m_endTimeUtc - m_startTimeUtc).TotalMilliseconds;
            var relXPos = Convert.ToInt32(((dateTimeUtc - m_startTimeUtc).TotalMilliseconds*base.Width)/rangeInMs);

            m_cachedXPosForDateTimes.Add(dateTimeUtc, relXPos);
            return relXPos;
        }

        private TimeSpan GetSpanFor(int deltaX)
        {
            // Only the magnitude is used, and OnRulerSlide applies the direction; milliseconds per
            // pixel come from the range divided by the width.
            deltaX = Math.Abs(deltaX);

            var relativeCoeff = m_currentTimelineRange.TotalMilliseconds/base.Width;
            return TimeSpan.FromMilliseconds(deltaX*relativeCoeff);
        }

        private void QueryTimelineData()
        {
            // This margin is twice the visible range, so the request covers the visible
            // window plus two full ranges on each side. Example: 3 minutes visible from 10:00 to
            // 10:03 queries 09:54 to 10:09.
            var queryMargin = m_currentTimelineRange + m_currentTimelineRange;

            var calculatedStartTimeUtc = m_startTimeUtc - queryMargin;
            var calculatedEndTimeUtc = m_endTimeUtc + queryMargin;

            // Nothing is requested before a handler is registered.
            Action<DateTime, DateTime> handler = m_timelineDataQueryHandler;
            if (handler != null)
            {
                handler(calculatedStartTimeUtc, calculatedEndTimeUtc);
            }
        }

        private void RunOnUiThread(Action action)
        {
            // Posting needs an Activity context; with any other context the action is dropped and
            // only a warning is logged, so tick updates and redraws queued this way do not happen.
            var activity = Context as Activity;
            if (activity != null)
            {
                activity.RunOnUiThread(action);
                return;
            }

            Logger.TraceWarning("Timeline's parent activity is null, could not post on UI thread");
        }

        #endregion

        #region TickMarker subclass

        /// <summary>
        /// Tick data fixed at construction; its label is computed on first read once the local time
        /// is cached.
        /// </summary>
        private class TickMarker
        {
            /// <summary>
            /// This local time converter is on the TickMarker's side so that we can have TickMarker objects
            /// without blocking the calling thread. This way the UI can be redrawn every time a conversion is cached,
            /// as well as keeping the call for each TickMarker to FormattedLocalTime to see if the conversion is done.
            /// </summary>
            private readonly Func<DateTime, DateTime?> m_funcLocalTimeConverter;

            private readonly Func<DateTime, string> m_funcTimeMarkerFormatter;
            private string m_formattedLocalTime;

            public string FormattedLocalTime
            {
                get
                {
                    // Until the conversion is cached, the label reads as empty and is retried on
                    // the next draw; once formatted, it is kept.
                    if (m_formattedLocalTime == null)
                    {
                        var localTime = m_funcLocalTimeConverter(Utc);
                        if (localTime != null)
                            m_formattedLocalTime = m_funcTimeMarkerFormatter(localTime.Value);
                    }
                    return m_formattedLocalTime ?? string.Empty;
                }
            }

            public bool IsMajorTick { get; private set; }
            public int Position { get; private set; }
            public DateTime Utc { get; private set; }

            public TickMarker(DateTime utc, bool isMajorTick, int position,
                Func<DateTime, string> funcTimeMarkerFormatter, Func<DateTime, DateTime?> funcLocalTimeConverter)
            {
                Utc = utc;
                IsMajorTick = isMajorTick;
                Position = position;
                m_funcTimeMarkerFormatter = funcTimeMarkerFormatter;
                m_funcLocalTimeConverter = funcLocalTimeConverter;
            }
        }

        #endregion
    }
}
