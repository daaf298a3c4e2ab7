/*
 * Validates the three values bound from a master playlist request (camera GUID, instance GUID and
 * a non-empty server string) and answers 400 Bad Request at the first one that fails. When all
 * three pass, it posts a notification marked as a master request to the playlist notification port
 * and returns without writing a response itself. Activate must run before OnProcess, because it
 * fills the port field that OnProcess posts to; Initialize does nothing. Any exception raised
 * inside OnProcess is logged with the raw URL and answered with 500 Internal Server Error.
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
    /// Handler receiving request from mobile pull client for HLS m3u8 master playlist file.
    /// http://tools.ietf.org/html/draft-pantos-http-live-streaming-08
    /// </summary>
    [HttpStreamingHandler(RequestTemplate = "Cameras/{cameraGuid}/HlsMasterPlaylist.m3u8?instance={instanceId}&server={serverId}")]
    public class HlsMasterPlaylistRequestHandler : IStreamingHandler
    {
        /// <summary>
        /// Set by Activate. Until then it is null, so an OnProcess call that reaches Post throws;
        /// the catch block turns that into a 500 response.
        /// </summary>
        private MessagePort<MobileHlsPlaylistHandlerNotification> m_playlistNotificationPort;
        public bool SessionRequired
        {
            get { return false; }
        }

        /// <summary>
        /// Special instance for master request
        /// </summary>
        public void OnProcess(HttpContext context, UriTemplateMatch result, SessionInfo sessionInfo)
        {
            try
            {
                // camera id
                Guid cameraGuid;
                string camera = result.BoundVariables[ "cameraGuid" ];
                // IsNullOrEmpty short-circuits, so TryParse only sees non-empty text. A value such
                // as "abc" fails the parse and gets 400. Only this camera check writes a log line;
                // the instance and server checks reply silently.
                if ( String.IsNullOrEmpty( camera ) ||
                    !Guid.TryParse( camera , out cameraGuid ) )
                {
                    var classLogger = GlobalLogManager.GetClassLogger( GetType() );
                    classLogger.TraceInformation( "Bad request with invalid camera guid (= '{0}') received" , camera ?? String.Empty );
                    context.SendHttpError( HttpStatusCode.BadRequest );
                    return;
                }

                // instance = streaming session
                Guid instanceId;
                // Same rule as the camera value: a missing value or one that is not a GUID ends
                // the request with 400.
                string instance = result.BoundVariables[ "instanceId" ];
                if ( String.IsNullOrEmpty( instance ) ||
                    !Guid.TryParse( instance , out instanceId ) )
                {
                    context.SendHttpError( HttpStatusCode.BadRequest );
                    return;
                }

                // server
                string server = result.BoundVariables[ "serverId" ];
                // The server value is passed on as raw text and never parsed, so any non-empty
                // string is accepted.
                if ( String.IsNullOrEmpty( server ) )
                {
                    context.SendHttpError( HttpStatusCode.BadRequest );
                    return;
                }

                // notify handler
                var notification = new MobileHlsPlaylistHandlerNotification( context , cameraGuid , sessionInfo , instanceId , server ) { IsMasterRequest = true };
                // The notification type and port are the same ones HlsPlaylistRequestHandler uses.
                // IsMasterRequest = true is the only field that lets the receiver tell a master
                // request from a plain playlist request.
                m_playlistNotificationPort.Post(notification);
            }
            catch ( Exception exception )
            {
                var classLogger = GlobalLogManager.GetClassLogger( GetType() );
                // RawUrl is logged so the failing request can be identified. If the context itself
                // is the source of the failure, this line and the error reply can throw out of the
                // catch block.
                classLogger.TraceError( exception , "For {0}" , context.Request.RawUrl );
                context.SendHttpError( HttpStatusCode.InternalServerError );
            }
        }

        public void Activate( IPortManager ports )
        {
            // Each call replaces the port, so the last Activate decides where notifications go.
            m_playlistNotificationPort = ports.Get<MobileHlsPlaylistHandlerNotification>();
        }

        public void Initialize( HttpStreamingConfiguration config , IPortManager ports )
        {
        }
    }
}
