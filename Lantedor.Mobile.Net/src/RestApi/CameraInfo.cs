namespace Lantedor.Mobile.Net.RestApi
{
    using System;
    using System.Net;

    using Lantedor.Diagnostics.Logging;
    using Lantedor.Mobile.Common;
    using Lantedor.Mobile.Common.Ccr;
    using Lantedor.Mobile.Common.Configuration;
    using Lantedor.Mobile.Common.Messages;

    /// <summary>
    /// Class used to answer to the Http request for camera information.
    /// </summary>
    [Command(RestApiTemplate = "Cameras/{guid}/Info")]
    internal class CameraInfo
        : ISecuredCommandHandler, ISubWorkflow<RestApiConfiguration>
    {
        #region Fields

        /// <summary>
        /// The logger
        /// </summary>
        private ILogger m_logger;

        /// <summary>
        /// The Ccr queue.
        /// </summary>
        private MessageQueue m_queue;

        /// <summary>
        /// Port to post the send of the get entity content action.
        /// </summary>
        private MessagePort<GetEntityContentAction> m_getEntityContentAction;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraInfo"/> class.
        /// </summary>
        public CameraInfo()
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this);
        }

        #region Public Methods and Operators

        /// <summary>
        /// Process the answer for a required resource (entity).
        /// </summary>
        /// <param name="context">
        /// Request context for the answer.
        /// </param>
        /// <param name="result">
        /// Template information specifying the match result.
        /// </param>
        /// <param name="session">
        /// The Session.
        /// </param>
        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            // We need to test the request and the entity that is request here
            string guidString = result.BoundVariables["guid"];

            // Only accept GET.
            if (context.Request.HttpMethod.Equals("GET"))
            {
                Guid guid;
                // The template matches any text in the {guid} segment, so a value that does not
                // parse is answered with 400 and nothing is sent to the backend.
                if (!Guid.TryParse(guidString, out guid))
                {
                    m_logger.TraceWarning("Error parsing guid {0}, Request URL {1}", guidString, context.Request.Url);
                    context.SendHttpError(HttpStatusCode.BadRequest);
                    return;
                }

                // The lookup runs under the session user's id, so the backend sees the request as
                // that user and not as the server.
                var action = new GetEntityContentAction(session.User.Id, guid, SecurityCenterObjectType.Camera);
                m_logger.TraceDebug("Sending get entity content message {0}", action.ToString());

                // The handlers are attached before the action is posted, so a reply that comes
                // back at once still reaches one of them. Only one of the three runs, and each of
                // them writes the one response for this request.
                action.ActivateChoice(
                    m_queue,
                    success => OnGetEntityContentSuccess(context, action.Result as CameraContent),
                    error => OnGetEntityContentError(action.Error, context),
                    (Timeout timeout) => context.SendHttpError(HttpStatusCode.ServiceUnavailable));
                m_getEntityContentAction.Post(action);
            }
            else
            {
                // Every method other than GET, HEAD included, is answered with 400 Bad Request.
                context.SendHttpError(HttpStatusCode.BadRequest);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Receives the failed entity request.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <param name="context">
        /// The  context.
        /// </param>
        private void OnGetEntityContentError(SecurityCenterException exception, HttpListenerContext context)
        {
            // The failure is logged in full here. The client receives only the RestApiException
            // that is built from it.
            m_logger.TraceError("OnGetEntityContentError: " + exception);
            context.SendApiError(RestApiException.From(exception));
        }

        /// <summary>
        /// Receives the successful entity request.
        /// </summary>
        /// <param name="context">
        /// The  context.
        /// </param>
        /// <param name="content">
        /// The entity.
        /// </param>
        private void OnGetEntityContentSuccess(HttpListenerContext context, CameraContent content)
        {
            m_logger.TraceDebug("OnGetEntityContentSuccess");

            // The serializer is chosen from the request's Accept header, so the body format
            // follows what the client asked for.
            var serializer = SerializationActivator.Get(context.Request.AcceptTypes, 256, true);
            SerializationHelper.Serialize(content, serializer);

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
            // The port is only set in Activate, so a request that arrives before activation has no
            // port to post to.
            m_getEntityContentAction = ports.Get<GetEntityContentAction>();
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
            // The queue given here runs the reply handlers that ActivateChoice registers in
            // OnProcess.
            m_queue = ports.Queue;
        }

        #endregion

        #endregion
    }
}
