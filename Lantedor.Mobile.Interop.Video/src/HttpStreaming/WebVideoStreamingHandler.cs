/*
 * Reads an instance id and an optional start time from the query template
 * "Cameras/Stream?instanceid=...&start=...". It then posts a WebVideoRequestNotification through a
 * port fetched in Activate. A missing or unparseable instance id is answered with 204 No Content,
 * and a malformed start time with 400. Unlike the live handler, OnProcess has no try/catch, so
 * exceptions reach its caller. Initialize and OnConfigurationChanged do nothing.
 */
using System;
using System.Globalization;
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
    [WebHttpStreamingHandler(RequestTemplate = "Cameras/Stream?instanceid={instanceid}&start={startTime}")]
    internal class WebVideoStreamingHandler : IWebStreamingHandler, IConfigChangedHandler<HttpStreamingConfiguration>
    {
        internal static MessagePort<object> UnitTestNotificationPort { get; set; }

        private MessagePort<WebVideoRequestNotification> m_videoRequestNotificationPort;

        public bool SessionRequired
        {
            get
            {
                return true;
            }
        }

        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, SessionInfo sessionInfo)
        {
            // Get requested instance ID
            string instanceIdAsString = result.BoundVariables["instanceid"];
            // An empty or absent instance id is answered with 204 No Content rather than 400, and
            // the request ends here.
            if (string.IsNullOrEmpty(instanceIdAsString))
            {
                // No instance ID in the request
                HttpListenerContextHelper.SendHttpError(context, HttpStatusCode.NoContent);
                return;
            }

            Guid instanceId;
            // A value that is not a guid is also answered with 204, not 400.
            if (!Guid.TryParse(instanceIdAsString, out instanceId))
            {
                // Incorrect instance ID in the request
                HttpListenerContextHelper.SendHttpError(context, HttpStatusCode.NoContent);
                return;
            }

            // Null means the request gave no start time.
            DateTime? startTime = null;
            string startTimeAsString = result.BoundVariables["startTime"];
            if (!string.IsNullOrEmpty(startTimeAsString))
            {
                DateTime theStartTime;
                // "s" is the sortable pattern yyyy-MM-ddTHH:mm:ss. Fractional seconds, a trailing
                // Z or an offset make parsing fail, which is answered with 400.
                if (!DateTime.TryParseExact(startTimeAsString, "s", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out theStartTime))
                {
                    HttpListenerContextHelper.SendHttpError(context, HttpStatusCode.BadRequest);
                    return;
                }

                // AssumeUniversal reads the text as UTC but returns a local-kind value, so
                // ToUniversalTime turns it back into UTC.
                startTime = theStartTime.ToUniversalTime();
            }

            var webVideoRequest = new WebVideoRequestNotification(context, sessionInfo, instanceId, startTime);
            // Throws if Activate has not yet set the port.
            m_videoRequestNotificationPort.Post(webVideoRequest);
        }

        public void Initialize(string serverId, WebClientConfiguration config, HttpStreamingConfiguration httpStreamingConfig, IPortManager ports)
        {
        }

        public void Activate(IPortManager ports)
        {          
            // Must run before OnProcess, which posts to this port.
            m_videoRequestNotificationPort = ports.Get<WebVideoRequestNotification>();
        }

        /// <summary>
        /// Configuration changes are ignored.
        /// </summary>
        public void OnConfigurationChanged(HttpStreamingConfiguration newConfig)
        {
        }
    }
}
