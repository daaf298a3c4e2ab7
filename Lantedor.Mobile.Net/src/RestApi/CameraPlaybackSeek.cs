/*
 * Handles a POST to a camera's Seek playback route. After checking the camera guid, it reads an
 * XML body, takes the timestamp from its playbackseek element, converts it to UTC using an
 * optional system time zone id, and posts a seek notification carrying that UTC time. Missing
 * elements, bad XML, a wrong timestamp format or an unknown zone all end in a 400. The
 * notification port comes from Activate, which must run before requests arrive.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;

namespace Lantedor.Mobile.Net.RestApi 
{
    [ Command( RestApiTemplate = "Cameras/{guid}/Playback/Seek" )]
    internal class CameraPlaybackSeek : ISecuredCommandHandler, ISubWorkflow<RestApiConfiguration>
    {
        private readonly ILogger m_logger;
        /// <summary>
        /// Assigned in Activate; null before that.
        /// </summary>
        private MessagePort<PlaybackActionNotification> m_playbackActionNotification;

        public CameraPlaybackSeek()
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this);
        }

        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            string guidAsString = result.BoundVariables["guid"];
            Guid guid;
            if (!Guid.TryParse(guidAsString, out guid))
            {
                m_logger.TraceWarning("Error parsing guid {0}. Request URL {1}", guidAsString, context.Request.Url);
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }

            // A POST without a body is rejected with 400, the same as any other method.
            if (context.Request.HttpMethod.Equals("POST") && context.Request.HasEntityBody)
            {
                string readAll;
                // The whole body is read as text, as UTF-8 unless a byte order mark says
                // otherwise; disposing the reader also closes the request stream.
                using (var sr = new StreamReader(context.Request.InputStream))
                {
                    readAll = sr.ReadToEnd();
                }

                try
                {
                    XDocument xmldoc = XDocument.Parse(readAll);
                    // Descendants searches at any depth, so playbackseek need not be the root, and
                    // when several exist the first in document order is used; an empty or non-XML
                    // body makes Parse throw an XmlException.
                    XElement playbackSeekElement = xmldoc.Descendants("playbackseek").FirstOrDefault();

                    if (playbackSeekElement == null)
                    {
                        throw new XmlSchemaException("No <playbackseek> element found");
                    }
                    // timestamp may sit at any depth under playbackseek; any further timestamp
                    // elements are ignored.
                    XElement timestampElement = playbackSeekElement.Descendants("timestamp").FirstOrDefault();
                    if (timestampElement == null)
                    {
                        throw new XmlSchemaException("document does not contain <timestamp> element");
                    }

                    DateTime timestamp;
                    // The "s" pattern requires yyyy-MM-ddTHH:mm:ss exactly, with no offset or
                    // fraction, and yields a value of unspecified kind, which the conversion below
                    // reads as wall-clock time in the source zone.
                    if (!DateTime.TryParseExact(timestampElement.Value, "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out timestamp))
                    {
                        m_logger.TraceError("Error parsing timestamp {0}", timestampElement);
                        context.SendHttpError(HttpStatusCode.BadRequest);
                        return;
                    }

                    XElement timeZoneElement = playbackSeekElement.Descendants("timezoneid").FirstOrDefault();

                    TimeZoneInfo sourceTimeZoneInfo;
                    if (timeZoneElement != null)
                    {
                        // An unknown zone id or malformed XML is caught below and answered with a 400.
                        sourceTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(timeZoneElement.Value);
                    }
                    else
                    {
                        // Without a timezoneid, the timestamp is taken to be UTC already, so the
                        // conversion leaves it unchanged.
                        sourceTimeZoneInfo = TimeZoneInfo.Utc;
                    }
                    // For example, 14:30:00 in a zone that is at UTC+2 at that moment becomes
                    // 12:30:00 UTC.
                    timestamp = TimeZoneInfo.ConvertTimeToUtc(timestamp, sourceTimeZoneInfo);

                    // The converted value already has UTC kind, so ToUniversalTime returns it
                    // unchanged.
                    var action = new PlaybackActionNotification(new SessionInfo(session.User.Name, session.Id, session.User.Id,
                            session.User.Permissions.SecurityLevel), guid, VideoControlType.Seek) { Parameter = timestamp.ToUniversalTime() };

                    m_logger.TraceDebug("Sending PlaybackActionNotification {0}", action.ToString());

                    m_playbackActionNotification.Post(action);

                    ICustomSerializer serializer = SerializationActivator.Get(context.Request.AcceptTypes,
                        SerializableCommandResults.Unused, true);
                    context.SendApiAnswer(serializer);
                }
                catch (Exception e) when (e is XmlSchemaException || e is XmlException || e is TimeZoneNotFoundException)
                {
                    // Only these three exception types are turned into 400 here; the timestamp
                    // parse failure above answers 400 on its own without throwing.
                    m_logger.TraceError(e.Message);
                    context.SendHttpError(HttpStatusCode.BadRequest);
                }
            }
            else
            {
                context.SendHttpError(HttpStatusCode.BadRequest);
            }
        }

        public void Activate(IPortManager ports)
        {
            m_playbackActionNotification = ports.Get<PlaybackActionNotification>();
        }

        public void Initialize(RestApiConfiguration config, IPortManager ports)
        {
        }
    }
}
