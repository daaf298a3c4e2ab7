namespace Lantedor.Mobile.Net.RestApi
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Xml;
    using System.Xml.Linq;

    using Lantedor.Diagnostics.Logging;
    using Lantedor.Mobile.Common;
    using Lantedor.Mobile.Common.Ccr;
    using Lantedor.Mobile.Common.Configuration;
    using Lantedor.Mobile.Common.Messages;

    /// <summary>
    /// Class used to answer to the HTTP request for start camera recording.
    /// </summary>
    [Command(RestApiTemplate = "Cameras/{guid}/StartRecording")]
    internal class CameraStartRecording : ISecuredCommandHandler, ISubWorkflow<RestApiConfiguration>
    {
        #region Fields

        /// <summary>
        /// The logger
        /// </summary>
        private ILogger m_logger;

        /// <summary>
        /// The message queue
        /// </summary>
        private MessageQueue m_queue;

        /// <summary>
        /// Port to post the send of the start camera recording action.
        /// </summary>
        private MessagePort<CameraStartRecordingAction> m_startRecordingActionPort;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraStartRecording"/> class.
        /// </summary>
        public CameraStartRecording()
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this);
        }

        #region Public Methods and Operators

        /// <summary>
        /// Process camera start recording request.
        /// </summary>
        /// <param name="context">
        /// Request context for the answer.
        /// </param>
        /// <param name="result">
        /// Template information specifying the match result.
        /// </param>
        /// <param name="session">
        /// The user session.
        /// </param>
        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            // We need to test the request and the entity that is request here
            string guidString = result.BoundVariables["guid"];

            // Only accept POST as that it is a request to Start a camera.
            if (context.Request.HttpMethod.Equals("POST"))
            {
                Guid guid;
                if (!Guid.TryParse(guidString, out guid))
                {
                    m_logger.TraceWarning("Error parsing guid {0}, Request URL {1}", guidString, context.Request.Url);
                    context.SendHttpError(HttpStatusCode.BadRequest);
                    return;
                }

                // If there is no body, or no force element, the value stays false, which gives a
                // normal start request.
                bool forceRecord = false;

                // get the request content
                using (var inputStream = new StreamReader(context.Request.InputStream))
                {
                    string requestBody = inputStream.ReadToEnd();

                    if (!string.IsNullOrEmpty(requestBody))
                    {
                        try
                        {
                            // try to find the optional force parameter
                            XDocument document = XDocument.Parse(requestBody);
                            // Descendants finds the first startRecording at any depth, not only
                            // the root, so a body without it is accepted as a normal start.
                            XElement startRecordingRoot = document.Descendants("startRecording").FirstOrDefault();

                            if (startRecordingRoot != null)
                            {
                                XElement forceElement = startRecordingRoot.Descendants("force").FirstOrDefault();
                                if (forceElement != null)
                                {
                                    // The text must be "true" or "false", in any letter case. Any
                                    // other value, including an empty element, is refused with 400
                                    // rather than read as false.
                                    if (!bool.TryParse(forceElement.Value, out forceRecord))
                                    {
                                        context.SendHttpError(HttpStatusCode.BadRequest);
                                        return;
                                    }
                                }
                            }
                        }
                        catch (XmlException xmlSchemaException)
                        {
                            m_logger.TraceError(xmlSchemaException.Message);
                            context.SendHttpError(HttpStatusCode.BadRequest);
                            return;
                        }
                    }
                }

                // The third argument is the inverse of force. For example, force=true sends false
                // and force=false sends true.
                var action = new CameraStartRecordingAction(session.User.Id, guid, !forceRecord);
                m_logger.TraceDebug("Sending start camera recording message {0}", action.ToString());

                action.ActivateChoice(
                    m_queue,
                    success => OnCameraStartRecordingSuccess(context),
                    error => OnCameraStartRecordingError(action.Error, context),
                    timeout => context.SendHttpError(HttpStatusCode.ServiceUnavailable));
                // The handlers are attached before the post, so a reply that comes back at once is
                // still handled.
                m_startRecordingActionPort.Post(action);
            }
            else
            {
                // Set a "Bad Request" response flag.
                context.SendHttpError(HttpStatusCode.BadRequest);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Receives the failed start recording request.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <param name="context">
        /// The  context.
        /// </param>
        private void OnCameraStartRecordingError(SecurityCenterException exception, HttpListenerContext context)
        {
            m_logger.TraceError("OnCameraStartRecordingError: " + exception);
            context.SendApiError(RestApiException.From(exception));
        }

        /// <summary>
        /// Receives the successful start recording request.
        /// </summary>
        /// <param name="context">
        /// The  context.
        /// </param>
        private void OnCameraStartRecordingSuccess(HttpListenerContext context)
        {
            m_logger.TraceDebug("OnCameraStartRecordingSuccess");

            // The success answer carries no elements; only the Accept header decides its format.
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
            m_startRecordingActionPort = ports.Get<CameraStartRecordingAction>();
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
