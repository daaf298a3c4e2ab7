/*
 * An Android view that draws a 24-hour timeline strip. It shows a background, shaded spans where
 * recorded video exists, ticks every third hour with labels underneath and, when selection is
 * enabled, a cursor at the selected time plus an overlay from an invalid start time to the right
 * edge. Touch down or move turns the x position into a minute of the day and sets SelectedTime,
 * optionally snapped onto the nearest recorded range, then raises TimeChanged. Every horizontal
 * position is minute-of-day times width divided by 1440. Drawables and the text paint exist only
 * while the view is visible, and OnDraw rebuilds them if drawing throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Android.Core
{
    public class OldTimeSelection : View
    {
        /// <summary>
        /// Hours divisible by this get a tick (3, 6, ..., 21); Build uses the literal 3 for the
        /// same set of labels.
        /// </summary>
        private const int EveryHour     = 3;
        /// <summary>
        /// 1440; dividing minute-of-day times pixel width by this gives an x position, and touch
        /// mapping inverts it.
        /// </summary>
        private const int MinutesInADay = 24 * 60;

        /// <summary>
        /// One entry per hour 1 to 23 at index hour - 1; hours not divisible by 3 hold an empty
        /// string, so only those labels show text.
        /// </summary>
        private string[] m_hourLabels;

        private Drawable m_availableRecording;
        private Drawable m_background;
        /// <summary>
        /// Used by OnMeasure to derive height from width when the height is not fixed.
        /// </summary>
        private double   m_backgroundHeightToWidthRatio;
        private Drawable m_cursorDrawable;
        private double   m_cursorWidthToHeightRatio;
        private Drawable m_invalidSelection;
        /// <summary>
        /// Lazy so the resource string is only fetched the first time the no-recording message is
        /// drawn.
        /// </summary>
        private Lazy<string> m_noRecordingMessage;
        private bool     m_snapSelectionToRecordedSequences;
        private DateTime? m_startInvalidTime;
        private Paint    m_textPaint;
        private Drawable m_tick;
        private double   m_tickWidthToHeightRatio;
        /// <summary>
        /// Local-time ranges. Null means no data, so nothing is shaded and no message is drawn; an
        /// empty array means nothing recorded, which shows the message when snapping is on.
        /// </summary>
        private IEnumerable<TimeRangeWithRecording> m_timeRangesWithRecordedVideo;

        private       bool     m_timeSelectable;
        /// <summary>
        /// Only hour and minute affect drawing; touch keeps this date and Kind and replaces the
        /// time of day.
        /// </summary>
        private       DateTime m_selectedTime = new DateTime( 2000, 1, 1, 13, 0, 0 );

        public DateTime SelectedTime
        {
            get => m_selectedTime;
            // When snapping is on, the stored value may differ from the one assigned. TimeChanged
            // fires here only when snapping moved it; a plain assignment that is stored as given
            // raises nothing.
            set
            {
                if (value != m_selectedTime)
                {
                    DateTime newTime = m_snapSelectionToRecordedSequences ? FindSelectionSnappedToRecording(value) : value;

                    m_selectedTime = newTime;

                    if (newTime != value)
                    {
                        TimeChanged?.Invoke(this, newTime);
                    }

                    Invalidate();
                }
            }
        }

        public bool SnapSelectionToRecordedSequences
        {
            get => m_snapSelectionToRecordedSequences;
            // Turning snapping on does not re-snap the current selection; it only redraws.
            set
            {
                m_snapSelectionToRecordedSequences = value;

                Invalidate();
            }
        }

        public DateTime? StartInvalidTime
        {
            get => m_startInvalidTime;
            // The first branch covers null-to-value and value-to-null changes. The second covers
            // one value replacing a different value; after a null-to-value change it sees equal
            // values and does nothing more.
            set
            {
                if ( m_startInvalidTime.HasValue != value.HasValue )
                {
                    m_startInvalidTime = value;
                    Invalidate();
                }

                if ( value.HasValue
                && m_startInvalidTime.Value != value.Value )
                {
                    m_startInvalidTime = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// OnDraw sets the text size to one fifth of the canvas height, so this is that size
        /// rounded, or 0 while the paint is released.
        /// </summary>
        public int TextHeight
        {
            get
            {
                if ( m_textPaint != null )
                {
                    return Convert.ToInt32( m_textPaint.TextSize );
                }
                return 0;
            }
        }

        public bool TimeSelectable
        {
            get => m_timeSelectable;
            set
            {
                m_timeSelectable = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Public constructors only prepare labels and the message; drawables are created later by
        /// OnVisibilityChanged.
        /// </summary>
        public OldTimeSelection( Context context ) : base( context )
        {
            Build( null );
        }

        public OldTimeSelection( Context context, IAttributeSet attrs ) : base( context, attrs )
        {
            Build( attrs );
        }

        public OldTimeSelection( Context context, IAttributeSet attrs, int defStyle ) : base( context, attrs, defStyle )
        {
            Build( attrs );
        }

        /// <summary>
        /// Used when wrapping an existing Java object; it does not call Build.
        /// </summary>
        protected OldTimeSelection( IntPtr javaReference, JniHandleOwnership transfer ) : base( javaReference, transfer )
        {
        }

        protected override void OnDraw( Canvas canvas )
        {
            // When drawing fails (e.g. released draw objects or low memory), rebuild the draw objects and redraw.
            try
            {
                // Text size tracks height: a 100 px tall view gets 20 px text, leaving a 20 px
                // band at the bottom for hour labels.
                m_textPaint.TextSize = canvas.Height / 5.0f;

                // The background fills everything above the label band.
                Rect backgroundBound = new Rect( canvas.ClipBounds.Left, canvas.ClipBounds.Top, canvas.ClipBounds.Right, canvas.ClipBounds.Bottom - Convert.ToInt32( m_textPaint.TextSize ) );
                m_background.Bounds  = backgroundBound;
                m_background.Draw( canvas );

                if ( m_timeRangesWithRecordedVideo != null )
                {
                    if ( m_timeRangesWithRecordedVideo.Any() )
                    {
                        m_timeRangesWithRecordedVideo.ForEach( range =>
                        {
                            // Example: a range starting at 06:30 on a 720 px strip gives 390 * 720
                            // / 1440 = 195. Multiplying before the integer division keeps minute
                            // precision.
                            int startX = ( ( range.StartTimeLocal.Hour * 60 + range.StartTimeLocal.Minute ) * ( canvas.ClipBounds.Right - canvas.ClipBounds.Left ) ) / MinutesInADay;

                            int endX;
                            // A range ending on the same day ends at its own x; one ending on a
                            // later day of year is clipped to the right edge; one whose end has a
                            // smaller day of year is not drawn.
                            if ( range.StartTimeLocal.DayOfYear == range.EndTimeLocal.DayOfYear )
                            {
                                endX = ( ( range.EndTimeLocal.Hour  * 60 + range.EndTimeLocal.Minute ) * ( canvas.ClipBounds.Right - canvas.ClipBounds.Left ) ) / MinutesInADay;
                            }
                            else if ( range.StartTimeLocal.DayOfYear < range.EndTimeLocal.DayOfYear )
                            {
                                endX = canvas.ClipBounds.Right - canvas.ClipBounds.Left;
                            }
                            else
                            {
                                return;
                            }

                            m_availableRecording.Bounds = new Rect( startX, backgroundBound.Top, endX, backgroundBound.Bottom );
                            m_availableRecording.Draw( canvas );

                        } );
                    }
                    else if ( m_snapSelectionToRecordedSequences )
                    {
                        // Centered horizontally through TextAlign.Center, with the baseline at
                        // mid-height of the background; shown only when the range list is empty
                        // and snapping is on.
                        canvas.DrawText
                        (
                            m_noRecordingMessage.Value,
                            Convert.ToSingle( backgroundBound.Right  - backgroundBound.Left ) / 2.0f,
                            Convert.ToSingle( backgroundBound.Bottom - backgroundBound.Top ) / 2.0f,
                            m_textPaint
                        );
                    }
                }

                // The tick width scales with canvas height through the drawable's intrinsic aspect
                // ratio, and hour h sits at h * width / 24.
                double tickWidth         = m_tickWidthToHeightRatio * canvas.Height;
                double hourPixelInterval = canvas.Width / 24.0;
                // Hours 0 and 24 are skipped because they would fall on the strip's edges.
                for ( int hour = 1; hour <= 23; ++hour )
                {
                    int hourXmin = Convert.ToInt32( hour * hourPixelInterval - tickWidth / 2.0 );
                    int hourXmax = Convert.ToInt32( hour * hourPixelInterval + tickWidth / 2.0 );

                    // Example: hour 6 on a 720 px strip is centred at 180 px and, being divisible
                    // by 3, gets a tick from the top down to the label band.
                    if ( hour % EveryHour == 0 )
                    {
                        // Ticks every third hour
                        m_tick.Bounds = new Rect( hourXmin, 0, hourXmax, canvas.Height - Convert.ToInt32( m_textPaint.TextSize ) );
                        m_tick.Draw( canvas );
                    }

                    // Label for every hour
                    canvas.DrawText( m_hourLabels[hour - 1], hourXmin, canvas.Height, m_textPaint );
                }

                if ( m_timeSelectable )
                {
                    // Example: 13:00 on 720 px gives 780 * 720 / 1440 = 390, and the cursor is
                    // centred there as tall as the background.
                    int selectedX = ( ( m_selectedTime.Hour * 60 + m_selectedTime.Minute ) * ( canvas.ClipBounds.Right - canvas.ClipBounds.Left ) ) / MinutesInADay;
                    int cursorHeight = canvas.Height - Convert.ToInt32( m_textPaint.TextSize );
                    int cursorWidth  = Convert.ToInt32( m_cursorWidthToHeightRatio  * cursorHeight );

                    m_cursorDrawable.Bounds = new Rect( selectedX - cursorWidth / 2, 0, selectedX + cursorWidth / 2, cursorHeight );
                    m_cursorDrawable.Draw( canvas );

                    // The overlay spans from the invalid time's x to the background's right edge
                    // and covers the background's full height.
                    if ( m_startInvalidTime.HasValue )
                    {
                        DateTime invalid     = m_startInvalidTime.Value;
                        int      invalidLeft = ( ( invalid.Hour * 60 + invalid.Minute ) * ( canvas.ClipBounds.Right - canvas.ClipBounds.Left ) ) / MinutesInADay;
                        m_invalidSelection.Bounds = new Rect( invalidLeft, m_background.Bounds.Top, m_background.Bounds.Right, m_background.Bounds.Bottom );
                        m_invalidSelection.Draw( canvas );
                    }
                }
            }
            catch ( Exception e )
            {
                // Recovery releases and rebuilds every draw object, then PostInvalidate schedules
                // a fresh OnDraw instead of drawing in this pass.
                Logger.TraceWarning( e );
                Logger.TraceWarning( "Rebuilding TimeSelection draw objects and invalidating for a redraw" );

                ReleaseDrawObjects();
                BuildDrawObjects();

                PostInvalidate();
            }
        }

        protected override void OnMeasure( int widthMeasureSpec, int heightMeasureSpec )
        {
            MeasureSpecMode heightMode = MeasureSpec.GetMode( heightMeasureSpec );
            int             height     = MeasureSpec.GetSize( heightMeasureSpec );

            // The width mode is read but not used; the width is always the spec size.
            MeasureSpec.GetMode( widthMeasureSpec );
            int width = MeasureSpec.GetSize( widthMeasureSpec );

            // If height sizing is AtMost or Unspecified, we want to make sure our height will fit our background picture
            int measuredHeight = height;
            // An Exactly height is kept as given. Otherwise height follows the background's
            // aspect: 1000 px wide with a 1:10 ratio gives 100 px.
            if ( heightMode != MeasureSpecMode.Exactly )
            {
                measuredHeight = Convert.ToInt32( width * m_backgroundHeightToWidthRatio );
            }
            SetMeasuredDimension( width, measuredHeight );
        }

        protected override void OnVisibilityChanged( View changedView, ViewStates visibility )
        {
            // Visible builds new drawables and paint; any other state releases them and sets the
            // fields to null.
            if ( visibility == ViewStates.Visible )
            {
                BuildDrawObjects();
            }
            else
            {
                ReleaseDrawObjects();
            }

            base.OnVisibilityChanged( changedView, visibility );
        }

        /// <summary>
        /// Only Down and Move are handled, and only while selectable. Returning true claims the
        /// gesture so the following Move events arrive here; anything else returns false.
        /// </summary>
        public override bool OnTouchEvent( global::Android.Views.MotionEvent e )
        {
            if ( e.Action == MotionEventActions.Down
            ||   e.Action == MotionEventActions.Move )
            {
                if ( m_timeSelectable )
                {
                    int touchedX = Convert.ToInt32( e.GetX() );
                    // A touch left of the view clamps to 00:00.
                    if ( touchedX < 0 )
                    {
                        touchedX = 0;
                    }

                    // Example: x = 300 on a 720 px view gives 1440 * 300 / 720 = 600 minutes,
                    // which is 10:00. A touch at or past the right edge clamps to 1439, which is
                    // 23:59.
                    int minutes = ( MinutesInADay * touchedX ) / Width;
                    if ( minutes >= MinutesInADay )
                    {
                        minutes = MinutesInADay - 1;
                    }

                    int hours = minutes / 60;
                    int mins  = minutes % 60;

                    DateTime oldTime = SelectedTime;

                    DateTime newTime = new DateTime( oldTime.Year, oldTime.Month, oldTime.Day,
                                                     hours,        mins,          0, oldTime.Kind );

                    // The snapped result lies inside a range or is unchanged, so the setter's own
                    // snap leaves it as is and raises nothing. The event for touch comes from the
                    // comparison below.
                    if ( m_snapSelectionToRecordedSequences )
                    {
                        newTime = FindSelectionSnappedToRecording( newTime );
                    }

                    SelectedTime = newTime;

                    if ( oldTime != newTime )
                    {
                        TimeChanged?.Invoke( this, newTime );
                    }

                    return true;
                }
            }
            return false;
        }

        public void SetTimeRangesWithRecordedVideo( IEnumerable<VideoSequenceTimeRange> timeRangesWithRecordedVideo )
        {
            if ( timeRangesWithRecordedVideo != null )
            {
                if ( timeRangesWithRecordedVideo.Any() )
                {
                    // UTC times shifted by each range's minute offset become local times. ToArray
                    // materialises the query so OnDraw and snapping do not run the projection
                    // again on every pass.
                    m_timeRangesWithRecordedVideo = timeRangesWithRecordedVideo.Select( range => TimeRangeWithRecording.Create
                                                    (
                                                        range.StartTimeUtc.AddMinutes( range.OffsetInMinutes ),
                                                        range.EndTimeUtc  .AddMinutes( range.OffsetInMinutes )
                                                    ) ).ToArray();

                    if ( m_snapSelectionToRecordedSequences )
                    {  
                        // Re-snaps the current selection against the new ranges; TimeChanged is
                        // raised below if this moves it.
                        DateTime oldTime = SelectedTime;
                        SelectedTime = FindSelectionSnappedToRecording( SelectedTime );  
                        if ( oldTime != SelectedTime )
                        {
                            TimeChanged?.Invoke( this, SelectedTime );
                        }
                    }
                }
                else
                {
                    // The empty and null cases do not re-snap the selection; both paths, like the
                    // populated one, end with a redraw.
                    m_timeRangesWithRecordedVideo = new TimeRangeWithRecording[0];
                }
            }
            else
            {
                m_timeRangesWithRecordedVideo = null;
            }

            Invalidate();
        }

        public event EventHandler<DateTime> TimeChanged;

        private void Build( IAttributeSet attrs = null )
        {
            m_noRecordingMessage = new Lazy<string>( () => Resources.GetString( Resource.String.MessageNoRecordingAvailable ) );

            // Labels are formatted from today's date, with text only for hours divisible by 3 so
            // they line up with the ticks.
            int hourCount = 23;
            m_hourLabels = new string[hourCount];

            DateTime today = DateTime.Now;

            for ( int hour = 1; hour <= 23; ++hour )
            {
                if ( hour % 3 == 0 )
                {
                    m_hourLabels[hour - 1] = DateTimeFormat.ToShortTime( new DateTime( today.Year, today.Month, today.Day, hour, 0, 0 ) );
                }
                else
                {
                    m_hourLabels[hour - 1] = string.Empty;
                }
            }
        }

        private void BuildDrawObjects()
        {
            // Text size is not set here; OnDraw sets it on every pass from the canvas height.
            m_textPaint = new Paint( PaintFlags.AntiAlias )
            {
                Color     = Color.White,
                TextAlign = Paint.Align.Center
            };

            m_availableRecording = Resources.GetDrawable( Resource.Drawable.available_recording );

            m_background             = Resources.GetDrawable( Resource.Drawable.timeselection_background );
            // Each ratio comes from the drawable's intrinsic pixel size and is reused for
            // measuring and drawing.
            m_backgroundHeightToWidthRatio = (double) ( m_background.IntrinsicHeight ) / (double) ( m_background.IntrinsicWidth );

            m_tick                   = Resources.GetDrawable( Resource.Drawable.timeselection_tick );
            m_tickWidthToHeightRatio = (double) ( m_tick.IntrinsicWidth ) / (double) ( m_tick.IntrinsicHeight );

            m_cursorDrawable             = Resources.GetDrawable( Resource.Drawable.timeselection_cursor );
            m_cursorWidthToHeightRatio = (double) ( m_cursorDrawable.IntrinsicWidth ) / (double) ( m_cursorDrawable.IntrinsicHeight );

            m_invalidSelection = Resources.GetDrawable( Resource.Drawable.timeselection_invalid );
        }

        /// <summary>
        /// Returns the input unchanged when there are no ranges or when any range contains it,
        /// bounds inclusive. Otherwise it finds the range whose start or end is nearest in ticks;
        /// on ties, starts come before ends and earlier ranges first.
        /// </summary>
        private DateTime FindSelectionSnappedToRecording( DateTime currentTime )
        {
            if ( m_timeRangesWithRecordedVideo == null )
            {
                return currentTime;
            }

            if ( !m_timeRangesWithRecordedVideo.Any() )
            {
                return currentTime;
            }

            if ( m_timeRangesWithRecordedVideo.Any( r => r.StartTimeLocal <= currentTime && r.EndTimeLocal >= currentTime ) )
            {
                return currentTime;
            }

            var startTimes = m_timeRangesWithRecordedVideo.Select( range => new { Distance = Math.Abs( currentTime.Ticks - range.StartTimeLocal.Ticks ), Range = range } );
            var endTimes   = m_timeRangesWithRecordedVideo.Select( range => new { Distance = Math.Abs( currentTime.Ticks - range.EndTimeLocal.Ticks ), Range = range } );

            var closest = startTimes.Concat( endTimes ).OrderBy( t => t.Distance ).First().Range;

            // Allow users to be able to select the start of a sequence before, but since they
            // are normally already there, select a default of max 15s before the end.
            if ( currentTime <= closest.StartTimeLocal )
            {
                return closest.StartTimeLocal;
            }

            if ( closest.EndTimeLocal - closest.StartTimeLocal <= TimeSpan.FromSeconds( 15 ) )
            {
                return closest.StartTimeLocal;
            }

            return closest.EndTimeLocal - TimeSpan.FromSeconds( 15 );
        }

        /// <summary>
        /// Each object is disposed and set to null, so a later build starts fresh and repeated
        /// calls are harmless; TextHeight returns 0 while the paint is null.
        /// </summary>
        private void ReleaseDrawObjects()
        {
            m_textPaint?.Dispose();
            m_textPaint = null;

            m_availableRecording?.Dispose();
            m_availableRecording = null;

            m_background?.Dispose();
            m_background = null;

            m_tick?.Dispose();
            m_tick = null;

            m_cursorDrawable?.Dispose();
            m_cursorDrawable = null;

            m_invalidSelection?.Dispose();
            m_invalidSelection = null;
        }

        /// <summary>
        /// Holds one recorded span in local time; the private setters leave Create as the only
        /// place these values are set.
        /// </summary>
        private class TimeRangeWithRecording
        {
            public   DateTime EndTimeLocal   { get; private set; }
            public   DateTime StartTimeLocal { get; private set; }

            public static TimeRangeWithRecording Create ( DateTime startTimeLocal, DateTime endTimeLocal )
            {
                return new TimeRangeWithRecording()
                {
                    StartTimeLocal = startTimeLocal,
                    EndTimeLocal   = endTimeLocal
                };
            }
        }
    }
}
