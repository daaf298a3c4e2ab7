/*
 * A custom view that draws one day of a timeline: a background, recorded video ranges, motion bars
 * scaled by level, bookmarks, hourly ticks with labels, and a cursor the user can drag. Setting
 * SelectedTimeUtc starts an asynchronous chain through TimeZoneHelper: convert to entity local
 * time, take that day's local midnight and the next one, convert both to UTC, then build hourly
 * TickMarkers and a bookmark snap span, and invalidate on the UI thread. Drawing and touch both
 * treat the first and last tick marker as the day's bounds and map seconds to pixels linearly;
 * with fewer than two markers only the background is drawn. Drawables are created when the view
 * becomes visible and released otherwise.
 */
namespace Lantedor.ScMobile.Android.Core
{
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Activities;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Common;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using global::Android.App;
using global::Android.Content;
using global::Android.Graphics;
using global::Android.Graphics.Drawables;
using global::Android.Runtime;
using global::Android.Text.Format;
using global::Android.Util;
using global::Android.Views;
using global::Android.Widget;
using ViewModels.About;
using Application = global::Android.App.Application;
using MotionEvent = Lantedor.ScMobile.Core.RestCommands.Xml.MotionEvent;

/// <summary>
/// Selectable hour timeline for a given day, showing available recordings.
/// </summary>
public class TimeSelection : global::Android.Views.View
{
    /// <summary>
    /// Snap radius handed to ScreenUtils.ConvertToPixels; OnDayEndConvertedUtc turns the resulting
    /// pixels into m_closestBookmarkTimespan.
    /// </summary>
    private const int ClosestBookmarkDensityPixels = 5;
    private Drawable m_availableRecording;
    private Drawable m_background;
    /// <summary>
    /// Used by OnMeasure to derive the height from the width; it stays 0 until BuildDrawObjects has
    /// run.
    /// </summary>
    private double m_backgroundHeightToWidthRatio;
    private Drawable m_bookmark;
    /// <summary>
    /// Every bookmark is drawn at this fixed height; its width follows from the drawable's aspect
    /// ratio.
    /// </summary>
    private int m_bookmarkHeightPixels;
    //In this enumerable local time is shown for all TimeStampUtc.
    private IEnumerable<Bookmark> m_bookmarks;
    //Cached pixel size for a bookmark.
    private int m_bookmarkWidthPixels;
    //Closest bookmark to the updated timespan.
    private TimeSpan? m_closestBookmarkTimespan;
    private Drawable m_cursorDrawable;
    /// <summary>
    /// The cursor's width is this ratio times the height of the area above the text strip.
    /// </summary>
    private double m_cursorWidthToHeightRatio;
    private Drawable m_invalidSelection;
    private bool m_is24HoursFormat;
    private Drawable m_motion;
    private IEnumerable<MotionEvent> m_motionBlocks;
    private Lazy<string> m_noRecordingMessage;
    /// <summary>
    /// DrawCursor shades from this time to the right edge of the background, but only while the
    /// view is selectable.
    /// </summary>
    private DateTime? m_startInvalidTimeUtc;
    private DateTime m_selectedTimeUtc = new DateTime(2000, 1, 1, 13, 0, 0); // Initialize to some date that doesn't appear in the archive so it doesn't get reset the first time it's set.
    private Paint m_textPaint;
    private Drawable m_tick;
    /// <summary>
    /// One marker per UTC hour from day start to day end, both included. Replaced as a whole array
    /// from a background continuation.
    /// </summary>
    private TickMarker[] m_tickMarkers;
    /// <summary>
    /// The tick's width is this ratio times the full canvas height.
    /// </summary>
    private double m_tickWidthToHeightRatio;
    /// <summary>
    /// Null until the first OnDraw. While it is null, no snap span is computed, so touches never
    /// snap to bookmarks.
    /// </summary>
    private int? m_timelinewidthPixels;
    //In this enumerable, local time is shown for all UTC DateTimes.
    private IEnumerable<TimeRangeWithRecording> m_timeRangesWithRecordedVideo;
    /// <summary>
    /// When false, the cursor is not drawn and touch events are not consumed.
    /// </summary>
    private bool m_timeSelectable;

    public DateTime SelectedTimeUtc
    {
        get { return m_selectedTimeUtc; }
        set
        {
            // Setting an equal value does nothing, so the tick rebuild chain is not restarted. The
            // setter returns before the tick markers update, and it calls TimeZoneHelper directly,
            // so that helper must be set first.
            if (value != m_selectedTimeUtc)
            {
                m_selectedTimeUtc = value;
                TimeZoneHelper.ConvertToEntityLocalAsync(value).ContinueWith(OnSelectedTimeConvertedLocal);
            }
        }
    }

    public DateTime? StartInvalidTimeUtc
    {
        get { return m_startInvalidTimeUtc; }
        set
        {
            // Redraws only on a real change: null to value, value to null, or two different
            // values. Setting the same value twice does nothing.
            if (m_startInvalidTimeUtc.HasValue != value.HasValue)
            {
                m_startInvalidTimeUtc = value;
                Invalidate();
            }
            else if (value.HasValue && (m_startInvalidTimeUtc.Value != value.Value))
            {
                m_startInvalidTimeUtc = value;
                Invalidate();
            }
        }
    }

    public int TextHeight
    {
        get
        {
            // Returns 0 before BuildDrawObjects has run and after ReleaseDrawObjects.
            if (m_textPaint == null)
                return 0;
            return Convert.ToInt32(m_textPaint.TextSize);
        }
    }

    public bool TimeSelectable
    {
        get { return m_timeSelectable; }
        set
        {
            // Invalidates on every set, even when the value is unchanged.
            m_timeSelectable = value;
            Invalidate();
        }
    }

    public TimeZoneHelper TimeZoneHelper { get; set; }

    /// <summary>
    /// Raised only from touch input when the time actually changes, never when SelectedTimeUtc is
    /// set in code.
    /// </summary>
    public event EventHandler<DateTime> TimeChanged;

    public TimeSelection(Context context)
        : base(context)
    {
        Build();
    }

    public TimeSelection(Context context, IAttributeSet attrs)
        : base(context, attrs)
    {
        Build(attrs);
    }

    public TimeSelection(Context context, IAttributeSet attrs, int defStyle)
        : base(context, attrs, defStyle)
    {
        Build(attrs);
    }

    /// <summary>
    /// This constructor skips Build, so m_is24HoursFormat stays false and labels use the 12-hour
    /// path.
    /// </summary>
    protected TimeSelection(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }

    protected override void OnDraw(Canvas canvas)
    {
        try
        {
            //We reserve the bottom part of the timeline for the text.
            m_textPaint.TextSize = canvas.Height / 5.0f;
            // TextSize is one fifth of the canvas height. A 100 px tall view gets a 20 px text
            // strip, and the background takes the top 80 px.
            var backgroundBounds = new Rect(canvas.ClipBounds.Left, canvas.ClipBounds.Top, canvas.ClipBounds.Right, canvas.ClipBounds.Bottom - Convert.ToInt32(m_textPaint.TextSize));

            //Essentialy cache the available width for the motion and video drawing methods.
            m_timelinewidthPixels = backgroundBounds.Width();

            //Draw the backgound.
            m_background.Bounds = backgroundBounds;
            // Later layers paint over earlier ones, in this order: video ranges, then motion, then
            // bookmarks, then ticks and cursor.
            m_background.Draw(canvas);

            // Draw the recorded video timespans.
            DrawRecordedVideo(canvas, backgroundBounds.Top, backgroundBounds.Bottom);

            //Draw the motion.
            DrawMotion(canvas, backgroundBounds.Top, backgroundBounds.Bottom);

            //Draw the bookmarks.
            DrawBookmarks(canvas, backgroundBounds.Top, backgroundBounds.Bottom);

            //Draw The timeticks and cursor.
            if (m_tickMarkers != null && m_tickMarkers.Length >= 2)
            {
                // Ticks and the cursor need two markers, because the day's length is the span from
                // the first marker to the last.
                DrawTimeMarkers(canvas);
                if (m_timeSelectable)
                {
                    DrawCursor(canvas);
                }
            }
        }
        catch (Exception e)
        {
            // The exception is logged and not rethrown. The drawables are recreated, and
            // PostInvalidate queues another draw.
            Logger.TraceWarning(e);
            Logger.TraceWarning("Rebuilding TimeSelection draw objects and invalidating for a redraw");

            //Must not crash in draw. Somehow, the controls gets messed up sometime, don't know how.
            //So, try this.
            ReleaseDrawObjects();
            BuildDrawObjects();
            PostInvalidate();
        }
    }

    protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
    {
        //Get out to an hardcoded side ratio.
        MeasureSpecMode specHeightMode = MeasureSpec.GetMode(heightMeasureSpec);

        int specHeightSize = MeasureSpec.GetSize(heightMeasureSpec);
        MeasureSpec.GetMode(widthMeasureSpec); //This cannot be removed. If removed, Xamarin won't call OnMeasure 2nd time to measure child (and so the Timeline will have the same size as the container).

        int specWidthSize = MeasureSpec.GetSize(widthMeasureSpec);

        var height = specHeightSize;
        // When the height is not fixed, it is derived from the width. For example, width 600 with
        // a ratio of 0.2 gives a height of 120. The width always comes from the spec size.
        if (specHeightMode != MeasureSpecMode.Exactly)
        {
            height = Convert.ToInt32(specWidthSize * m_backgroundHeightToWidthRatio);
        }
        SetMeasuredDimension(specWidthSize, height);
    }

    protected override void OnVisibilityChanged(View changedView, [GeneratedEnum] ViewStates visibility)
    {
        int visible = Convert.ToInt32(ViewStates.Visible);
        // Visible creates new drawables. Any other state, Invisible or Gone, releases them.
        if (visibility == (ViewStates)(visible))
        {
            BuildDrawObjects();
        }
        else
        {
            ReleaseDrawObjects();
        }
        base.OnVisibilityChanged(changedView, visibility);
    }

    /// <summary>
    /// Last step of the chain. It receives the day end in UTC, plus the UTC day start captured by
    /// the previous step.
    /// </summary>
    private void OnDayEndConvertedUtc(Task<DateTime> taskConvertedDayEndUtc, DateTime dayStartUtc)
    {
        // A fault is logged and a cancellation is ignored. In both cases the markers of the
        // previous day stay in place.
        if (taskConvertedDayEndUtc.IsFaulted)
        {
            Logger.TraceError(taskConvertedDayEndUtc.Exception);
            return;
        }

        if (taskConvertedDayEndUtc.IsCanceled)
        {
            return;
        }

        var dayEndUtc = taskConvertedDayEndUtc.Result;

        //Compute the tickmarks.
        var tickMark = new List<TickMarker>();
        // The loop includes its end point. A 24-hour day gives 25 markers, from midnight to the
        // next midnight; a 23-hour day gives 24.
        for (var utc = dayStartUtc; utc <= dayEndUtc; utc = utc.AddHours(1.0))
        {
            // Each marker waits synchronously for its own local-time conversion while running on
            // this continuation's thread.
            var marker = new TickMarker(utc, m_is24HoursFormat, TimeZoneHelper);
            tickMark.Add(marker);
        }
        m_tickMarkers = tickMark.ToArray();

        RunOnUiThread(
            () =>
            {
                // We cannot get the computed size in the OnMeasure. Doing it here will waste a little bit of memory 
                // (the Rect in ClipBounds.It is only updated during OnDraw with owner layout width/height.
                if (m_timelinewidthPixels != null)
                {
                    // The snap span is seconds per pixel times the snap pixels. For an 86400 s day
                    // on 1080 px with a 15 px radius: 86400 * 15 / 1080 = 1200 s, which is 20
                    // minutes.
                    var closestDensityPixels = ScreenUtils.ConvertToPixels(ClosestBookmarkDensityPixels);
                    var totalSecondsInADay = (dayEndUtc - dayStartUtc).TotalSeconds;
                    var bookmarkDensitySeconds = totalSecondsInADay * closestDensityPixels / m_timelinewidthPixels.Value;
                    m_closestBookmarkTimespan = TimeSpan.FromSeconds(bookmarkDensitySeconds);
                }

                Invalidate();
            });
    }

    /// <summary>
    /// Middle step of the chain. It passes the UTC day start on and converts the local day end.
    /// Converting each end separately lets the day be longer or shorter than 24 hours.
    /// </summary>
    private void OnDayStartConvertedUtc(Task<DateTime> taskConvertedDayStartUtc, DateTime dayEndLocal)
    {
        if (taskConvertedDayStartUtc.IsFaulted)
        {
            Logger.TraceError(taskConvertedDayStartUtc.Exception);
            return;
        }

        if (taskConvertedDayStartUtc.IsCanceled)
        {
            return;
        }

        var dayStartUtc = taskConvertedDayStartUtc.Result;
        TimeZoneHelper.ConvertToUtcAsync(dayEndLocal).ContinueWith(t => OnDayEndConvertedUtc(t, dayStartUtc));
    }

    /// <summary>
    /// First step of the chain. It gets the selected time in entity local time.
    /// </summary>
    private void OnSelectedTimeConvertedLocal(Task<DateTime> taskConvertSelectedTimeUtc)
    {
        if (taskConvertSelectedTimeUtc.IsFaulted)
        {
            Logger.TraceError(taskConvertSelectedTimeUtc.Exception);
            return;
        }

        if (taskConvertSelectedTimeUtc.IsCanceled)
        {
            return;
        }

        var selectTimeCameraLocal = taskConvertSelectedTimeUtc.Result;

        RunOnUiThread(
                () =>
                {
                    // Local midnight of the selected day, with the time of day dropped; the day
                    // end is the following midnight.
                    var dayStartLocal = new DateTime(selectTimeCameraLocal.Year, selectTimeCameraLocal.Month, selectTimeCameraLocal.Day,
                        0, 0, 0);
                    var dayEndLocal = dayStartLocal.AddDays(1);
                    TimeZoneHelper.ConvertToUtcAsync(dayStartLocal)
                        .ContinueWith(t => OnDayStartConvertedUtc(t, dayEndLocal));
                });
    }

    public override bool OnTouchEvent(global::Android.Views.MotionEvent e)
    {
        // Only Down and Move select a time. Up, Cancel and every other action return false.
        if (e.Action == MotionEventActions.Down || e.Action == MotionEventActions.Move)
        {
            if (m_timeSelectable)
            {
                //Get X 
                var x = Convert.ToInt32(e.GetX());
                // A negative x is clamped to 0. An x past the right edge is handled by the seconds
                // clamp below.
                x = x < 0 ? 0 : x;

                //Which day?
                if (m_tickMarkers != null && m_tickMarkers.Length >= 2)
                {
                    var dayStartUtc = m_tickMarkers[0].Utc;
                    var totalSeconds = (m_tickMarkers[m_tickMarkers.Length - 1].Utc - dayStartUtc).TotalSeconds;
                    // Position scales linearly with the view's Width. For example, x 250 of 1000
                    // on an 86400 s day gives 21600 s, which is six hours after day start.
                    var seconds = totalSeconds * x / Width;
                    if (seconds >= totalSeconds)
                    {
                        // Keeps the time one second before day end, so a touch at the right edge
                        // never selects the next midnight.
                        seconds = totalSeconds - 1.0;
                    }

                    var currentTime = SelectedTimeUtc;
                    var newTime = dayStartUtc.AddSeconds(seconds);


                    //If found a close bookmark...
                    Bookmark bookmark;
                    // A bookmark within m_closestBookmarkTimespan replaces the touched time with
                    // the bookmark's exact timestamp.
                    if (FindSnappableBookmark(newTime, out bookmark))
                    {
                        newTime = bookmark.TimestampUtc;
                    }

                    SelectedTimeUtc = newTime;
                    // The event fires only on a change, so dragging within the same snapped
                    // bookmark raises nothing.
                    if (currentTime != newTime)
                    {
                        TimeChanged?.Invoke(this, newTime);
                    }
                }
                // Consumes the touch whenever the view is selectable, even while no markers exist
                // yet.
                return true;
            }
        }
        return false;
    }

    public void SetTimelineData(IEnumerable<VideoSequenceTimeRange> timeRangesWithRecordedVideo, IEnumerable<MotionEvent> motionBlocks, IEnumerable<Bookmark> bookmarks)
    {
        // Null and empty stay distinct, but neither draws anything. Ranges are copied into an
        // array; motion and bookmarks are kept as given and enumerated on every draw.
        if (timeRangesWithRecordedVideo != null)
        {
            if (timeRangesWithRecordedVideo.Any())
            {
                m_timeRangesWithRecordedVideo = timeRangesWithRecordedVideo.Select(range => TimeRangeWithRecording.Create(range.StartTimeUtc, range.EndTimeUtc)).ToArray();
            }
            else
            {
                m_timeRangesWithRecordedVideo = new TimeRangeWithRecording[] { };
            }
        }
        else
        {
            m_timeRangesWithRecordedVideo = null;
        }

        m_motionBlocks = motionBlocks;
        m_bookmarks = bookmarks;

        Invalidate();
    }

    private void Build(IAttributeSet attrs = null)
    {
        // The 12- or 24-hour setting is read once, at construction.
        m_is24HoursFormat = DateFormat.Is24HourFormat(Application.Context);
        m_noRecordingMessage = new Lazy<string>(() => Resources.GetString(Resource.String.MessageNoRecordingAvailable));
    }

    /// <summary>
    /// Creates every object OnDraw uses without null checks. Called when the view becomes visible
    /// and from OnDraw's recovery path.
    /// </summary>
    private void BuildDrawObjects()
    {
        m_textPaint = new Paint(PaintFlags.AntiAlias)
        {
            Color = Color.White,
            TextAlign = Paint.Align.Center
        };

        m_availableRecording = Resources.GetDrawable(Resource.Drawable.available_recording);
        m_motion = Resources.GetDrawable(Resource.Drawable.motion);

        //Get the bookmark drawable.
        m_bookmark = Resources.GetDrawable(Resource.Drawable.seek_bookmark);
        m_bookmarkHeightPixels = ScreenUtils.ConvertToPixels(10);
        // Example: a 20x40 intrinsic drawable gives a ratio of 0.5, so a 30 px height gives a 15
        // px width.
        var widthToHeightRatio = 1.0 * m_bookmark.IntrinsicWidth / m_bookmark.IntrinsicHeight;
        m_bookmarkWidthPixels = Convert.ToInt32(widthToHeightRatio * m_bookmarkHeightPixels);

        //Load resources.
        m_background = Resources.GetDrawable(Resource.Drawable.timeselection_background);
        m_backgroundHeightToWidthRatio = 1.0 * m_background.IntrinsicHeight / m_background.IntrinsicWidth;
        m_tick = Resources.GetDrawable(Resource.Drawable.timeselection_tick);
        m_tickWidthToHeightRatio = 1.0 * m_tick.IntrinsicWidth / m_tick.IntrinsicHeight;
        m_cursorDrawable = Resources.GetDrawable(Resource.Drawable.timeselection_cursor);
        m_cursorWidthToHeightRatio = 1.0 * m_cursorDrawable.IntrinsicWidth / m_cursorDrawable.IntrinsicHeight;
        m_invalidSelection = Resources.GetDrawable(Resource.Drawable.timeselection_invalid);
    }

    private void DrawBookmarks(Canvas canvas, int top, int bottom)
    {
        if (m_bookmarks != null && m_bookmarks.Any() && m_tickMarkers != null && m_tickMarkers.Length >= 2)
        {
            var startOfTheDayUtc = m_tickMarkers[0].Utc;
            var endOfTheDayUtc = m_tickMarkers[m_tickMarkers.Length - 1].Utc;
            var secondsInADay = (endOfTheDayUtc - startOfTheDayUtc).TotalSeconds;

            // Uses the clip width, which is the same width the background was given.
            var availableWidth = canvas.ClipBounds.Right - canvas.ClipBounds.Left;

            m_bookmarks.ForEach(bookmark =>
            {
                // Centred on the timestamp, at the top of the background. Noon on an 86400 s day
                // over 1000 px gives 500; with a 15 px width, 15/2 is 7 in integer math, so the
                // bookmark spans 493 to 508.
                var startX = Convert.ToInt32((bookmark.TimestampUtc - startOfTheDayUtc).TotalSeconds * availableWidth / secondsInADay) - m_bookmarkWidthPixels / 2;
                var endX = startX + m_bookmarkWidthPixels;
                m_bookmark.Bounds = new Rect(startX, top, endX, top + m_bookmarkHeightPixels);
                m_bookmark.Draw(canvas);
            });
        }
    }

    private void DrawCursor(Canvas canvas)
    {
        //Compute X of the cursor.
        var startOfTheDay = m_tickMarkers[0].Utc;
        var endOfTheDay = m_tickMarkers[m_tickMarkers.Length - 1].Utc;
        var totalSeconds = (endOfTheDay - startOfTheDay).TotalSeconds;
        // Same linear mapping as the other layers: seconds since day start times width, divided by
        // the seconds in the day.
        var cursorX = (SelectedTimeUtc - startOfTheDay).TotalSeconds * (canvas.ClipBounds.Right - canvas.ClipBounds.Left) / totalSeconds;

        //Draw it.
        var availableHeight = canvas.Height - Convert.ToInt32(m_textPaint.TextSize);
        var cursorWidth = m_cursorWidthToHeightRatio * availableHeight;
        m_cursorDrawable.Bounds = new Rect(Convert.ToInt32(cursorX - cursorWidth / 2.0), 0, Convert.ToInt32(cursorX + cursorWidth / 2.0), availableHeight);
        m_cursorDrawable.Draw(canvas);

        //If have start invalid time, draw it.
        if (m_startInvalidTimeUtc.HasValue)
        {
            var invalidX = (m_startInvalidTimeUtc.Value - startOfTheDay).TotalSeconds * (canvas.ClipBounds.Right - canvas.ClipBounds.Left) / totalSeconds;
            // Shades from the invalid start to the background's right edge, within the
            // background's vertical bounds. It is drawn after the cursor, so it covers it.
            m_invalidSelection.Bounds = new Rect(Convert.ToInt32(invalidX), m_background.Bounds.Top, m_background.Bounds.Right, m_background.Bounds.Bottom);
            m_invalidSelection.Draw(canvas);
        }
    }

    private void DrawMotion(Canvas canvas, int top, int bottom)
    {
        if (m_motionBlocks != null && m_motionBlocks.Any() && m_tickMarkers != null && m_tickMarkers.Length >= 2)
        {
            var startOfTheDayUtc = m_tickMarkers[0].Utc;
            var endOfTheDayUtc = m_tickMarkers[m_tickMarkers.Length - 1].Utc;
            var secondsInADay = (endOfTheDayUtc - startOfTheDayUtc).TotalSeconds;

            var availableWidth = canvas.ClipBounds.Right - canvas.ClipBounds.Left;

            m_motionBlocks.ForEach(motion =>
            {
                var startX = Convert.ToInt32((motion.TimestampUtc - startOfTheDayUtc).TotalSeconds * availableWidth / secondsInADay);
                var width = Convert.ToInt32((motion.Duration.TotalSeconds) * availableWidth / secondsInADay);
                var endX = startX + width;
                // Level acts as a percentage of the background height, and the multiplication is
                // done in long. Level 50 on an 80 px band gives a 40 px bar rising from the
                // bottom.
                var height = Convert.ToInt32((bottom - top) * (long)motion.Level / 100L);
                var topY = bottom - height;
                // A block narrower than one pixel is widened to 1 px so that short motion stays
                // visible.
                if (startX == endX)
                {
                    endX++;
                }
                m_motion.Bounds = new Rect(startX, topY, endX, bottom);
                m_motion.Draw(canvas);
            });
        }
    }

    private void DrawRecordedVideo(Canvas canvas, int top, int bottom)
    {
        if (m_timeRangesWithRecordedVideo != null && m_timeRangesWithRecordedVideo.Any() && m_tickMarkers != null && m_tickMarkers.Length >= 2)
        {
            var startOfTheDayUtc = m_tickMarkers[0].Utc;
            var endOfTheDayUtc = m_tickMarkers[m_tickMarkers.Length - 1].Utc;
            var secondsInADay = (endOfTheDayUtc - startOfTheDayUtc).TotalSeconds;

            var availableWidth = canvas.ClipBounds.Right - canvas.ClipBounds.Left;

            m_timeRangesWithRecordedVideo.ForEach(range =>
            {
                // Each range fills the full background height. Unlike motion, there is no
                // one-pixel minimum.
                var startX = Convert.ToInt32((range.StartTimeUtc - startOfTheDayUtc).TotalSeconds * availableWidth / secondsInADay);
                var endX = Convert.ToInt32((range.EndTimeUtc - startOfTheDayUtc).TotalSeconds * availableWidth / secondsInADay);
                m_availableRecording.Bounds = new Rect(startX, top, endX, bottom);
                m_availableRecording.Draw(canvas);
            });
        }
    }

    private void DrawTimeMarkers(Canvas canvas)
    {
        // Draw tick marks.
        var tickWidth = m_tickWidthToHeightRatio * canvas.Height;
        // The spacing is width / (markers - 1). Only interior markers get a tick and label, so the
        // edges stay bare. For example, 25 markers on 1200 px give ticks every 50 px, from 50 to
        // 1150.
        var tickMarkSize = canvas.Width / (1.0 * m_tickMarkers.Length - 1);
        for (var i = 1; i <= m_tickMarkers.Length - 2; i++)
        {
            var tickLeft = Convert.ToInt32(i * tickMarkSize - tickWidth / 2.0);
            var tickRight = Convert.ToInt32(i * tickMarkSize + tickWidth / 2.0);
            // Tick bounds are: top, left (x), right (x), bottom.
            m_tick.Bounds = new Rect(tickLeft, 0, tickRight, canvas.Height - Convert.ToInt32(m_textPaint.TextSize));
            m_tick.Draw(canvas);
            // The label is drawn with centre alignment at the tick's left x, with its baseline on
            // the canvas bottom.
            canvas.DrawText(m_tickMarkers[i].HourLabel, tickLeft, canvas.Height, m_textPaint);
        }
    }

    //Find the closest bookmark.
    private bool FindSnappableBookmark(DateTime utcTime, out Bookmark closestBookmark)
    {
        // Needs a snap span, which exists only after a draw and a completed day conversion.
        if (m_bookmarks != null && m_closestBookmarkTimespan.HasValue && m_bookmarks.Any())
        {
            //Find the closest bookmark.
            var findClosest = m_bookmarks.Select(b => Tuple.Create(Math.Abs((b.TimestampUtc - utcTime).TotalSeconds), b)).OrderBy(x => x.Item1).First();
            // A bookmark exactly at the snap distance still counts.
            if (TimeSpan.FromSeconds(findClosest.Item1) <= m_closestBookmarkTimespan.Value)
            {
                closestBookmark = findClosest.Item2;
                return true;
            }
        }

        //Nothiung found.
        closestBookmark = null;
        return false;
    }

    private void ReleaseDrawObjects()
    {
        // Each field is set to null before Dispose, so a repeated call finds null fields and
        // disposes nothing twice.
        var textPaint = m_textPaint;
        m_textPaint = null;
        if (textPaint != null)
        {
            textPaint.Dispose();
        }

        var available = m_availableRecording;
        m_availableRecording = null;
        if (available != null)
        {
            available.Dispose();
        }

        var motion = m_motion;
        m_motion = null;
        if (motion != null)
        {
            motion.Dispose();
        }


        var bookmark = m_bookmark;
        m_bookmark = null;
        if (bookmark != null)
        {
            bookmark.Dispose();
        }

        var background = m_background;
        m_background = null;
        if (background != null)
        {
            background.Dispose();
        }

        var tick = m_tick;
        m_tick = null;
        if (tick != null)
        {
            tick.Dispose();
        }

        var cursor = m_cursorDrawable;
        m_cursorDrawable = null;
        if (cursor != null)
        {
            cursor.Dispose();
        }

        var invalidSelection = m_invalidSelection;
        m_invalidSelection = null;
        if (invalidSelection != null)
        {
            invalidSelection.Dispose();
        }
    }

    /// <summary>
    /// Context must be an Activity; otherwise the cast throws InvalidCastException.
    /// </summary>
    private void RunOnUiThread(Action action)
    {
        ((Activity)Context).RunOnUiThread(action);
    }

    /// <summary>
    /// One hour boundary of the day, in UTC and entity local time, with the label drawn under its
    /// tick.
    /// </summary>
    private class TickMarker
    {
        public string HourLabel { get; private set; }

        public DateTime Local { get; private set; }

        public DateTime Utc { get; private set; }

        public TickMarker(DateTime utc, bool is24HFormat, TimeZoneHelper tzHelper)
        {
            Utc = utc;
            Local = tzHelper.ConvertToEntityLocalAsync(utc).Result;

            //Fix 24h instance. Starts 0, ends at 0 but presesent as 24:00.
            if (Local.Hour == 24)
            {
                HourLabel = "0";
                return;
            }

            if (is24HFormat)
            {
                // Hours are written without padding, so 7 becomes "7".
                HourLabel = Local.Hour.ToString("D", CultureInfo.InvariantCulture);
            }
            else
            {
                // In 12-hour mode, hours up to 12 are kept as they are, so midnight is "0" and
                // noon is "12". Later hours drop 12, so 13 becomes "1".
                if (Local.Hour <= 12)
                {
                    HourLabel = Local.Hour.ToString("D", CultureInfo.InvariantCulture);
                }
                else
                {
                    HourLabel = (Local.Hour - 12).ToString("D", CultureInfo.InvariantCulture);
                }
            }
        }
    }

    /// <summary>
    /// Immutable start/end pair, built only through Create, so its values cannot change after
    /// construction.
    /// </summary>
    private class TimeRangeWithRecording
    {
        public DateTime EndTimeUtc { get; private set; }
        public DateTime StartTimeUtc { get; private set; }

        public static TimeRangeWithRecording Create(DateTime startTimeUtc, DateTime endTimeUtc)
        {
            return new TimeRangeWithRecording { StartTimeUtc = startTimeUtc, EndTimeUtc = endTimeUtc };
        }
    }
}
}
