/*
 * Carries an incoming HTTP video request's listener context, with its session, instance id and
 * optional start time. The constructor sets every value once, and outside code can only read them.
 */
using System;
using System.Net;

using Lantedor.Mobile.Common.Messages;

namespace Lantedor.Mobile.Interop.Video
{
	internal class WebVideoRequestNotification
	{
		public Guid InstanceId { get; private set; }

		public HttpListenerContext ListenerContext { get; private set; }

		public SessionInfo SessionInfo { get; private set; }

		public DateTime? StartTime { get; private set; }

		public WebVideoRequestNotification(HttpListenerContext context, SessionInfo sessionInfo, Guid instanceId, DateTime? startTime)
		{
			ListenerContext = context;
			SessionInfo = sessionInfo;
			InstanceId = instanceId;
			StartTime = startTime;
		}
	}
}
