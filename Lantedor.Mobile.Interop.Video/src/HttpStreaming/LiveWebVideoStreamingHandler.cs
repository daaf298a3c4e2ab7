using System;
using System.Net;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Interop.SecurityCenter;
using Lantedor.Sdk.Media.Mobile;

namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    /// <summary>
    /// Handle live video streaming requests
    /// </summary>
    [WebHttpStreamingHandler(RequestTemplate = "Cameras/{guid}/LiveStream?instanceid={instanceid}")]
    public class LiveWebVideoStreamingHandler : IWebStreamingHandler,
        IConfigChangedHandler<HttpStreamingConfiguration>
    {
        private MessagePort<WebVideoRequestNotification> m_videoRequestNotificationPort;
        private bool m_disableMjpegStreaming;
        internal static MessagePort<object> UnitTestNotificationPort { get; set; }

        /// <summary>
        /// False, because streaming don't use rest api with GenericSession header (SessionId)
        /// </summary>
        public bool SessionRequired
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Called when a new request is received, parameters were extracted from request url
        /// </summary>
        /// <param name="context"></param>
        /// <param name="result"></param>
        /// <param name="sessionInfo"></param>
        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, SessionInfo sessionInfo)
        {
            if (context == null)
            {
                return;
            }

            try
            {
                Guid cameraGuid;
                string sguid = result.BoundVariables["Guid"];
                if (string.IsNullOrEmpty(sguid) || !Guid.TryParse(sguid, out cameraGuid))
                {
                    ILogger logger = GlobalLogManager.GetClassLogger(GetType());
                    logger.TraceInformation("Bad request with invalid camera guid (= '{0}') received", sguid ?? string.Empty);
                    context.SendHttpError(HttpStatusCode.BadRequest);
                    return;
                }

                Guid instanceGuid;
                string sInstanceGuid = result.BoundVariables["instanceid"];
                if (string.IsNullOrEmpty(sInstanceGuid) || !Guid.TryParse(sInstanceGuid, out instanceGuid))
                {
                    context.SendHttpError(HttpStatusCode.BadRequest);
                    return;
                }

                if (m_disableMjpegStreaming)
                {
                    context.SendHttpError(HttpStatusCode.BadRequest);
                    return;
                }

                WebVideoRequestNotification notification =
                    new WebVideoRequestNotification(context, sessionInfo, instanceGuid, null);

                m_videoRequestNotificationPort.Post(notification);
            }
            catch (Exception ex)
            {
                var logger = GlobalLogManager.GetClassLogger(GetType());
                logger.TraceError(ex, "For {0}", context.Request.RawUrl);
                context.SendHttpError(HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// Called after the initialize, when the workflow
        /// is safe to use its service
        /// </summary>
        /// <param name="ports"></param>
        public void Activate(IPortManager ports)
        {
            m_videoRequestNotificationPort = ports.Get<WebVideoRequestNotification>();
        }

        /// <summary>
        /// Called before the activate,
        /// perform initialization (do not used external services)
        /// </summary>
        /// <param name="serverId"></param>
        /// <param name="config"></param>
        /// <param name="httpStreamingConfig"></param>
        /// <param name="ports"></param>
        public void Initialize(string serverId, WebClientConfiguration config, HttpStreamingConfiguration httpStreamingConfig, IPortManager ports)
        {
            m_disableMjpegStreaming = httpStreamingConfig.DisableMjpegStreaming;
        }

        public void OnConfigurationChanged(HttpStreamingConfiguration newConfig)
        {
            m_disableMjpegStreaming = newConfig.DisableMjpegStreaming;
        }
    }
}
