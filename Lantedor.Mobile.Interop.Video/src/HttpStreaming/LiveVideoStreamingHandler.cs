/*
 * Checks the camera guid bound from the "Cameras/{guid}/LiveStream" template and passes the
 * request on as a MobileVideoRequestNotification through a port fetched in Activate. It sends no
 * video itself. Activate must run before OnProcess: until then the port field is null, and Post
 * throws. That exception is caught and answered with a 500 error.
 */
using System;
using System.Net;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Data;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Interop.SecurityCenter;
using Lantedor.Sdk.Media.Formatters.GenCrypto;
using Lantedor.Sdk.Queries;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    [HttpStreamingHandler(RequestTemplate = "Cameras/{guid}/LiveStream")]
    public class LiveVideoStreamingHandler : IStreamingHandler
    {
        internal static MessagePort<object> UnitTestNotificationPort { get; set; }

        public bool SessionRequired
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Set only by Activate and read by OnProcess.
        /// </summary>
        private MessagePort<MobileVideoRequestNotification> m_videoRequestNotificationPort;
        

        public void OnProcess(HttpContext context, UriTemplateMatch result, SessionInfo sessionInfo)
        {  
            try 
            {
                string cameraUniqueIdAsString = result.BoundVariables["Guid"];
                Guid cameraGuid;
                // A missing value or a value that is not a guid gets a 400 error. The raw value is
                // logged, with null shown as an empty string.
                if (string.IsNullOrEmpty(cameraUniqueIdAsString) || !Guid.TryParse(cameraUniqueIdAsString, out cameraGuid))
                {
                    ILogger logger = GlobalLogManager.GetClassLogger(GetType());
                    logger.TraceInformation("Bad request with invalid camera guid (= '{0}') received", cameraUniqueIdAsString ?? String.Empty);
                    context.SendHttpError(HttpStatusCode.BadRequest);
                    return;
                }

                // On success the HttpContext travels with the notification, and nothing is written
                // to the response here. Answering the client is left to whatever reads the port.
                var request = new MobileVideoRequestNotification(context, cameraGuid, sessionInfo, 1, null, false);

                m_videoRequestNotificationPort.Post(request);       
            } 
            catch (Exception ex) 
            {
                // Any failure, including posting before Activate, is logged with the raw URL and
                // answered with a 500 error.
                ILogger logger = GlobalLogManager.GetClassLogger(GetType());
                logger.TraceError(ex, "For {0}", context.Request.RawUrl);
                
                context.SendHttpError(HttpStatusCode.InternalServerError);
            }
        }  

        public void Activate(IPortManager ports)
        {
            // Fetches the port that OnProcess posts to. This must happen before the first request.
            m_videoRequestNotificationPort = ports.Get<MobileVideoRequestNotification>();
        }

        /// <summary>
        /// Does nothing; the configuration and ports passed here are not used.
        /// </summary>
        public void Initialize(HttpStreamingConfiguration config, IPortManager ports)
        {
            
        }   
        

    }
}
