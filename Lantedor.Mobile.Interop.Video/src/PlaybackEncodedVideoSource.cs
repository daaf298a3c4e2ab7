/*
 * Serves recorded, encoded video to a single streamer per instance. Add rejects a second streamer.
 * Playback actions go to a PlaybackManager that Open creates and Close disposes. Post tags a frame
 * that starts a new recorded sequence so the timeline can collapse the gap between sequences, and
 * sends FLV H.264 streamers a copy with parsed NAL units. The one-shot check-state timer sends
 * keep-alives in idle states or when streaming stalls. Buffering progress and no-video times are
 * forwarded to streamers that implement IEventStreamer. An audit report is fetched when the video
 * source stops.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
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
    /// Provides a specialized <see cref="AbstractEncodedVideoSource"/> for a playback player.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "playback", Justification = "Not possible to use '.playback' in namespace")]
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", MessageId = "Lantedor.Mobile.Interop.Video.PlaybackVideoSource+StreamerStopper",
        Justification = "The StreamerStopper must not be disposed before the streamer has been closed")]
    sealed class PlaybackEncodedVideoSource : AbstractEncodedVideoSource, IPlaybackVideoSource
    {
        // Used in the Encoded player to override the DateTime of an encoded frame including a new sequence in order to collapse the Timeline
        private readonly object m_currentSequenceLock = new object();
        // The sequence of the last posted frame. Reset when the player navigates to a new sequence.
        private DateTimeRange m_currentSequence;
        /// <summary>
        /// Used as the cache key and in the logger name, and passed to the PlaybackManager.
        /// </summary>
        private readonly Guid m_instanceId;
        /// <summary>
        /// Created in Open and disposed and cleared in Close. While it is null,
        /// EnqueuePlaybackAction drops actions.
        /// </summary>
        private IPlaybackManager m_playbackManager;
        /// <summary>
        /// Guards m_streamer in StreamersCount, VideoStreamers, Post, ForceClose and
        /// HandleStreamerDisposed.
        /// </summary>
        private readonly object m_streamerLock = new object();
        private readonly Guid m_userId;
        /// <summary>
        /// Null before Add and after ForceClose or HandleStreamerDisposed.
        /// </summary>
        private IVideoStreamer m_streamer;

        internal PlaybackEncodedVideoSource(Guid instanceId, Guid userId, DateTime initialDateTime, IFailSafeEnforcer failSafeEnforcer)
            : base(failSafeEnforcer)
        {
            // Starts at the requested playback time, so a no-video notice sent before any frame
            // has been posted reports that time.
            m_lastVideoFrameTime = initialDateTime;
            m_instanceId = instanceId;
            m_userId = userId;
        }

        /// <summary>
        /// Exposes the lock that CheckForNewSequence holds while reading and replacing
        /// m_currentSequence.
        /// </summary>
        public object CurrentSequenceLock { get { return m_currentSequenceLock; } }

        public override bool IsLive
        {
            get
            {
                return false;
            }
        }

        public override string KeyForVideoSourceCache
        {
            get
            {
                // Keyed by instance rather than by camera, so each playback session gets its own
                // cache entry.
                return m_instanceId.ToString();
            }
        }

        /// <summary>
        /// Stays null until the video source stops, and is set to null if fetching the report
        /// fails.
        /// </summary>
        public PlaybackAuditReport PlaybackAuditReport { get; private set; }

        public ReadOnlyCollection<DateTimeRange> PlaybackSequences
        {
            get
            {
                // Gives an empty collection until a video source exists.
                return new ReadOnlyCollection<DateTimeRange>(m_videoSource == null ? new List<DateTimeRange>() : m_videoSource.PlaybackSequencesList);
            }
        }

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

        protected override List<IVideoStreamer> VideoStreamers
        {
            get
            {
                List<IVideoStreamer> streamers = new List<IVideoStreamer>();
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
        /// The time is stored before the notice is sent. A streamer that does not implement
        /// IEventStreamer is not notified.
        /// </summary>
        public void OnNoVideoSequenceAvailable(DateTime utcTime)
        {
            m_lastVideoFrameTime = utcTime;
            var eventStreamer = m_streamer as IEventStreamer;
            if (eventStreamer != null)
            {
                eventStreamer.HandleNoVideoFrame(utcTime);
            }
        }

        public void OnSkipVideoSequenceDuringSeek()
        {
            var eventStreamer = m_streamer as IEventStreamer;
            if (eventStreamer != null)
            {
                // Passes true here. Post passes false when a new sequence begins, which resets the
                // gap between sequences.
                eventStreamer.SendVideoSequenceSkippedEvent(true);
            }
        }

        protected override void OnCheckState(object state)
        {
            lock (m_lockState)
            {
                try
                {
                    switch (State)
                    {
                        // No frames are expected in these states, so each tick only sends
                        // keep-alives and resets the frame-rate counters.
                        case VideoSourceState.ConnectedWaitingForVideo:
                        case VideoSourceState.Error:
                        case VideoSourceState.NoVideoSequenceAvailable:
                        case VideoSourceState.Buffering:
                        case VideoSourceState.EndReached:
                            SendKeepAliveStreamEventToStreamers();
                            m_frameRateSentCounter.ResetCounters();
                            break;

                        case VideoSourceState.Streaming:
                            // Unlike the live source, a stalled stream only gets keep-alives; no
                            // default image is posted and the state is not changed.
                            if (Environment.TickCount - CurrentImageSystemTick > TimerIntervalMs)
                            {
                                SendKeepAliveStreamEventToStreamers();
                                m_frameRateSentCounter.ResetCounters();
                            }
                            break;
                    }
                }
                finally
                {
                    // Re-armed as a one-shot in the finally block, so checks never overlap, and
                    // they stop once the state is Closed.
                    if (State != VideoSourceState.Closed && (m_timerCheckState != null))
                    {
                        m_timerCheckState.Change(TimerIntervalMs, System.Threading.Timeout.Infinite);
                    }
                }
            }
        }

        protected override void OnVideoSourceStopped()
        {
            try
            {
                // A failure is logged and leaves the report null instead of propagating out of the
                // stop handling.
                PlaybackAuditReport = m_videoSource.GetPlaybackAuditReport();
            }
            catch (Exception e)
            {
                m_logger.TraceError(e, "Error retrieving playback report.");
                PlaybackAuditReport = null;
            }
        }

        private void OnBufferingProgressChanged(object sender, BufferingProgressChangedEventArgs e)
        {
            // Progress is forwarded only while the player is in the Buffering state; events that
            // arrive later are ignored.
            if (m_videoSource == null || m_videoSource.State != PlayerState.Buffering)
            {
                return;
            }

            var eventStreamer = m_streamer as IEventStreamer;
            if (eventStreamer != null)
            {
                eventStreamer.HandleBufferProgressChanged(e.BufferingProgressPercentage);
            }
        }

        public override void Add(IVideoStreamer sink)
        {
            // The check comes before base.Add, so a rejected second streamer leaves the first one
            // attached.
            if (m_streamer != null)
            {
                throw new InvalidOperationException("Streamer already assigned. Only one streamer per playback VideoSource allowed");
            }

            base.Add(sink);
            sink.IsPlayingLive = false;
            m_streamer = sink;
        }

        public override void Close()
        {
            lock (m_lockState)
            {
                if (m_videoSource != null)
                {
                    // The handler is unsubscribed before the Closed check, so every Close call
                    // detaches it, including a repeat call.
                    m_videoSource.BufferingProgressChanged -= OnBufferingProgressChanged;
                }
                // Because of this early return, a second Close does not dispose the manager again
                // or repeat base.Close.
                if (State == VideoSourceState.Closed)
                {
                    return;
                }

                if (m_playbackManager != null)
                {
                    m_playbackManager.Dispose();
                    m_playbackManager = null;
                }

                base.Close();
            }
        }

        public void EnqueuePlaybackAction(PlaybackActionNotification message)
        {
            // Actions that arrive before Open or after Close are dropped without a reply.
            if (State == VideoSourceState.Closed || m_playbackManager == null)
            {
                return;
            }
            m_playbackManager.EnqueuePlaybackAction(message);
        }

        public void ForceClose()
        {
            // The streamer is notified and detached before Close runs.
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

        public override void HandleStreamerDisposed(IVideoStreamer videoStreamer)
        {
            lock (m_streamerLock)
            {
                // Whichever streamer is attached gets cleared, whatever the argument is.
                if (m_streamer != null)
                {
                    m_notificationPort.Post(new StreamerClosedNotification(this, m_streamer));
                    m_streamer = null;
                }
            }
        }

        public override void Open(IEngine sdkEngine, MessageQueue queue, Guid cameraId, MessagePort<StreamerClosedNotification> notificationPort,
            MessagePort<ValidateActivityAndGetCultureCommand> validateActivityAndGetCulturePort, MessagePort<ValidateEventAndGetCultureCommand> validateEventAndGetCulturePort,
            MessagePort<ActivityTrailNotification> activityTrailNotificationPort)
        {
            base.Open(sdkEngine, queue, cameraId, notificationPort, validateActivityAndGetCulturePort, validateEventAndGetCulturePort, activityTrailNotificationPort);
            // Built after base.Open, so it receives m_videoSource as Open left it, along with the
            // queue and this source.
            m_playbackManager = new PlaybackManager(queue, m_videoSource, this, m_instanceId);
        }

        /// <summary>
        /// Used only by the Encoded player to be able to trigger a new collapsed timeline when the player navigates to a new sequence
        /// </summary>
        public void ResetCurrentSequence()
        {
            // With the field cleared, the next frame becomes the new baseline without being tagged
            // as a new sequence.
            m_currentSequence = null;
        }

        protected override void HandleStateChanged()
        {
            base.HandleStateChanged();
            switch (State)
            {
                case VideoSourceState.NoVideoSequenceAvailable:
                    // A pending seek target takes priority over the last frame time, so the notice
                    // reports where the user seeked. Post clears LastSeek once frames flow again.
                    if (m_playbackManager != null && m_playbackManager.LastSeek != null)
                    {
                        m_lastVideoFrameTime = m_playbackManager.LastSeek.Value;
                    }
                    OnNoVideoSequenceAvailable(m_lastVideoFrameTime);
                    break;
            }
        }

        protected override void InitializeLogger()
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this,
                string.Format(CultureInfo.InvariantCulture, "Playback VideoConverter for instance id {0} and camera {1}", m_instanceId, CameraName));
        }

        protected override void InitializeVideoSourceFilter(IEngine sdkEngine, Guid cameraId)
        {
            m_videoSourceFilterBase.AllowSharedPlayback = false;
            m_videoSourceFilterBase.EnableSmoothReversePlayback = false;
            // Prepares the player for playback of the camera on behalf of m_userId.
            m_videoSource.Initialize(sdkEngine, cameraId, Guid.Empty, StreamingType.Playback, System.Net.NetworkInformation.PhysicalAddress.None, m_userId);
            // This subscription is removed again in Close.
            m_videoSource.BufferingProgressChanged += OnBufferingProgressChanged;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", MessageId = "Lantedor.Mobile.Interop.Video.FlvEncodedVideoFrameContent.#ctor(System.Byte[],System.DateTime,System.Boolean,Lantedor.Mobile.Common.Messages.VideoDecoderParams,System.Collections.Generic.ICollection`1<System.Byte[]>)",
            Justification = "Precaution : To remove when ParseNalUnits will generate byte[][]")]
        protected override void Post(EncodedVideoFrameContent frame)
        {
            lock (m_streamerLock)
            {
                // Frames are dropped when no streamer is attached or the streamer has closed.
                if (m_streamer == null || m_streamer.IsClosed)
                    return;

                if (m_playbackManager != null)
                {
                    // Clearing the seek target here means a later NoVideoSequenceAvailable falls
                    // back to the last frame time rather than an old seek.
                    m_playbackManager.LastSeek = null;
                }

                // Must run before posting, so IsNewSequence is already set when the streamer
                // receives the frame.
                CheckForNewSequence(frame);

                // FLV H.264 streamers receive the frame rewrapped, with NAL units parsed from its
                // data and the hidden flag kept.
                var flvStreamer = m_streamer as FlvH264VideoStreamerV1;
                if (flvStreamer != null)
                {
                    ReadOnlyCollection<byte[]> nalus;
                    var flvFrame = new FlvEncodedVideoFrameContent(frame.Data, frame.DateTime, frame.IsKeyFrame, frame.DecoderParams, nalus = ParseNalUnits(frame.Data).AsReadOnly(), frame.IsHidden);

                    if (ValidateVideoFrame(flvFrame, m_streamer.SessionInfo.SecurityLevel))
                    {
                        flvStreamer.Post(flvFrame);
                    }
                    else
                    {
                        HandledBlockedVideo(m_streamer, flvFrame);
                    }
                }
                else
                {
                    if (ValidateVideoFrame(frame, m_streamer.SessionInfo.SecurityLevel))
                    {
                        m_streamer.Post(frame);
                    }
                    else
                    {
                        HandledBlockedVideo(m_streamer, frame);
                    }

                    // Only the non-FLV branch sends this reset event when a new sequence begins.
                    if (frame.IsNewSequence)
                    {
                        // Reset the gap between sequences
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
        /// This gets called on the SDK thread, do not perform heavy operation here
        /// </summary>
        protected override void PreviewNewEncodedFrame(EncodedFrameReceivedEventArgs e)
        {
            if (m_playbackManager != null)
            {
                // Only forwards the frame time, which keeps the work on the SDK thread light.
                m_playbackManager.AdjustTimeLineRangeIfNecessary(e.FrameTime);
            }
        }

        private void CheckForNewSequence(VideoFrameContent frameContent)
        {
            // Before the engine is initialised no sequence lookup is made, and the frame stays
            // untagged.
            if (!m_videoSource.IsEngineInitialized)
            {
                return;
            }

            // Finds the first recorded sequence whose range contains the frame time. A frame
            // outside every sequence is left untagged.
            var playbackSequence = m_videoSource.PlaybackSequencesList.FirstOrDefault((seq) => seq.ContainsTime(frameContent.DateTime));

            if (playbackSequence == null)
            {
                return;
            }

            // Used to allow the conversion official Timeline to be overwritten in the MDVR when switching to a new sequence
            lock (m_currentSequenceLock)
            {
                // For example, the first frame of sequence A sets A as the baseline without a tag,
                // and later frames in A stay untagged. The first frame in sequence B is tagged as
                // new, and B becomes the current sequence.
                if (m_currentSequence == null)
                {
                    m_currentSequence = playbackSequence;
                }
                else if (playbackSequence != m_currentSequence)
                {
                    m_currentSequence = playbackSequence;
                    frameContent.IsNewSequence = true;
                }
            }
        }
    }
}
