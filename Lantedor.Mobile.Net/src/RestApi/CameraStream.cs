/*
 * Answers a GET for a camera stream by redirecting the client to a streaming server rather than
 * sending video itself. It validates the camera guid, the optional archive start time and its time
 * zone, the MJPEG or H264 stream type against the current streaming configuration, and the
 * optional version. It then posts a load-balancing request and waits on the shared queue for its
 * outcome. On success it redirects to a URL built from the request host and the value the balancer
 * returned as the port; an error or a timeout is answered instead. Activate, Initialize and at
 * least one configuration change must all happen before requests are handled.
 */
using System;
using System.Globalization;
using System.Net;
using System.Web;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Resources;

namespace Lantedor.Mobile.Net.RestApi
{
    [ Command(RestApiTemplate = "Cameras/{guid}/Stream/{type}?start={startTime}&startTimeZoneId={startTimeZoneId}&version={version}&protocol={protocol}",
              ContentTypes = new string[] { "multipart/x-mixed-replace" }) ]
    internal class CameraStream : ISecuredCommandHandler, ISubWorkflow<RestApiConfiguration>, IConfigChangedHandler<HttpStreamingConfiguration>
    {
        // Set in Activate; receives one load-balancing request per handled stream request.
        private MessagePort<LoadBalanceMobileStreamAction> m_loadBalanceMobileStreamActionPort;
        // Set in Initialize; the queue on which the load-balancing outcome handlers run.
        private MessageQueue m_queue;
        // Replaced wholesale on each configuration change and read both during validation and
        // later inside the success handler, so it must be set before the first request.
        private HttpStreamingConfiguration m_streamingConfiguration;

        public void OnConfigurationChanged(HttpStreamingConfiguration newConfig)
        {
            m_streamingConfiguration = newConfig;
        }

        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            // Ordinal and case-sensitive, so only the exact "GET" is served.
            if (!context.Request.HttpMethod.Equals("GET"))
            {
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }
            // BoundVariables is a NameValueCollection, whose lookups ignore case, so "Guid" finds
            // the {guid} segment; the same holds for "Type" and "Version" below.
            string guidString = result.BoundVariables["Guid"];
            Guid guid;
            if (string.IsNullOrEmpty(guidString) || !Guid.TryParse(guidString, out guid))
            {
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }

            // Check if we request a archived playback.
            DateTime? startTimestamp = null;
            string startAsString = result.BoundVariables["startTime"];
            if (!string.IsNullOrEmpty(startAsString))
            {
                // Parse the timestamp using sortable format  (yyyy-MM-ddTHH:mm:ss)
                DateTime requestTimestamp;
                // The start is taken as wall-clock time in the zone named by startTimeZoneId, or
                // as UTC when none is given; for example, 14:30:00 in a zone at UTC+2 becomes
                // 12:30:00 UTC.
                if (!DateTime.TryParseExact(startAsString, "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out requestTimestamp))
                {
                    context.SendHttpError(HttpStatusCode.BadRequest);
                    return;
                }
                var timeZoneId = result.BoundVariables["startTimeZoneId"];
                TimeZoneInfo sourceTimeZoneInfo;
                if (!string.IsNullOrEmpty(timeZoneId))
                {
                    try
                    {
                        // Any failure to resolve the id, not only an unknown zone, is answered
                        // with 400.
                        sourceTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
                    }
                    catch (Exception)
                    {
                        context.SendHttpError(HttpStatusCode.BadRequest);
                        return;
                    }
                }
                else
                {
                    sourceTimeZoneInfo = TimeZoneInfo.Utc;
                }
                startTimestamp = TimeZoneInfo.ConvertTimeToUtc(requestTimestamp, sourceTimeZoneInfo);
            }

            // Validate stream type parameter
            string streamTypeString = result.BoundVariables["Type"];
            if (string.IsNullOrEmpty(streamTypeString))
            {
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }

            bool h264;
            // The type is matched case-insensitively, but its original spelling is what goes into
            // the redirect path.
            switch (streamTypeString.ToUpperInvariant())
            {
                case "MJPEG":
                    h264 = false;
                    break;
                case "H264":
                    h264 = true;
                    break;
                default:
                    context.SendHttpError(HttpStatusCode.BadRequest);
                    return;
            }

            // Each stream type is blocked by its own setting.
            if ((h264 && m_streamingConfiguration.DisableH264Streaming) || (!h264 && m_streamingConfiguration.DisableMjpegStreaming))
            {
                // A blocked stream type is reported as an API error built from a language resource
                // rather than as a bare HTTP status.
                context.SendApiError(new RestApiException(new LanguageResourceInfo(1799)));
                return;
            }

            string versionAsString = result.BoundVariables["Version"];
            int version;
            // When a version is present, it must parse as an integer, but only the original string
            // is forwarded in the redirect.
            if (!string.IsNullOrEmpty(versionAsString) && !int.TryParse(versionAsString, out version))
            {
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }

            // The protocol value is passed through without validation, URL-encoded, when present.
            string protocol = result.BoundVariables["protocol"];

            var loadBalanceMobileStreamAction = new LoadBalanceMobileStreamAction();
            m_loadBalanceMobileStreamActionPort.Post(loadBalanceMobileStreamAction);
            // OnProcess returns without answering; exactly one of the success, error or timeout
            // handlers sends the response once the posted action settles.
            loadBalanceMobileStreamAction.ActivateChoice(m_queue, success =>
            {
                string uri = string.Format(CultureInfo.InvariantCulture, "{0}://{1}:{2}/streaming/Cameras/{3}/Stream/{4}",
                        m_streamingConfiguration.UseSsl ? "https" : "http",
                        context.Request.Url.Host,
                        loadBalanceMobileStreamAction.Result,
                        guidString,
                        streamTypeString);
                var uriBuilder = new UriBuilder(uri);

                if (startTimestamp.HasValue)
                {
                    // The start is sent back in the same "s" layout, URL-encoded, so its colons
                    // are escaped.
                    uriBuilder.SetQueryParam("start", HttpUtility.UrlEncode(startTimestamp.Value.ToUniversalTime().ToString("s")));
                }

                if (!string.IsNullOrEmpty(versionAsString))
                {
                    uriBuilder.SetQueryParam("version", HttpUtility.UrlEncode(versionAsString));
                }

                if (!string.IsNullOrEmpty(protocol))
                {
                    uriBuilder.SetQueryParam("protocol", HttpUtility.UrlEncode(protocol));
                }

                // Redirect sets status 302 and the Location header; Close then sends the response
                // and ends the request.
                context.Response.Redirect(uriBuilder.ToString());
                context.Response.Close();
            }, error =>
            {
                // The error carried by the action is converted to an API error answer for the
                // client.
                context.SendApiError(RestApiException.From(loadBalanceMobileStreamAction.Error));
            }, timeout =>
            {
                // If the balancer does not answer in time, the client gets 408.
                context.SendHttpError(HttpStatusCode.RequestTimeout);
            });
        }

        public void Activate(IPortManager ports)
        {
            m_loadBalanceMobileStreamActionPort = ports.Get<LoadBalanceMobileStreamAction>();
        }

        public void Initialize(RestApiConfiguration config, IPortManager ports)
        {
            // Stored for ActivateChoice, which schedules the outcome handlers on this queue.
            m_queue = ports.Queue;
        }
    }
}
