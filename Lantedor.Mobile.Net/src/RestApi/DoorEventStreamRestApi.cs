namespace Lantedor.Mobile.Net.RestApi
{
    using System;
    using System.Net;
    using Lantedor.Mobile.Common;
    using Lantedor.Mobile.Common.Ccr;
    using Lantedor.Mobile.Common.Configuration;
    using Lantedor.Mobile.Common.Messages;
    using Lantedor.Mobile.Net.HttpStreaming;

    /// <summary>
    /// REST API to retrieve Door's event stream data.
    /// </summary>
    [Command(RestApiTemplate = "Doors/{guid}/Eventstream", ContentTypes = new[] { "multipart/x-mixed-replace" })]
    internal class DoorEventStreamRestApi : ISecuredCommandHandler, ISubWorkflow<RestApiConfiguration>
    {
        /// <summary>
        /// The command queue in which requests will be processed.
        /// </summary>
        private MessageQueue m_queue;

        /// <summary>
        /// Action port for StartDoorStreamingEventAction.
        /// </summary>
        private MessagePort<StartDoorStreamingEventAction> m_startStreamingPort;

        /// <summary>
        /// Action port for StopDoorStreamingEventNotification.
        /// </summary>
        private MessagePort<StopDoorStreamingEventNotification> m_stopStreamingPort;

        #region ISecuredCommandHandler Members

        /// <summary>
        /// Handler for the Door event stream REST API
        /// </summary>
        /// <param name="context">The HTTP context.</param>
        /// <param name="result">The details of the URI pattern.</param>
        /// <param name="session">The session.</param>
        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            // BoundVariables is keyed case-insensitively, so "Guid" matches the {guid} segment of
            // the template.
            var stringGuid = result.BoundVariables["Guid"];
            Guid sourceGuid;

            if (!Guid.TryParse(stringGuid, out sourceGuid))
            {
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }

            // An all-zero guid parses successfully but names no door, so it is rejected as well.
            if (sourceGuid == Guid.Empty)
            {
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }

            // From here the streamer owns the context and the response; this method sends nothing
            // itself after this point.
            var doorEventStreamer = new DoorEventStreamer(m_queue, m_startStreamingPort, m_stopStreamingPort, context, sourceGuid, session);
            doorEventStreamer.Start();
        }

        #endregion

        #region ISubWorkflow<RestApiConfiguration> Members

        /// <summary>
        /// Activates the subworkflow
        /// </summary>
        /// <param name="ports">The manager of the ports.</param>
        public void Activate(IPortManager ports)
        {
            // The queue is taken in Activate here, unlike the other handlers, which take it in
            // Initialize. The queue and both ports must be set before the first request arrives.
            m_queue = ports.Queue;
            m_startStreamingPort = ports.Get<StartDoorStreamingEventAction>();
            m_stopStreamingPort = ports.Get<StopDoorStreamingEventNotification>();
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
