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
    /// Handle mobile video stream uploads
    /// </summary>
    [Command(RestApiTemplate = "StreamUpload")] ////Rest Api Command
    public class StreamUpload : ISecuredCommandHandler, ISubWorkflow<RestApiConfiguration>, IDisposable
    {
        /// <summary>
        /// Flag to indicate if the object is disposed
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// The configured logger
        /// </summary>
        private ILogger m_logger;

        /// <summary>
        /// The port to forward mobile video stream notification
        /// </summary>
        private MessagePort<UploadMobileVideoStreamNotification> m_uploadMobileVideoStreamNotificationPort;

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamUpload" /> class.
        /// </summary>
        public StreamUpload()
        {
            // Local logger
            m_logger = GlobalLogManager.GetClassLogger(GetType());
        }

        #region IDisposable Members

        /// <summary>
        /// Terminates the service and releases all associated resources immediately.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Performs the actual dispose of the object
        /// </summary>
        /// <param name="disposing">Flag to perform explicit clean-up operation</param>
        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_logger != null)
                    {
                        m_logger.Dispose();
                        m_logger = null;
                    }
                }

                // The object is marked disposed even when disposing is false, so a later explicit
                // Dispose does nothing.
                m_disposed = true;
            }
        }

        #region ISecuredCommandHandler Members

        /// <summary>
        /// Called to process the HTTP command
        /// </summary>
        /// <param name="context">HTTP Listener Context</param>
        /// <param name="result">URI Template</param>
        /// <param name="session">User session</param>
        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            // Uploads are keyed by the device's unit id. Without device info, or with an all-zero
            // id, there is nowhere to route the stream, so the request is refused.
            if (session.DeviceInfo == null || session.DeviceInfo.SecurityCenterUnitId == Guid.Empty)
            {
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }

            m_logger.TraceInformation("Stream upload starting for device {0}", session.DeviceInfo);
            // The raw request, and with it its body stream, is handed to the notification. This
            // method writes no response itself.
            m_uploadMobileVideoStreamNotificationPort.Post(new UploadMobileVideoStreamNotification(session.DeviceInfo.SecurityCenterUnitId, context.Request));
        }

        /// <summary>
        /// Activates the subworkflow
        /// </summary>
        /// <param name="ports">The manager of the ports.</param>
        public void Activate(IPortManager ports)
        {
            m_uploadMobileVideoStreamNotificationPort = ports.Get<UploadMobileVideoStreamNotification>();
        }

        /// <summary>
        /// Initializes when the Service starts
        /// </summary>
        /// <param name="config">Rest Api configurations</param>
        /// <param name="ports">Manager for the ports.</param>
        public void Initialize(RestApiConfiguration config, IPortManager ports)
        {
        }

        #endregion
    }
}
