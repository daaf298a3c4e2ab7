/*
 * Version 2 of the web MJPEG streamer: the generic MJPEG event streamer with binary serialization,
 * the final flag true and the caller's message queue passed through.
 */
using System;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Messages;

namespace Lantedor.Mobile.Interop.Video
{
	internal class WebMjpegVideoStreamerV2 : GenericMjpegEventVideoStreamer
	{
		public override int Version => 2;


		public WebMjpegVideoStreamerV2(Guid instanceId, Guid cameraGuid, SessionInfo sessionInfo, string serverId, MessageQueue queue)
			: base(instanceId, cameraGuid, sessionInfo, serverId, queue, VideoStreamerType.WebMjpeg, SerializationType.Binary, true)
		{
		}
	}
}
