/*
 * Version 1 of the web H.264 streamer: the generic H.264 event streamer with binary serialization
 * and the final flag true, where the mobile version passes false.
 */
using System;
using Lantedor.Mobile.Common.Messages;

namespace Lantedor.Mobile.Interop.Video
{
	internal class WebH264StreamerV1 : GenericH264EventVideoStreamer
	{
		public override int Version => 1;


		public WebH264StreamerV1(Guid instanceId, Guid cameraGuid, SessionInfo sessionInfo, string serverId)
			: base(instanceId, cameraGuid, sessionInfo, serverId, VideoStreamerType.WebH264, SerializationType.Binary, true)
		{
		}
	}
}
