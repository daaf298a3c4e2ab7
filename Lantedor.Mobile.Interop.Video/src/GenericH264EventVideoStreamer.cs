using System;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Resources;

namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// Sends H.264 frames as events. Delta frames stay hidden until a key frame arrives after
    /// start, a live-state change or a blocked period.
    /// </summary>
    internal abstract class GenericH264EventVideoStreamer : EventStreamerBase
    {
        /// <summary>
        /// Flag that says that the stream has just been requested and that we haven't received a key frame yet.
        /// Set to true while we're receiving non key frames.
        /// </summary>
        private bool m_isWaitingForKeyFrame;

        /// <summary>
        /// Last Video Block event sent.
        /// Set to null when we receive a VideoFrame key frame. Otherwise remains not null to know that we are 
        /// waiting for a key frame and must skip normal frames.
        /// </summary>
        private VideoBlockedStreamEvent m_lastVideoBlockEventSent;
        private bool m_forceSendTimeZoneInfoInNextFrame;

        /// <summary>
        /// Waiting lasts while either flag is set. Setting true is ignored; the flags are only
        /// raised directly.
        /// </summary>
        private bool IsWaitingForKeyFrame
        {
            get { return m_isWaitingForKeyFrame || m_lastVideoBlockEventSent != null; }
            set
            {
                if (value == false)
                {
                    m_isWaitingForKeyFrame = false;
                    m_lastVideoBlockEventSent = null;
                }
            }
        }

        protected GenericH264EventVideoStreamer(Guid instanceId, Guid cameraGuid, SessionInfo sessionInfo, string serverId, VideoStreamerType videoStreamerType, SerializationType serializationType, bool isWebSession)
            : base(instanceId, cameraGuid, sessionInfo, serverId, new H264FramesThrottler(), videoStreamerType, serializationType, isWebSession)
        {
            m_isWaitingForKeyFrame = true;
        }

        protected override void OnIsPlayingLiveChanged()
        {
            // Wait for live key frame so a new M4 session will be sent with the new bitrate, profile & level.
            m_isWaitingForKeyFrame = true;
            // The next frame carries the time-zone offset and abbreviation again, since the live
            // or playback source may differ.
            m_forceSendTimeZoneInfoInNextFrame = true;

            base.OnIsPlayingLiveChanged();
        }

        public override void HandleBlockedFrame(DateTime frameTime)
        {
            // With one second of hysteresis, blocked events are sent at most once per second. For
            // example, 10:00:00.2 and then 10:00:00.7 sends one event, while 10:00:00.9 and then
            // 10:00:01.1 sends two, because the second changed.
            const int videoBlockedEventHysteresisSeconds = 1;
            if (m_lastVideoBlockEventSent != null && // If it is null, we have never sent one
                ((frameTime - m_lastVideoBlockEventSent.VideoFrameDateTime) < TimeSpan.FromSeconds(videoBlockedEventHysteresisSeconds)) &&
                (m_lastVideoBlockEventSent.VideoFrameDateTime.Second == frameTime.Second))
            {
                return;
            }

            // The blocked event already holds time-zone info, so there is no need to force it on
            // the next frame.
            m_forceSendTimeZoneInfoInNextFrame = false;
            // Keeping this non-null makes IsWaitingForKeyFrame true until the next key frame.
            m_lastVideoBlockEventSent = new VideoBlockedStreamEvent(
                frameTime,
                (int) OwnerVideoSource.CameraTimeZone.GetUtcOffset(frameTime).TotalMinutes,
                StringManager.GetTimeZoneAbbreviation(UserCulture, OwnerVideoSource.CameraTimeZone, frameTime));

            StreamData(m_lastVideoBlockEventSent);
        }

        public override void HandleNoVideoFrame(DateTime frameTime)
        {
            //Send an encodedVideoFrame with Data to null to signal that there's no frame to send.
            var encodedVideoFrame = new H264FrameStreamEvent(new EncodedVideoFrameContent(new byte[0], frameTime, true, null, true),
                (int)OwnerVideoSource.CameraTimeZone.GetUtcOffset(frameTime).TotalMinutes, StringManager.GetTimeZoneAbbreviation(UserCulture, OwnerVideoSource.CameraTimeZone, frameTime));
            StreamData(encodedVideoFrame);
        }

        protected override void StreamVideoFrame(VideoFrameContent videoFrame)
        {
            // This class can cast without problems since it has been checked in VideoSource.AddVideoStreamer()
            var encodedVideoFrameContent = videoFrame as EncodedVideoFrameContent;

            H264FrameStreamEvent h264FrameStreamEvent;
            if (encodedVideoFrameContent.IsKeyFrame)
            {
                // A key frame clears both waiting flags, so later delta frames are shown again.
                IsWaitingForKeyFrame = false;

                var currentTimeZoneOffset = OwnerVideoSource.CameraTimeZone.GetUtcOffset(videoFrame.DateTime);
                // A fractional offset is truncated to whole minutes. For example, +5:45 gives 345.
                var timeZoneUtcOffset = (int) currentTimeZoneOffset.TotalMinutes;
                var timeZoneAbbreviation = StringManager.GetTimeZoneAbbreviation(UserCulture, OwnerVideoSource.CameraTimeZone, videoFrame.DateTime);

                h264FrameStreamEvent = new H264FrameStreamEvent(encodedVideoFrameContent, timeZoneUtcOffset, timeZoneAbbreviation);
            }
            else
            {
                // We are waiting for key frame.
                if (IsWaitingForKeyFrame)
                    encodedVideoFrameContent.IsHidden = true;

                // The forced time-zone info rides on this delta frame whether or not it is hidden.
                if (m_forceSendTimeZoneInfoInNextFrame)
                {
                    var currentTimeZoneOffset = OwnerVideoSource.CameraTimeZone.GetUtcOffset(videoFrame.DateTime);
                    var timeZoneUtcOffset = (int)currentTimeZoneOffset.TotalMinutes;
                    var timeZoneAbbreviation = StringManager.GetTimeZoneAbbreviation(UserCulture, OwnerVideoSource.CameraTimeZone, videoFrame.DateTime);

                    h264FrameStreamEvent = new H264FrameStreamEvent(encodedVideoFrameContent, timeZoneUtcOffset, timeZoneAbbreviation);
                }
                else
                {
                    h264FrameStreamEvent = new H264FrameStreamEvent(encodedVideoFrameContent);
                }
            }

            m_forceSendTimeZoneInfoInNextFrame = false;

            var bytesCount = StreamData(h264FrameStreamEvent);
            // Dropped or failed writes return 0, so only bytes actually sent are counted.
            OutboundBytesCount += bytesCount;
            m_frameRateCounter.UpdateCounters(bytesCount);
        }
    }
}
