namespace Lantedor.Mobile.Net.RestApi
{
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

    /// <summary>
    /// Handler for the <see cref="CameraAddBookmark"/> http request.
    /// </summary>
    [Command(RestApiTemplate = "Cameras/{guid}/AddBookmark?instanceid={instanceid}")]
    internal class CameraAddBookmark
        : ISecuredCommandHandler, ISubWorkflow<RestApiConfiguration>
    {
        #region Fields

        /// <summary>
        /// Port to post the camera bookmark's add.
        /// </summary>
        private MessagePort<AddCameraBookmarkAction> m_addBookmarkPort;

        /// <summary>
        /// The logger
        /// </summary>
        private ILogger m_logger;

        /// <summary>
        /// The message queue
        /// </summary>
        private MessageQueue m_queue;

        /// <summary>
        /// The message queue for resetting the stream timeout.
        /// </summary>
        private MessagePort<ResetStreamTimeoutNotification> m_resetStreamTimeoutNotificationPort;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraAddBookmark"/> class.
        /// </summary>
        public CameraAddBookmark()
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this);
        }

        #region Public Methods and Operators

        /// <summary>
        /// Handles the bookmark addition request.
        /// </summary>
        /// <param name="context">
        /// Request context for the answer.
        /// </param>
        /// <param name="result">
        /// The result.
        /// </param>
        /// <param name="session">
        /// The mobile server session bound to the request.
        /// </param>
        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            // We need to test the request and the entity that is request here
            string guidString = result.BoundVariables["guid"];

            Guid guid;
            if (!Guid.TryParse(guidString, out guid))
            {
                m_logger.TraceWarning("Error parsing guid {0}, Request URL {1}", guidString, context.Request.Url);
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }

            Guid instanceId;
            // This key is "instanceId" while the template uses {instanceid}. The lookup relies on
            // BoundVariables ignoring case.
            string instanceIdString = result.BoundVariables["instanceId"];
            if (!string.IsNullOrEmpty(instanceIdString))
            {
                if (Guid.TryParse(instanceIdString, out instanceId))
                {
                    // An empty instance id is accepted without resetting any stream timeout. Only
                    // a non-empty id refreshes the timeout for this session.
                    if (instanceId != Guid.Empty)
                    {
                        // The timeout reset is posted even when the bookmark is rejected
                        // afterwards.
                        m_resetStreamTimeoutNotificationPort.Post(new ResetStreamTimeoutNotification(session.Id, instanceId));
                    }
                }
                else
                {
                    // A malformed instance id stops the whole request before the body is read.
                    context.SendHttpError(HttpStatusCode.BadRequest);
                    return;
                }
            }

            // A POST without an entity body goes to the same 400 as a request with the wrong
            // method.
            if (context.Request.HttpMethod.Equals("POST") && context.Request.HasEntityBody)
            {
                string requestBody;
                using (var inputStream = new StreamReader(context.Request.InputStream))
                {
                    requestBody = inputStream.ReadToEnd();
                }

                try
                {
                    // Check the XML just to be sure it is well formated.
                    XDocument document = XDocument.Parse(requestBody);
                    XElement addBookmarkRoot = document.Descendants("addbookmark").FirstOrDefault();
                    if (addBookmarkRoot == null)
                    {
                        // The XmlSchemaException catch below turns this into a 400.
                        throw new XmlSchemaException("No <addbookmark> element found");
                    }

                    XElement documentTimestamp = addBookmarkRoot.Descendants("timestamp").FirstOrDefault();
                    if (documentTimestamp == null)
                    {
                        throw new XmlSchemaException("document does not contain <timestamp> element");
                    }

                    DateTime timestamp;
                    // The format "s" is the sortable pattern yyyy-MM-ddTHH:mm:ss, with no
                    // fractional seconds and no zone. AssumeUniversal reads the value as UTC, so
                    // "2020-01-02T03:04:05" means 03:04:05 UTC.
                    if (!DateTime.TryParseExact(
                            documentTimestamp.Value,
                            "s",
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.AssumeUniversal,
                            out timestamp))
                    {
                        m_logger.TraceError("Error parsing timestamp {0}", documentTimestamp);
                        context.SendHttpError(HttpStatusCode.BadRequest);
                        return;
                    }

                    XElement message = addBookmarkRoot.Descendants("message").FirstOrDefault();
                    if (message == null)
                    {
                        throw new XmlSchemaException("document does not contain <message> element");
                    }

                    // Start request action.
                    var action = new AddCameraBookmarkAction(session.User.Id, guid, timestamp.ToUniversalTime(), message.Value);
                    m_logger.TraceDebug("Sending add camera bookmark message {0}", action.ToString());
                    action.ActivateChoice(
                        m_queue,
                        success => OnCameraAddBookmarkSuccess(context),
                        error => OnCameraAddBookmarkError(action.Error, context),
                        timeout => context.SendHttpError(HttpStatusCode.ServiceUnavailable));
                    // The post happens inside the try, but only XML errors are caught. An error
                    // from posting still propagates.
                    m_addBookmarkPort.Post(action);
                }
                catch (Exception error) when (error is XmlException || error is XmlSchemaException)
                {
                    m_logger.TraceError(error.Message);
                    context.SendHttpError(HttpStatusCode.BadRequest);
                }
            }
            else
            {
                // Not a POST or the body was empty.
                context.SendHttpError(HttpStatusCode.BadRequest);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Receives the failed bookmark request.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <param name="context">
        /// The  context.
        /// </param>
        private void OnCameraAddBookmarkError(SecurityCenterException exception, HttpListenerContext context)
        {
            m_logger.TraceError("OnCameraAddBookmarkError: " + exception);
            context.SendApiError(RestApiException.From(exception));
        }

        /// <summary>
        /// Receives the successful bookmark request.
        /// </summary>
        /// <param name="context">
        /// The  context.
        /// </param>
        private void OnCameraAddBookmarkSuccess(HttpListenerContext context)
        {
            m_logger.TraceDebug("OnCameraAddBookmarkSuccess");

            var serializer = SerializationActivator.Get(context.Request.AcceptTypes, 256, true);

            context.SendApiAnswer(serializer);
        }

        #endregion

        #region Implemented Interfaces

        #region ISubWorkflow

        /// <summary>
        /// Activate the sub-workflow.
        /// </summary>
        /// <param name="ports">
        /// The port management object.
        /// </param>
        public void Activate(IPortManager ports)
        {
            m_addBookmarkPort = ports.Get<AddCameraBookmarkAction>();
            // Both ports must be set here before OnProcess runs. The reset port is used even for
            // requests that later fail.
            m_resetStreamTimeoutNotificationPort = ports.Get<ResetStreamTimeoutNotification>();
        }

        /// <summary>
        /// Initialize the sub-workflow.
        /// </summary>
        /// <param name="config">
        /// The configuration settings.
        /// </param>
        /// <param name="ports">
        /// The port management object.
        /// </param>
        public void Initialize(RestApiConfiguration config, IPortManager ports)
        {
            m_queue = ports.Queue;
        }

        #endregion

        #endregion
    }
}
