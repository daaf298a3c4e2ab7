/*
 * Fans live MJPEG frames out to any number of attached streamers. Each frame is checked against
 * each streamer's session security level; a blocked frame goes to HandledBlockedVideo instead of
 * the streamer. The source starts with a default image as its current frame. A one-shot
 * check-state timer falls back to that image when live frames stop arriving, then reposts it with
 * keep-alives on each tick until video resumes. PTZ commands go to an executer that Open creates
 * only for PTZ cameras and Close shuts down. The streamer list is guarded by locking on the list
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Threading;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Sdk;
using Lantedor.Sdk.Media;

namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// Provides a specialized <see cref="AbstractMjpegVideoSource"/> for a live player.
    /// </summary>
    sealed class LiveMjpegVideoSource : AbstractMjpegVideoSource, ILiveVideoSource
    {
        /// <summary>
        /// Appended to CameraId in KeyForVideoSourceCache, which gives a key of the form
        /// "&lt;camera id&gt;MJPEG".
        /// </summary>
        public const string KeyForConverterCacheSuffix = "MJPEG";

        /// <summary>
        /// Image bytes shown before the first live frame arrives and again whenever streaming
        /// stalls.
        /// </summary>
        readonly byte[] m_defaultImage;
        /// <summary>
        /// Attached streamers; every access except StreamersCount locks on this list.
        /// </summary>
        readonly List<IVideoStreamer> m_streamers = new List<IVideoStreamer>();

        /// <summary>
        /// Null for non-PTZ cameras and after Close; EnqueueDoPtz completes messages itself while
        /// it is null.
        /// </summary>
        PtzCommandExecuter m_ptzCommandExecuter;

        internal LiveMjpegVideoSource(ImageCodecInfo jpegEncoder, byte[] defaultImageBuffer, IFailSafeEnforcer failSafeEnforcer, bool isFederated, MessageQueue timeConsumingQueue)
            : base(jpegEncoder, failSafeEnforcer, isFederated, timeConsumingQueue)
        {
            m_defaultImage = defaultImageBuffer;
            // Seeding the current frame means a streamer added before any video arrives still
            // receives a picture in Add.
            CurrentVideoFrame = new VideoFrameContent(m_defaultImage, DateTime.UtcNow);
        }

        public override bool IsLive
        {
            get
            {
                return true;
            }
        }

        public override string KeyForVideoSourceCache
        {
            get
            {
                return CameraId + KeyForConverterCacheSuffix;
            }
        }

        public override int StreamersCount
        {
            get
            {
                return m_streamers.Count;
            }
        }

        protected override List<IVideoStreamer> VideoStreamers
        {
            get
            {
                lock (m_streamers)
                {
                    // Returns a copy taken under the lock, so callers can iterate it without
                    // holding the lock while streamers are added or removed.
                    return new List<IVideoStreamer>(m_streamers);
                }
            }
        }

        protected override void OnCheckState(object state)
        {
            lock (m_lockState)
            {
                try
                {
                    base.OnCheckState(state);
                    switch (State)
                    {
                        case VideoSourceState.Streaming:
                            // Stall test. For example, with a 1000 ms interval, a last image at
                            // tick 5000 and the current tick at 6500, the gap of 1500 exceeds
                            // 1000, so the default image replaces the live frame. Int subtraction
                            // of tick counts still gives the right gap when TickCount wraps.
                            if (Environment.TickCount - m_frameRateEnforcer.CurrentImageSystemTick > TimerIntervalMs)
                            {
                                CurrentVideoFrame = new VideoFrameContent(m_defaultImage, DateTime.UtcNow);
                                Post(CurrentVideoFrame);
                                // On later ticks the ConnectedWaitingForVideo branch keeps
                                // reposting the default image until a live frame changes the
                                // state.
                                State = VideoSourceState.ConnectedWaitingForVideo;
                                m_frameRateSentCounter.ResetCounters();
                            }
                            break;

                        case VideoSourceState.ConnectedWaitingForVideo:
                            // Reposting the current frame on every tick keeps idle streamers
                            // supplied with a picture, and the keep-alive event keeps their
                            // streams open.
                            Post(CurrentVideoFrame);
                            SendKeepAliveStreamEventToStreamers();
                            break;
                    }
                }
                finally
                {
                    // The timer is re-armed as one-shot in the finally block. The next check
                    // therefore starts only after this one ends, even if it threw, and re-arming
                    // stops once the state is Closed.
                    if (State != VideoSourceState.Closed && (m_timerCheckState != null))
                    {
                        m_timerCheckState.Change(TimerIntervalMs, System.Threading.Timeout.Infinite);
                    }
                }
            }
        }

        public override void Add(IVideoStreamer sink)
        {
            base.Add(sink);
            sink.IsPlayingLive = true;
            lock (m_streamers)
            {
                m_streamers.Add(sink);
            }

            // The frame is read once, so validation and posting use the same frame even if the
            // timer replaces CurrentVideoFrame meanwhile.
            var frame = CurrentVideoFrame;
            if (frame != null)
            {
                if (ValidateVideoFrame(frame, sink.SessionInfo.SecurityLevel))
                {
                    sink.Post(frame);
                }
                else
                {
                    HandledBlockedVideo(sink, frame);
                }
            }
        }

        public override void Close()
        {
            // Stops the PTZ executer queue
            if (m_ptzCommandExecuter != null)
            {
                m_ptzCommandExecuter.Close();
                // Clearing the field makes later PTZ requests complete immediately instead of
                // reaching a closed executer.
                m_ptzCommandExecuter = null;
            }
            base.Close();
        }

        public void EnqueueDoPtz(DoConverterPtzAction message, byte userLevel)
        {
            var currentFrame = CurrentVideoFrame;
            // Requests are refused when there is no frame, or when the user's level would not be
            // allowed to see the current frame.
            if (currentFrame == null || !ValidateVideoFrame(currentFrame, userLevel))
            {
                // Posting ActionDone completes the request, so the sender is not left waiting even
                // though nothing is executed.
                message.PostResult(ActionDone.Instance);
                return;
            }
            // Non-PTZ cameras have no executer, so the message is completed here without being
            // queued.
            if (m_ptzCommandExecuter != null)
            {
                m_ptzCommandExecuter.EnqueueDoPtz(message);
            }
            else
            {
                message.PostResult(ActionDone.Instance);
            }
        }

        public override void HandleStreamerDisposed(IVideoStreamer streamer)
        {
            lock (m_streamers)
            {
                m_streamers.Remove(streamer);
                // The closure notification is posted even when the streamer was not in the list.
                m_notificationPort.Post(new StreamerClosedNotification(this, streamer));
            }
        }

        public override void Open(IEngine sdkEngine, MessageQueue queue, Guid cameraId, MessagePort<StreamerClosedNotification> notificationPort,
            MessagePort<ValidateActivityAndGetCultureCommand> validateActivityAndGetCulturePort, MessagePort<ValidateEventAndGetCultureCommand> validateEventAndGetCulturePort,
            MessagePort<ActivityTrailNotification> activityTrailNotificationPort)
        {
            base.Open(sdkEngine, queue, cameraId, notificationPort, validateActivityAndGetCulturePort, validateEventAndGetCulturePort, activityTrailNotificationPort);
            // Only PTZ cameras get an executer; for every other camera EnqueueDoPtz completes each
            // request itself.
            if (m_cameraEntity.IsPtz )
            {
                m_ptzCommandExecuter = new PtzCommandExecuter(sdkEngine, queue, m_cameraEntity, validateActivityAndGetCulturePort, validateEventAndGetCulturePort, activityTrailNotificationPort);
            }
            m_videoSource.PlayLive();
        }

        public override bool RemoveStreamer(IVideoStreamer videoStreamer)
        {
            lock (m_streamers)
            {
                // Unlike HandleStreamerDisposed, this posts no closure notification. It returns
                // false when the streamer was not attached.
                return m_streamers.Remove(videoStreamer);
            }
        }

        protected override void InitializeLogger()
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this, string.Format(CultureInfo.InvariantCulture, "Live VideoConverter for camera {0}", CameraName));
        }

        protected override void Post(VideoFrameContent frame)
        {
            lock (m_streamers)
            {
                // Closed streamers are skipped but stay in the list until they are removed or
                // disposed.
                foreach (var streamer in m_streamers.Where(streamer => !streamer.IsClosed))
                {
                    // Validation runs per streamer because each session has its own security
                    // level. The same frame can reach one streamer and be blocked for another.
                    if (ValidateVideoFrame(frame, streamer.SessionInfo.SecurityLevel))
                    {
                        streamer.Post(frame);
                    }
                    else
                    {
                        HandledBlockedVideo(streamer, frame);
                    }
                }
            }
        }
    }
}
