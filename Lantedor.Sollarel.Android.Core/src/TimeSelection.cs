/*
 * Draws a one-day horizontal timeline for the selected UTC time, with a background, recorded-video
 * ranges, motion bars scaled by level, bookmark icons, hourly ticks with labels, a cursor and an
 * optional invalid region. Assigning a new SelectedTimeUtc starts an asynchronous chain through
 * TimeZoneHelper. It converts the time to entity local, takes that local midnight and the next
 * one, converts both back to UTC and builds hourly TickMarkers. The first and last tick are the
 * timeline ends that every draw and touch calculation maps times against. Drawables exist only
 * while the view is visible, and TimeZoneHelper must be set and Context must be an Activity before
 * a time is assigned.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Text.Format;
using Android.Util;
using Android.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using App = Android.App;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using MotionEvent = Lantedor.ScMobile.Core.RestCommands.Xml.MotionEvent;

namespace Lantedor.Sollarel.Android.Core
{
    public class TimeSelection : View
    {
        #region Constants

        /// <summary>
        /// OnDayEndConvertedUtc turns this constant into a time span using the current timeline
        /// width, and FindSnappableBookmark uses that span as its snapping window.
        /// </summary>
        private const Int32 ClosestBookmarkDensityPixels = 5;     ///< Minimum number of pixel between to bookmarks to be considered distinct

        #endregion

        #region Members

        private Drawable m_availableRecording;
        private Drawable m_background;
        /// <summary>
        /// Used only by OnMeasure, and set by BuildDrawObjects. Until the view first becomes
        /// visible it holds 0.
        /// </summary>
        private Double m_backgroundHeightToWidthRatio;
        private Drawable m_bookmark;
        private Int32 m_bookmarkHeightPixels;
        private IEnumerable<Bookmark> m_bookmarks;
        private Int32 m_bookmarkWidthPixels;
        /// <summary>
        /// Null until a day-end conversion finishes after at least one draw has recorded the
        /// timeline width. While it is null, touches never snap to bookmarks.
        /// </summary>
        private TimeSpan? m_closestBookmarkTimespan;
        private Drawable m_cursorDrawable;
        private Double m_cursorWidthToHeightRatio;
        private Drawable m_invalidSelection;
        private Boolean m_is24HoursFormat;
        private Drawable m_motion;
        private IEnumerable<MotionEvent> m_motionBlocks;
        private Lazy<String> m_noRecordingMessage;
        private DateTime? m_startInvalidTimeUtc;
        private Paint m_textPaint;
        private Drawable m_tick;
        /// <summary>
        /// Hourly UTC instants from local day start to local day end, both ends included, so a
        /// 24-hour day gives 25 entries. With fewer than two, no data, ticks or cursor are drawn
        /// and touches select nothing.
        /// </summary>
        private TickMarker[] m_tickMarkers;
        private Double m_tickWidthToHeightRatio;
        /// <summary>
        /// Recorded on each OnDraw as the timeline band width. OnDayEndConvertedUtc needs it to
        /// derive the bookmark snapping window.
        /// </summary>
        private Int32? m_timelinewidthPixels;
        /// <summary>
        /// Null and empty both draw nothing. SetTimelineData turns an empty input into an empty
        /// array rather than null.
        /// </summary>
        private IEnumerable<TimeRangeWithRecording> m_timeRangesWithRecordedVideo;
        private Boolean m_timeSelectable;

        #endregion

        #region Events
        public event EventHandler<DateTime> TimeChanged;
        #endregion

        #region Properties

        /// <summary>
        /// Because the setter acts only on change, this initial value never starts a conversion. No
        /// tick markers exist until a different time is assigned.
        /// </summary>
        private DateTime m_selectedTimeUtc = new DateTime(2000, 01, 01, 13, 0, 0);
        public DateTime SelectedTimeUtc
        {
            get
            {
                return m_selectedTimeUtc;
            }
            set
            {
                // Assigning the current value again does nothing, so the timeline is not rebuilt.
                if (value != m_selectedTimeUtc)
                {
                    m_selectedTimeUtc = value;
                    // The conversion result is handled in OnSelectedTimeConvertedLocal, which
                    // continues the chain on the UI thread. Any drawing happens only after the
                    // whole chain finishes.
                    TimeZoneHelper.ConvertToEntityLocalAsync(value).ContinueWith(OnSelectedTimeConvertedLocal);
                }
            }
        }

        /// <summary>
        /// If set, will paint a rectangle from this time to the end of the slider denoting an invalid selection.
        /// </summary>
        public DateTime? StartInvalidTimeUtc
        {
            get
            {
                return m_startInvalidTimeUtc;
            }
            set
            {
                // A redraw is requested only on a real change: null to a time, a time to null, or
                // one time to another.
                if (m_startInvalidTimeUtc.HasValue != value.HasValue)
                {
                    m_startInvalidTimeUtc = value;
                    Invalidate();
                }
                else if (value.HasValue && m_startInvalidTimeUtc.Value != value.Value)
                {
                    m_startInvalidTimeUtc = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Reflects the text size set during the last OnDraw, a fifth of the canvas height. It
        /// returns 0 before the first build or after the drawables are released.
        /// </summary>
        public Int32 TextHeight
        {
            get
            {
                if (m_textPaint != null)
                    return Convert.ToInt32(m_textPaint.TextSize);
                return 0;
            }
        }

        public Boolean TimeSelectable
        {
            get
            {
                return m_timeSelectable;
            }
            set
            {
                m_timeSelectable = value;
                // Invalidates on every assignment, even an unchanged one, because the cursor is
                // drawn only when selectable.
                Invalidate();
            }
        }

        public TimeZoneHelper TimeZoneHelper { get; set; }

        #endregion

        #region Constructors

        public TimeSelection(Context context)
            : base(context)
        {
            // Build reads only settings and a lazy message. Drawables are created later, in
            // BuildDrawObjects, when the view becomes visible.
            Build(null);
        }

        public TimeSelection(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Build(attrs);
        }

        public TimeSelection(Context context, IAttributeSet attrs, Int32 defStyle)
            : base(context, attrs, defStyle)
        {
            Build(attrs);
        }

        /// <summary>
        /// The JNI-handle constructor skips Build, so the 24-hour flag stays false and the lazy
        /// message stays null on this path.
        /// </summary>
        protected TimeSelection(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {

        }

        #endregion

        #region Overrides
        protected override void OnDraw(Canvas canvas)
        {
            try
            {
                // The bottom fifth of the canvas is reserved for hour labels. For example, a 100
                // px tall canvas gets 20 px text, and the timeline band runs from the top to 20 px
                // above the bottom.
                m_textPaint.TextSize = canvas.Height / 5f;
                Rect availableTimelineBounds = new Rect(canvas.ClipBounds.Left, canvas.ClipBounds.Top, canvas.ClipBounds.Right, canvas.ClipBounds.Bottom - System.Convert.ToInt32(m_textPaint.TextSize));
                m_timelinewidthPixels = availableTimelineBounds.Width();

                m_background.Bounds = availableTimelineBounds;
                m_background.Draw(canvas);
                DrawRecordedVideo(canvas, availableTimelineBounds.Top, availableTimelineBounds.Bottom);
                DrawMotion(canvas, availableTimelineBounds.Top, availableTimelineBounds.Bottom);
                DrawBookmarks(canvas, availableTimelineBounds.Top, availableTimelineBounds.Bottom);

                // Ticks and the cursor depend on the marker array for positions. The data layers
                // above check the same condition internally.
                if (m_tickMarkers != null && m_tickMarkers.Length >= 2)
                {
                    DrawTimeMarkers(canvas);

                    if (m_timeSelectable)
                        DrawCursor(canvas);
                }
            }
            catch (Exception e)
            {
                // Any failure while drawing is logged, then every drawable is disposed, recreated
                // and a redraw is posted, so the next frame starts with fresh objects.
                Logger.TraceWarning(e);
                Logger.TraceWarning("Rebuilding TimeSelection draw objects and invalidating for a redraw");
                ReleaseDrawObjects();
                BuildDrawObjects();
                PostInvalidate();
            }
        }

        protected override void OnMeasure(Int32 widthMeasureSpec, Int32 heightMeasureSpec)
        {
            MeasureSpecMode heightSpecMode = MeasureSpec.GetMode(heightMeasureSpec);
            Int32 heightSpecSize = MeasureSpec.GetSize(heightMeasureSpec);
            MeasureSpec.GetMode(widthMeasureSpec);
            Int32 widthSpecSize = MeasureSpec.GetSize(widthMeasureSpec);

            // An exact height is used as given. Otherwise the height follows the background's
            // aspect ratio; for example, a width of 1000 with a ratio of 0.2 gives 200.
            Int32 minHeight = heightSpecSize;
            if (heightSpecMode != MeasureSpecMode.Exactly)
                minHeight = Convert.ToInt32(widthSpecSize * m_backgroundHeightToWidthRatio);

            SetMeasuredDimension(widthSpecSize, minHeight);
        }

        protected override void OnVisibilityChanged(View changedView, ViewStates visibility)
        {
            // Creating drawables on show and disposing them on hide keeps them alive only while
            // the view can draw.
            if (visibility == ViewStates.Visible)
                BuildDrawObjects();
            else
                ReleaseDrawObjects();

            base.OnVisibilityChanged(changedView, visibility);
        }

        /// <summary>
        /// Runs as a task continuation, not necessarily on the UI thread. A faulted conversion is
        /// logged and a cancelled one ends the chain silently, leaving the previous markers in
        /// place.
        /// </summary>
        private void OnDayEndConvertedUtc(System.Threading.Tasks.Task<DateTime> taskConvertedDayEndUtc, DateTime dayStartUtc)
        {
            if (taskConvertedDayEndUtc.IsFaulted)
            {
                Logger.TraceError(taskConvertedDayEndUtc.Exception);
                return;
            }

            if (taskConvertedDayEndUtc.IsCanceled)
                return;

            DateTime dayEndUtc = taskConvertedDayEndUtc.Result;

            // Build the time labels based on the selected time range
            List<TickMarker> tickMarkers = new List<TickMarker>();
            // Steps one hour at a time with the end included, so a day that converts to 23 UTC
            // hours yields 24 markers. Each TickMarker constructor waits on its own local-time
            // conversion.
            for (DateTime timeUtc = dayStartUtc; timeUtc <= dayEndUtc; timeUtc = timeUtc.AddHours(1))
            {
                tickMarkers.Add(new TickMarker(timeUtc, m_is24HoursFormat, TimeZoneHelper));
            }
            // The array is replaced as a whole, so draw code reading the old reference keeps a
            // consistent set.
            m_tickMarkers = tickMarkers.ToArray();

            RunOnUiThread(() =>
            {
                if (m_timelinewidthPixels.HasValue)
                {
                    // Margin seconds are range seconds times snap pixels over timeline width. For
                    // example, 86400 s, 10 px and 1000 px give 864 s, so a touch within about 14
                    // minutes of a bookmark snaps to it.
                    Int32 closestBookmarkDensityPixels = ScreenUtils.ConvertToPixels(ClosestBookmarkDensityPixels);
                    Double totalSecondsInRange = (dayEndUtc - dayStartUtc).TotalSeconds;
                    Double resultingSecondsMargin = totalSecondsInRange * closestBookmarkDensityPixels / m_timelinewidthPixels.Value;
                    m_closestBookmarkTimespan = TimeSpan.FromSeconds(resultingSecondsMargin);
                }

                Invalidate();
            });
        }

        private void OnDayStartConvertedUtc(System.Threading.Tasks.Task<DateTime> taskConvertedDayStartUtc, DateTime dayEndLocal)
        {
            if (taskConvertedDayStartUtc.IsFaulted)
            {
                Logger.TraceError(taskConvertedDayStartUtc.Exception);
                return;
            }

            if (taskConvertedDayStartUtc.IsCanceled)
                return;

            DateTime dayStartUtc = taskConvertedDayStartUtc.Result;

            // The day start is carried into the next continuation so both UTC ends are known
            // together when the markers are built.
            TimeZoneHelper.ConvertToUtcAsync(dayEndLocal).ContinueWith(t => OnDayEndConvertedUtc(t, dayStartUtc));
        }

        private void OnSelectedTimeConvertedLocal(System.Threading.Tasks.Task<DateTime> taskConvertSelectedTimeUtc)
        {
            if (taskConvertSelectedTimeUtc.IsFaulted)
            {
                Logger.TraceError(taskConvertSelectedTimeUtc.Exception);
                return;
            }

            if (taskConvertSelectedTimeUtc.IsCanceled)
                return;

            DateTime selectTimeCameraLocal = taskConvertSelectedTimeUtc.Result;

            RunOnUiThread(() =>
            {
                // The time-of-day is dropped to get the entity's local midnight. The next midnight
                // ends the range, so the timeline covers that local calendar day.
                DateTime dayStartLocal = new DateTime(selectTimeCameraLocal.Year, selectTimeCameraLocal.Month, selectTimeCameraLocal.Day, 0, 0, 0);
                DateTime dayEndLocal = dayStartLocal.AddDays(1);
                TimeZoneHelper.ConvertToUtcAsync(dayStartLocal).ContinueWith(t => OnDayStartConvertedUtc(t, dayEndLocal));
            });
        }

        public override Boolean OnTouchEvent(global::Android.Views.MotionEvent e)
        {
            // Only press and drag select, and only while selectable. Returning true claims the
            // gesture so later Move events keep arriving. Otherwise false leaves the event
            // unhandled.
            if ((e.Action == MotionEventActions.Down || e.Action == MotionEventActions.Move)
                && m_timeSelectable)
            {
                Int32 x = Convert.ToInt32(e.GetX());
                // Dragging left of the view clamps to the start of the day.
                if (x < 0)
                    x = 0;

                if (m_tickMarkers != null && m_tickMarkers.Length >= 2)
                {
                    DateTime startTime = m_tickMarkers[0].Utc;
                    Double dayDurationSeconds = (m_tickMarkers[m_tickMarkers.Length - 1].Utc - startTime).TotalSeconds;
                    // The touch x is scaled linearly across the day. For example, x 250 on a 1000
                    // px view over 86400 s gives 21600 s, six hours after the first marker.
                    Double newSelectedSeconds = dayDurationSeconds * x / Width;

                    // Set new minimum to be in bounds as Width can rarely be greater than the available width
                    if (newSelectedSeconds >= dayDurationSeconds)
                        newSelectedSeconds = dayDurationSeconds - 1;

                    DateTime oldTime = SelectedTimeUtc;
                    DateTime newSecondUtc = startTime.AddSeconds(newSelectedSeconds);

                    // A nearby bookmark wins over the exact touched time, so its timestamp can be
                    // hit without pixel-precise dragging.
                    if (FindSnappableBookmark(newSecondUtc, out Bookmark closestSnappableBookmark))
                         newSecondUtc = closestSnappableBookmark.TimestampUtc;

                    // The setter also restarts the timeline rebuild, even for a time on the same
                    // day.
                    SelectedTimeUtc = newSecondUtc;
                    // Listeners hear only real changes. Repeated Move events that resolve to the
                    // same instant raise nothing.
                    if(oldTime != newSecondUtc)
                        TimeChanged?.Invoke(this, newSecondUtc);
                }

                return true;
            }

            return false;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Replaces all three data sets at once and requests a redraw. Nulls are accepted and draw
        /// nothing.
        /// </summary>
        public void SetTimelineData(IEnumerable<VideoSequenceTimeRange> timeRangesWithRecordedVideo, IEnumerable<MotionEvent> motionBlocks, IEnumerable<Bookmark> bookmarks)
        {
            if (timeRangesWithRecordedVideo != null)
            {
                // Recording ranges are copied into a private array, while motion and bookmark
                // sequences are kept as given and enumerated again on every draw.
                m_timeRangesWithRecordedVideo = timeRangesWithRecordedVideo.Any() ? timeRangesWithRecordedVideo.Select(range => TimeRangeWithRecording.Create(range.StartTimeUtc, range.EndTimeUtc)).ToArray() : new TimeRangeWithRecording[] { };
            }
            else
            {
                m_timeRangesWithRecordedVideo = null;
            }

            m_motionBlocks = motionBlocks;
            m_bookmarks = bookmarks;

            Invalidate();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds all the components of a class instance.
        /// </summary>
        /// <param name="attrs">
        /// Set of attribute read from an XML resource or null.
        /// </param>
        private void Build(IAttributeSet attrs = null)
        {
            // Read once at construction. A later change to the system clock format is not picked
            // up by this instance.
            m_is24HoursFormat = DateFormat.Is24HourFormat(App.Application.Context);
            m_noRecordingMessage = new Lazy<String>(() => Resources.GetString(Resource.String.MessageNoRecordingAvailable));
        }

        private void BuildDrawObjects()
        {
            // Center alignment places each label's midpoint at the x passed to DrawText.
            m_textPaint = new Paint(PaintFlags.AntiAlias) { Color = Color.White, TextAlign = Paint.Align.Center };
            m_availableRecording = ContextCompat.GetDrawable(Context, Resource.Drawable.available_recording);
            m_motion = ContextCompat.GetDrawable(Context, Resource.Drawable.motion);
            m_bookmark = ContextCompat.GetDrawable(Context, Resource.Drawable.seek_bookmark);
            m_bookmarkHeightPixels = ScreenUtils.ConvertToPixels(10);
            // The bookmark width keeps the icon's aspect ratio. For example, a 20 by 40 intrinsic
            // icon drawn 20 px high becomes 10 px wide.
            Double iconWidthToHeightRatio = (Double)m_bookmark.IntrinsicWidth /m_bookmark.IntrinsicHeight;
            m_bookmarkWidthPixels = Convert.ToInt32(iconWidthToHeightRatio * m_bookmarkHeightPixels);
            m_background = ContextCompat.GetDrawable(Context, Resource.Drawable.timeselection_background);
            m_backgroundHeightToWidthRatio = (Double)m_background.IntrinsicHeight / m_background.IntrinsicWidth;
            m_tick = ContextCompat.GetDrawable(Context, Resource.Drawable.timeselection_tick);
            m_tickWidthToHeightRatio = (Double)m_tick.IntrinsicWidth / m_tick.IntrinsicHeight;
            m_cursorDrawable = ContextCompat.GetDrawable(Context, Resource.Drawable.timeselection_cursor);
            m_cursorWidthToHeightRatio = (Double)m_cursorDrawable.IntrinsicWidth / m_cursorDrawable.IntrinsicHeight;
            m_invalidSelection = ContextCompat.GetDrawable(Context, Resource.Drawable.timeselection_invalid);
        }

        /// <summary>
        /// Each bookmark icon is centered on its time's x position and hangs from the top of the
        /// timeline band at a fixed height.
        /// </summary>
        private void DrawBookmarks(Canvas canvas, Int32 top, Int32 bottom)
        {
            if (m_bookmarks != null && m_bookmarks.Any() && m_tickMarkers != null && m_tickMarkers.Length >= 2)
            {

                DateTime startOfTheDayUtc = m_tickMarkers[0].Utc;
                DateTime endOfTheDayUtc = m_tickMarkers[m_tickMarkers.Length - 1].Utc;

                Double secondsInADay = (endOfTheDayUtc - startOfTheDayUtc).TotalSeconds;
                Int32 availableWidth = canvas.ClipBounds.Right - canvas.ClipBounds.Left;

                m_bookmarks.ForEach(bookmark =>
                {
                    // For example, a bookmark at 12 hours into an 86400 s range on a 1000 px width
                    // maps to x 500, minus half the icon width.
                    Int32 left = Convert.ToInt32(((bookmark.TimestampUtc - startOfTheDayUtc).TotalSeconds * availableWidth) / secondsInADay) - m_bookmarkWidthPixels/2;
                    Int32 right = left + m_bookmarkWidthPixels;

                    m_bookmark.Bounds = new Rect(left, top, right, top + m_bookmarkHeightPixels);
                    m_bookmark.Draw(canvas);
                });
            }
        }

        /// <summary>
        /// Only called when markers exist and selection is enabled. The cursor spans from the
        /// canvas top to the top of the label band, centered on the selected time.
        /// </summary>
        private void DrawCursor(Canvas canvas)
        {
            DateTime startOfTheDayUtc = m_tickMarkers[0].Utc;
            DateTime endOfTheDayUtc = m_tickMarkers[m_tickMarkers.Length - 1].Utc;

            Double secondsInADay = (endOfTheDayUtc - startOfTheDayUtc).TotalSeconds;
            Double selectedTimeSeconds = (SelectedTimeUtc - startOfTheDayUtc).TotalSeconds;
            Double availableWidth = canvas.ClipBounds.Right - canvas.ClipBounds.Left;
            Double cursorCenter = (selectedTimeSeconds * availableWidth) / secondsInADay;

            Int32 cursorHeight = canvas.Height - Convert.ToInt32(m_textPaint.TextSize);
            Double cursorWidth = m_cursorWidthToHeightRatio * cursorHeight;

            Rect drawingBounds = new Rect(Convert.ToInt32(cursorCenter - cursorWidth / 2), 0, Convert.ToInt32(cursorCenter + cursorWidth / 2), cursorHeight);

            m_cursorDrawable.Bounds = drawingBounds;
            m_cursorDrawable.Draw(canvas);

            // The invalid overlay shares the background's vertical bounds set in OnDraw and runs
            // from the invalid start time to the right edge. It appears only when the cursor is
            // drawn.
            if (m_startInvalidTimeUtc.HasValue)
            {
                Double selectedInvalidTimeSeconds = (m_startInvalidTimeUtc.Value - startOfTheDayUtc).TotalSeconds;
                Double invalidTimeLeft = (selectedInvalidTimeSeconds * availableWidth) / secondsInADay;

                m_invalidSelection.Bounds = new Rect(Convert.ToInt32(invalidTimeLeft), m_background.Bounds.Top, m_background.Bounds.Right, m_background.Bounds.Bottom);
                m_invalidSelection.Draw(canvas);
            }
        }

        /// <summary>
        /// Each motion event becomes a bar starting at its timestamp, spanning its duration, and
        /// rising from the band bottom in proportion to its level.
        /// </summary>
        private void DrawMotion(Canvas canvas, Int32 top, Int32 bottom)
        {
            if (m_motionBlocks != null && m_motionBlocks.Any() && m_tickMarkers != null && m_tickMarkers.Length >= 2)
            {

                DateTime startOfTheDayUtc = m_tickMarkers[0].Utc;
                DateTime endOfTheDayUtc = m_tickMarkers[m_tickMarkers.Length - 1].Utc;

                Double secondsInADay = (endOfTheDayUtc - startOfTheDayUtc).TotalSeconds;
                Int32 availableWidth = canvas.ClipBounds.Right - canvas.ClipBounds.Left;

                m_motionBlocks.ForEach(motion =>
                {
                    Int32 left = Convert.ToInt32(((motion.TimestampUtc - startOfTheDayUtc).TotalSeconds * availableWidth) / secondsInADay);
                    Int32 width = Convert.ToInt32((motion.Duration.TotalSeconds * availableWidth) / secondsInADay);
                    Int32 right = left + width;

                    // The level is treated as a percentage of band height. For example, level 50
                    // on an 80 px band gives a 40 px bar.
                    Int32 barHeight = Convert.ToInt32(((bottom - top) * motion.Level) / 100);
                    Int32 barTop = bottom - barHeight;

                    // Events too short to cover a pixel are widened to 1 px so they stay visible.
                    if (left == right)
                        right += 1;

                    m_motion.Bounds = new Rect(left, barTop, right, bottom);
                    m_motion.Draw(canvas);
                });
            }
        }

        /// <summary>
        /// Each recorded range fills the full band height between the x positions of its start and
        /// end.
        /// </summary>
        private void DrawRecordedVideo(Canvas canvas, Int32 top, Int32 bottom)
        {
            if (m_timeRangesWithRecordedVideo != null && m_timeRangesWithRecordedVideo.Any() && m_tickMarkers != null && m_tickMarkers.Length >= 2)
            {

                DateTime startOfTheDayUtc = m_tickMarkers[0].Utc;
                DateTime endOfTheDayUtc = m_tickMarkers[m_tickMarkers.Length - 1].Utc;

                Double secondsInADay = (endOfTheDayUtc - startOfTheDayUtc).TotalSeconds;
                Int32 availableWidth = canvas.ClipBounds.Right - canvas.ClipBounds.Left;

                m_timeRangesWithRecordedVideo.ForEach(range =>
                {
                    Int32 left = Convert.ToInt32(((range.StartTimeUtc - startOfTheDayUtc).TotalSeconds * availableWidth) / secondsInADay);
                    Int32 right = Convert.ToInt32(((range.EndTimeUtc - startOfTheDayUtc).TotalSeconds * availableWidth) / secondsInADay);

                    m_availableRecording.Bounds = new Rect(left, top, right, bottom);
                    m_availableRecording.Draw(canvas);
                });
            }
        }

        /// <summary>
        /// Splits the canvas width into one segment per hour. The first and last markers sit at the
        /// edges and are skipped, leaving inner hours with a tick and a label.
        /// </summary>
        private void DrawTimeMarkers(Canvas canvas)
        {
            Double tickWidth = m_tickWidthToHeightRatio * canvas.Height;
            // For example, 25 markers on 1000 px give 41.67 px per hour, so marker 6 sits at 250
            // px.
            Double timelineWidth = (Double)canvas.Width / (m_tickMarkers.Length - 1);

            // Start at 1 to ignore first and last time marker
            for (Int32 i = 1; i <= m_tickMarkers.Length - 2; i++)
            {
                Int32 left = Convert.ToInt32(i * timelineWidth - tickWidth / 2);
                Int32 right = Convert.ToInt32(i * timelineWidth + (tickWidth / 2));

                m_tick.Bounds = new Rect(left, 0, right, canvas.Height - Convert.ToInt32(m_textPaint.TextSize));
                m_tick.Draw(canvas);

                // The label baseline is the canvas bottom, inside the band reserved by OnDraw.
                canvas.DrawText(m_tickMarkers[i].HourLabel, left, canvas.Height, m_textPaint);
            }
        }

        /// <summary>
        /// If the selected seconds are within the minimum range, get the closest bookmarks in case there is one.
        /// </summary>
        private Boolean FindSnappableBookmark(DateTime utcTime, out Bookmark closestBookmark)
        {
            // No snapping happens until the snap window has been computed. The bookmark with the
            // smallest absolute distance is chosen, and ties go to the earliest in sequence order.
            if (m_bookmarks != null && m_closestBookmarkTimespan.HasValue && m_bookmarks.Any())
            {
                var closest = m_bookmarks.Select(b => Tuple.Create(Math.Abs((b.TimestampUtc - utcTime).TotalSeconds), b)).OrderBy(x => x.Item1).First();
                // The comparison is inclusive, so a bookmark exactly at the margin still snaps.
                if (TimeSpan.FromSeconds(closest.Item1) <= m_closestBookmarkTimespan.Value)
                {
                    closestBookmark = closest.Item2;
                    return true;
                }
            }

            closestBookmark = null;
            return false;
        }

        /// <summary>
        /// Each field is cleared before its object is disposed. Ratios and bookmark sizes are kept,
        /// and BuildDrawObjects recomputes them anyway.
        /// </summary>
        private void ReleaseDrawObjects()
        {
            {
                var obj = m_textPaint;
                m_textPaint = null;
                obj?.Dispose();
            }

            {
                var obj = m_availableRecording;
                m_availableRecording = null;
                obj?.Dispose();
            }

            {
                var obj = m_motion;
                m_motion = null;
                obj?.Dispose();
            }

            {
                var obj = m_bookmark;
                m_bookmark = null;
                obj?.Dispose();
            }

            {
                var obj = m_background;
                m_background = null;
                obj?.Dispose();
            }

            {
                var obj = m_tick;
                m_tick = null;
                obj?.Dispose();
            }

            {
                var obj = m_cursorDrawable;
                m_cursorDrawable = null;
                obj?.Dispose();
            }

            {
                var obj = m_invalidSelection;
                m_invalidSelection = null;
                obj?.Dispose();
            }
        }

        /// <summary>
        /// The view must be hosted in an Activity, because the cast throws otherwise.
        /// </summary>
        private void RunOnUiThread(Action action)
        {
            ((App.Activity) Context).RunOnUiThread(action);
        }

        #endregion

        #region Inner Classes

        /// <summary>
        /// Pairs an hourly UTC instant with its entity-local time and the label shown under its
        /// tick.
        /// </summary>
        private class TickMarker
        {
            public String HourLabel { get; private set; }

            public DateTime Local { get; private set; }

            public DateTime Utc { get; private set; }

            public TickMarker(DateTime utc, Boolean is24HFormat, TimeZoneHelper tzHelper)
            {
                Utc = utc;
                // Waits synchronously for the conversion, so each marker costs one blocking call.
                Local = tzHelper.ConvertToEntityLocalAsync(utc).Result;
                if (Local.Hour == 24)
                {
                    HourLabel = "0";
                }
                else if (is24HFormat)
                {
                    // In 24-hour mode, labels run 0 to 23. In 12-hour mode, hours above 12 drop by
                    // 12 (15 becomes "3"), while 0 and 12 print unchanged.
                    HourLabel = Local.Hour.ToString("D", CultureInfo.InvariantCulture);
                }
                else if (Local.Hour <= 12)
                {
                    HourLabel = Local.Hour.ToString("D", CultureInfo.InvariantCulture);
                }
                else
                {
                    HourLabel = (Local.Hour - 12).ToString("D", CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Private copy of a recorded range's start and end, built from the inputs passed to
        /// SetTimelineData.
        /// </summary>
        private class TimeRangeWithRecording
        {
            public DateTime EndTimeUtc { get; private set; }

            public DateTime StartTimeUtc { get; private set; }

            public static TimeRangeWithRecording Create(DateTime startTimeUtc, DateTime endTimeUtc)
            {
                return new TimeRangeWithRecording()
                {
                    StartTimeUtc = startTimeUtc,
                    EndTimeUtc = endTimeUtc
                };
            }
        }

        #endregion
    }
}
