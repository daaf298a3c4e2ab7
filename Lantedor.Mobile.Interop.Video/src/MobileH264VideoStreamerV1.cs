/*
 * Version 1 of the mobile H.264 streamer: the generic H.264 event streamer with binary
 * serialization and the final flag false, where WebH264StreamerV1 passes true.
 */
using System;
using Lantedor.Mobile.Common.Messages;

namespace Lantedor.Mobile.Interop.Video
{
	internal sealed class MobileH264VideoStreamerV1 : GenericH264EventVideoStreamer
	{
		public override int Version => 1;


		public MobileH264VideoStreamerV1(Guid instanceId, Guid cameraGuid, SessionInfo sessionInfo, string serverId)
			: base(instanceId, cameraGuid, sessionInfo, serverId, VideoStreamerType.MobileH264, SerializationType.Binary, false)
		{
		}
	}
}
