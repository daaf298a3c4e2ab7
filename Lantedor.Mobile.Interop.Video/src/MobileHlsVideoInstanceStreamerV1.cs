using System;
using Lantedor.Mobile.Common.Messages;

namespace Lantedor.Mobile.Interop.Video
{
	/// <summary>
	/// Version 1 of the mobile HLS streamer: the same playlist, segments and events as version 2,
	/// answered to clients that ask for version 1.
	/// </summary>
	internal class MobileHlsVideoInstanceStreamerV1 : MobileHlsVideoInstanceStreamerV2
	{
		public override int Version => 1;

		public MobileHlsVideoInstanceStreamerV1(Guid instanceId, Guid cameraGuid, SessionInfo sessionInfo, string serverId)
			: base(instanceId, cameraGuid, sessionInfo, serverId)
		{
		}
	}
}
