/*
 * Answers requests for a camera's live MJPEG stream. The request is rejected if the camera id is
 * bad or MJPEG streaming is turned off; otherwise a load-balancing action is posted and the client
 * is redirected to the address built from its result. The port comes from Activate, the queue from
 * Initialize and the streaming settings from OnConfigurationChanged. OnProcess reads the settings
 * without a null check, so a configuration must have arrived before the first request.
 */
namespace Lantedor.Mobile.Net.RestApi
{
    using System;
    using System.Globalization;
    using System.Net;

    using Lantedor.Mobile.Common;
    using Lantedor.Mobile.Common.Ccr;
    using Lantedor.Mobile.Common.Configuration;
    using Lantedor.Mobile.Common.Messages;

    /// <summary>
    /// The camera live stream Http command handler.
    /// </summary>
    [Command(RestApiTemplate = "Cameras/{guid}/LiveStream", ContentTypes = new[] { "multipart/x-mixed-replace" })]
    internal class CameraLiveStream : ISecuredCommandHandler, ISubWorkflow<RestApiConfiguration>, IConfigChangedHandler<HttpStreamingConfiguration>
    {
        private MessagePort<LoadBalanceMobileStreamAction> m_loadBalanceMobileStreamActionPort;
        private MessageQueue m_queue;
        // Latest streaming settings. Replaced whole on each change and read again by each request
        // and success callback.
        private HttpStreamingConfiguration m_streamingConfiguration;

        #region Implemented Interfaces

        #region IConfigChangedHandler

        // A change that lands between a request and its success callback can change the redirect
        // scheme.
        public void OnConfigurationChanged(HttpStreamingConfiguration newConfig)
        {
            m_streamingConfiguration = newConfig;
        }

        #endregion

        #region ISecuredCommandHandler

        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            string guidString = result.BoundVariables["Guid"];
            Guid entityGuid;
            // An empty or unparsable id returns 400 before anything is posted.
            if (string.IsNullOrEmpty(guidString) || !Guid.TryParse(guidString, out entityGuid))
            {
                // Bad Request
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }

            // Refused with a localized API error rather than a bare HTTP status.
            if (m_streamingConfiguration.DisableMjpegStreaming)
            {
                // Client try to use Mjpeg streaming while it is disable on the server.
                context.SendApiError(new RestApiException(new LanguageResourceInfo(1799)));
                return;
            }

            var action = new LoadBalanceMobileStreamAction();
            // Posted before its outcome handlers are attached. The action's integer result reaches
            // ActionSuccessHandler as sessionId.
            m_loadBalanceMobileStreamActionPort.Post(action);

            action.ActivateChoice(
                m_queue,
                sucess => ActionSuccessHandler(context, guidString, action.Result),
                error => ActionErrorHandler(context, action.Error),
                timeout => ActionTimeoutHandler(context));
        }

        #endregion

        #region ISubWorkflow

        public void Activate(IPortManager ports)
        {
            m_loadBalanceMobileStreamActionPort = ports.Get<LoadBalanceMobileStreamAction>();
        }

        public void Initialize(RestApiConfiguration config, IPortManager ports)
        {
            m_queue = ports.Queue;
        }

        #endregion

        #endregion

        #region Non-Public Methods

        private void ActionErrorHandler(HttpListenerContext context, MobileStoreException error)
        {
            context.SendApiError(RestApiException.From(error));
        }

        private void ActionSuccessHandler(HttpListenerContext context, string guidString, int sessionId)
        {
            // Compute destination.
            string url = string.Format(
                CultureInfo.InvariantCulture,
                "{0}://{1}:{2}/streaming/Cameras/{3}/LiveStream",
                m_streamingConfiguration.UseSsl ? "https" : "http",
                context.Request.Url.Host,
                sessionId,
                guidString);

            // Redirect.
            context.Response.Redirect(url);
            // Redirect only sets the status and Location header, and Close sends the response.
            context.Response.Close();
        }

        private void ActionTimeoutHandler(HttpListenerContext context)
        {
            // A timed-out load-balance request returns 408.
            context.SendHttpError(HttpStatusCode.RequestTimeout);
        }

        #endregion
    }
}
