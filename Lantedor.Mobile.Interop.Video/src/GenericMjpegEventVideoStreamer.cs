using System;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Resources;

namespace Lantedor.Mobile.Interop.Video
{
	/// <summary>
	/// Sends JPEG frames as events, one frame at a time; each frame carries the camera's UTC
	/// offset and time zone abbreviation.
	/// </summary>
	internal abstract class GenericMjpegEventVideoStreamer : EventStreamerBase
	{
		protected GenericMjpegEventVideoStreamer(Guid instanceId, Guid cameraGuid, SessionInfo sessionInfo, string serverId, MessageQueue queue, VideoStreamerType videoStreamerType, SerializationType serializationType, bool isWebSession)
			: base(instanceId, cameraGuid, sessionInfo, serverId, new OneVideoFrameAtATimeThrottler(queue), videoStreamerType, serializationType, isWebSession)
		{
		}

		public override void HandleBlockedFrame(DateTime frameTime)
		{
			StreamData(new VideoBlockedStreamEvent(frameTime,
				(int)OwnerVideoSource.CameraTimeZone.GetUtcOffset(frameTime).TotalMinutes,
				StringManager.GetTimeZoneAbbreviation(UserCulture, OwnerVideoSource.CameraTimeZone, frameTime)));
		}

		public override void HandleNoVideoFrame(DateTime frameTime)
		{
			// No image to send: the player state tells the client there is no video.
			StreamData(new PlayerStateStreamEvent(VideoSourceState.NoVideoSequenceAvailable));
		}

		protected override void StreamVideoFrame(VideoFrameContent videoFrame)
		{
			try
			{
				var timeZoneUtcOffset = (int)OwnerVideoSource.CameraTimeZone.GetUtcOffset(videoFrame.DateTime).TotalMinutes;
				var timeZoneAbbreviation = StringManager.GetTimeZoneAbbreviation(UserCulture, OwnerVideoSource.CameraTimeZone, videoFrame.DateTime);

				var bytesCount = StreamData(new MjpegFrameStreamEvent(videoFrame, timeZoneUtcOffset, timeZoneAbbreviation));
				OutboundBytesCount += bytesCount;
				m_frameRateCounter.UpdateCounters(bytesCount);
			}
			finally
			{
				// One frame at a time: ask for the next one once this one is written.
				m_videoFrameThrottler.ReadyForMoreData();
			}
		}
	}
}
