/*
 * Turns a transport stream segment request into a MobileHlsTsFileRequestNotification holding the
 * segment number, the segment length in milliseconds and the instance GUID, and posts it to the
 * port that Activate fetched. A missing value gives 404 Not Found and an unparseable one gives 400
 * Bad Request. OnProcess has no try/catch, unlike the playlist handlers, so any exception here
 * propagates to the caller.
 */
using System;
using System.Net;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Interop.Video.HttpStreaming;
using System.ServiceModel;
using Lantedor.Mobile.Common.Ccr;

namespace Lantedor.Mobile.Interop.Video.HLS
{
	///<summary>
	///Handler receiving request from mobile pull client for HLS TS file
	///</summary>
	[HttpStreamingHandler( RequestTemplate = "Cameras/Hls/segment{segmentId}.ts?instance={instanceId}&time={videoLengthMs}" )]
	public class HlsTsFileRequestHandler : IStreamingHandler
	{
        /// <summary>
        /// Filled by Activate; OnProcess assumes it is already set.
        /// </summary>
        private MessagePort<MobileHlsTsFileRequestNotification> m_tsFileNotificationPort;
        public bool SessionRequired
	    {
	        get { return false; }
	    }

		public void OnProcess( HttpContext context , UriTemplateMatch result , SessionInfo sessionInfo )
		{
            string segmentId = result.BoundVariables[ "segmentId" ];
            string instance = result.BoundVariables[ "instanceId" ];
            string length = result.BoundVariables[ "videoLengthMs" ];

            // All three values are checked for presence before any parsing, and absence gives 404
            // rather than 400.
            if ( String.IsNullOrEmpty( segmentId ) || String.IsNullOrEmpty( instance ) || String.IsNullOrEmpty( length ) )
            {
                context.SendHttpError(HttpStatusCode.NotFound);
                return;
            }

            int videoLength;
            // Int32.TryParse accepts a sign, so "-5" passes. A value past the int range, such as
            // "3000000000", fails and gets 400.
            if (!Int32.TryParse(length, out videoLength))
            {
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }

            
		    int id;
		    if ( !Int32.TryParse( segmentId, out id ) )
		    {
		        context.SendHttpError(HttpStatusCode.BadRequest);
		        return;
		    }

            // instance = streaming session
            Guid instanceId;
            // The instance value was already checked for emptiness above, so only the GUID parse
            // can fail here.
            string instanceGuid = result.BoundVariables[ "instanceId" ];
            if ( String.IsNullOrEmpty( instanceGuid ) ||
                !Guid.TryParse( instanceGuid , out instanceId ) )
            {
                context.SendHttpError( HttpStatusCode.BadRequest );
                return;
            }

            // The notification constructor throws ArgumentNullException for a null context. The
            // handler writes no response on success.
            MobileHlsTsFileRequestNotification args = new MobileHlsTsFileRequestNotification(context, id, videoLength, instanceId);
			m_tsFileNotificationPort.Post(args);
		}

        public void Activate( IPortManager ports )
        {
            m_tsFileNotificationPort = ports.Get<MobileHlsTsFileRequestNotification>();

        }

        public void Initialize( HttpStreamingConfiguration config , IPortManager ports )
        {
        }
	}
}
