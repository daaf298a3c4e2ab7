/*
 * Validates the camera GUID, the instance GUID and a non-empty server string from a playlist
 * request and answers 400 at the first failure. When all pass, it posts a playlist notification,
 * with IsMasterRequest left at its default, to the port that Activate fetched, and writes no
 * response itself. Exceptions inside OnProcess are logged with the raw URL and answered with 500.
 * Activate must be called before OnProcess; Initialize is empty.
 */
using System;
using System.Net;
using Lantedor.Diagnostics.Logging;
using System.ServiceModel;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Interop.Video.HttpStreaming;

namespace Lantedor.Mobile.Interop.Video.HLS
{
    /// <summary>
    /// Handler receiving request from mobile pull client for HLS m3u8 playlist file
    /// </summary>
	[HttpStreamingHandler(RequestTemplate = "Cameras/{cameraGuid}/HlsPlaylist.m3u8?instance={instanceId}&server={serverId}")]
	public class HlsPlaylistRequestHandler : IStreamingHandler
	{
        /// <summary>
        /// Null until Activate runs. A Post on the null port throws and ends as a 500 reply through
        /// the catch block.
        /// </summary>
        private MessagePort<MobileHlsPlaylistHandlerNotification> m_playlistNotificationPort;
        public bool SessionRequired
	    {
	        get { return false; }
	    }

		public void OnProcess( HttpContext context , UriTemplateMatch result , SessionInfo sessionInfo )
		{
			try
			{
			    // camera id
                Guid cameraGuid;
                string camera = result.BoundVariables[ "cameraGuid" ];
                // Only a camera failure is logged; the instance and server failures below reply
                // 400 without a trace line.
                if ( String.IsNullOrEmpty( camera ) ||
                    !Guid.TryParse( camera , out cameraGuid) )
			    {
                    var classLogger = GlobalLogManager.GetClassLogger(GetType());
                    classLogger.TraceInformation("Bad request with invalid camera guid (= '{0}') received", camera ?? String.Empty);
			        context.SendHttpError( HttpStatusCode.BadRequest );
			        return;
			    }

                // instance = streaming session
                Guid instanceId;
                string instance = result.BoundVariables[ "instanceId" ];
                if ( String.IsNullOrEmpty( instance ) ||
                    !Guid.TryParse( instance , out instanceId ) )
                {
                    context.SendHttpError( HttpStatusCode.BadRequest );
                    return;
                }

                // server
                string server = result.BoundVariables[ "serverId" ];
                // Any non-empty server text passes, because the value is not parsed.
                if ( String.IsNullOrEmpty( server ) )
                {
                    context.SendHttpError( HttpStatusCode.BadRequest );
                    return;
                }

                // notify handler
                var notification = new MobileHlsPlaylistHandlerNotification( context , cameraGuid , sessionInfo, instanceId , server );
                // Posting hands the HTTP context to the receiver of the port, which is left to
                // write the playlist response.
                m_playlistNotificationPort.Post(notification);
			}
			catch ( Exception exception )
			{
                var classLogger = GlobalLogManager.GetClassLogger(GetType());
                // Logging the raw URL ties the error to the request that caused it.
                classLogger.TraceError(exception, "For {0}", context.Request.RawUrl);
				context.SendHttpError( HttpStatusCode.InternalServerError );
			}
		}

        public void Activate( IPortManager ports )
        {
            m_playlistNotificationPort = ports.Get<MobileHlsPlaylistHandlerNotification>();
        }

        public void Initialize( HttpStreamingConfiguration config , IPortManager ports )
        {
        }
	}
}
