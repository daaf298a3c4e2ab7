namespace Lantedor.Mobile.Net.RestApi
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Net;

    using Lantedor.Diagnostics.Logging;
    using Lantedor.Mobile.Common;
    using Lantedor.Mobile.Common.Ccr;
    using Lantedor.Mobile.Common.Configuration;
    using Lantedor.Mobile.Common.Messages;

    /// <summary>
    /// Http command handler to process a request for a specific camera thumbnail.
    /// </summary>
    [Command(RestApiTemplate = "Cameras/{guid}/Thumbnail")]
    internal class CameraThumbnail : ISecuredCommandHandler, ISubWorkflow<RestApiConfiguration>
    {
        #region Constants

        /// <summary>
        /// The server name for the thumbnail custom field.
        /// </summary>
        internal const string ThumbnailElementName = "thumbnail";

        #endregion

        #region Fields

        /// <summary>
        /// Port to post the send of the get camera entity message.
        /// </summary>
        private MessagePort<GetEntityAction> m_getEntityPort;

        /// <summary>
        /// The logger
        /// </summary>
        private ILogger m_logger;

        /// <summary>
        /// The Ccr queue.
        /// </summary>
        private MessageQueue m_queue;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraThumbnail"/> class.
        /// </summary>
        public CameraThumbnail()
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
        /// The result.
        /// </param>
        /// <param name="session">
        /// The Session.
        /// </param>
        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            string guidString = result.BoundVariables["guid"];

            Guid guid;
            // The guid is checked before the method, so a bad guid gets 400 whatever the method.
            if (!Guid.TryParse(guidString, out guid))
            {
                m_logger.TraceWarning("Error parsing guid {0}, Request URL {1}", guidString, context.Request.Url);
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }

            // Only accept GET (could also be HEAD according to the specification).
            if (context.Request.HttpMethod.Equals("GET"))
            {
                // Thumbnails are read from the full camera entity and not from CameraContent,
                // because the image is stored in a custom field.
                var action = new GetEntityAction(session.User.Id, guid, SecurityCenterObjectType.Camera);

                action.ActivateChoice(
                    m_queue,
                    success => OnGetEntitySuccess(context, action.Result),
                    error => OnGetEntityError(action.Error, context),
                    timeout => context.SendHttpError(HttpStatusCode.ServiceUnavailable));
                m_getEntityPort.Post(action);
            }
            else
            {
                // Only GET is accepted here. HEAD is refused with 400 like any other method.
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
        private void OnGetEntityError(SecurityCenterException exception, HttpListenerContext context)
        {
            m_logger.TraceError("OnGetEntityError: " + exception);
            context.SendApiError(RestApiException.From(exception));
        }

        /// <summary>
        /// Receives the successful entity request.
        /// </summary>
        /// <param name="context">
        /// The  context.
        /// </param>
        /// <param name="entity">
        /// The result.
        /// </param>
        private void OnGetEntitySuccess(HttpListenerContext context, ISecurityCenterObject entity)
        {
            m_logger.TraceDebug("OnGetEntitySuccess");

            var serializer = SerializationActivator.Get(context.Request.AcceptTypes, 256, true);
            var camera = entity as Camera;
            if (camera != null)
            {
                // The field lookup compares the exact, case-sensitive name "Thumbnail". Note that
                // this differs from the lowercase ThumbnailElementName that is written to the
                // response.
                var thumbnailCustomField = camera.CustomFields.FirstOrDefault(cf => cf.CustomField.Name == "Thumbnail");
                if (thumbnailCustomField != null)
                {
                    var thumbnail = thumbnailCustomField.Value as ImageWithGuid;
                    // A camera without a thumbnail, with a non-image value, or with a null image
                    // still gets a success answer, just without the thumbnail element.
                    if (thumbnail != null && thumbnail.Image != null)
                    {
                        // TypeDescriptor picks the converter that is registered for the image's
                        // runtime type to turn it into bytes. The byte format depends on that
                        // converter.
                        var content = (byte[])TypeDescriptor.GetConverter(thumbnail.Image).ConvertTo(thumbnail.Image, typeof(byte[]));
                        serializer.AddElement(ThumbnailElementName, content);
                    }
                }
            }

            // The answer is sent even when the entity is not a Camera, and in that case it is
            // empty.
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
            m_getEntityPort = ports.Get<GetEntityAction>();
        }

        /// <summary>
        /// Initialize the sub-workflow.
        /// </summary>
        /// <param name="config">
        /// The  configuration settings.
        /// </param>
        /// <param name="ports">
        /// The  port management object.
        /// </param>
        public void Initialize(RestApiConfiguration config, IPortManager ports)
        {
            m_queue = ports.Queue;
        }

        #endregion

        #endregion
    }
}
