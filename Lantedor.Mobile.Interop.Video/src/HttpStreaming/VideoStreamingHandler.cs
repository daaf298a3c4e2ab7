/*
 * Turns an HTTP request for a camera stream into a MobileVideoRequestNotification posted on a
 * message port. OnProcess checks the camera guid, stream type, version and optional start time
 * taken from the matched URI template. It answers 400 Bad Request for any bad value, and also for
 * a stream type that configuration has disabled. Activate must have supplied the port before a
 * request arrives, while Initialize and OnConfigurationChanged keep the two disable flags in step
 * with configuration.
 */
using System;
using System.Globalization;
using System.Net;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
	[HttpStreamingHandler(RequestTemplate = @"Cameras/{guid}/Stream/{type}?start={startTime}&version={version}&protocol={protocol}")]
	internal class VideoStreamingHandler : IStreamingHandler, IConfigChangedHandler<HttpStreamingConfiguration>
	{
		#region Properties

		public bool SessionRequired { get { return true; } }

		internal static MessagePort<object> UnitTestNotificationPort { get; set; }

		#endregion

		#region Members

		private MessagePort<MobileVideoRequestNotification> m_videoRequestNotificationPort;
		private bool m_disableMjpegStreaming;
		private bool m_disableH264Streaming;

		#endregion

		#region IStreamingHandler methods

		public void OnProcess(HttpContext context, UriTemplateMatch result, SessionInfo sessionInfo)
		{
			#region parameters

			Guid guid;
			string sGuid = result.BoundVariables["Guid"];
			if (string.IsNullOrEmpty(sGuid) || !Guid.TryParse(sGuid, out guid))
			{
				context.SendHttpError(HttpStatusCode.BadRequest);
				return;
			}

			string requestType = result.BoundVariables["Type"];
			if (string.IsNullOrEmpty(requestType))
			{
				context.SendHttpError(HttpStatusCode.BadRequest);
				return;
			}

			bool isStreamingH264;
			string upRequest = requestType.ToUpperInvariant();
			// Matching ignores case because the value is upper-cased first, so "h264" and "H264"
			// both select H.264, and any other type is rejected.
			switch (upRequest)
			{
				case "MJPEG": isStreamingH264 = false; break;
				case "H264": isStreamingH264 = true; break;
				default: context.SendHttpError(HttpStatusCode.BadRequest); return;
			}

			// && binds tighter than ||, so this rejects H.264 when H.264 is disabled, or MJPEG
			// when MJPEG is disabled.
			if (isStreamingH264 && m_disableH264Streaming || (!isStreamingH264) && m_disableMjpegStreaming)
			{
				context.SendHttpError(HttpStatusCode.BadRequest);
				return;
			}

			// A missing version means 1, and a version that is present but not numeric is an
			// error.
			int version = 1;
			string sVersion = result.BoundVariables["Version"];
			if (!string.IsNullOrEmpty(sVersion) && !Int32.TryParse(sVersion, out version))
			{
				context.SendHttpError(HttpStatusCode.BadRequest);
				return;
			}

			DateTime? startTime = null;
			string sStartTime = result.BoundVariables["startTime"];
			if (!string.IsNullOrEmpty(sStartTime))
			{
				DateTime tmpStart;
				// Only the sortable pattern yyyy-MM-ddTHH:mm:ss is accepted, and it is read as
				// UTC, so the stored value is universal time.
				if (!DateTime.TryParseExact(sStartTime, "s", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out tmpStart))
				{
					context.SendHttpError(HttpStatusCode.BadRequest);
					return;
				}

				startTime = tmpStart.ToUniversalTime();
			}

			// Protocol is passed on as given, with no check, and may be null or empty.
			string protocol = result.BoundVariables["protocol"];

			#endregion

			var request = new MobileVideoRequestNotification(context, guid, sessionInfo, version, protocol, startTime, isStreamingH264);
			m_videoRequestNotificationPort.Post(request);
		}

		#endregion

		#region IConfigChangedHandler methods

		public void Activate(IPortManager ports)
		{
			m_videoRequestNotificationPort = ports.Get<MobileVideoRequestNotification>();
		}

		public void Initialize(HttpStreamingConfiguration config, IPortManager ports)
		{
			m_disableMjpegStreaming = config.DisableMjpegStreaming;
			m_disableH264Streaming = config.DisableH264Streaming;
		}

		public void OnConfigurationChanged(HttpStreamingConfiguration newConfig)
		{
			m_disableMjpegStreaming = newConfig.DisableMjpegStreaming;
			m_disableH264Streaming = newConfig.DisableH264Streaming;
		}

		#endregion
	}
}
