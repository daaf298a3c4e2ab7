/*
 * Turns recorded playback of one camera into MJPEG frames for a single attached streamer. Decoded
 * frames go through Post, which marks them as playback frames and compares them with the
 * recording's sequence list to flag jumps. It then checks each frame against the streamer's
 * security level and either delivers it or hands it to blocked-video handling. State changes and a
 * one-shot check timer that re-arms itself swap in prerendered text images for mobile and web
 * streamers and keep streams alive, while event streamers get notifications instead. Playback
 * commands go through a PlaybackManager that exists only between Open and Close. m_streamerLock
 * guards the one streamer, m_lockState serializes checks and closing, and m_currentSequenceLock
 * guards the current sequence.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Sdk;
using Lantedor.Sdk.Media;
using Lantedor.Mobile.Resources;

namespace Lantedor.Mobile.Interop.Video
{
    internal sealed class PlaybackMjpegVideoSource : AbstractMjpegVideoSource, IPlaybackVideoSource
    {
        /// <summary>
        /// JPEG bytes shown while in the Buffering state; built once in the constructor and reused
        /// for every buffering frame.
        /// </summary>
        private readonly byte[] m_bufferingImage;
        private readonly object m_currentSequenceLock = new object();
        private readonly Guid m_instanceId;
        private readonly byte[] m_streamEndedImage;
        private readonly Guid m_userId;

        private readonly byte[] m_waitingForDataImage;
        private readonly object m_streamerLock = new object();
        /// <summary>
        /// The recorded range that the most recently posted frame fell into; null until the first
        /// matched frame or after ResetCurrentSequence.
        /// </summary>
        private DateTimeRange m_currentSequence;
        private IPlaybackManager m_playbackManager;
        /// <summary>
        /// Set when a frame flagged as a new sequence was not accepted by the streamer, so the flag
        /// can be carried onto the next posted frame.
        /// </summary>
        private bool m_skippedNewSequenceFrame;
        private IVideoStreamer m_streamer;

        internal PlaybackMjpegVideoSource(Guid instanceId, Guid userId, VideoFrameContent initialVideoFrame,
            System.Drawing.Imaging.ImageCodecInfo jpegEncoder, IFailSafeEnforcer failSafeEnforcer, bool isFederated,
            MessageQueue timeConsumingQueue, CultureInfo userCulture, MediaBlockingConfiguration blockingConfiguration) : base(
                jpegEncoder, failSafeEnforcer, isFederated, timeConsumingQueue)
        {
            CurrentVideoFrame = initialVideoFrame;

            m_instanceId = instanceId;
            m_userId = userId;

            // Each placeholder is rendered from a localized string at m_imageResolution and
            // compressed once, so later state changes only wrap the cached bytes in a new frame.
            using (Image image =
                ImageCreator.CreateBitmapImageForString(
                    StringManager.GetString(userCulture, 1268, new object[0]), m_imageResolution.Width,
                    m_imageResolution.Height))
            {
                using (MemoryStream imageMemoryStream = m_imageTransform.ResizeAndCompress(image, false))
                {
                    m_streamEndedImage = imageMemoryStream.GetBuffer();
                }
            }

            using (Image image =
                ImageCreator.CreateBitmapImageForString(
                    StringManager.GetString(userCulture, 1359, new object[0]) + "...", m_imageResolution.Width, m_imageResolution.Height))
            {
                using (MemoryStream imageMemoryStream = m_imageTransform.ResizeAndCompress(image, false))
                {
                    m_bufferingImage = imageMemoryStream.GetBuffer();
                }
            }

            using (Image image =
                ImageCreator.CreateBitmapImageForString(StringManager.GetString(userCulture, 1820, new object[0]) + "...", m_imageResolution.Width,
                    m_imageResolution.Height))
            {
                using (MemoryStream imageMemoryStream = m_imageTransform.ResizeAndCompress(image, false))
                {
                    m_waitingForDataImage = imageMemoryStream.GetBuffer();
                }
            }

            // A null configuration keeps whatever blocking configuration the base class already
            // holds.
            if (blockingConfiguration != null)
            {
                m_cameraBlockConfiguration = blockingConfiguration;
            }
        }

        public object CurrentSequenceLock
        {
            get { return m_currentSequenceLock; }
        }

        public override bool IsLive
        {
            get { return false; }
        }

        /// <summary>
        /// Keyed by instance id rather than camera, so two playback sessions of the same camera get
        /// separate cache entries.
        /// </summary>
        public override string KeyForVideoSourceCache
        {
            get { return m_instanceId.ToString(); }
        }

        public PlaybackAuditReport PlaybackAuditReport { get; private set; }

        /// <summary>
        /// At most one streamer is held, so the count is 0 or 1.
        /// </summary>
        public override int StreamersCount
        {
            get
            {
                lock (m_streamerLock)
                {
                    return m_streamer == null ? 0 : 1;
                }
            }
        }

        /// <summary>
        /// Returns a fresh list copied under the lock, so callers can iterate it without holding
        /// m_streamerLock.
        /// </summary>
        protected override List<IVideoStreamer> VideoStreamers
        {
            get
            {
                var streamers = new List<IVideoStreamer>();
                lock (m_streamerLock)
                {
                    if (m_streamer != null)
                    {
                        streamers.Add(m_streamer);
                    }
                }
                return streamers;
            }
        }

        /// <summary>
        /// Replaces the current frame with the stream-ended image stamped with utcTime. Mobile and
        /// web streamers receive that image through Post; other streamers that implement
        /// IEventStreamer get a no-video event instead.
        /// </summary>
        public void OnNoVideoSequenceAvailable(DateTime utcTime)
        {
            CurrentVideoFrame = new VideoFrameContent(m_streamEndedImage, utcTime);

            if (m_streamer is MobileMjpegVideoStreamerV1 || m_streamer is WebMjpegVideoStreamerV1)
            {
                Post(CurrentVideoFrame);
            }
            else
            {
                //Notify Event Videostreamer that there is no video sequence available.
                var eventStreamer = m_streamer as IEventStreamer;
                if (eventStreamer != null)
                {
                    eventStreamer.HandleNoVideoFrame(utcTime);
                }
            }
        }

        /// <summary>
        /// Only event streamers are told about the skip; the true argument marks it as happening
        /// during a seek, unlike the false sent from Post.
        /// </summary>
        public void OnSkipVideoSequenceDuringSeek()
        {
            var eventStreamer = m_streamer as IEventStreamer;
            if (eventStreamer != null)
            {
                eventStreamer.SendVideoSequenceSkippedEvent(true);
            }
        }

        /// <summary>
        /// Timer callback. It runs under m_lockState so it cannot interleave with Close or with
        /// another check.
        /// </summary>
        protected override void OnCheckState(object state)
        {
            lock (m_lockState)
            {
                try
                {
                    base.OnCheckState(state);

                    switch (State)
                    {
                        // In placeholder states, mobile and web streamers get the current frame
                        // sent again on each tick so their view stays populated. Frames marked for
                        // validation that fail the security check go to blocked handling instead
                        // of Post.
                        case VideoSourceState.ConnectedWaitingForVideo:
                        case VideoSourceState.NoVideoSequenceAvailable:
                        case VideoSourceState.Buffering:
                        case VideoSourceState.EndReached:
                            //if it is a Mobile or WebStreamer to handle send back the frames
                            if (m_streamer is MobileMjpegVideoStreamerV1 || m_streamer is WebMjpegVideoStreamerV1)
                            {
                                if (!(CurrentVideoFrame.VideoFrameToValidate) ||
                                    (CurrentVideoFrame.VideoFrameToValidate && ValidateVideoFrame(CurrentVideoFrame, m_streamer.SessionInfo.SecurityLevel)))
                                {
                                    Post(CurrentVideoFrame);
                                }
                                else
                                {
                                    HandledBlockedVideo(m_streamer, CurrentVideoFrame);
                                }
                            }
                            SendKeepAliveStreamEventToStreamers();

                            m_frameRateSentCounter.ResetCounters();
                            break;
                        case VideoSourceState.Streaming:
                            // Sends the current frame again only when no new image has arrived for
                            // more than one timer interval. For example, with a 1000 ms interval
                            // and the last image 1500 ms ago, the frame is posted again; at 800 ms
                            // nothing is sent.
                            if (Environment.TickCount - m_frameRateEnforcer.CurrentImageSystemTick > TimerIntervalMs)
                            {
                                if (m_streamer is MobileMjpegVideoStreamerV1 || m_streamer is WebMjpegVideoStreamerV1)
                                {
                                    Post(CurrentVideoFrame);
                                }

                                SendKeepAliveStreamEventToStreamers();

                                m_frameRateSentCounter.ResetCounters();
                            }
                            break;
                    }
                }
                finally 
                {
                    // The timer is one-shot (period Infinite), so this re-arm is what keeps the
                    // checks running; skipping it on Closed lets ticking stop after shutdown.
                    if (State != VideoSourceState.Closed)
                    {
                        if (m_timerCheckState != null) m_timerCheckState.Change(TimerIntervalMs, System.Threading.Timeout.Infinite);
                    }
                } // Executes even if we break out of the try block
            }
        }

        /// <summary>
        /// Keeps the audit report so it stays readable after the source stops; a failed fetch is
        /// logged and leaves the report null.
        /// </summary>
        protected override void OnVideoSourceStopped()
        {
            try
            {
                PlaybackAuditReport = m_videoSource.GetPlaybackAuditReport();
            }
            catch (Exception ex)
            {
                m_logger.TraceError(ex, "Error retrieving playback report.");
                PlaybackAuditReport = null;
            }
        }

        /// <summary>
        /// Progress is forwarded only while the player is in the Playing state, and only to event
        /// streamers.
        /// </summary>
        private void OnBufferingProgressChanged(object sender, BufferingProgressChangedEventArgs e)
        {
            if (m_videoSource == null || m_videoSource.State != PlayerState.Playing)
            {
                return;
            }

            //Notify Event Videostreamer of the buffering progress.
            var eventStreamer = m_streamer as IEventStreamer;
            if (eventStreamer != null)
            {
                eventStreamer.HandleBufferProgressChanged(e.BufferingProgressPercentage);
            }
        }

        /// <summary>
        /// Allows one streamer per instance and throws on a second Add. The new streamer
        /// immediately gets the current frame, or blocked handling if that frame fails its security
        /// level, so it does not start blank.
        /// </summary>
        public override void Add(IVideoStreamer sink)
        {
            if (m_streamer != null)
            {
                throw new InvalidOperationException("Streamer already assigned. Only one streamer per playback VideoSource allowed");
            }

            base.Add(sink);

            sink.IsPlayingLive = false;
            m_streamer = sink;
            VideoFrameContent frame = CurrentVideoFrame;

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

        /// <summary>
        /// Unsubscribes from buffering events on every call, but disposes the playback manager and
        /// closes the base only once. Nulling the manager also makes EnqueuePlaybackAction and Post
        /// skip it afterwards.
        /// </summary>
        public override void Close()
        {
            lock (m_lockState)
            {
                if (m_videoSource != null)
                {
                    m_videoSource.BufferingProgressChanged -= OnBufferingProgressChanged;
                }

                if (State != VideoSourceState.Closed)
                {
                    if (m_playbackManager != null)
                    {
                        m_playbackManager.Dispose();
                        m_playbackManager = null;
                    }
                    base.Close();
                }
            }
        }

        /// <summary>
        /// Commands are dropped silently after Close or before Open, since the manager does not
        /// exist then.
        /// </summary>
        public void EnqueuePlaybackAction(PlaybackActionNotification message)
        {
            if (State == VideoSourceState.Closed || m_playbackManager == null)
            {
                return;
            }

            m_playbackManager.EnqueuePlaybackAction(message);
        }

        /// <summary>
        /// Reports and detaches the streamer first, then runs the normal Close.
        /// </summary>
        public void ForceClose()
        {
            lock (m_streamerLock)
            {
                if (m_streamer != null)
                {
                    m_notificationPort.Post(new StreamerClosedNotification(this, m_streamer));
                    m_streamer = null;
                }
            }
            Close();
        }

        /// <summary>
        /// Wraps the video source's sequence list, or an empty list when there is no video source.
        /// </summary>
        public ReadOnlyCollection<DateTimeRange> PlaybackSequences
        {
            get { return new ReadOnlyCollection<DateTimeRange>(m_videoSource != null ? m_videoSource.PlaybackSequencesList : new List<DateTimeRange>()); }
        }

        /// <summary>
        /// The argument is not compared; whichever streamer is held is reported and cleared.
        /// </summary>
        public override void HandleStreamerDisposed(IVideoStreamer streamer)
        {
            lock (m_streamerLock)
            {
                if (m_streamer != null)
                {
                    // Must always be called BEFORE setting m_streamer to null
                    m_notificationPort.Post(new StreamerClosedNotification(this, m_streamer));

                    m_streamer = null;
                }
            }
        }


        /// <summary>
        /// The playback manager is created only after base.Open. Until then, manager-dependent
        /// calls are skipped.
        /// </summary>
        public override void Open(IEngine sdkEngine, MessageQueue queue, Guid cameraId, MessagePort<StreamerClosedNotification> notificationPort,
            MessagePort<ValidateActivityAndGetCultureCommand> validateActivityAndGetCulturePort,
            MessagePort<ValidateEventAndGetCultureCommand> validateEventAndGetCulturePort, MessagePort<ActivityTrailNotification> activityTrailNotificationPort)
        {
            base.Open(sdkEngine, queue, cameraId, notificationPort, validateActivityAndGetCulturePort, validateEventAndGetCulturePort, activityTrailNotificationPort);
            m_playbackManager = new PlaybackManager(queue, m_videoSource, this, m_instanceId);
        }

        public override bool RemoveStreamer(IVideoStreamer videoStreamer)
        {
            return true;
        }

        /// <summary>
        /// After a reset, the next matched frame is recorded as the first sequence and is not
        /// flagged as new.
        /// </summary>
        public void ResetCurrentSequence()
        {
            m_currentSequence = null;
        }

        /// <summary>
        /// The no-video timestamp prefers the manager's last seek time, then the current frame's
        /// time, then the current UTC time. For example, after a seek to 14:00 with no video, the
        /// stream-ended frame is stamped 14:00, not with the last shown frame's time.
        /// </summary>
        protected override void HandleStateChanged()
        {
            base.HandleStateChanged();

            switch (State)
            {
                // For EndReached, only mobile and web streamers get the stream-ended frame.
                // NoVideoSequenceAvailable below calls OnNoVideoSequenceAvailable for any
                // streamer, so event streamers get their no-video event.
                case VideoSourceState.EndReached:
                    if (m_streamer is MobileMjpegVideoStreamerV1 || m_streamer is WebMjpegVideoStreamerV1)
                    {
                        var messageTimestamps = m_playbackManager != null && m_playbackManager.LastSeek != null ? m_playbackManager.LastSeek.Value : CurrentVideoFrame == null ? DateTime.UtcNow : CurrentVideoFrame.DateTime;
                        OnNoVideoSequenceAvailable(messageTimestamps);
                    }
                    break;

                case VideoSourceState.NoVideoSequenceAvailable:
                    var noVideoMessageTimeStamps = m_playbackManager != null && m_playbackManager.LastSeek != null ? m_playbackManager.LastSeek.Value : CurrentVideoFrame == null ? DateTime.UtcNow : CurrentVideoFrame.DateTime;
                    OnNoVideoSequenceAvailable(noVideoMessageTimeStamps);
                    break;

                // The placeholder keeps the previous frame's timestamp, so the timeline position
                // does not jump while buffering or waiting.
                case VideoSourceState.Buffering:
                    if (m_streamer is MobileMjpegVideoStreamerV1 || m_streamer is WebMjpegVideoStreamerV1)
                    {
                        var messageTimestamps = CurrentVideoFrame != null ? CurrentVideoFrame.DateTime : DateTime.UtcNow;
                        CurrentVideoFrame = new VideoFrameContent(m_bufferingImage, messageTimestamps);
                        Post(CurrentVideoFrame);
                    }
                    break;

                case VideoSourceState.ConnectedWaitingForVideo:
                    if (m_streamer is MobileMjpegVideoStreamerV1 || m_streamer is WebMjpegVideoStreamerV1)
                    {
                        var messageTimestamps = CurrentVideoFrame != null ? CurrentVideoFrame.DateTime : DateTime.UtcNow;
                        CurrentVideoFrame = new VideoFrameContent(m_waitingForDataImage, messageTimestamps);
                        Post(CurrentVideoFrame);
                    }
                    break;
            }
        }

        protected override void InitializeLogger()
        {
            m_logger =
                GlobalLogManager.CreateInstanceLogger(this,
                    string.Format(CultureInfo.InvariantCulture, "Playback VideoConverter for instance id {0} and camera {1}", m_instanceId,
                        CameraName));
        }

        /// <summary>
        /// Disables shared playback and smooth reverse playback for this source. The buffering
        /// handler subscribed here is removed in Close.
        /// </summary>
        protected override void InitializeVideoSourceFilter(IEngine sdkEngine, Guid cameraId)
        {
            m_videoSourceFilterBase.AllowSharedPlayback = false;
            m_videoSourceFilterBase.EnableSmoothReversePlayback = false;
            m_videoSource.Initialize(sdkEngine, cameraId, Guid.Empty, StreamingType.PlaybackAndExport, PhysicalAddress.None, m_userId);
            m_videoSource.BufferingProgressChanged += OnBufferingProgressChanged;
        }

        /// <summary>
        /// The whole delivery runs under m_streamerLock, so the streamer cannot be detached
        /// mid-post. Frames are dropped when no open streamer is attached.
        /// </summary>
        protected override void Post(VideoFrameContent frame)
        {
            lock (m_streamerLock)
            {
                if (m_streamer == null || m_streamer.IsClosed)
                {
                    return;
                }

                if (m_playbackManager != null)
                {
                    // Clears the last seek, so later no-video timestamps fall back to the current
                    // frame's time once a frame has been delivered after a seek.
                    m_playbackManager.ResetLastSeek();
                }

                frame.IsPlaybackFrame = true;

                // A real sequence change clears any carried-over flag, because CheckForNewSequence
                // has just set IsNewSequence for this frame. Otherwise a new-sequence flag lost on
                // an earlier rejected frame is moved onto this one.
                if (CheckForNewSequence(frame))
                {
                    m_skippedNewSequenceFrame = false;
                }
                else if (m_skippedNewSequenceFrame)
                {
                    frame.IsNewSequence = true;
                    m_skippedNewSequenceFrame = false;
                }

                // When the streamer accepts a frame that starts a new sequence, event streamers
                // are told with false (not a seek). If it rejects such a frame, the flag is kept
                // for the next frame.
                if (ValidateVideoFrame(frame, m_streamer.SessionInfo.SecurityLevel))
                {
                    if (m_streamer.Post(frame))
                    {
                        if (frame.IsNewSequence)
                        {
                            var eventStreamer = m_streamer as IEventStreamer;
                            if (eventStreamer != null)
                            {
                                eventStreamer.SendVideoSequenceSkippedEvent(false);
                            }
                        }

                        m_skippedNewSequenceFrame = false;
                    }
                    else if (frame.IsNewSequence)
                    {
                        m_skippedNewSequenceFrame = true;
                    }
                }
                else
                {
                    //re-post the blocked frame to allow all session streamer to jump into the sequence after playback duration
                    HandledBlockedVideo(m_streamer, frame);
                    if (frame.IsNewSequence)
                    {
                        //send a new sequence for events since it was not available to send in the first place.
                        var eventStreamer = m_streamer as IEventStreamer;
                        if (eventStreamer != null)
                        {
                            eventStreamer.SendVideoSequenceSkippedEvent(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives the playback manager each decoded frame's time before the frame is handled, so it
        /// can adjust its timeline range.
        /// </summary>
        protected override void PreviewNewFrameDecoded(FrameDecodedEventArgs e)
        {
            if (m_playbackManager != null)
            {
                m_playbackManager.AdjustTimeLineRangeIfNecessary(e.FrameTime);
            }
        }

        /// <summary>
        /// Returns true only when the frame falls into a sequence different from the current one.
        /// Before the engine is initialized, for times outside every sequence, and for the very
        /// first match, it returns false.
        /// </summary>
        private bool CheckForNewSequence(VideoFrameContent frameContent)
        {
            if (!m_videoSource.IsEngineInitialized)
            {
                return false;
            }

            DateTimeRange newSequence =
                m_videoSource.PlaybackSequencesList.FirstOrDefault(seq => seq.ContainsTime(frameContent.DateTime));
            if (newSequence == null)
            {
                return false;
            }

            lock (m_currentSequenceLock)
            {
                if (m_currentSequence == null)
                {
                    m_currentSequence = newSequence;
                }
                else if (newSequence != m_currentSequence)
                {
                    // IsNewSequence is set only when the gap exceeds one minute. For example, with
                    // the current range ending at 10:00:00, a range starting 10:00:30 switches
                    // sequences but leaves IsNewSequence false, while one starting 10:02:00 sets
                    // it true.
                    frameContent.IsNewSequence = (newSequence.StartTime - m_currentSequence.EndTime > TimeSpan.FromMinutes(1));
                    m_currentSequence = newSequence;
                    return true;
                }
            }

            return false;
        }
    }
}
