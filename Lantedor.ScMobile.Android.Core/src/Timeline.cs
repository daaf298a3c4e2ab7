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
using Android.Runtime;
using Android.Util;
using Android.Views;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using MotionEvent = Android.Views.MotionEvent;

namespace Lantedor.ScMobile.Android.Core
{
	/// <summary>
	/// Custom view whose state is the window [m_startTimeUtc, m_endTimeUtc] of length
	/// m_currentTimelineRange, the frame time and the latest accepted query result; drawing reads
	/// all of these on each Invalidate.
	/// </summary>
	public class Timeline : View
	{
		#region Static Fields
		/// <summary>
		/// Window length in minutes used on the first frame; that frame is placed in the middle,
		/// 1.5 minutes from each edge.
		/// </summary>
		private const int DefaultTimelineSpanMinutes = 3;

		/// <summary>
		/// Pinch-zoom limits, assigned in the static constructor: the window never grows past 3
		/// hours or shrinks below 30 seconds.
		/// </summary>
		private static TimeSpan MAX_TIMELINERANGE;
		private static TimeSpan MIN_TIMELINERANGE;
		#endregion
		#region Fields
		private Drawable m_availableRecording;

		private int m_bookmarkHeightPixels;
		private int m_bookmarkWidthPixels;
		/// <summary>
		/// Pixel x for each UTC instant, valid only for the current window and Width;
		/// GetRelativeXPosFor returns cached entries without checking range, so every change to
		/// start, end or size must install a new dictionary.
		/// </summary>
		private Dictionary<DateTime, int> m_cachedXPosForDateTimes;
		/// <summary>
		/// Kept equal to m_endTimeUtc - m_startTimeUtc by every path that moves the window,
		/// including the clamps that shift both edges.
		/// </summary>
		private TimeSpan m_currentTimelineRange;

		/// <summary>
		/// Latest frame time; null until the first frame, which is what triggers the initial
		/// centering.
		/// </summary>
		private DateTime? m_currentTimeUtc;
		/// <summary>
		/// Set by OnDraw when the playback cursor fell outside the window; while true, FrameTimeUtc
		/// leaves the window alone so a user who scrolled away is not pulled back.
		/// </summary>
		private bool m_cursorOutOfBoundsOnLastDraw;
		// to resort to full invalidate when we go out of bounds the first time
		private bool m_disposed;
		private Drawable m_drawableBookmark;


		private Drawable m_drawableCursor;
		private Drawable m_drawableFuture;
		private Drawable m_drawableMotion;
		private Drawable m_drawableSeekingCursor;
		private DateTime m_endTimeUtc;

		private Func<TimeZoneHelper> m_funcFetchTzHelper;
		/// <summary>
		/// Time from which the ruler is shaded as future: the later of the clock and the latest
		/// recording end at the time the last data result arrived.
		/// </summary>
		private DateTime m_futureTimeBoundaryUtc;
		private TimelineGesturesListener m_gesturesListener;
		private bool m_isEnabled;

		/// <summary>
		/// Time under the finger while the cursor is being dragged; null when no drag is active or
		/// after a pinch.
		/// </summary>
		private DateTime? m_lastTouchDownCursorTimeUtc;

		private Paint m_paintInProgress;
		private Paint m_paintText;
		private Paint m_paintTick;

		/// <summary>
		/// Limits the extra query triggered by passing m_futureTimeBoundaryUtc to one per data
		/// result; reset when a new DataAvailable result is accepted.
		/// </summary>
		private bool m_queryForFutureLaunched;
		private Color m_queryInProgressColor;
		/// <summary>
		/// Target of a released cursor drag, drawn as the seek cursor until the frame time comes
		/// within 2 seconds of it.
		/// </summary>
		private DateTime? m_seekTimeUtc;

		private DateTime m_startTimeUtc;

		private int m_textPadding;
		private Color m_tickMarkColor;
		/// <summary>
		/// Null means the markers must be rebuilt; OnDraw then schedules a rebuild and stops
		/// drawing early.
		/// </summary>
		private IEnumerable<TickMarker> m_tickMarkers;
		/// <summary>
		/// UTC to local time conversions, filled from the start-time conversion and from batch
		/// conversions of tick times; read by tick labels through ConvertUtcToLocal.
		/// </summary>
		private IImmutableDictionary<DateTime, DateTime> m_timeConversionsToLocal;
		/// <summary>
		/// Receives the widened UTC range to load; only one handler is kept, the latest registered.
		/// </summary>
		private Action<DateTime, DateTime> m_timelineDataQueryHandler;

		/// <summary>
		/// Last accepted query result; replaced only as the TimelineQueryState setter allows.
		/// </summary>
		private TimelineDataQueryResult m_timelineQueryState;

		/// <summary>
		/// One-shot timer re-armed on each size change, so only the last change of a burst within
		/// 250 ms rebuilds the tick markers.
		/// </summary>
		private Timer m_timerSizeChangeDebounce;
		#endregion

		#region Properties
		/// <summary>
		/// Disabling also turns off the gesture listener and makes OnDraw lay a grey overlay over
		/// the ruler; setting the same value does nothing.
		/// </summary>
		public override bool Enabled
		{
			get { return m_isEnabled; }
			set
			{
				if (m_isEnabled != value)
				{
					m_isEnabled = value;
					m_gesturesListener.GesturesEnabled = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Moves the playback cursor. Inside the window only the cursor moves; within one window
		/// length past an edge the window pages by exactly one length; farther away it recenters on
		/// the frame. Example with window 10:00–10:03: frame 10:03:30 pages to 10:03–10:06, frame
		/// 10:07 recenters to 10:05:30–10:08:30. The end is clamped to the clock plus allowed
		/// drift.
		/// </summary>
		public DateTime FrameTimeUtc
		{
			set
			{
				// Without a time zone helper the whole frame is dropped, including first-frame
				// setup, because ticks could not be labelled.
				if (TimeZoneHelper == null)
					return;

				// Latest instant the window end may reach; later frames or gestures shift the
				// window back so it ends here.
				var lastPossibleTimeUtc = DateTime.UtcNow + PlaybackSeekViewModelWrapper.MaxAllowedClockDrift;

				var timelineQueryState = m_timelineQueryState;
				// A query is issued only if none was ever made, unless the window moves below or
				// the future boundary is crossed.
				var queryNeeded = timelineQueryState.State == TimelineDataQueryState.None;

				// Once playback passes the newest known recording end, one query is forced to
				// fetch data that has been recorded since.
				if (!m_queryForFutureLaunched && timelineQueryState.State == TimelineDataQueryState.DataAvailable
					&& value > m_futureTimeBoundaryUtc)
				{
					m_queryForFutureLaunched = true;
					queryNeeded = true; // Always force a query for data in future after
				}

				// First frame capture, center it to screen
				if (m_currentTimeUtc == null)
				{
					// Example: frame 12:00:00 gives window 11:58:30–12:01:30; if 12:01:30 is past
					// the allowed limit the window is shifted back to end at the limit, keeping
					// its 3 minutes.
					m_currentTimelineRange = TimeSpan.FromMinutes(DefaultTimelineSpanMinutes);

					m_startTimeUtc = value.AddMinutes(-DefaultTimelineSpanMinutes/2.0);
					m_endTimeUtc = m_startTimeUtc + m_currentTimelineRange;
					if (m_endTimeUtc > lastPossibleTimeUtc)
					{
						m_endTimeUtc = lastPossibleTimeUtc;
						m_startTimeUtc = m_endTimeUtc - m_currentTimelineRange;
					}

					m_currentTimeUtc = value;
					queryNeeded = true;

					// Window changed, so old pixel positions no longer apply.
					m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
					// Not awaited; the continuation runs only on a fault and just logs it.
					CalculateTickPositionsAsync(m_startTimeUtc, m_endTimeUtc, m_currentTimeUtc)
						.ContinueWith(x => Logger.TraceError(x.Exception),
							TaskContinuationOptions.NotOnRanToCompletion
							| TaskContinuationOptions.NotOnCanceled);                    // Error handling
				}
				else if (m_currentTimeUtc.Value != value)
				{
					// Repeating the same frame time changes nothing and does not redraw.
					m_currentTimeUtc = value;

					if (m_currentTimeUtc.Value < m_startTimeUtc)
					{
						// Start of the page immediately before the current window.
						var newStartTime = m_startTimeUtc - m_currentTimelineRange;

						if (m_currentTimeUtc.Value >= newStartTime)
						{
							// Paging is skipped while the cursor was off-screen on the last draw,
							// leaving the user's scrolled view in place.
							if (!m_cursorOutOfBoundsOnLastDraw)
							{
								// The old start becomes the new end, so successive pages are
								// adjacent with no overlap.
								m_endTimeUtc = m_startTimeUtc;
								m_startTimeUtc = newStartTime;

								queryNeeded = true;
								m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
								CalculateTickPositionsAsync(m_startTimeUtc, m_endTimeUtc, m_currentTimeUtc)
									.ContinueWith(x => Logger.TraceError(x.Exception),
										TaskContinuationOptions.NotOnRanToCompletion
										| TaskContinuationOptions.NotOnCanceled);            // Error handling
							}
						}
						else if (!m_cursorOutOfBoundsOnLastDraw)
						{
							// Frame is more than one page before the window: recenter on it
							// instead of paging.
							m_startTimeUtc = m_currentTimeUtc.Value.AddMinutes(-m_currentTimelineRange.TotalMinutes/2.0);
							m_endTimeUtc = m_startTimeUtc + m_currentTimelineRange;

							queryNeeded = true;
							m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
							CalculateTickPositionsAsync(m_startTimeUtc, m_endTimeUtc, m_currentTimeUtc)
								.ContinueWith(x => Logger.TraceError(x.Exception),
									TaskContinuationOptions.NotOnRanToCompletion
									| TaskContinuationOptions.NotOnCanceled);                // Error handling
						}
					}
					else if (m_currentTimeUtc.Value > m_endTimeUtc)
					{
						// End of the page immediately after the current window.
						var newEndTime = m_endTimeUtc + m_currentTimelineRange;

						if (m_currentTimeUtc.Value < newEndTime)
						{
							if (!m_cursorOutOfBoundsOnLastDraw)
							{
								// The old end becomes the new start; the clamp below can pull the
								// page back so it overlaps the previous one.
								m_startTimeUtc = m_endTimeUtc;
								m_endTimeUtc = newEndTime;

								if (m_endTimeUtc > lastPossibleTimeUtc)
								{
									m_endTimeUtc = lastPossibleTimeUtc;
									m_startTimeUtc = m_endTimeUtc - m_currentTimelineRange;
								}

								m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
								queryNeeded = true;
								CalculateTickPositionsAsync(m_startTimeUtc, m_endTimeUtc, m_currentTimeUtc)
									.ContinueWith(x => Logger.TraceError(x.Exception),
										TaskContinuationOptions.NotOnRanToCompletion
										| TaskContinuationOptions.NotOnCanceled);            // Error handling
							}
						}
						else if (!m_cursorOutOfBoundsOnLastDraw)
						{
							// Frame is more than one page after the window: recenter on it, then
							// clamp to the allowed limit.
							m_startTimeUtc = m_currentTimeUtc.Value.AddMinutes(-m_currentTimelineRange.TotalMinutes/2.0);
							m_endTimeUtc = m_startTimeUtc + m_currentTimelineRange;
							if (m_endTimeUtc > lastPossibleTimeUtc)
							{
								m_endTimeUtc = lastPossibleTimeUtc;
								m_startTimeUtc = m_endTimeUtc - m_currentTimelineRange;
							}

							m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
							queryNeeded = true;
							CalculateTickPositionsAsync(m_startTimeUtc, m_endTimeUtc, m_currentTimeUtc)
								.ContinueWith(x => Logger.TraceError(x.Exception),
									TaskContinuationOptions.NotOnRanToCompletion
									| TaskContinuationOptions.NotOnCanceled);                // Error handling
						}
					}

					// Redraws the cursor even when the window itself did not move.
					Invalidate();
				}

				// The handler is called synchronously on the caller's thread, with the range
				// widened by QueryTimelineData.
				if (queryNeeded)
				{
					QueryTimelineData();
				}
			}
		}

		public TimelineDataQueryResult TimelineQueryState
		{
			get { return m_timelineQueryState; }
			set
			{
				// Only data results update the future boundary; other states leave it as it was.
				if (value.State == TimelineDataQueryState.DataAvailable)
				{
					m_queryForFutureLaunched = false;
					m_futureTimeBoundaryUtc = DateTime.UtcNow;

					// Calculate boundary for future time
					if (value.RecordingSequences != null && value.RecordingSequences.Any())
					{
						// Latest end among the returned recordings; the boundary stays at the
						// clock when all recordings end earlier.
						var latestRecordingTimeUtc = value.RecordingSequences.Select(b => b.EndTimeUtc).Max();

						m_futureTimeBoundaryUtc = latestRecordingTimeUtc > m_futureTimeBoundaryUtc
							? latestRecordingTimeUtc
							: m_futureTimeBoundaryUtc;
					}
				}

				// If we already have some data in the current time sliders, keep that on screen until we get a result
				// that actually has some data. Then switch to that.
				if (m_timelineQueryState.State == TimelineDataQueryState.DataAvailable)
				{
					if (value.State == TimelineDataQueryState.DataAvailable)
					{
						m_timelineQueryState = value;
						Invalidate();
					}
					// else: Keep current painting until data is valid again
				}
				else
				{
					// With no data on screen, any result is accepted, so in-progress or failed
					// states replace it and are drawn as stripes.
					m_timelineQueryState = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Fetched through the function given to Initialize on each use; null before Initialize.
		/// </summary>
		private TimeZoneHelper TimeZoneHelper
		{
			get
			{
				if (m_funcFetchTzHelper != null)
					return m_funcFetchTzHelper();
				return null;
			}
		}
		#endregion
		#region Events
		/// <summary>
		/// Raised with CursorMoving for every drag step and with CursorReleased when a drag ends,
		/// carrying the time under the finger.
		/// </summary>
		public event EventHandler<TimelineEventArgs> CursorMotion;
		#endregion
		#region Init
		static Timeline()
		{
			MAX_TIMELINERANGE = TimeSpan.FromHours(3);
			MIN_TIMELINERANGE = TimeSpan.FromSeconds(30);
		}

		/// <summary>
		/// Each inflating constructor prepares the caches and then Build, which creates the
		/// listener, paints, drawables and debounce timer.
		/// </summary>
		public Timeline(Context context)
			: base(context)
		{
			m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
			m_timeConversionsToLocal = ImmutableDictionary<DateTime, DateTime>.Empty;
			Build();
		}

		public Timeline(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
			m_timeConversionsToLocal = ImmutableDictionary<DateTime, DateTime>.Empty;
			Build(attrs);
		}

		public Timeline(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
			m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
			m_timeConversionsToLocal = ImmutableDictionary<DateTime, DateTime>.Empty;
			Build(attrs);
		}

		/// <summary>
		/// Used when the runtime rewraps an existing Java object; it does not call Build, so the
		/// listener, paints and timer are not created here.
		/// </summary>
		protected Timeline(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
			m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
			m_timeConversionsToLocal = ImmutableDictionary<DateTime, DateTime>.Empty;
		}
		#endregion

		/// <summary>
		/// Runs base disposal first, then the timer only once; m_disposed is what the UI-thread
		/// callbacks check before invalidating.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (!m_disposed)
			{
				m_disposed = true;

				if (disposing)
				{
					// The field is cleared before disposing so a debounce callback already queued
					// sees null and skips its Invalidate.
					var timer = m_timerSizeChangeDebounce;
					m_timerSizeChangeDebounce = null;
					timer?.Dispose();
				}
			}
		}

		protected override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
		{
			m_tickMarkers = null; // There's a chance our tick markers won't fit anymore
			base.OnConfigurationChanged(newConfig);
		}

		/// <summary>
		/// Draws in layers: data blocks, then the ruler outline, then ticks, then the playback and
		/// seek cursors, then the disabled overlay, so later layers cover earlier ones.
		/// </summary>
		protected override void OnDraw(Canvas canvas)
		{
			// Label size is a fifth of the view height; e.g. height 100 gives 20 px text, and the
			// ruler area ends 20 px plus two paddings above the bottom to leave a label strip.
			m_paintText.TextSize = canvas.Height/5f;

			var backgroundBound = new Rect(
				canvas.ClipBounds.Left,
				canvas.ClipBounds.Top,
				canvas.ClipBounds.Right,
				canvas.ClipBounds.Bottom - Convert.ToInt32(m_paintText.TextSize) - m_textPadding*2
				);

			// Draw future rectangle, available time rectangles and bookmarks, this is enough to give feedback to user
			var timelineQueryState = m_timelineQueryState;

			// Order within the data layer matters: future shading and unavailable stripes sit
			// under recordings, motion and bookmarks.
			if (timelineQueryState != null && timelineQueryState.State == TimelineDataQueryState.DataAvailable)
			{
				DrawFutureTimePeriod(canvas, m_futureTimeBoundaryUtc, backgroundBound);
				DrawDataUnavailableBlocks(canvas, timelineQueryState, backgroundBound);
				DrawRecordingBlocks(canvas, timelineQueryState.RecordingSequences, backgroundBound);
				DrawMotionEvents(canvas, timelineQueryState.MotionBlocks, backgroundBound);
				DrawBookmarks(canvas, timelineQueryState.Bookmarks, backgroundBound);
			}
			else if (timelineQueryState != null && timelineQueryState.State != TimelineDataQueryState.DataAvailable
			         && timelineQueryState.State != TimelineDataQueryState.ServiceNotProvidedByServer)
			{
				// Any state other than DataAvailable and ServiceNotProvidedByServer is shown as
				// striped; the latter leaves the ruler plain.
				DrawUnavailableData(canvas, backgroundBound);
			}

			// Outline drawn after the blocks so it stays visible on top of them.
			canvas.DrawRect(backgroundBound, m_paintTick);

			// Tick positions are set, draw those
			if (m_tickMarkers != null)
			{
				// Draw tick markers
				m_tickMarkers.ForEach(tickMarker =>
				                      {
					                      // Position 0 and the off-window value -1 are both
					                      // skipped.
					                      if (tickMarker.Position <= 0)
						                      return;

					                      if (tickMarker.IsMajorTick)
					                      {
						                      // Major ticks reach two thirds of the ruler height
						                      // and carry a label centered under them, with its
						                      // baseline one padding above the view bottom.
						                      var majorTickHeight = backgroundBound.Height()*2/3;
						                      canvas.DrawLine(
							                      tickMarker.Position,
							                      backgroundBound.Bottom,
							                      tickMarker.Position,
							                      backgroundBound.Bottom - majorTickHeight,
							                      m_paintTick
							                      );

						                      canvas.DrawText(
							                      tickMarker.FormattedLocalTime,
							                      tickMarker.Position,
							                      canvas.Height - m_textPadding,
							                      m_paintText
							                      );
					                      }
					                      else
					                      {
						                      // Minor ticks are a quarter of the ruler height and
						                      // carry no label.
						                      var minorTickHeight = backgroundBound.Height()/4;
						                      canvas.DrawLine(
							                      tickMarker.Position,
							                      backgroundBound.Bottom,
							                      tickMarker.Position,
							                      backgroundBound.Bottom - minorTickHeight,
							                      m_paintTick
							                      );
					                      }
				                      });
			}
			else
			{
				// Schedule a task to build tick markers if we didn't have it yet
				CalculateTickPositionsAsync(m_startTimeUtc, m_endTimeUtc, m_currentTimeUtc)
					.ContinueWith(x => Logger.TraceError(x.Exception),
						TaskContinuationOptions.NotOnRanToCompletion
						| TaskContinuationOptions.NotOnCanceled); // Error handling
				// Until markers exist nothing after this point is drawn, so cursors and the
				// disabled overlay also wait for the rebuild.
				return;
			}

			// Draw cursor if it's visible... in the timeline
			if (m_currentTimeUtc != null)
			{
				// The listener receives -1 when the frame time is outside the window.
				var posX = GetRelativeXPosFor(m_currentTimeUtc.Value);
				m_gesturesListener.CursorPosition = posX;

				// Position 0, the very left edge, counts as out of bounds together with -1.
				if (posX > 0)
				{
					m_cursorOutOfBoundsOnLastDraw = false;

					// Keeps the drawable's aspect ratio at the ruler height; e.g. intrinsic 20×60
					// and height 90 gives width 30, drawn from posX - 15.
					var cursorIconWidth = Convert.ToInt32(
						Convert.ToDouble(m_drawableCursor.IntrinsicWidth)/
						Convert.ToDouble(m_drawableCursor.IntrinsicHeight)*
						backgroundBound.Height());

					var cursorLeft = posX - (cursorIconWidth/2);

					m_drawableCursor.SetBounds(
						cursorLeft,
						backgroundBound.Top,
						cursorLeft + cursorIconWidth,
						backgroundBound.Bottom
						);

					m_drawableCursor.Draw(canvas);
				}
				else
				{
					m_cursorOutOfBoundsOnLastDraw = true;
				}
			}

			// Clear seek time if we are within reasonable range
			if (m_currentTimeUtc != null && m_seekTimeUtc != null)
			{
				// Once playback lands within 2 seconds of the requested seek the seek marker is
				// dropped and cursor dragging is re-enabled.
				if (Math.Abs((m_currentTimeUtc.Value - m_seekTimeUtc.Value).TotalSeconds) < 2)
				{
					m_seekTimeUtc = null;
					m_gesturesListener.CursorDisabled = false;
				}
			}

			// An active drag is drawn as the seek cursor, but a pending seek target takes
			// precedence over it.
			var seekTimeUtc = m_lastTouchDownCursorTimeUtc;

			// If we have a seek, draw it instead
			if (m_seekTimeUtc != null)
				seekTimeUtc = m_seekTimeUtc;

			if (seekTimeUtc != null)
			{
				// Draw seek cursor, which should be before the normal cursor (two overlapped cursors)
				var cursorIconWidth = Convert.ToInt32(
					Convert.ToDouble(m_drawableSeekingCursor.IntrinsicWidth)/
					Convert.ToDouble(m_drawableSeekingCursor.IntrinsicHeight)*
					backgroundBound.Height());

				// A seek time outside the window yields -1, so the icon is placed around x = -1 at
				// the left edge.
				var posX = GetRelativeXPosFor(seekTimeUtc.Value);
				var cursorLeft = posX - (cursorIconWidth/2);

				m_drawableSeekingCursor.SetBounds(cursorLeft, backgroundBound.Top, cursorLeft + cursorIconWidth, backgroundBound.Bottom);
				m_drawableSeekingCursor.Draw(canvas);
			}

			// Disabled state greys only the ruler area, leaving the label strip untouched.
			if (!m_isEnabled)
			{
				//overlap onto background canvas			
				// Shades only the background bound with alpha 200, then restores the previous
				// clip.
				canvas.Save();
				canvas.ClipRect(backgroundBound);
				canvas.DrawARGB(100*2, 136, 136, 136);
				canvas.Restore();
			}
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}

		/// <summary>
		/// Positions depend on Width, so the cache is dropped at once, while the tick rebuild waits
		/// 250 ms and restarts its wait on each further change.
		/// </summary>
		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
			m_timerSizeChangeDebounce.Change(250, Timeout.Infinite);
			base.OnSizeChanged(w, h, oldw, oldh);
		}
		#region Gestures Listener

		/// <summary>
		/// A drag ending while enabled fires CursorReleased and keeps its time as the seek target,
		/// disabling cursor drags until playback reaches it or ClearSeekCursor runs. Clearing the
		/// out-of-bounds flag lets the next frame page or recenter again.
		/// </summary>
		private void OnCursorReleased(object sender, TimelineGestureEventArgs e)
		{
			if (m_lastTouchDownCursorTimeUtc != null && m_isEnabled)
			{
				FireCursorMotion(TimelineEventArgs.TimelineAction.CursorReleased, m_lastTouchDownCursorTimeUtc.Value);

				m_seekTimeUtc = m_lastTouchDownCursorTimeUtc;
				m_gesturesListener.CursorDisabled = true;
			}

			m_cursorOutOfBoundsOnLastDraw = false;
			m_lastTouchDownCursorTimeUtc = null;
			Invalidate();
		}

		/// <summary>
		/// Each drag step cancels any pending seek, maps the touch x to a time clamped to the
		/// window and reports it as CursorMoving.
		/// </summary>
		private void OnCursorSlide(object sender, TimelineGestureEventArgs e)
		{
			m_seekTimeUtc = null;
			m_gesturesListener.CursorDisabled = false;

			m_lastTouchDownCursorTimeUtc = GetPosFor(e.LastTouchPosition);

			FireCursorMotion(TimelineEventArgs.TimelineAction.CursorMoving, m_lastTouchDownCursorTimeUtc.Value);

			Invalidate();
		}

		/// <summary>
		/// A factor above 1 zooms in by dividing the range. Example: 3 minutes at factor 2 becomes
		/// 90 seconds around the same center, then clamped to 30 seconds–3 hours. No query is made
		/// here; it waits for OnRulerReleased.
		/// </summary>
		private void OnRulerPinch(object sender, TimelineGestureEventArgs e)
		{
			if (m_currentTimeUtc == null)
				return;

			// Already at a limit, further zooming in that direction is ignored, leaving the window
			// untouched.
			if (e.PinchFactor < 1f && m_currentTimelineRange >= MAX_TIMELINERANGE)
				return;

			if (e.PinchFactor > 1f && m_currentTimelineRange <= MIN_TIMELINERANGE)
				return;

			m_lastTouchDownCursorTimeUtc = null;

			// Center taken before the range changes so the zoom keeps it fixed.
			var centerTime = m_startTimeUtc + TimeSpan.FromMilliseconds(m_currentTimelineRange.TotalMilliseconds/2);

			m_currentTimelineRange = TimeSpan.FromMilliseconds(m_currentTimelineRange.TotalMilliseconds/e.PinchFactor);

			if (m_currentTimelineRange > MAX_TIMELINERANGE)
				m_currentTimelineRange = MAX_TIMELINERANGE;

			if (m_currentTimelineRange < MIN_TIMELINERANGE)
				m_currentTimelineRange = MIN_TIMELINERANGE;

			m_startTimeUtc = centerTime - TimeSpan.FromMilliseconds(m_currentTimelineRange.TotalMilliseconds/2);
			m_endTimeUtc = m_startTimeUtc + m_currentTimelineRange;
			m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();

			// Check for max allowed clock drift/network delay in case, if the server is ahead of time be a few milliseconds
			if (m_currentTimeUtc != null)
			{
				// Clamping moves the whole window back, so near the present the zoom is no longer
				// centered.
				var lastPossibleTimeUtc = DateTime.UtcNow + PlaybackSeekViewModelWrapper.MaxAllowedClockDrift;

				if (m_endTimeUtc > lastPossibleTimeUtc)
				{
					m_endTimeUtc = lastPossibleTimeUtc;
					m_startTimeUtc = m_endTimeUtc - m_currentTimelineRange;
				}
			}

			CalculateTickPositionsAsync(m_startTimeUtc, m_endTimeUtc, m_currentTimeUtc)
				.ContinueWith(x => Logger.TraceError(x.Exception),
					TaskContinuationOptions.NotOnRanToCompletion
					| TaskContinuationOptions.NotOnCanceled); // Error handling
		}

		/// <summary>
		/// Data is queried once when the finger lifts, not for every slide or pinch step.
		/// </summary>
		private void OnRulerReleased(object sender, TimelineGestureEventArgs e)
		{
			if (m_isEnabled)
			{
				QueryTimelineData();
			}
			Invalidate();
		}

		/// <summary>
		/// Converts the pixel movement to time at the current scale; positive MovementChange moves
		/// the window earlier. Example: width 1000 px and a 3 minute window, 100 px is 18 seconds.
		/// </summary>
		private void OnRulerSlide(object sender, TimelineGestureEventArgs e)
		{
			var spanMoved = GetSpanFor(e.MovementChange);
			if (e.MovementChange > 0)
			{
				m_startTimeUtc -= spanMoved;
			}
			else
			{
				m_startTimeUtc += spanMoved;
			}

			// The end follows the start, and only the end is clamped, so dragging toward the
			// future pins the window at the limit.
			m_endTimeUtc = m_startTimeUtc + m_currentTimelineRange;

			// Check for max allowed clock drift/network delay in case, if the server is ahead of time be a few milliseconds
			if (m_currentTimeUtc != null)
			{
				var lastPossibleTimeUtc = DateTime.UtcNow + PlaybackSeekViewModelWrapper.MaxAllowedClockDrift;

				if (m_endTimeUtc > lastPossibleTimeUtc)
				{
					m_endTimeUtc = lastPossibleTimeUtc;
					m_startTimeUtc = m_endTimeUtc - m_currentTimelineRange;
				}
			}

			m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();
			CalculateTickPositionsAsync(m_startTimeUtc, m_endTimeUtc, m_currentTimeUtc)
				.ContinueWith(x => Logger.TraceError(x.Exception),
					TaskContinuationOptions.NotOnRanToCompletion
					| TaskContinuationOptions.NotOnCanceled); // Error handling
		}
		#endregion

		/// <summary>
		/// Runs on a timer thread, so the work is posted to the UI thread; markers are dropped so
		/// the next draw rebuilds them for the new width.
		/// </summary>
		private void OnTimerSizeChangeDebounce(object state)
		{
			RunOnUiThread(() =>
			              {
				              m_tickMarkers = null; // Recalculate tick markers on draw
				              if (!m_disposed)
				              {
					              if (m_timerSizeChangeDebounce != null) { Invalidate(); }
				              }
			              });
		}

		#region Public Methods
		/// <summary>
		/// Removes the seek target and re-enables cursor drags without waiting for playback to
		/// reach it.
		/// </summary>
		public void ClearSeekCursor()
		{
			m_seekTimeUtc = null;
			m_gesturesListener.CursorDisabled = false;
			Invalidate();
		}

		/// <summary>
		/// Stores the function rather than a helper, so each use fetches whatever helper it returns
		/// at that moment.
		/// </summary>
		public void Initialize(Func<TimeZoneHelper> funcFetchTzHelper)
		{
			m_funcFetchTzHelper = funcFetchTzHelper;
		}

		/// <summary>
		/// After disposal, or before the listener exists, touches are reported as not handled.
		/// </summary>
		public override bool OnTouchEvent(MotionEvent e)
		{
			if (m_disposed)
				return false;

			var gl = m_gesturesListener;
			return gl != null && gl.OnTouchEvent(e);
		}

		public void RecenterCursorOnNextFrame()
		{
			// Allow the next frame that falls out of bounds to recenter the timeline
			m_cursorOutOfBoundsOnLastDraw = false;
		}

		/// <summary>
		/// Called with the widened UTC start and end of every query; a later registration replaces
		/// the earlier one.
		/// </summary>
		public void RegisterTimelineDataQueryHandler(Action<DateTime, DateTime> handler)
		{
			m_timelineDataQueryHandler = handler;
		}

		/// <summary>
		/// Centers the window on the given time without changing the playback time, then rebuilds
		/// ticks and queries data; the clamp applies only after the first frame.
		/// </summary>
		public void RepositionCursor(DateTime positionUtc)
		{
			m_startTimeUtc = positionUtc - TimeSpan.FromMilliseconds(m_currentTimelineRange.TotalMilliseconds/2);
			m_endTimeUtc = m_startTimeUtc + m_currentTimelineRange;

			// Check for max allowed clock drift/network delay in case, if the server is ahead of time be a few milliseconds
			if (m_currentTimeUtc != null)
			{
				var lastPossibleTimeUtc = DateTime.UtcNow + PlaybackSeekViewModelWrapper.MaxAllowedClockDrift;

				if (m_endTimeUtc > lastPossibleTimeUtc)
				{
					m_endTimeUtc = lastPossibleTimeUtc;
					m_startTimeUtc = m_endTimeUtc - m_currentTimelineRange;
				}
			}

			m_cachedXPosForDateTimes = new Dictionary<DateTime, int>();

			CalculateTickPositionsAsync(m_startTimeUtc, m_endTimeUtc, m_currentTimeUtc)
				.ContinueWith(x => Logger.TraceError(x.Exception),
					TaskContinuationOptions.NotOnRanToCompletion
					| TaskContinuationOptions.NotOnCanceled); // Error handling

			QueryTimelineData();
		}

		#endregion
		#region Private Methods
		// https://developer.xamarin.com/guides/android/user_interface/creating_and_using_attributes/
		private void Build(IAttributeSet attrs = null)
		{
			// Creates the listener and subscribes the gesture handlers, sets a None query state,
			// and loads the colors, paints and drawables used by OnDraw.
			m_gesturesListener = new TimelineGesturesListener(Context);

			// Event handling
			m_gesturesListener.OnCursorReleased += OnCursorReleased;
			m_gesturesListener.OnCursorSlide += OnCursorSlide;
			m_gesturesListener.OnRulerReleased += OnRulerReleased;
			m_gesturesListener.OnRulerSlide += OnRulerSlide;
			m_gesturesListener.OnRulerPinch += OnRulerPinch;

			// A None state makes the first FrameTimeUtc call issue a query.
			m_timelineQueryState = new TimelineDataQueryResult(TimelineDataQueryState.None, default(DateTime), default(DateTime));

			m_tickMarkColor = Context.Resources.GetColor(Resource.Color.lantedor_mobile_bluegreen_100Percent);
			m_paintTick = new Paint(PaintFlags.AntiAlias) { Color = m_tickMarkColor, StrokeWidth = (float)ScreenUtils.ConvertToPixels(2) };
			m_paintTick.SetStyle(Paint.Style.Stroke);

			m_queryInProgressColor = Context.Resources.GetColor(Resource.Color.lantedor_mobile_darkred_100Percent);
			m_paintInProgress = new Paint(PaintFlags.AntiAlias) { Color = m_queryInProgressColor, StrokeWidth = (float)ScreenUtils.ConvertToPixels(1) };

			m_paintText = new Paint(PaintFlags.AntiAlias) { Color = m_tickMarkColor, TextAlign = Paint.Align.Center };
			m_textPadding = ScreenUtils.ConvertToPixels(2);

			m_drawableCursor = Context.Resources.GetDrawable(Resource.Drawable.timeline_cursor);
			m_drawableSeekingCursor = Context.Resources.GetDrawable(Resource.Drawable.timeline_seekingcursor);

			m_drawableFuture = Resources.GetDrawable(Resource.Drawable.timeline_future);
			m_availableRecording = Resources.GetDrawable(Resource.Drawable.available_recording);
			m_drawableMotion = Resources.GetDrawable(Resource.Drawable.motion);
			m_drawableBookmark = Resources.GetDrawable(Resource.Drawable.timeline_bookmark);

			// Bookmark icons have a fixed height from ScreenUtils and a width derived from the
			// drawable's aspect ratio.
			m_bookmarkHeightPixels = ScreenUtils.ConvertToPixels(15);

			// calculate width from height keeping aspect ratio
			var widthHeightRatio = m_drawableBookmark.IntrinsicWidth/(double)m_drawableBookmark.IntrinsicHeight;
			m_bookmarkWidthPixels = Convert.ToInt32(widthHeightRatio*m_bookmarkHeightPixels);

			// Debouncing for size changes
			m_timerSizeChangeDebounce = new Timer(OnTimerSizeChangeDebounce);
		}

		/// <summary>
		/// Ticks are aligned to multiples of their interval counted from local midnight of the
		/// start day, so labels fall on round local times. Example: minor 15 s with start 10:00:07
		/// local gives 2400 whole intervals plus 7 s, so the first minor tick is 10:00:15; a 1
		/// minute major interval gives 10:01:00.
		/// </summary>
		private async Task<IEnumerable<TickMarker>> BuildTickTimesAsync(
			TimeSpan majorTickMarkEvery,
			TimeSpan minorTickMarkEvery,
			Func<DateTime, string> funcTimeMarkerFormatter,
			TimeZoneHelper tzHelper,
			DateTime? currentTimeUtc,
			DateTime startTimeUtc,
			DateTime endTimeUtc
			)
		{
			// Without a frame time an empty list is returned, so OnDraw has markers and will not
			// keep rescheduling.
			if (currentTimeUtc == null)
				return new TickMarker[0];

			// Take a segment between last tick for today in local time and first tick of tomorrow in local time
			var cachedStartTimeLocal = ConvertUtcToLocal(startTimeUtc);

			// The start conversion is read from the cache when present to avoid another
			// asynchronous call.
			var startTimeLocal = cachedStartTimeLocal == null
				? await tzHelper.ConvertToEntityLocalAsync(startTimeUtc)
				: cachedStartTimeLocal.Value;

			if (cachedStartTimeLocal == null)
			{
				var conversions = m_timeConversionsToLocal;
				if (!conversions.ContainsKey(startTimeUtc))
				{
					// We keep those conversions even if it actually didn't turn out to be today in the local timezone
					m_timeConversionsToLocal = conversions.Add(startTimeUtc, startTimeLocal);
				}
			}

			// Local midnight of the start day, converted back to UTC as the alignment origin.
			var firstTickInLocalTime = new DateTime(startTimeLocal.Year, startTimeLocal.Month, startTimeLocal.Day, 0, 0, 0, DateTimeKind.Unspecified);
			var firstTickInLocalTimeForStartUtc = await tzHelper.ConvertToUtcAsync(firstTickInLocalTime);

			var totalAmountOfMillisecondsUtc = (startTimeUtc - firstTickInLocalTimeForStartUtc).TotalMilliseconds;

			var minorSpanMs = minorTickMarkEvery.TotalMilliseconds;
			var multipleOfMinorTicks = Math.Floor(totalAmountOfMillisecondsUtc/minorSpanMs);
			var overage = Math.Floor(totalAmountOfMillisecondsUtc%minorSpanMs);

			var majorTickPositions = new List<DateTime>();
			var minorTickPositions = new List<DateTime>();

			// With no remainder the start already lies on a tick; sub-millisecond remainders are
			// floored to zero and count as aligned.
			var firstMinorTickTimeUtc = overage > 0
				? firstTickInLocalTimeForStartUtc.AddMilliseconds((multipleOfMinorTicks + 1)*minorSpanMs)
				: startTimeUtc;

			// Minor ticks
			var bestTimeUtc = firstMinorTickTimeUtc;
			// Collects every tick in [start, end], both ends included.
			while (bestTimeUtc >= startTimeUtc && bestTimeUtc <= endTimeUtc)
			{
				minorTickPositions.Add(bestTimeUtc);
				bestTimeUtc += minorTickMarkEvery;
			}

			var majorSpanMs = majorTickMarkEvery.TotalMilliseconds;
			multipleOfMinorTicks = Math.Floor(totalAmountOfMillisecondsUtc/majorSpanMs);
			overage = Math.Floor(totalAmountOfMillisecondsUtc%majorSpanMs);

			var firstMajorTickTimeUtc = overage > 0
				? firstTickInLocalTimeForStartUtc.AddMilliseconds((multipleOfMinorTicks + 1)*majorSpanMs)
				: startTimeUtc;

			// Major ticks
			bestTimeUtc = firstMajorTickTimeUtc;
			while (bestTimeUtc >= startTimeUtc && bestTimeUtc <= endTimeUtc)
			{
				majorTickPositions.Add(bestTimeUtc);
				bestTimeUtc += majorTickMarkEvery;
			}

			// Off thread. Inform and build new timemarkers
			var tickList = new List<TickMarker>();
			// Pixel positions use the current window and Width; labels are resolved later through
			// ConvertUtcToLocal, so ticks not yet converted show an empty label.
			foreach (var tickPosition in minorTickPositions)
			{
				var x = GetRelativeXPosFor(tickPosition);
				// If it's showing in local time (meaning we have already cached its value), use that, don't recalculate it
				var isBig = majorTickPositions.Contains(tickPosition);
				tickList.Add(new TickMarker(tickPosition, isBig, x, funcTimeMarkerFormatter, ConvertUtcToLocal));
			}

			// Ticks lacking a local time are converted in the background, not awaited; the
			// continuation merges them and redraws so labels appear.
			if (minorTickPositions.Where(t => !m_timeConversionsToLocal.ContainsKey(t)).Any())
			{
				tzHelper.ConvertToEntityLocalAsync(minorTickPositions)
					.ContinueWith(ContinuationUtcConversionToLocal);
			}

			return tickList;
		}

		/// <summary>
		/// Chooses tick intervals by window length, e.g. a 3 minute window gets 1 minute major and
		/// 15 second minor ticks with short-time labels. Returns without work when the view has no
		/// width or the window is unset.
		/// </summary>
		private async Task CalculateTickPositionsAsync(DateTime startTimeUtc, DateTime endTimeUtc, DateTime? currentTimeUtc)
		{
			if (Width <= 0 || startTimeUtc == default(DateTime) || endTimeUtc == default(DateTime))
				return;

			var visibleRange = endTimeUtc - startTimeUtc;
			Func<DateTime, string> timeMarkerFormatter = d => string.Empty;
			TimeSpan majorTickMarkEvery;
			TimeSpan minorTickMarkEvery;

			// For the moment show tags only when the cursor is down to avoid spamming the user while it's not interacting.
			if (visibleRange.TotalMinutes < 1)
			{
				majorTickMarkEvery = TimeSpan.FromSeconds(10);
				minorTickMarkEvery = TimeSpan.FromSeconds(2);

				if (currentTimeUtc != null)
					timeMarkerFormatter = DateTimeFormat.ToLongTime;
			}
			else if (visibleRange.TotalMinutes >= 1 && visibleRange.TotalMinutes < 2.5)
			{
				majorTickMarkEvery = TimeSpan.FromSeconds(30);
				minorTickMarkEvery = TimeSpan.FromSeconds(5);

				if (currentTimeUtc != null)
					timeMarkerFormatter = DateTimeFormat.ToLongTime;
			}
			else if (visibleRange.TotalMinutes >= 2.5 && visibleRange.TotalMinutes < 5)
			{
				majorTickMarkEvery = TimeSpan.FromMinutes(1);
				minorTickMarkEvery = TimeSpan.FromSeconds(15);

				if (currentTimeUtc != null)
					timeMarkerFormatter = DateTimeFormat.ToShortTime;
			}
			else if (visibleRange.TotalMinutes >= 5 && visibleRange.TotalMinutes < 15)
			{
				majorTickMarkEvery = TimeSpan.FromMinutes(2);
				minorTickMarkEvery = TimeSpan.FromSeconds(30);

				if (currentTimeUtc != null)
					timeMarkerFormatter = DateTimeFormat.ToShortTime;
			}
			else if (visibleRange.TotalMinutes >= 15 && visibleRange.TotalMinutes < 30)
			{
				majorTickMarkEvery = TimeSpan.FromMinutes(5);
				minorTickMarkEvery = TimeSpan.FromMinutes(1);

				if (currentTimeUtc != null)
					timeMarkerFormatter = DateTimeFormat.ToShortTime;
			}
			else if (visibleRange.TotalMinutes >= 30 && visibleRange.TotalHours < 1)
			{
				majorTickMarkEvery = TimeSpan.FromMinutes(10);
				minorTickMarkEvery = TimeSpan.FromMinutes(2);

				if (currentTimeUtc != null)
					timeMarkerFormatter = DateTimeFormat.ToShortTime;
			}
			else
			{
				majorTickMarkEvery = TimeSpan.FromMinutes(30);
				minorTickMarkEvery = TimeSpan.FromMinutes(5);

				if (currentTimeUtc != null)
					timeMarkerFormatter = DateTimeFormat.ToShortTime;
			}

			// The exception faults the task and is only logged by the callers' continuations.
			var tzHelper = TimeZoneHelper;
			if (tzHelper == null)
			{
				throw new Exception("Timezone helper not ready for use");
			}

			var newTickMarkers = await BuildTickTimesAsync(
				majorTickMarkEvery,
				minorTickMarkEvery,
				timeMarkerFormatter,
				tzHelper,
				currentTimeUtc,
				startTimeUtc,
				endTimeUtc);

			// Markers are published on the UI thread; the redraw is skipped after disposal.
			RunOnUiThread(() =>
			              {
					          m_tickMarkers = newTickMarkers;

					          if (!m_disposed)
						          Invalidate();
			              });
		}

		/// <summary>
		/// Canceled batches are ignored and faults logged; otherwise new conversions are added to a
		/// new dictionary, existing keys are kept, and the reference is swapped once.
		/// </summary>
		private void ContinuationUtcConversionToLocal(Task<IEnumerable<TimeZoneHelper.ConversionResult>> t)
		{
			if (t.IsCanceled)
				return;

			if (t.IsFaulted)
			{
				Logger.TraceError(t.Exception);
				return;
			}

			// Use these new conversions on next Invalidate
			var timeConversions = m_timeConversionsToLocal;
			t.Result?.ForEach(r =>
			                  {
				                  if (!timeConversions.ContainsKey(r.UtcTime))
				                  {
					                  timeConversions = timeConversions.Add(r.UtcTime, r.LocalTime);
				                  }
			                  });

			m_timeConversionsToLocal = timeConversions;

			RunOnUiThread(() =>
			              {
				              if (!m_disposed)
				                  Invalidate();
			              });
		}

		/// <summary>
		/// Null means the local time is not known yet; tick labels then stay blank and are retried
		/// on later draws.
		/// </summary>
		private DateTime? ConvertUtcToLocal(DateTime utc)
		{
			var conversions = m_timeConversionsToLocal;

			if (conversions.ContainsKey(utc))
				return conversions[utc];
			return null;
		}

		/// <summary>
		/// Bookmarks outside the window are skipped; each icon is centered horizontally on its time
		/// and hangs from the top of the ruler.
		/// </summary>
		private void DrawBookmarks(Canvas canvas, IEnumerable<Bookmark> bookmarks, Rect backgroundBound)
		{
			if (bookmarks != null)
			{
				bookmarks.ForEach(bookmark =>
				                  {
					                  if (bookmark.TimestampUtc < m_startTimeUtc || bookmark.TimestampUtc > m_endTimeUtc)
					                  {
						                  return;
					                  }

					                  // Center bookmark icon
					                  var bookStartPos = GetRelativeXPosFor(bookmark.TimestampUtc);
					                  if (bookStartPos < 0)
					                  {
						                  return;
					                  }

					                  var begX = bookStartPos - (m_bookmarkWidthPixels/2);
					                  var endX = begX + m_bookmarkWidthPixels;
					                  m_drawableBookmark.Bounds = new Rect(begX, backgroundBound.Top, endX, backgroundBound.Top + m_bookmarkHeightPixels);
					                  m_drawableBookmark.Draw(canvas);
				                  });
			}
		}

		// Up to 2 will be displayed
		private void DrawDataUnavailableBlocks(Canvas canvas, TimelineDataQueryResult timelineQueryState, Rect backgroundBound)
		{
			// Easiest: Draw all red
			if (m_endTimeUtc <= timelineQueryState.QueryRangeFromUtc
			    || m_startTimeUtc >= timelineQueryState.QueryRangeToUtc)
			{
				DrawUnavailableData(canvas, backgroundBound);
				return;
			}

			// Before beginning, draw red
			if (m_startTimeUtc < timelineQueryState.QueryRangeFromUtc)
			{
				// Stripes cover the part of the window before the queried range, from the left
				// edge to the pixel of the range start.
				var startPosition = GetRelativeXPosFor(timelineQueryState.QueryRangeFromUtc);
				if (startPosition >= 0)
				{
					var inProgressBounds = new Rect(backgroundBound.Left, backgroundBound.Top, startPosition, backgroundBound.Bottom);
					DrawUnavailableData(canvas, inProgressBounds);
				}
				else
				{
					DrawUnavailableData(canvas, backgroundBound);
				}
			}

			// After range, draw red
			if (m_endTimeUtc > timelineQueryState.QueryRangeToUtc)
			{
				// Stripes cover the part of the window after the queried range, from the pixel of
				// the range end to the right edge.
				var startPosition = GetRelativeXPosFor(timelineQueryState.QueryRangeToUtc);

				if (startPosition >= 0)
				{
					var inProgressBounds = new Rect(startPosition, backgroundBound.Top, backgroundBound.Right, backgroundBound.Bottom);
					DrawUnavailableData(canvas, inProgressBounds);
				}
				else
				{
					// Whole thing
					DrawUnavailableData(canvas, backgroundBound);
				}
			}
		}

		/// <summary>
		/// Shades from the future boundary to the right edge; a boundary before the window yields
		/// -1 and shades the whole width.
		/// </summary>
		private void DrawFutureTimePeriod(Canvas canvas, DateTime utcFutureStartTime, Rect backgroundBound)
		{
			if (utcFutureStartTime > m_endTimeUtc)
				return;

			var startPosition = GetRelativeXPosFor(utcFutureStartTime);
			if (startPosition < 0)
				startPosition = backgroundBound.Left;

			var endPosition = backgroundBound.Right;

			m_drawableFuture.SetBounds(
				startPosition,
				backgroundBound.Top,
				endPosition,
				backgroundBound.Bottom
				);
			m_drawableFuture.Draw(canvas);
		}

		/// <summary>
		/// Motion bars sit on the ruler bottom with height proportional to Level; e.g. ruler height
		/// 80 and Level 25 give a 20 px bar. Ends outside the window are clamped to the edges.
		/// </summary>
		private void DrawMotionEvents(Canvas canvas, IEnumerable<Lantedor.ScMobile.Core.RestCommands.Xml.MotionEvent> motionBlocks, Rect backgroundBound)
		{
			if (motionBlocks != null)
			{
				motionBlocks.ForEach(motion =>
				                     {
					                     var start = motion.TimestampUtc;
					                     if (start > m_endTimeUtc)
					                     {
						                     return;
					                     }

					                     var end = start + motion.Duration;
					                     if (end < m_startTimeUtc)
					                     {
						                     return;
					                     }

					                     // Widened to long before multiplying, then divided by 100
					                     // to turn the percentage into pixels.
					                     var motionWidth = Convert.ToInt32(
						                     ((backgroundBound.Bottom - backgroundBound.Top)*(long)motion.Level)/100
						                     );

					                     var startPosition = GetRelativeXPosFor(start);
					                     if (startPosition < 0)
						                     startPosition = backgroundBound.Left;

					                     var begY = backgroundBound.Bottom - motionWidth;
					                     var endPosition = GetRelativeXPosFor(end);

					                     if (endPosition < 0)
						                     endPosition = backgroundBound.Right;

					                     m_drawableMotion.Bounds = new Rect(startPosition, begY, endPosition, backgroundBound.Bottom);
					                     m_drawableMotion.Draw(canvas);
				                     });
			}
		}

		/// <summary>
		/// Recordings fill the full ruler height; a start before the window snaps to the left edge
		/// and an end after it to the right edge.
		/// </summary>
		private void DrawRecordingBlocks(Canvas canvas, IEnumerable<VideoSequenceTimeRange> recordingSequences, Rect backgroundBound)
		{
			if (recordingSequences != null)
			{
				recordingSequences.ForEach(sequence =>
				                           {
					                           var startTimeUtc = sequence.StartTimeUtc;

					                           if (startTimeUtc > m_endTimeUtc)
					                           {
						                           return;
					                           }

					                           var startRelativePosition = GetRelativeXPosFor(startTimeUtc);
					                           if (startRelativePosition < 0)
						                           startRelativePosition = backgroundBound.Left;

					                           var endTimeUtc = sequence.EndTimeUtc;

					                           if (endTimeUtc < m_startTimeUtc)
					                           {
						                           return;
					                           }

					                           var endRelativePosition = GetRelativeXPosFor(endTimeUtc);
					                           if (endRelativePosition < 0)
						                           endRelativePosition = backgroundBound.Right;

					                           m_availableRecording.SetBounds(
						                           startRelativePosition,
						                           backgroundBound.Top,
						                           endRelativePosition,
						                           backgroundBound.Bottom
						                           );
					                           m_availableRecording.Draw(canvas);
				                           });
			}
		}

		// Mellow red stripes kind of infos, like a loading but of data
		private void DrawUnavailableData(Canvas canvas, Rect bounds)
		{

			// Diagonals rise across the full height and are spaced by
			// ScreenUtils.ConvertToPixels(5); starting one height left of the bounds fills the
			// left corner, and the clip keeps lines inside.
			var clipHeight = bounds.Height();

			canvas.Save();
			canvas.ClipRect(bounds);

			for (var dx = bounds.Left - clipHeight; dx < bounds.Right; dx += ScreenUtils.ConvertToPixels(5))
			{
				canvas.DrawLine(dx, bounds.Bottom, dx + clipHeight, bounds.Top, m_paintInProgress);
			}

			//restore layout
			canvas.Restore();
		}

		/// <summary>
		/// The handler is copied first so a concurrent unsubscribe cannot null it between check and
		/// call.
		/// </summary>
		private void FireCursorMotion(TimelineEventArgs.TimelineAction action, DateTime position = default(DateTime))
		{
			var handler = CursorMotion;
			handler?.Invoke(this, new TimelineEventArgs(action, position));
		}

		/// <summary>
		/// Maps a touch x, taken relative to Left, to a time clamped to the window. Example: width
		/// 1000 and a 3 minute window, deltaX 250 gives start plus 45 seconds.
		/// </summary>
		private DateTime GetPosFor(int posX)
		{
			var deltaX = posX - Left;

			if (deltaX <= 0)
				return m_startTimeUtc;

			if (deltaX >= Width)
				return m_endTimeUtc;

			var totalMilliSeconds = (m_endTimeUtc - m_startTimeUtc).TotalMilliseconds;
			var deltaMilliseconds = deltaX*totalMilliSeconds/Width;

			return m_startTimeUtc.AddMilliseconds(deltaMilliseconds);
		}

		/// <summary>
		/// Returns -1 for times outside the window and caches only in-range results. Example:
		/// window 10:00–10:03 and width 900, 10:01 maps to 300.
		/// </summary>
		private int GetRelativeXPosFor(DateTime dateTimeUtc)
		{
			if (m_cachedXPosForDateTimes.ContainsKey(dateTimeUtc))
				return m_cachedXPosForDateTimes[dateTimeUtc];

			if (dateTimeUtc < m_startTimeUtc)
			{
				return -1;
			}

			if (dateTimeUtc > m_endTimeUtc)
			{
				return -1;
			}

			var totalMilliSeconds = (m_endTimeUtc - m_startTimeUtc).TotalMilliseconds;
			var result = Convert.ToInt32((dateTimeUtc - m_startTimeUtc).TotalMilliseconds*Width/totalMilliSeconds);

			m_cachedXPosForDateTimes.Add(dateTimeUtc, result);
			return result;
		}

		/// <summary>
		/// Absolute pixel distance times milliseconds per pixel; the direction is applied by
		/// OnRulerSlide.
		/// </summary>
		private TimeSpan GetSpanFor(int deltaX)
		{
			var deltaXAbs = Math.Abs(deltaX);

			var undistortedFactorToTimelineRange = m_currentTimelineRange.TotalMilliseconds/Width;
			return TimeSpan.FromMilliseconds(deltaXAbs*undistortedFactorToTimelineRange);
		}

		/// <summary>
		/// Widens by twice the window length on each side, so a 10:00–10:03 window queries
		/// 09:54–10:09, five windows wide.
		/// </summary>
		private void QueryTimelineData()
		{
			// Ask for the same function, but a bigger range to ease user transition with smooth displaying of bigger range
			var extendByValue = m_currentTimelineRange + m_currentTimelineRange;

			var queryStartTimeUtc = m_startTimeUtc - extendByValue;
			var queryEndTimeUtc = m_endTimeUtc + extendByValue;

			var handler = m_timelineDataQueryHandler;
			handler?.Invoke(queryStartTimeUtc, queryEndTimeUtc);
		}

		/// <summary>
		/// Posting needs the context to be an Activity; otherwise a warning is logged and the
		/// action is dropped.
		/// </summary>
		private void RunOnUiThread(Action action)
		{
			var context = Context;
			var activity = context as Activity;
			if (activity != null)
			{
				// This is called from any timer thread
				activity.RunOnUiThread(action);
			}
			else
			{
				Logger.TraceWarning("Timeline's parent activity is null, could not post on UI thread");
			}
		}
		#endregion
		#region Other
		// This is here to be able to build tick marker off UI-thread since we're often invalid to redraw
		private class TickMarker
		{
			#region Fields

			/// <summary>
			/// Looks up the cached local time for Utc; returns null until that conversion has
			/// arrived.
			/// </summary>
			private readonly Func<DateTime, DateTime?> m_funcLocalTimeConverter;
			private readonly Func<DateTime, string> m_funcTimeMarkerFormatter;
			/// <summary>
			/// Stays null while the local time is unknown, so the getter retries on every draw
			/// until a label can be formatted.
			/// </summary>
			private string m_formattedLocalTime;
			#endregion
			#region Properties
			/// <summary>
			/// Formats on first successful lookup and returns the cached text afterwards; empty
			/// until then.
			/// </summary>
			public string FormattedLocalTime
			{
				get
				{
					if (m_formattedLocalTime == null)
					{
						var locTime = m_funcLocalTimeConverter(Utc);
						if (locTime != null)
						{
							m_formattedLocalTime = m_funcTimeMarkerFormatter(locTime.Value);
						}
					}

					return m_formattedLocalTime ?? string.Empty;
				}
			}

			public bool IsMajorTick { get; private set; }

			/// <summary>
			/// Pixel x computed when the marker was built, valid for the window and width of that
			/// rebuild.
			/// </summary>
			public int Position { get; private set; }

			public DateTime Utc { get; private set; }
			#endregion
			#region Init
			public TickMarker(DateTime utc, bool isMajorTick, int position, Func<DateTime, string> funcTimeMarkerFormatter, Func<DateTime, DateTime?> funcLocalTimeConverter)
			{
				Utc = utc;
				IsMajorTick = isMajorTick;
				Position = position;
				m_funcTimeMarkerFormatter = funcTimeMarkerFormatter;
				m_funcLocalTimeConverter = funcLocalTimeConverter;
			}
			#endregion
		}
		#endregion
	}
}
