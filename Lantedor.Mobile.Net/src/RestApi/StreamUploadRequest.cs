namespace Lantedor.Mobile.Net.RestApi
{
    using System;
    using System.Globalization;
    using System.Net;
    using Lantedor.Diagnostics.Logging;
    using Lantedor.Mobile.Common;
    using Lantedor.Mobile.Common.Ccr;
    using Lantedor.Mobile.Common.Configuration;
    using Lantedor.Mobile.Common.Messages;

    /// <summary>
    /// Handle mobile video upload requests
    /// </summary>
    [Command(RestApiTemplate = "StreamUploadRequest")] ////Rest Api Command
    internal class StreamUploadRequest : ISecuredCommandHandler, ISubWorkflow<RestApiConfiguration>, IDisposable
    {
        /// <summary>
        /// The port to start the video upload
        /// </summary>
        private MessagePort<StartUploadMobileVideoStreamAction> m_startUploadMobileVideoStreamActionPort;

        /// <summary>
        /// The configured logger
        /// </summary>
        private ILogger m_logger;

        /// <summary>
        /// The command queue in which the request will be processed.
        /// </summary>
        private MessageQueue m_queue;

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamUploadRequest"/> class.
        /// </summary>
        public StreamUploadRequest()
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this);
        }

        #region IDisposable Members

        /// <summary>
        /// Terminates the service and releases all associated resources immediately.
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

        #endregion

        #region ISecuredCommandHandler Members

        /// <summary>
        /// Invoked when mobile stream upstream has been successfully initiated.
        /// </summary>
        /// <param name="context">The listener context.</param>
        private static void StartUploadMobileVideoStreamSuccess(HttpListenerContext context)
        {
            // 80 is the initial buffer size hint passed to the serializer; the same argument is
            // 256 or 1024 in the other handlers.
            var serializer = SerializationActivator.Get(context.Request.AcceptTypes, 80);
            var redirectUrl = string.Format(CultureInfo.InvariantCulture, "{0}://{1}:{2}/gscmapi/StreamUpload", context.Request.IsSecureConnection ? "https" : "http", context.Request.Url.Host, context.Request.Url.Port);
            serializer.AddElement("redirectUrl", redirectUrl);
            context.SendApiAnswer(serializer);
        }

        /// <summary>
        /// Called to process the HTTP command
        /// </summary>
        /// <param name="context">HTTP Listener Context</param>
        /// <param name="result">URI Template</param>
        /// <param name="session">User session</param>
        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            var startUploadMobileVideoStreamAction = new StartUploadMobileVideoStreamAction(session);

            // The success delegate ignores the returned Guid. The client receives only the
            // redirect URL.
            startUploadMobileVideoStreamAction.ActivateChoice(
                m_queue,

                delegate(Guid success)
                {
                    StartUploadMobileVideoStreamSuccess(context);
                },

                delegate(MobileStreamingException exception)
                {
                    context.SendApiError(RestApiException.From(exception));
                },

                delegate(Timeout timeout)
                {
                    context.SendHttpError(HttpStatusCode.RequestTimeout);
                });

            // The handlers are wired on m_queue before posting. m_queue comes from Initialize and
            // the port from Activate, so both must have run first.
            m_startUploadMobileVideoStreamActionPort.Post(startUploadMobileVideoStreamAction);
        }

        #endregion

        #region ISubWorkflow<RestApiConfiguration> Members

        /// <summary>
        /// Activates the subworkflow
        /// </summary>
        /// <param name="ports">The manager of the ports.</param>
        public void Activate(IPortManager ports)
        {
            m_startUploadMobileVideoStreamActionPort = ports.Get<StartUploadMobileVideoStreamAction>();
        }

        /// <summary>
        /// Initializes when the Service starts
        /// </summary>
        /// <param name="config">Rest Api configurations</param>
        /// <param name="ports">Manager for the ports.</param>
        public void Initialize(RestApiConfiguration config, IPortManager ports)
        {
            m_queue = ports.Queue;
        }

        #endregion
    }
}
