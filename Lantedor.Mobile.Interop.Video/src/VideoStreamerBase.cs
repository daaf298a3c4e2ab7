/*
 * Serves as the base for streamers that push camera video to one HTTP client, leaving response
 * setup and per-frame writing to subclasses. Initialize must run first: it stores the message
 * queue and start port, creates the counters and arms a five-second time-to-live timer. Start then
 * attaches write callbacks to the context and posts a StartVideoStreamingAction; on success it
 * calls SetupResponse, while error and timeout answer the client. Frames go in through Post to the
 * throttler, whose VideoFrameReady event calls StreamVideoFrame, and a finished asynchronous write
 * lets it release more. When the throttler raises Closed the streamer disposes itself, and m_lock
 * guards the shutdown paths.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Interop.Video.HttpStreaming;
using Lantedor.Sdk.Media;

namespace Lantedor.Mobile.Interop.Video
{
	internal abstract class VideoStreamerBase : IVideoStreamer
	{
		#region Private members

		protected readonly object m_lock = new object();
		protected IHttpContext m_context;
		protected volatile bool m_disposed;
		protected ILogger m_logger;
		protected MessageQueue m_queue;
		protected MessagePort<StartVideoStreamingAction> m_startVideoStreamingActionPort;
		protected IVideoFrameThrottler m_videoFrameThrottler;
		/// <summary>
		/// Period of the time-to-live timer; each tick calls OnTtlCheck.
		/// </summary>
		private static readonly TimeSpan s_intervalTtlCheck = TimeSpan.FromSeconds(5);
		private readonly MessagePort<DateTime> m_timerTtlCheckPort = new MessagePort<DateTime>();
		private bool m_isPlayingLive;
		private IStreamerEventListener m_streamingEventListener;
		/// <summary>
		/// Environment.TickCount value at the last ResetVideoTimeout, which marks the start of the
		/// time-to-live window.
		/// </summary>
		private int m_ticks;
		/// <summary>
		/// Streaming limit counted from the last ResetVideoTimeout, and zero or less turns the
		/// limit off. Because it is static, it applies to every streamer.
		/// </summary>
		internal  static double VideoLimitInMinutes = 5;
		#endregion

		#region Properties

		public Guid CameraGuid { get; private set; }

		public int CounterFramesPerSecond
		{
			// Reads 0 until Initialize creates the counter.
			get { return (m_frameRateCounter != null)? m_frameRateCounter.CounterFramesPerSecond : 0; }
		}

		public int CountKiloBytesPerSecond
		{
			get { return (m_frameRateCounter != null) ? m_frameRateCounter.CountKiloBytesPerSecond : 0; }
		}

		public Guid InstanceId { get; private set; }

		public bool IsClosed
		{
			get { return m_videoFrameThrottler.IsClosed; }
		}

		public bool IsPlayingLive
		{
			get
			{
				return m_isPlayingLive;
			}
			set
			{
				// Raises OnIsPlayingLiveChanged only when the value actually changes, so setting
				// the same value twice notifies once.
				if (m_isPlayingLive == value) return;
				m_isPlayingLive = value;
				OnIsPlayingLiveChanged();
			}
		}

		public bool IsReadyForFrame
		{
			get { return m_videoFrameThrottler.IsReadyForFrame; }
		}

		public bool IsStreamingH264 { get; private set; }

		public bool IsWebSession { get; private set; }

		public long OutboundBytesCount { get; protected set; }

		public IVideoSource OwnerVideoSource { get; set; }

		public Collection<PlaybackAuditReport> PlaybackAuditReports { get; private set; }

		public SessionInfo SessionInfo { get; private set; }

		public VideoStreamerType StreamerType { get; private set; }

		public abstract int Version { get; }

		public string StreamName { get; protected set; }

		public CultureInfo UserCulture { get; private set; }

		protected FrameRateCounter m_frameRateCounter { get; private set; }

		internal MessagePort<object> UnitTestNotificationPort { get; set; }

		#endregion

		#region Constructor && Destructor

		protected VideoStreamerBase(Guid instanceId, Guid cameraGuid, SessionInfo sessionInfo, 
			VideoStreamerType type, IVideoFrameThrottler videoFrameThrottler, bool isWebSession)
		{
			m_logger = GlobalLogManager.CreateInstanceLogger(this);

			if (Guid.Empty == cameraGuid)
				throw new ArgumentException(@"Invalid Guid", "cameraGuid");

			if (Guid.Empty == instanceId)
				throw new ArgumentException(@"Invalid Guid", "instanceId");

			if (sessionInfo == null)
				throw new ArgumentNullException("sessionInfo");

			if (videoFrameThrottler == null)
			{
				throw new ArgumentNullException("videoFrameThrottler");
			}

			m_videoFrameThrottler = videoFrameThrottler;
			m_videoFrameThrottler.VideoFrameReady += OnVideoFrameReady;
			m_videoFrameThrottler.Closed += OnThrottlerClosed;

			InstanceId = instanceId;
			StreamerType = type;
			IsStreamingH264 = StreamerType == VideoStreamerType.MobileH264 || StreamerType == VideoStreamerType.WebFlv || StreamerType == VideoStreamerType.WebH264 || StreamerType == VideoStreamerType.MobileHls;

			SessionInfo = sessionInfo;
			CameraGuid = cameraGuid;
			IsWebSession = isWebSession;
		}

		#endregion

		#region IVideoStreamer interface

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Runs the whole shutdown whatever disposing is. It holds m_lock and checks m_disposed
		/// first, so the body runs once even if several callbacks trigger it together.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			lock(m_lock)
			{
				if (m_disposed)
				{
					return;
				}

				if (m_context != null)
				{
					// Write callbacks are detached before the context is disposed, so a late
					// completion or error does not reach this streamer.
					m_context.SetWriteHandlers(null, null);
					m_context.Dispose();
					m_context = null;
				}

				m_videoFrameThrottler.IsClosed = true;

				// Subclasses release their own streaming state here, after the throttler is marked
				// closed and before the listener and the owner source are told.
				OnStreamingPortClosed();

				if (m_videoFrameThrottler != null)
				{
					m_videoFrameThrottler.VideoFrameReady -= OnVideoFrameReady;
					m_videoFrameThrottler.Closed -= OnThrottlerClosed;
				}

				if (m_streamingEventListener != null)
				{
					m_streamingEventListener.OnStreamerClosing(this);
				}

				// The owner is told and then cleared, so the streamer drops its reference to the
				// source.
				if (OwnerVideoSource != null)
				{
					OwnerVideoSource.HandleStreamerDisposed(this);
					OwnerVideoSource = null;
				}

				if (m_logger != null)
				{
					((IDisposable)m_logger).Dispose();
					m_logger = null;
				}

				m_queue = null;
				m_streamingEventListener = null;
				m_disposed = true;
			}
		}

		protected virtual void OnIsPlayingLiveChanged()
		{
			// do nothing
		}

		protected virtual void OnStreamingPortClosed()
		{
			// do nothing
		}

		protected void OnThrottlerClosed(object sender, EventArgs e)
		{
			m_logger.TraceDebug("Throttler closed. Disposing...");
			Dispose();

			// The test port is notified only after Dispose has run.
			if (UnitTestNotificationPort != null)
			{
				UnitTestNotificationPort.Post(true);
			}
		}

		#endregion

		#region Member methods

		internal void OnAsyncWriteException(Exception ex)
		{
			lock(m_lock)
			{
				// A write error after disposal, or before Start has attached a context, is
				// ignored.
				if (m_disposed || m_context == null)
					return;

				m_context.SetWriteHandlers(null, null);
				HandleClosedSocket();
			}
		}

		private void OnAsyncWriteDataSent(long pendingBytes)
		{
			if (m_disposed)
				return;

			// Zero means nothing is left queued, so the throttler may release the next frame; any
			// other value waits for a later callback.
			if (0 == pendingBytes) // another chunk was sent asynchronously
			{
				m_videoFrameThrottler.ReadyForMoreData();
			}
		}

		/// <summary>
		/// Re-arms the five-second timer only while the stream is within its limit. Once
		/// ValidateTimeToLive reports disposal or a forced stop, no new timer is set and the checks
		/// end.
		/// </summary>
		private void OnTtlCheck(DateTime uselessParam)
		{
			if (!ValidateTimeToLive())
			{
				MessageDispatcher.ActivateTimer(m_queue, s_intervalTtlCheck, m_timerTtlCheckPort);
			}
		}

		private void OnVideoFrameReady(object sender, VideoFrameReadyEventArgs videoFrameReadyEventArgs)
		{
			try
			{
				StreamVideoFrame(videoFrameReadyEventArgs.VideoFrameContent);

				// On videoframe ready PostTest
				if (UnitTestNotificationPort != null)
				{
					UnitTestNotificationPort.Post(videoFrameReadyEventArgs.VideoFrameContent);
				}
			}
			catch (Exception)
			{
				HandleClosedSocket();
			}
		}
		
		private void OnVideoStartError(VideoException exception)
		{
			lock(m_lock)
			{
				if (m_disposed)
					return;

				// The throttler is closed first. The failure is then logged and, if a context is
				// attached, reported to the client.
				m_videoFrameThrottler.Close();

				m_logger.TraceError(exception, String.Format("StartVideoCommand failed - Camera: {0}, User: {1}",CameraGuid,SessionInfo.UserName));

				if (m_context != null)
				{
					m_context.SendApiError(Lantedor.Mobile.Net.RestApi.RestApiException.From(exception));
				}
			}
		}

		private void OnVideoStartSuccess(string streamName)
		{
			if (m_disposed)
				return;

			m_logger.TraceDebug("StartVideoCommand was successful");

			// StreamName is set before SetupResponse, so subclasses can use it while building the
			// response.
			StreamName = streamName;

			try
			{
				SetupResponse();
			}
			catch (Exception exception)
			{
				if (m_logger != null)
				{
					m_logger.TraceWarning(exception,"Error setting up response.");
				}
				// A failed setup is handled like a closed socket, and the test port is not sent
				// the stream name.
				HandleClosedSocket();
				return;
			}

			if (UnitTestNotificationPort != null)
			{
				UnitTestNotificationPort.Post(streamName);
			}
		}

		#endregion

		#region IVideoStreamerActions Interface

		public void Initialize(MessageQueue queue, MessagePort<StartVideoStreamingAction> startVideoStreamingActionPort, CultureInfo userCulture,
			IStreamerEventListener streamingHandler)
		{
			if (queue == null)
				throw new ArgumentNullException("queue");

			if (startVideoStreamingActionPort == null)
				throw new ArgumentNullException("startVideoStreamingActionPort");

			if (userCulture == null)
				throw new ArgumentNullException("userCulture");
			
			if (streamingHandler == null)
				throw new ArgumentNullException("streamingHandler");

			m_queue = queue;
			m_startVideoStreamingActionPort = startVideoStreamingActionPort;
			UserCulture = userCulture;
			m_streamingEventListener = streamingHandler;

			PlaybackAuditReports = new Collection<PlaybackAuditReport>();
			m_frameRateCounter = new FrameRateCounter();

			ResetVideoTimeout();

			#region Activate ports

			MessageDispatcher.ActivateExclusiveHandlers(
				queue, new MessageHandler[]
				{
					MessageHandler.Set<DateTime>(m_timerTtlCheckPort, OnTtlCheck), 
				}
			);

			#endregion Activate ports

			MessageDispatcher.ActivateTimer(m_queue, s_intervalTtlCheck, m_timerTtlCheckPort);
		}

		public bool Post(VideoFrameContent videoFrameContent)
		{
			return m_videoFrameThrottler.Post(videoFrameContent);
		}

		public void ResetVideoTimeout()
		{
			m_ticks = Environment.TickCount;
		}

		public void Start(IHttpContext context, DateTime? startTime)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			m_context = context;
			// Write completions report the pending byte count to OnAsyncWriteDataSent and report
			// failures to OnAsyncWriteException.
			m_context.SetWriteHandlers(m => OnAsyncWriteDataSent(m), e => OnAsyncWriteException(e));

			var startVideoStreamingAction = new StartVideoStreamingAction(this, startTime);

			m_startVideoStreamingActionPort.Post(startVideoStreamingAction);
			// The three handlers cover success with a stream name, failure with a VideoException,
			// and timeout, which answers 503 Service Unavailable.
			startVideoStreamingAction.ActivateChoice(m_queue,
				OnVideoStartSuccess,
				OnVideoStartError,
				(timeout) => m_context.SendHttpError(HttpStatusCode.ServiceUnavailable)
				);
		}

		public virtual void Stop()
		{
			lock(m_lock)
			{
				// Stopping an already closed throttler does nothing.
				if (m_videoFrameThrottler.IsClosed)
					return;

				m_logger.TraceDebug("Stopping the video stream.");
				m_videoFrameThrottler.Close();
			}
		}

		protected virtual void ForceStopStreaming()
		{
			lock (m_lock)
			{
				if (m_disposed)
					return;

				m_logger.TraceDebug("Force Stop Streaming.");
				m_videoFrameThrottler.Close();
				// Unlike Stop, this also closes the HTTP context, which cuts off the client.
				m_context.Close();
			}
		}

		#endregion

		#region Private methods

		protected void HandleClosedSocket()
		{
			// This check runs outside the lock, so a repeat call after the throttler has closed
			// returns here without logging or notifying the test port.
			if (m_videoFrameThrottler == null || m_videoFrameThrottler.IsClosed)
				return;

			lock(m_lock)
			{
				if (m_logger != null)
				{
					m_logger.TraceDebug("Socket is closed, stopping streaming.");
				}
				m_videoFrameThrottler.Close();
			}
			if (UnitTestNotificationPort != null)
			{
				UnitTestNotificationPort.Post(true);
			}
		}

		private bool ValidateTimeToLive()
		{
			if (m_disposed)
			{
				return true;
			}

			// With the default of 5 minutes the threshold is 5 * 60 * 1000 = 300000 ms. Once that
			// many ticks have passed since m_ticks, the stream is force-stopped and returning true
			// ends the timer chain.
			if (VideoLimitInMinutes > 0 && (Environment.TickCount - m_ticks) >= (VideoLimitInMinutes * 60 * 1000))
			{
				ForceStopStreaming();
				return true;
			}
			return false;
		}

		#endregion

		/// <summary>
		/// Called once the start action succeeds, with StreamName already set; an exception here
		/// stops streaming.
		/// </summary>
		protected abstract void SetupResponse();
		/// <summary>
		/// Writes one frame handed over by the throttler; an exception is treated as a closed
		/// socket.
		/// </summary>
		protected abstract void StreamVideoFrame(VideoFrameContent videoFrame);

		#region Variables

		public const string BoundaryString = "--jYTmUnGxUKjudOos";

		#endregion
	}
}
