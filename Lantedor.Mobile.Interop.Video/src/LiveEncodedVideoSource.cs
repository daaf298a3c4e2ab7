/*
 * Live H.264 source for one camera. It keeps its own streamer list and starts live playback when
 * opened. When the camera is PTZ-capable, it also owns a PtzCommandExecuter whose commands are
 * allowed only while the last frame passes validation. Post sends each frame to every open
 * streamer. Each streamer gets either the frame or, when validation fails for its security level,
 * blocked-video handling. FLV streamers get one shared frame carrying the parsed NAL units. A
 * one-shot timer moves the state back to waiting when frames stop arriving.
 */
#region
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Http;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Common.Utilities;
using Lantedor.Sdk;
using Lantedor.Sdk.Media;
#endregion

namespace Lantedor.Mobile.Interop.Video
{
    internal sealed class LiveEncodedVideoSource : AbstractEncodedVideoSource, ILiveVideoSource
    {
        public const string KeyForSourceCacheSuffix = "264";

        private readonly List<IVideoStreamer> m_videoStreamers = new List<IVideoStreamer>();

        private PtzCommandExecuter m_ptzCommandExecuter;
        private EncodedVideoFrameContent m_lastFrame;

        public override bool IsLive
        {
            get { return true; }
        }

        public override string KeyForVideoSourceCache
        {
            // The camera id with the suffix "264" appended, so this source's cache key differs
            // from other source kinds for the same camera.
            get { return CameraId.ToString() + KeyForSourceCacheSuffix; }
        }

        public override int StreamersCount
        {
            get { return m_videoStreamers.Count; }
        }

        /// <summary>
        /// Returns a copy made under the lock so callers can iterate while streamers are being
        /// added or removed.
        /// </summary>
        protected override List<IVideoStreamer> VideoStreamers
        {
            get
            {
                List<IVideoStreamer> videoStreamers;
                lock (m_videoStreamers)
                {
                    videoStreamers = new List<IVideoStreamer>(m_videoStreamers);
                }

                return videoStreamers;
            }
        }

        internal LiveEncodedVideoSource(IFailSafeEnforcer failSafeEnforcer)
            : base(failSafeEnforcer)
        {
        }

        /// <summary>
        /// The timer is one-shot, with an Infinite period, so the finally block re-arms it after
        /// each check unless the source is Closed. Streaming drops to ConnectedWaitingForVideo when
        /// no frame has arrived for longer than TimerIntervalMs, and the sent rate restarts from
        /// zero.
        /// </summary>
        protected override void OnCheckState(object state)
        {
            lock (m_lockState)
            {
                try
                {
                    switch (State)
                    {
                        case VideoSourceState.Streaming:
                            if (Environment.TickCount - CurrentImageSystemTick > TimerIntervalMs)
                            {
                                State = VideoSourceState.ConnectedWaitingForVideo;
                                m_frameRateSentCounter.ResetCounters();
                            }

                            break;
                        case VideoSourceState.ConnectedWaitingForVideo:
                        case VideoSourceState.Error:
                            SendKeepAliveStreamEventToStreamers();
                            break;
                    }
                }
                finally
                {
                    if (State != VideoSourceState.Closed && m_timerCheckState != null)
                    {
                        m_timerCheckState.Change(TimerIntervalMs, System.Threading.Timeout.Infinite);
                    }
                }
            }
        }

        /// <summary>
        /// The streamer is marked as live before it becomes visible to Post through the list.
        /// </summary>
        public override void Add(IVideoStreamer sink)
        {
            base.Add(sink);
            sink.IsPlayingLive = true;
            lock (m_videoStreamers)
            {
                m_videoStreamers.Add(sink);
            }
        }

        public override void Close()
        {
            if (m_ptzCommandExecuter != null)
            {
                m_ptzCommandExecuter.Close();
                m_ptzCommandExecuter = null;
            }

            base.Close();
        }

        /// <summary>
        /// Every path either enqueues the command or completes it at once with ActionDone, so the
        /// caller always gets a result. The check uses the last frame posted, so no command is
        /// accepted before the first frame.
        /// </summary>
        public void EnqueueDoPtz(DoConverterPtzAction message, byte userLevel)
        {
            if (m_lastFrame != null && 
                ValidateVideoFrame(m_lastFrame, userLevel))
            {//Enqueue Ptz Command Only when the Received video frame is valid
                if (m_ptzCommandExecuter != null)
                {
                    m_ptzCommandExecuter.EnqueueDoPtz(message);
                }
                else
                {
                    message.PostResult(ActionDone.Instance);
                }
            }
            else
            {
                message.PostResult(ActionDone.Instance);
            }
        }

        /// <summary>
        /// The notification is posted while the list lock is still held.
        /// </summary>
        public override void HandleStreamerDisposed(IVideoStreamer streamer)
        {
            lock (m_videoStreamers)
            {
                m_videoStreamers.Remove(streamer);
                m_notificationPort.Post(new StreamerClosedNotification(this, streamer));
            }
        }

        public override void Open(IEngine sdkEngine, MessageQueue queue, Guid cameraId, MessagePort<StreamerClosedNotification> notificationPort,
            MessagePort<ValidateActivityAndGetCultureCommand> validateActivityAndGetCulturePort,
            MessagePort<ValidateEventAndGetCultureCommand> validateEventAndGetCulturePort,
            MessagePort<ActivityTrailNotification> activityTrailNotificationPort)
        {
            // The PTZ executer is created only for PTZ cameras. Live playback starts last, after
            // the event subscription in the base Open.
            base.Open(sdkEngine, queue, cameraId, notificationPort, validateActivityAndGetCulturePort, validateEventAndGetCulturePort, activityTrailNotificationPort);

            if (m_cameraEntity.IsPtz)
            {
                m_ptzCommandExecuter = new PtzCommandExecuter(sdkEngine, queue, m_cameraEntity, validateActivityAndGetCulturePort, validateEventAndGetCulturePort, activityTrailNotificationPort);
            }

            m_videoSource.PlayLive();
        }

        public override bool RemoveStreamer(IVideoStreamer videoStreamer)
        {
            lock (m_videoStreamers)
            {
                m_videoStreamers.Remove(videoStreamer);
            }
            return base.RemoveStreamer(videoStreamer);
        }

        protected override void InitializeLogger()
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this, string.Format(CultureInfo.InvariantCulture, "Live Encoded VideoConverter for camera {0}", CameraName));
        }

        /// <summary>
        /// Keeps the frame for EnqueueDoPtz's validation. The FLV wrapper is built lazily, at most
        /// once per frame, and shared by every FLV streamer, so NAL parsing happens once. The list
        /// lock is held for the whole fan-out.
        /// </summary>
        protected override void Post(EncodedVideoFrameContent frame)
        {
            m_lastFrame = frame;
            FlvEncodedVideoFrameContent flvFrame = null;

            lock (m_videoStreamers)
            {
                foreach (var streamer in m_videoStreamers.Where(streamer => !streamer.IsClosed))
                {
                    var flvStreamer = streamer as FlvH264VideoStreamerV1;
                    var mobileHlsStreamer = streamer as IMobileHlsVideoInstanceStreamer;
                    if (flvStreamer != null)
                    {
                        if (flvFrame == null)
                        {
                            var nals = ParseNalUnits(frame.Data).AsReadOnly();
                            flvFrame = new FlvEncodedVideoFrameContent(frame.Data, frame.DateTime, frame.IsKeyFrame, frame.DecoderParams, nals, frame.IsHidden);
                        }

                        // Validation uses the raw frame, but blocked FLV streamers receive the FLV
                        // wrapper in HandledBlockedVideo.
                        if (ValidateVideoFrame(frame, streamer.SessionInfo.SecurityLevel))
                        {
                            flvStreamer.Post(flvFrame);
                        }
                        else
                        {
                            HandledBlockedVideo(streamer, flvFrame);
                        }
                    }
                    else if (mobileHlsStreamer != null)
                    {
                        if(ValidateVideoFrame(frame, streamer.SessionInfo.SecurityLevel))
                        {
                            streamer.Post(frame);
                        }
                        else
                        {
                            HandledBlockedVideo(streamer, frame);
                        }
                    }
                    else
                    {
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
}
