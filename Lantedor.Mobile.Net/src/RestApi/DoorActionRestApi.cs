namespace Lantedor.Mobile.Net.RestApi
{
    using System;
    using System.Globalization;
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
    /// Handle requests to securedCommands
    /// </summary>
    [Command(RestApiTemplate = "Doors/{guid}")] ////Rest Api Command
    internal class DoorActionRestApi : ISecuredCommandHandler, ISubWorkflow<RestApiConfiguration>, IDisposable
    {
        /// <summary>
        /// Action port for a door action
        /// </summary>
        private MessagePort<DoorAction> m_doorActionPort;

        /// <summary>
        /// Action port for when we need to fetch a entity info from the SDK on our server level
        /// </summary>
        private MessagePort<GetEntityAction> m_getEntityFromSdkActionPort;

        /// <summary>
        /// The configured logger
        /// </summary>
        private ILogger m_logger;

        /// <summary>
        /// The command queue in which the request will be processed.
        /// </summary>
        private MessageQueue m_queue;

        /// <summary>
        /// Initializes a new instance of the <see cref="DoorActionRestApi" /> class.
        /// </summary>
        public DoorActionRestApi()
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
        /// Invoked when entity from SDK is obtained
        /// </summary>
        /// <param name="result">The instance (or lack thereof) read from the Sdk</param>
        /// <param name="context">The context where for the result should be sent to.</param>
        private static void OnEntityFromSdkAction(ISecurityCenterObject result, HttpListenerContext context)
        {
            // If the result is not a Door, the "as" cast passes null to the serializer.
            var serializer = SerializationActivator.Get(context.Request.AcceptTypes, 1024);
            SerializationHelper.Serialize(result as Door, serializer);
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
            try
            {
                // The guid segment is required by the route template, and the Guid constructor
                // throws FormatException on bad text; both cases are answered with 400 by the
                // catch blocks below.
                var doorGuid = new Guid(result.BoundVariables["guid"]);

                // Only POST and GET are answered. Any other method falls through the switch, and
                // no response is sent from here.
                switch (context.Request.HttpMethod)
                {
                    case "POST":
                        this.HandleHttpPostRequest(context, session, doorGuid);
                        break;
                    case "GET":
                        this.HandleHttpGetRequest(context, session, doorGuid);
                        break;
                }
            }
            catch (FormatException e)
            {
                m_logger.TraceError(e, "Invalid Guid passed to DoorActionRestApi");
                context.SendHttpError(HttpStatusCode.BadRequest);
            }
            catch (OverflowException e)
            {
                m_logger.TraceError(e, "Invalid Guid passed to DoorActionRestApi");
                context.SendHttpError(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Notify the HTTP listener that the door action was not successful, sends an error
        /// </summary>
        /// <param name="error">The Security Center exception.</param>
        /// <param name="context">The HTTP listener.</param>
        private void OnDoorActionError(SecurityCenterException error, HttpListenerContext context)
        {
            m_logger.TraceError(error, "OnDoorActionError");
            context.SendApiError(RestApiException.From(error));
        }

        /// <summary>
        /// Notify the HTTP listener that the door action was successful
        /// </summary>
        /// <param name="context">The HTTP listener.</param>
        private void OnDoorActionSuccess(HttpListenerContext context)
        {
            m_logger.TraceDebug("OnDoorActionSuccess");
            var serializer = SerializationActivator.Get(context.Request.AcceptTypes, 256);
            context.SendApiAnswer(serializer);
        }

        #endregion

        #region ISubWorkflow<RestApiConfiguration> Members

        /// <summary>
        /// Activates the subworkflow
        /// </summary>
        /// <param name="ports">The manager of the ports.</param>
        public void Activate(IPortManager ports)
        {
            m_doorActionPort = ports.Get<DoorAction>();
            m_getEntityFromSdkActionPort = ports.Get<GetEntityAction>();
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

        /// <summary>
        /// Handles the HTTP get.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="session">The session.</param>
        /// <param name="doorGuid">The door GUID.</param>
        private void HandleHttpGetRequest(HttpListenerContext context, Session session, Guid doorGuid)
        {
            // The door is read with the caller's user id, so what comes back depends on that
            // user's rights at the LimitedToMaps access level.
            var getFromSdkAction = new GetEntityAction(session.User.Id, doorGuid, SecurityCenterObjectType.Door, AccessLevelType.LimitedToMaps);
            getFromSdkAction.ActivateChoice(
                m_queue,

                delegate(ISecurityCenterObject success)
                {
                    // The reply is built from getFromSdkAction.Result, not from the success
                    // argument. The two must refer to the same entity.
                    OnEntityFromSdkAction(getFromSdkAction.Result, context);
                },

                delegate(SecurityCenterException error)
                {
                    context.SendApiError(RestApiException.From(error));
                },

                delegate(Timeout timeout)
                {
                    context.SendHttpError(HttpStatusCode.RequestTimeout);
                });
            m_getEntityFromSdkActionPort.Post(getFromSdkAction);
        }

        /// <summary>
        /// Handles the HTTP post.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="session">The session.</param>
        /// <param name="doorGuid">The door GUID.</param>
        private void HandleHttpPostRequest(HttpListenerContext context, Session session, Guid doorGuid)
        {
            try
            {
                DoorAction action;
                // A malformed body makes XDocument.Load throw XmlException, which the catch below
                // turns into 400.
                var document = XDocument.Load(context.Request.InputStream);
                // Only the first <door> element in the document is used, at any depth.
                var doorElement = document.Descendants("door").FirstOrDefault();

                if (doorElement == null)
                {
                    throw new XmlException("No <door> element found");
                }

                // FirstNode must itself be an element. If leading whitespace or a comment is kept
                // as the first node, the cast yields null and the request is rejected as empty.
                var command = doorElement.FirstNode as XElement;
                if (command == null)
                {
                    throw new XmlException("<door> element is empty");
                }

                // Command names are matched without regard to case, so <Unlock> and <UNLOCK> both
                // work.
                switch (command.Name.LocalName.ToUpperInvariant())
                {
                    case "UNLOCK":
                        action = new DoorUnlockAction(session.User.Id, doorGuid);
                        break;

                    case "MAINTENANCEMODE":
                        // Any value other than "true" in any casing, including an empty element,
                        // turns maintenance mode off.
                        var activate = "TRUE".Equals(command.Value.ToUpperInvariant());
                        action = new DoorMaintenanceModeAction(session.User.Id, doorGuid, activate);
                        break;

                    case "OVERRIDE":
                        var lockedElement = command.Descendants("locked").FirstOrDefault();
                        if (lockedElement == null)
                        {
                            throw new XmlException("No <locked> element found.");
                        }

                        // Any value other than "true" means the override keeps the door unlocked.
                        var locked = "TRUE".Equals(lockedElement.Value.ToUpperInvariant());

                        // An explicit <duration> wins over startTime/endTime. The time window is
                        // used only when there is no duration.
                        var duration = command.Descendants("duration").FirstOrDefault();
                        if (duration == null)
                        {
                            var startTimeXml = command.Descendants("startTime").FirstOrDefault();
                            var endTimeXml = command.Descendants("endTime").FirstOrDefault();

                            if (startTimeXml == null || endTimeXml == null)
                            {
                                throw new XmlException("<override> element is missing <duration> or <startTime> and <endTime>.");
                            }

                            // DateTime.Parse throws FormatException, not XmlException. That
                            // exception is not caught here and does not become a 400.
                            var startTime = DateTime.Parse(startTimeXml.Value, CultureInfo.InvariantCulture);
                            var endTime = DateTime.Parse(endTimeXml.Value, CultureInfo.InvariantCulture);

                            action = new DoorOverrideLockingScheduleAction(session.User.Id, doorGuid, locked, startTime, endTime);

                            break;
                        }

                        int intLength;
                        // NumberStyles.Number allows a sign and thousands separators, so "1,000"
                        // parses as 1000 and negative values are accepted.
                        if (!int.TryParse(duration.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out intLength))
                        {
                            throw new XmlException("Invalid length specified for duration.");
                        }

                        var units = duration.Attribute("units");
                        if (units == null)
                        {
                            throw new XmlException("units attribute is missing from <duration>");
                        }

                        TimeSpan timeSpan;
                        switch (units.Value.ToUpperInvariant())
                        {
                            case "HOURS":
                                // For example, 90 minutes gives TimeSpan 01:30:00, and 2 hours
                                // gives 02:00:00.
                                timeSpan = new TimeSpan(intLength, 0, 0);
                                break;
                            case "MINUTES":
                                timeSpan = new TimeSpan(0, intLength, 0);
                                break;
                            default:
                                throw new XmlException("Invalid units attribute specified for <duration>");
                        }

                        action = new DoorOverrideLockingScheduleAction(session.User.Id, doorGuid, locked, timeSpan);
                        break;

                    case "CANCELOVERRIDES":
                        action = new DoorCancelOverrideAction(session.User.Id, doorGuid);
                        break;

                    default:
                        throw new XmlException(string.Format(CultureInfo.InvariantCulture, "Invalid command <{0}> found in <door> element", command.Name.LocalName));
                }

                action.ActivateChoice(
                    m_queue,

                    delegate(ActionDone success)
                    {
                        this.OnDoorActionSuccess(context);
                    },

                    delegate(SecurityCenterException error)
                    {
                        // The error is taken from action.Error rather than the delegate argument.
                        // Both are expected to be the same exception.
                        this.OnDoorActionError(action.Error, context);
                    },

                    delegate(Timeout timeout)
                    {
                        context.SendHttpError(HttpStatusCode.RequestTimeout);
                    });

                // The choice handlers are registered on the queue before the action is posted, so
                // an early reply still reaches a handler.
                m_doorActionPort.Post(action);
            }
            catch (XmlException e)
            {
                m_logger.TraceError(e, "Exception while parsing door action XML");
                context.SendHttpError(HttpStatusCode.BadRequest);
            }
        }

        #endregion
    }
}
