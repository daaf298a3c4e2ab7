/*
 * Turns an XML body posted to Cameras/{guid} into a PTZ command for that camera and sends the
 * outcome back to the HTTP client. OnProcess parses the body, takes the first <ptz> element and
 * lets GetActionFromXml build the action, using helper parsers for center-and-zoom geometry.
 * Callbacks registered through ActivateChoice on the queue from Initialize answer with success, a
 * mapped error, or 503 on timeout. Both ports are assigned in Activate, so Initialize and Activate
 * must run before OnProcess.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Lantedor.Diagnostics;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;

namespace Lantedor.Mobile.Net.RestApi
{
    [CommandAttribute(RestApiTemplate = "Cameras/{guid}")]
    internal class PtzCameraAction : ISecuredCommandHandler, IDisposable
    {
        /// <summary>
        /// Message for the XmlSchemaException raised when a required child is absent, e.g. Missing
        /// element 'width'; OnProcess logs it and answers 400.
        /// </summary>
        private const string MissingXmlElementErrorString = "Missing element '{0}'";
        /// <summary>
        /// Set in Activate and used when the request has no RouteTo query value; the other port is
        /// used when RouteTo is present.
        /// </summary>
        private MessagePort<DoMobilePtzLegacyNotification> m_legacyPtzActionPort;
        private ILogger m_logger;
        private MessagePort<DoPtzAction> m_ptzActionPort;
        /// <summary>
        /// Queue from Initialize on which ActivateChoice registers the success, error and timeout
        /// callbacks.
        /// </summary>
        private MessageQueue m_queue;

        public PtzCameraAction()
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this);
        }

        /// <summary>
        /// The logger field is cleared after disposal, so a repeated Dispose skips it.
        /// </summary>
        public void Dispose()
        {
            if (m_logger != null)
            {
                m_logger.Dispose();
                m_logger = null;
            }
            GC.SuppressFinalize(this);
        }


        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            // The guid value is bound by the Cameras/{guid} template and parsed later by new Guid;
            // a malformed value raises FormatException, which the catch below turns into 400.
            string pGuidString = result.BoundVariables["guid"];
            var contentLength = context.Request.ContentLength64;
            // ContentLength64 is -1 when the length is unknown (for example, a chunked body), so
            // only an explicitly empty body is rejected here; an empty stream otherwise fails in
            // XDocument.Load with XmlException.
            if (contentLength == 0)
            {
                m_logger.TraceError("ContentLength is 0 (XML content is missing)");
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }
            try
            {
                XDocument contentXmlDocument;
                // With DTD processing prohibited and no resolver, a DOCTYPE in the body raises
                // XmlException, which is answered with 400, and no external entities are fetched.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (var textReader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
                using (var reader = XmlReader.Create(textReader, readerSettings))
                {
                    contentXmlDocument = XDocument.Load(reader);
                }
                // Descendants searches at any depth, so <ptz> need not be the root element; only
                // the first match is used.
                XElement optionsElement = contentXmlDocument.Descendants("ptz").FirstOrDefault();
                if (optionsElement == null)
                {
                    throw new XmlSchemaException("No <ptz> element found");
                }
                //PTZ handling
                DoMobilePtzAction action = GetActionFromXml(optionsElement, session, new Guid(pGuidString));
                // The callbacks are registered before the action is posted. The HTTP response is
                // written by one of them rather than by OnProcess: the error path ignores its
                // argument and passes action.Error, and a timeout answers 503 Service Unavailable.
                action.ActivateChoice(m_queue,
                                             success => OnPtzCommandSuccess(context),
                                             error => OnPtzCameraError(action.Error, context),
                                             timeout => context.SendHttpError(HttpStatusCode.ServiceUnavailable));

                if (RequestHasRoutingInfo(context.Request))
                {
                    m_ptzActionPort.Post(action);
                }
                else
                {
                    var notification = new DoMobilePtzLegacyNotification(action);
                    m_legacyPtzActionPort.Post(notification);
                }
            }
            catch (Exception pException) when (pException is XmlSchemaException || pException is XmlException || pException is FormatException || pException is OverflowException)
            {
                // Only parse and format failures are caught here: schema, XML, number or guid
                // format, and numeric overflow. Each is logged and answered with 400 Bad Request,
                // and any other exception propagates to the caller.
                m_logger.TraceWarning(pException.Message);
                context.SendHttpError(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// On ptz camera error.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <param name="context">The context.</param>
        private void OnPtzCameraError(VideoException exception, HttpListenerContext context)
        {
            // Converts the VideoException taken from the action into a REST API error for the
            // client.
            m_logger.TraceWarning("OnPtzCameraError: " + exception);

            context.SendApiError(RestApiException.From(exception));
        }

        /// <summary>
        /// Occurs when the ptz command was performed successfull. This method
        /// will send answer to the client.
        /// </summary>
        /// <param name="context">
        /// The context.
        /// </param>
        private void OnPtzCommandSuccess(HttpListenerContext context)
        {
            m_logger.TraceDebug("OnPtzCommandSuccess");

            // The success reply carries no data. SerializationActivator chooses a serializer from
            // the request's Accept types, and that serializer is sent without any nodes added.
            var serializer = SerializationActivator.Get(context.Request.AcceptTypes);

            context.SendApiAnswer(serializer);
        }

        /// <summary>
        /// Activates the handler.
        /// </summary>
        /// <param name="ports">The ports service to use.</param>
        public void Activate(IPortManager ports)
        {
            m_legacyPtzActionPort = ports.Get<DoMobilePtzLegacyNotification>();
            m_ptzActionPort = ports.Get<DoPtzAction>();
        }

        /// <summary>
        /// Initializes the handler.
        /// </summary>
        /// <param name="config">The configuration to uses.</param>
        /// <param name="ports">The shared ports provided by workflow.</param>
        public void Initialize(RestApiConfiguration config, IPortManager ports)
        {
            m_queue = ports.Queue;
        }

        /// <summary>
        /// Reads the zoom rectangle and parent size from a &lt;centerandzoom&gt; element. Both are
        /// required, and if either appears more than once, the last occurrence wins. Other names,
        /// such as their own children, are ignored by this loop.
        /// </summary>
        private static CenterAndZoomPtzCommand GetCenterAndZoomPtzCommandFromXml(XElement ptzElement)
        {
            Rect? zoomRect = null;
            Size? parentSize = null;

            var descendants = ptzElement.Descendants();
            foreach (var element in descendants)
            {
                switch (element.Name.LocalName)
                {
                    case "zoomrect":
                        {
                            zoomRect = GetZoomRect(element);
                            break;
                        }
                    case "parentsize":
                        {
                            parentSize = GetParentSize(element);
                            break;
                        }
                }
            }
            if (!zoomRect.HasValue)
            {
                var error = string.Format(CultureInfo.InvariantCulture, MissingXmlElementErrorString, "zoomrect");
                throw new XmlSchemaException(error);
            }
            if (!parentSize.HasValue)
            {
                var error = string.Format(CultureInfo.InvariantCulture, MissingXmlElementErrorString, "parentsize");
                throw new XmlSchemaException(error);
            }

            return new CenterAndZoomPtzCommand(zoomRect.Value, parentSize.Value);
        }

        /// <summary>
        /// Reads width and height from any depth below the element, with the last occurrence of
        /// each winning. For example,
        /// &lt;width&gt;640&lt;/width&gt;&lt;height&gt;480&lt;/height&gt; gives Size(640, 480).
        /// Non-numeric text raises FormatException and values beyond the Int32 range raise
        /// OverflowException; a negative value makes the Size constructor throw ArgumentException.
        /// </summary>
        private static Size GetParentSize(XElement ptzElement)
        {
            int? width = null;
            int? height = null;

            var descendants = ptzElement.Descendants();
            foreach (var element in descendants)
            {
                switch (element.Name.LocalName)
                {
                    case "width":
                        {
                            width = Int32.Parse(element.Value, CultureInfo.InvariantCulture);
                            break;
                        }
                    case "height":
                        {
                            height = Int32.Parse(element.Value, CultureInfo.InvariantCulture);
                            break;
                        }
                }
            }

            if (!width.HasValue)
            {
                var error = string.Format(CultureInfo.InvariantCulture, MissingXmlElementErrorString, "width");
                throw new XmlSchemaException(error);
            }
            if (!height.HasValue)
            {
                var error = string.Format(CultureInfo.InvariantCulture, MissingXmlElementErrorString, "height");
                throw new XmlSchemaException(error);
            }

            return new Size(width.Value, height.Value);
        }

        /// <summary>
        /// Uses the same scheme as GetParentSize for x, y, width and height. For example, x=10,
        /// y=20, width=100, height=50 yields a Rect at (10, 20) measuring 100 by 50. A negative
        /// width or height makes the Rect constructor throw ArgumentException.
        /// </summary>
        private static Rect GetZoomRect(XElement ptzElement)
        {
            int? x = null;
            int? y = null;
            int? width = null;
            int? height = null;

            var descendants = ptzElement.Descendants();
            foreach (var element in descendants)
            {
                switch (element.Name.LocalName)
                {
                    case "x":
                        {
                            x = Int32.Parse(element.Value, CultureInfo.InvariantCulture);
                            break;
                        }
                    case "y":
                        {
                            y = Int32.Parse(element.Value, CultureInfo.InvariantCulture);
                            break;
                        }
                    case "width":
                        {
                            width = Int32.Parse(element.Value, CultureInfo.InvariantCulture);
                            break;
                        }
                    case "height":
                        {
                            height = Int32.Parse(element.Value, CultureInfo.InvariantCulture);
                            break;
                        }
                }
            }

            if (!x.HasValue)
            {
                var error = string.Format(CultureInfo.InvariantCulture, MissingXmlElementErrorString, "x");
                throw new XmlSchemaException(error);
            }
            if (!y.HasValue)
            {
                var error = string.Format(CultureInfo.InvariantCulture, MissingXmlElementErrorString, "y");
                throw new XmlSchemaException(error);
            }
            if (!width.HasValue)
            {
                var error = string.Format(CultureInfo.InvariantCulture, MissingXmlElementErrorString, "width");
                throw new XmlSchemaException(error);
            }
            if (!height.HasValue)
            {
                var error = string.Format(CultureInfo.InvariantCulture, MissingXmlElementErrorString, "height");
                throw new XmlSchemaException(error);
            }

            return new Rect(x.Value, y.Value, width.Value, height.Value);
        }

        /// <summary>
        /// Only the part of RawUrl from '?' onward is parsed, and ParseQueryString skips the
        /// leading '?'. For example, /Cameras/abc?RouteTo=x returns true, while ?RouteTo= or a URL
        /// without a query returns false.
        /// </summary>
        private bool RequestHasRoutingInfo(HttpListenerRequest request)
        {
            int pos = request.RawUrl.IndexOf('?');
            if (-1 == pos)
            {
                return false;
            }

            var queryParameters = HttpUtility.ParseQueryString(request.RawUrl.Substring(pos));
            var routeTo = queryParameters.Get("RouteTo");
            return !String.IsNullOrEmpty(routeTo);
        }


        /// <summary>
        /// Walks every descendant of &lt;ptz&gt; in document order. The first preset, flip, home,
        /// zoomspeed or centerandzoom element decides the action immediately, and later elements
        /// are not examined. panspeed and tiltspeed only record values; if the walk ends without an
        /// early return, they form a PanTiltPtzCommand. For example,
        /// &lt;panspeed&gt;5&lt;/panspeed&gt;&lt;tiltspeed&gt;-3&lt;/tiltspeed&gt; gives PanTilt(5,
        /// -3), and a missing speed stays 0.
        /// </summary>
        private DoMobilePtzAction GetActionFromXml(XElement ptzElement, Session session, Guid cameraGuid)
        {
            // An empty <ptz/> is rejected here; without this check the loop would fall through to
            // PanTilt(0, 0).
            if (!ptzElement.HasElements)
            {
                throw new XmlSchemaException("<ptz> element does not have any children");
            }

            int panSpeed = 0;
            int tiltSpeed = 0;
            var descendants = ptzElement.Descendants();
            foreach (var element in descendants)
            {
                switch (element.Name.LocalName)
                {
                    case "preset":
                        // Convert.ToInt32 throws FormatException or OverflowException for bad
                        // text, and OnProcess turns both into 400.
                        int presetNumber = Convert.ToInt32(element.Value, CultureInfo.InvariantCulture);
                        m_logger.TraceDebug(string.Format(CultureInfo.InvariantCulture, "Loading preset id {0} on camera {1}", presetNumber, cameraGuid));
                        return new DoMobilePtzAction(session.Id, session.User.Id, cameraGuid, new GoToPresetPtzCommand(presetNumber));
                    case "flip":
                        m_logger.TraceDebug("Flip action");
                        return new DoMobilePtzAction(session.Id, session.User.Id, cameraGuid, PtzCommand.FlipPtzCommand);
                    case "home":
                        m_logger.TraceDebug("Go Home Action");
                        return new DoMobilePtzAction(session.Id, session.User.Id, cameraGuid, PtzCommand.GoHomePtzCommand);
                    case "zoomspeed":
                        int zoomSpeed = Convert.ToInt32(element.Value, CultureInfo.InvariantCulture);
                        m_logger.TraceDebug(string.Format(CultureInfo.InvariantCulture, "zoomspeed={0}", zoomSpeed));
                        return new DoMobilePtzAction(session.Id, session.User.Id, cameraGuid, new ZoomPtzCommand(zoomSpeed));
                    case "panspeed":
                        panSpeed = Convert.ToInt32(element.Value, CultureInfo.InvariantCulture);
                        m_logger.TraceDebug(string.Format(CultureInfo.InvariantCulture, "panspeed={0}", panSpeed));
                        break;
                    case "tiltspeed":
                        tiltSpeed = Convert.ToInt32(element.Value, CultureInfo.InvariantCulture);
                        m_logger.TraceDebug(string.Format(CultureInfo.InvariantCulture, "tiltspeed={0}", tiltSpeed));
                        break;
                    // GetCenterAndZoomPtzCommandFromXml reads this element's children, and
                    // returning at once keeps the outer loop from reaching them and hitting the
                    // default case.
                    case "centerandzoom":
                        {
                            CenterAndZoomPtzCommand ptzCommand = GetCenterAndZoomPtzCommandFromXml(element);
                            return new DoMobilePtzAction(session.Id, session.User.Id, cameraGuid, ptzCommand);
                        }
                    // Any other element met before a deciding one rejects the whole request with
                    // 400. Matching uses the local name and is case-sensitive, so namespaces are
                    // ignored.
                    default:
                        {
                            var error = string.Format(
                                CultureInfo.InvariantCulture,
                                "An unknown xml element <{0}> was encountered in an ptz command", element.Name.LocalName);
                            throw new XmlSchemaException(error);
                        }
                }
            }

            return new DoMobilePtzAction(
                                   session.Id,
                                   session.User.Id,
                                   cameraGuid,
                                   new PanTiltPtzCommand(panSpeed, tiltSpeed));

        }
    }
}
