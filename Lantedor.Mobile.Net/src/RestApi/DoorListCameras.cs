namespace Lantedor.Mobile.Net.RestApi
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using Lantedor.Diagnostics.Logging;
    using Lantedor.Mobile.Common;
    using Lantedor.Mobile.Common.Ccr;
    using Lantedor.Mobile.Common.Configuration;
    using Lantedor.Mobile.Common.Messages;

    /// <summary>
    /// Handle requests to get the list to the sides of a door
    /// </summary>
    [Command(RestApiTemplate = "Doors/{Guid}/Entities")] ////Rest Api Command
    internal class DoorListCameras : ISecuredCommandHandler, ISubWorkflow<RestApiConfiguration>, IDisposable
    {
        /// <summary>
        /// Action port to fetch the door sides attached entities.
        /// </summary>
        private MessagePort<GetAttachedEntitiesForDoorAction> m_getAssociatedEntitiesForDoorPort;

        /// <summary>
        /// The configured logger
        /// </summary>
        private ILogger m_logger;

        /// <summary>
        /// The command queue in which the request will be processed.
        /// </summary>
        private MessageQueue m_queue;

        /// <summary>
        /// Initializes a new instance of the <see cref="DoorListCameras" /> class.
        /// </summary>
        public DoorListCameras()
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

            // There is no finalizer, so this call only follows the dispose convention.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region ISecuredCommandHandler Members

        /// <summary>
        /// Invoked when the door sides have been successfully obtained from Security Center.
        /// </summary>
        /// <param name="doorSides">The door sides for a given door.</param>
        /// <param name="context">The listener context.</param>
        private static void OnGetAttachedEntitiesForDoorSuccess(IEnumerable<DoorSide> doorSides, HttpListenerContext context)
        {
            var serializer = SerializationActivator.Get(context.Request.AcceptTypes, 256);

            serializer.BeginNode("entities");
            // Count() enumerates doorSides once more before the loop below, so the sequence must
            // give the same items on a second pass.
            serializer.AddAttribute("total", doorSides.Count());
            foreach (var doorSide in doorSides)
            {
                SerializationHelper.Serialize(doorSide, serializer);
            }

            serializer.EndNode();
            context.SendApiAnswer(serializer);
        }

        /// <summary>
        /// Called when the door sides attahced entites have been requested
        /// </summary>
        /// <param name="context">HTTP Listener Context</param>
        /// <param name="result">URI Template</param>
        /// <param name="session">User session</param>
        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            // Only GET is served; every other method gets 400 rather than 405.
            if ("GET".Equals(context.Request.HttpMethod))
            {
                var stringGuid = result.BoundVariables["guid"];
                Guid doorGuid;
                // Text that does not parse and the all-zero guid are both rejected with 400 before
                // any action is posted.
                if (!Guid.TryParse(stringGuid, out doorGuid) || Guid.Empty.Equals(doorGuid))
                {
                    m_logger.TraceError("Invalid guid {0} passed to DoorListCameras action", stringGuid);
                    context.SendHttpError(HttpStatusCode.BadRequest);
                    return;
                }

                // The whole User object is passed, not just its id as in DoorActionRestApi, so the
                // lookup can apply that user's rights.
                var getAssociatedEntitiesForDoorAction = new GetAttachedEntitiesForDoorAction(doorGuid, session.User);
                getAssociatedEntitiesForDoorAction.ActivateChoice(
                    m_queue,

                    delegate(IEnumerable<DoorSide> doorSides)
                    {
                        OnGetAttachedEntitiesForDoorSuccess(doorSides, context);
                    },

                    delegate(SecurityCenterException exception)
                    {
                        context.SendApiError(RestApiException.From(exception));
                    },
                    
                    delegate(Timeout timeout)
                    {
                        context.SendHttpError(HttpStatusCode.RequestTimeout);
                    });

                // The handlers are wired on m_queue before posting. m_queue comes from Initialize
                // and the port from Activate, so both calls must have run first.
                m_getAssociatedEntitiesForDoorPort.Post(getAssociatedEntitiesForDoorAction);
            }
            else
            {
                context.SendHttpError(HttpStatusCode.BadRequest);
            }
        }

        #endregion

        #region ISubWorkflow<RestApiConfiguration> Members

        /// <summary>
        /// Activates the subworkflow
        /// </summary>
        /// <param name="ports">The manager of the ports.</param>
        public void Activate(IPortManager ports)
        {
            m_getAssociatedEntitiesForDoorPort = ports.Get<GetAttachedEntitiesForDoorAction>();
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
