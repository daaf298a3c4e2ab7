/*
 * Streams H.264 frames over a chunked, keep-alive HTTP response as a multipart/x-mixed-replace
 * body with one part per frame, and hands the base class a new H264FramesThrottler. SetupResponse
 * sets the headers before any frame is written.
 */
using System;
using System.Globalization;
using System.Text;
using Lantedor.Mobile.Common.Messages;

namespace Lantedor.Mobile.Interop.Video
{
	internal class MobileH264VideoStreamerV98 : VideoStreamerBase
	{
		public override int Version => 98;


		public MobileH264VideoStreamerV98(Guid instanceId, Guid cameraGuid,
			SessionInfo sessionInfo)
			: base(instanceId, cameraGuid, sessionInfo, VideoStreamerType.MobileH264, new H264FramesThrottler(), false)
		{
		}

		protected override void SetupResponse()
		{
			m_context.Response.SendChunked = true;
			m_context.Response.KeepAlive = true;
			m_context.Response.ContentType = string.Format(CultureInfo.InvariantCulture,
				"multipart/x-mixed-replace;boundary={0}",
				BoundaryString);
			m_context.Response.StatusCode = 200;
		}

		protected override void StreamVideoFrame(VideoFrameContent videoFrame)
		{
			var encoded = videoFrame as EncodedVideoFrameContent;
			// Each part header labels the frame image/jpeg with a K appended for key frames, as in
			// "Content-Type: image/jpegK", and gives the payload length in bytes.
			var header = string.Format(CultureInfo.InvariantCulture, "{0}\r\nContent-Type: image/jpeg{1}\r\nContent-Length: {2}\r\n\r\n", BoundaryString, encoded.IsKeyFrame ? "K" : string.Empty, videoFrame.Data.Length);
			var bytes = Encoding.ASCII.GetBytes(header);
			m_context.Response.Write(bytes);
			// Flushing after the header and again after the payload sends each part out at once
			// rather than leaving it buffered.
			m_context.Response.Flush();
			m_context.Response.Write(videoFrame.Data);
			m_context.Response.Flush();
			OutboundBytesCount += videoFrame.Data.Length;
			m_frameRateCounter.UpdateCounters(videoFrame.Data.Length);
		}
	}
}
