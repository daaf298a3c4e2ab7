/*
 * Wraps an SDK video source filter for one camera, turns the filter's player states into this
 * class's VideoSourceState, and passes state, online, keep-alive and blocked-frame notices to the
 * open event streamers a subclass keeps in VideoStreamers. The constructor subscribes to the
 * filter's events. Open resolves the camera entity, sets up the logger and filter, moves to
 * ConnectedWaitingForVideo and starts a one-shot timer that calls OnCheckState. Close undoes this
 * in order: it sets Closed, unsubscribes, disposes the timer, stops and then disposes the filter,
 * and disposes the blocking configuration and logger. The blocking configuration is shared between
 * the filter's update event and ValidateVideoFrame under its own lock.
 */
namespace Lantedor.Mobile.Interop.Video
{
    using Lantedor.Diagnostics.Logging;
    using Lantedor.Mobile.Common;
    using Lantedor.Mobile.Common.Ccr;
    using Lantedor.Mobile.Common.Messages;
    using Lantedor.Mobile.Resources;
    using Lantedor.Sdk;
    using Lantedor.Sdk.Entities;
    using Camera = Lantedor.Sdk.Entities.Camera;
    using Lantedor.Sdk.Media;
    using System;
    using System.Linq;
    using System.Threading;

    internal abstract class AbstractVideoSource : IVideoSource
    {
        /// <summary>
        /// Guards m_cameraBlockConfiguration so the swap in OnBlockCameraChanged cannot happen
        /// while ValidateVideoFrame is using it.
        /// </summary>
        protected readonly object m_cameraBlockConfigurationLock = new object();
        protected readonly FrameRateCounter m_frameRateReceivedCounter = new FrameRateCounter();
        protected readonly FrameRateCounter m_frameRateSentCounter = new FrameRateCounter();
        /// <summary>
        /// Taken by OnPlayerStateChanged and Close, so their State changes and the notifications
        /// they trigger happen one at a time.
        /// </summary>
        protected readonly object m_lockState = new object();
        protected MediaBlockingConfiguration m_cameraBlockConfiguration;
        protected Camera m_cameraEntity;
        protected IFailSafeEnforcer m_failSafeEnforcer;
        protected ILogger m_logger;
        protected MessagePort<StreamerClosedNotification> m_notificationPort;
        protected Timer m_timerCheckState;
        protected VideoSourceFilterBase m_videoSourceFilterBase;
        /// <summary>
        /// Volatile so the State getter sees the latest value from other threads without taking
        /// m_lockState.
        /// </summary>
        private volatile VideoSourceState m_state;

        internal AbstractVideoSource(IFailSafeEnforcer failSafeEnforcer, VideoSourceFilterBase videoSourceFilterBase)
        {
            State = VideoSourceState.Starting;
            m_failSafeEnforcer = failSafeEnforcer;
            m_videoSourceFilterBase = videoSourceFilterBase;
            // These three subscriptions are removed again in Close, before the filter is disposed.
            m_videoSourceFilterBase.PlayerStateChanged += OnPlayerStateChanged;
            m_videoSourceFilterBase.UnhandledException += OnVideoSourceFilterUnhandledException;
            m_videoSourceFilterBase.BlockCameraUpdated += OnBlockCameraChanged;
            // Gives ValidateVideoFrame a configuration to check against before the filter reports
            // one or the overload supplies one.
            m_cameraBlockConfiguration = new MediaBlockingConfiguration();
        }

        internal AbstractVideoSource(IFailSafeEnforcer failSafeEnforcer, VideoSourceFilterBase videoSourceFilterBase, MediaBlockingConfiguration blockingConfig)
            : this(failSafeEnforcer, videoSourceFilterBase)
        {
            // Replaces the default configuration created by the chained constructor.
            m_cameraBlockConfiguration = blockingConfig;
        }

        public abstract bool IsLive { get; }

        public abstract bool IsNative { get; }

        public abstract string KeyForVideoSourceCache { get; }

        public abstract DateTime LastVideoFrameTime { get; }

        public abstract int StreamersCount { get; }

        public abstract StreamType StreamType { get; }

        /// <summary>
        /// Set in Open from the resolved entity's Guid, not from the requested id.
        /// </summary>
        public Guid CameraId { get; private set; }

        public MediaBlockingConfiguration BlockingConfiguration
        {
            get
            {
                return m_cameraBlockConfiguration;
            }
        }

        public string CameraName
        {
            get
            {
                // Before Open, m_cameraEntity is null and the resulting exception is caught, so
                // callers get "Unknown" rather than a failure.
                try
                {
                    return m_cameraEntity.Name;
                }
                catch (Exception)
                {
                    return "Unknown";
                }
            }
        }

        public TimeZoneInfo CameraTimeZone
        {
            get
            {
                // Falls back to the local zone when the entity is not yet resolved or the read
                // throws.
                try
                {
                    return m_cameraEntity.TimeZone;
                }
                catch (Exception)
                {
                    return TimeZoneInfo.Local;
                }
            }
        }

        public int CounterReceivedFramesPerSecond
        {
            get
            {
                return m_frameRateReceivedCounter.CounterFramesPerSecond;
            }
        }

        public int CounterSentFramesPerSecond
        {
            get
            {
                return m_frameRateSentCounter.CounterFramesPerSecond;
            }
        }

        public int CountReceivedKiloBytesPerSecond
        {
            get
            {
                return m_frameRateReceivedCounter.CountKiloBytesPerSecond;
            }
        }

        public int CountSentKiloBytesPerSecond
        {
            get
            {
                return m_frameRateSentCounter.CountKiloBytesPerSecond;
            }
        }

        public bool IsOnline
        {
            get
            {
                // Reports offline when the entity is missing or cannot be read.
                try
                {
                    return m_cameraEntity.IsOnline;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public double SourceFrameRate
        {
            get
            {
                return m_videoSourceFilterBase.FrameRate;
            }
        }

        public double SourceHeight
        {
            get
            {
                return m_videoSourceFilterBase.Dimension.Height;
            }
        }

        public double SourceWidth
        {
            get
            {
                return m_videoSourceFilterBase.Dimension.Width;
            }
        }

        public VideoSourceState State
        {
            get
            {
                return m_state;
            }

            protected set
            {
                // Only real transitions notify. Two Playing events in a row set Buffering once,
                // and HandleStateChanged runs once.
                if (m_state == value)
                {
                    return;
                }
                m_state = value;
                HandleStateChanged();
            }
        }

        public string StreamName
        {
            get
            {
                try
                {
                    string videoProfileName;
                    // Looks up the Live or Playback stream name depending on IsLive. A missing
                    // entry gives an empty string, while an exception gives "Unknown".
                    return m_cameraEntity.StreamNamesByStreamingType.TryGetValue(this.IsLive ? StreamingType.Live : StreamingType.Playback, out videoProfileName)
                        ? videoProfileName
                        : string.Empty;
                }
                catch (Exception)
                {
                    return "Unknown";
                }
            }
        }

        protected abstract System.Collections.Generic.List<IVideoStreamer> VideoStreamers { get; }

        /// <summary>
        /// Static, so one value is shared by every instance. Open uses it as the due time of a
        /// timer with an infinite period, so OnCheckState runs once unless the subclass changes the
        /// timer.
        /// </summary>
        internal static int TimerIntervalMs { get; set; }

        public abstract void HandleStreamerDisposed(IVideoStreamer videoStreamer);

        public abstract bool RemoveStreamer(IVideoStreamer videoStreamer);

        protected abstract void InitializeLogger();

        protected abstract void OnCheckState(object state);

        protected virtual void OnBlockCameraChanged(object sender, BlockCameraUpdatedEventArgs e)
        {
            m_logger.TraceInformation("New camera block state state".Format());
            try
            {
                // Only the reference is swapped here. The lock makes a running ValidateVideoFrame
                // finish with the configuration it started with.
                lock (m_cameraBlockConfigurationLock)
                {
                    m_cameraBlockConfiguration = e.Configuration;
                }
            }
            catch (Exception ex)
            {
                m_logger.TraceError(ex);
            }
        }

        protected virtual void OnVideoSourceStopped()
        {
        }

        private void OnCameraOnlineChanged(object sender, EventArgs e)
        {
            // Takes a snapshot of the open event streamers with ToList before calling them, and
            // reads the current online flag from the entity for each one.
            foreach (IEventStreamer eventStreamer in VideoStreamers.Where(videoStreamer => !videoStreamer.IsClosed).OfType<IEventStreamer>().ToList())
            {
                eventStreamer.HandleOnlineChanged(m_cameraEntity.IsOnline);
            }
        }

        private void OnPlayerStateChanged(object sender, PlayerStateChangedEventArgs e)
        {
            m_logger.TraceInformation("New sdk player state {0} ".Format(e.State));
            // Monitor.Enter with a ref flag, so the finally block releases the lock only if it was
            // actually acquired.
            bool lockWasTaken = false;
            try
            {
                Monitor.Enter(m_lockState, ref lockWasTaken);
                // The state is set while m_lockState is held, so HandleStateChanged notifies
                // streamers inside the lock. Player states not listed here leave State unchanged.
                switch (e.State)
                {
                    case PlayerState.Faulted:
                        // State is set before the details are logged. HandleStateChanged reads the
                        // same ErrorDetails to pass a reason to the streamers.
                        State = VideoSourceState.Error;
                        if (m_videoSourceFilterBase.ErrorDetails != null && !string.IsNullOrEmpty(m_videoSourceFilterBase.ErrorDetails.Details))
                        {
                            m_logger.TraceError("Error details: ", m_videoSourceFilterBase.ErrorDetails.Details);
                        }
                        break;

                    case PlayerState.NotAvailable:
                        State = VideoSourceState.NoVideoSequenceAvailable;
                        break;

                    case PlayerState.Paused:
                        State = VideoSourceState.EndReached;
                        break;

                    case PlayerState.Stopped:
                        State = VideoSourceState.ConnectedWaitingForVideo;
                        break;

                    case PlayerState.Playing:
                        State = VideoSourceState.Buffering;
                        break;
                }
            }
            finally
            {
                if (lockWasTaken)
                {
                    Monitor.Exit(m_lockState);
                }
            }
        }

        private void OnVideoSourceFilterUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Payloads that are not Exception objects are dropped without logging.
            var ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                m_logger.TraceError(ex);
            }
        }

        public virtual void Add(IVideoStreamer sink)
        {
            if (sink == null)
                throw new ArgumentNullException("sink");
            // Only links the streamer to this source. Storing it in VideoStreamers is left to
            // overriding subclasses.
            sink.OwnerVideoSource = this;
        }

        public virtual void Close()
        {
            bool lockWasTaken = false;
            try
            {
                Monitor.Enter(m_lockState, ref lockWasTaken);
                // Closed is set first, while the filter is still attached, so open event streamers
                // get the final state notice.
                State = VideoSourceState.Closed;
            }
            finally
            {
                if (lockWasTaken)
                {
                    Monitor.Exit(m_lockState);
                }
            }

            if (m_cameraEntity != null)
            {
                m_cameraEntity.IsOnlineChanged -= OnCameraOnlineChanged;
            }

            if (m_timerCheckState != null)
            {
                m_timerCheckState.Dispose();
                m_timerCheckState = null;
            }

            if (m_videoSourceFilterBase != null)
            {
                m_videoSourceFilterBase.PlayerStateChanged -= OnPlayerStateChanged;
                m_videoSourceFilterBase.UnhandledException -= OnVideoSourceFilterUnhandledException;
                m_videoSourceFilterBase.BlockCameraUpdated -= OnBlockCameraChanged;

                // Need to call Stop before Dispose
                try
                {
                    m_videoSourceFilterBase.Stop();
                }
                catch (Exception exception)
                {
                    m_logger.TraceWarning(exception);
                }

                // Subclass hook that runs after the filter has stopped but before the blocking
                // configuration and the filter are disposed.
                OnVideoSourceStopped();

                if (m_cameraBlockConfiguration != null)
                {
                    m_cameraBlockConfiguration.Dispose();
                }

                try
                {
                    m_videoSourceFilterBase.Dispose();
                }
                catch (Exception exception)
                {
                    m_logger.TraceWarning(exception);
                }
                // Clearing these fields makes a second Close skip the disposal steps. The state is
                // already Closed then, so no notice is repeated.
                m_videoSourceFilterBase = null;
            }

            m_failSafeEnforcer = null;

            // The logger is disposed last because the earlier steps may still log warnings through
            // it.
            if (m_logger != null)
            {
                m_logger.Dispose();
                m_logger = null;
            }
        }

        public virtual void Open(IEngine sdkEngine, MessageQueue queue, Guid cameraId,
            MessagePort<StreamerClosedNotification> notificationPort,
            MessagePort<ValidateActivityAndGetCultureCommand> validateActivityAndGetCulturePort,
            MessagePort<ValidateEventAndGetCultureCommand> validateEventAndGetCulturePort,
            MessagePort<ActivityTrailNotification> activityTrailNotificationPort)
        {
            if (sdkEngine == null)
            {
                throw new ArgumentNullException("sdkEngine");
            }

            // The explicit cast turns a null result into null, which the next check rejects. An
            // entity of another type throws InvalidCastException.
            m_cameraEntity = (Camera)sdkEngine.GetEntity(cameraId);
            if (m_cameraEntity == null)
            {
                throw new VideoException(VideoExceptionCode.NoResourceFound, new LanguageResourceInfo(LanguageResource.VideoErrorSourceNotFound));
            }
            // Unsubscribed in Close only when m_cameraEntity is set, which happens here.
            m_cameraEntity.IsOnlineChanged += OnCameraOnlineChanged;
            CameraId = m_cameraEntity.Guid;

            // The logger is created before the filter is initialized and before the state changes,
            // because the handlers and later steps log through m_logger.
            InitializeLogger();
            m_notificationPort = notificationPort;
            InitializeVideoSourceFilter(sdkEngine, cameraId);

            // Setting the state here notifies any event streamers already registered.
            State = VideoSourceState.ConnectedWaitingForVideo;

            m_videoSourceFilterBase.IsLiveCachingEnabled = false;
            // Due time TimerIntervalMs with an infinite period: for example, 5000 fires
            // OnCheckState once, five seconds after Open.
            m_timerCheckState = new Timer(OnCheckState, null, TimerIntervalMs, System.Threading.Timeout.Infinite);
        }

        protected virtual void HandledBlockedVideo(IVideoStreamer streamer, VideoFrameContent frame)
        {
            // Closed streamers are skipped. Streamers that are not event streamers get nothing,
            // and event streamers get only the frame's timestamp.
            if (streamer.IsClosed)
            {
                return;
            }
            var eventStreamer = streamer as IEventStreamer;
            if (eventStreamer != null)
            {
                eventStreamer.HandleBlockedFrame(frame.DateTime);
            }
        }

        protected virtual void HandleStateChanged()
        {
            // Snapshot of open event streamers, so a streamer that closes while being notified
            // does not change the loop.
            System.Collections.Generic.List<IEventStreamer> eventStreamers =
                VideoStreamers.Where(videoStreamer => !videoStreamer.IsClosed).OfType<IEventStreamer>().ToList();
            if (eventStreamers.Any())
            {
                string errorReason = null;
                // A reason is sent only for Error, and only while the filter and its error details
                // exist. Every other state sends null.
                if (State == VideoSourceState.Error && m_videoSourceFilterBase != null && m_videoSourceFilterBase.ErrorDetails != null)
                {
                    errorReason = m_videoSourceFilterBase.ErrorDetails.Details;
                }
                foreach (IEventStreamer streamer in eventStreamers)
                {
                    streamer.HandleVideoSourceStateChanged(State, errorReason);
                }
            }
        }

        protected virtual void InitializeVideoSourceFilter(IEngine sdkEngine, Guid cameraId)
        {
            // Shared playback and smooth reverse playback are turned off before Initialize, which
            // starts the filter in Live mode.
            m_videoSourceFilterBase.AllowSharedPlayback = false;
            m_videoSourceFilterBase.EnableSmoothReversePlayback = false;

            m_videoSourceFilterBase.Initialize(sdkEngine, cameraId, Guid.Empty, StreamingType.Live, System.Net.NetworkInformation.PhysicalAddress.None);
        }

        protected void SendKeepAliveStreamEventToStreamers()
        {
            // Sent only to open streamers that implement IEventStreamer.
            foreach (IEventStreamer streamer in VideoStreamers.Where(videoStreamer => !videoStreamer.IsClosed).OfType<IEventStreamer>().ToList())
            {
                streamer.SendKeepAliveEvent();
            }
        }

        protected bool ValidateVideoFrame(VideoFrameContent videoFrame, byte userLevel)
        {
            bool valid;
            // The whole check runs under the lock, so the configuration cannot be swapped in the
            // middle of IsBlocked.
            lock (m_cameraBlockConfigurationLock)
            {
                // Returns true without checking when the frame is null, no configuration is set,
                // or the frame is not marked for validation.
                if (videoFrame != null && m_cameraBlockConfiguration != null && videoFrame.VideoFrameToValidate)
                {
                    // A marked frame with no data is treated as invalid.
                    if (videoFrame.Data.Length == 0)
                    {
                        return false;
                    }
                    try
                    {
                        // For a federated camera, the entity's federation security level replaces
                        // the caller's userLevel. Example: with FederationUserId empty and
                        // userLevel 5, IsBlocked(frame time, 5) returning true makes this method
                        // return false.
                        byte securityLevel = m_cameraEntity.FederationUserId == Guid.Empty ? userLevel : m_cameraEntity.FederationUserSecurityLevel;
                        return !m_cameraBlockConfiguration.IsBlocked(videoFrame.DateTime, securityLevel);
                    }
                    catch (Exception ex)
                    {
                        m_logger.TraceWarning(ex, "Error validating video frame");
                        // Any failure during the check rejects the frame instead of letting it
                        // through.
                        return false;
                    }
                }
                valid = true;
            }

            return valid;
        }
    }
}
