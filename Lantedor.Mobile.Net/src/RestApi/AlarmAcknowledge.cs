namespace Lantedor.Mobile.Net.RestApi
{
    using System;
    using System.Collections.Generic;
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
    /// Acknowledge an alarm via the Rest API.
    /// </summary>
    [Command(RestApiTemplate = "Alarms/Acknowledge")]
    internal class AlarmAcknowledge : ISecuredCommandHandler, ISubWorkflow<RestApiConfiguration>
    {
        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        private ILogger m_logger;

        /// <summary>
        /// Gets or sets the port to send alarm actions requests to.
        /// </summary>
        private MessagePort<DoMultipleAlarmActions> m_alarmActionPort;

        /// <summary>
        /// Gets or sets the message queue of this workflow.
        /// </summary>
        private MessageQueue m_queue;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmAcknowledge"/> class.
        /// </summary>
        public AlarmAcknowledge()
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this);
        }

        /// <inheritdoc cref="ISubWorkflow{TEntityType}.Initialize"/>
        public void Initialize(RestApiConfiguration config, IPortManager ports)
        {
            m_queue = ports.Queue;
        }

        /// <inheritdoc cref="ISubWorkflow{TEntityType}.Activate"/>
        public void Activate(IPortManager ports)
        {
            m_alarmActionPort = ports.Get<DoMultipleAlarmActions>();
        }

        /// <summary>
        /// Invoked when the given URI, containing the "Alarms/Acknowledge" prefix, has been requested.
        /// </summary>
        /// <param name="context">The HTTP listener context.</param>
        /// <param name="result">The URI template match information.</param>
        /// <param name="session">The client's session.</param>
        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            // Only POST requests with a body are handled; any other method, or an empty POST, gets
            // 400 before the body is read.
            if (context.Request.HttpMethod.Equals("POST") && context.Request.HasEntityBody)
            {
                try
                {
                    var alarmInstances = CollectAlarmInstances(context);

                    // Every listed instance becomes its own acknowledge action for the session's
                    // user, sent as one batch; an <action> with no <alarm> children yields an
                    // empty batch.
                    var request = new DoMultipleAlarmActions(alarmInstances.Select(instance => new DoAlarmAction(session.User.Id, instance.Item1, instance.Item2, AlarmActionType.Acknowledge)));

                    // Continuations are registered before the request is posted so the answer
                    // cannot arrive before a handler exists. A success returns an empty answer
                    // with a 50-byte initial buffer.
                    request.ActivateChoice(m_queue,
                                           success => context.SendApiAnswer(SerializationActivator.Get(context.Request.AcceptTypes, 50, true)),
                                           error => context.SendApiError(RestApiException.From(error)),
                                           timeout => context.SendHttpError(HttpStatusCode.RequestTimeout));

                    m_alarmActionPort.Post(request);
                }
                catch (Exception e) when (e is XmlSchemaException || e is XmlException)
                {
                    // Schema errors, including a malformed guid, are mapped to 400.
                    m_logger.TraceError(e.Message);
                    context.SendHttpError(HttpStatusCode.BadRequest);
                }
            }
            else
            {
                context.SendHttpError(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Reads the request body as &lt;action&gt; containing &lt;alarm guid=".."
        /// instanceid=".."/&gt; and returns one (guid, instance id) pair per alarm, in document
        /// order.
        /// </summary>
        private static IEnumerable<Tuple<Guid, int>> CollectAlarmInstances(HttpListenerContext context)
        {
            // DTDs are ignored and no resolver is set, so the client's body cannot pull in
            // external entities or files.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            XDocument doc;
            using (var reader = XmlReader.Create(context.Request.InputStream, settings))
            {
                doc = XDocument.Load(reader);
            }

            // The root must be named exactly "action"; Element only looks at top-level children of
            // the document.
            var actionElement = doc.Element("action");
            if (actionElement == null)
                throw new XmlSchemaException("document does not contain <action> element");

            var result = new List<Tuple<Guid, int>>();
            // Descendants matches <alarm> at any depth under <action>, not only direct children.
            // Duplicates are kept as they are.
            foreach (var alarmElement in actionElement.Descendants("alarm"))
            {
                var alarmGuidAttribute = alarmElement.Attribute("guid");
                if (alarmGuidAttribute == null)
                    throw new XmlSchemaException("<alarm> element is missing 'guid' attribute");
                if (Guid.TryParse(alarmGuidAttribute.Value, out Guid alarmGuid) == false)
                    throw new XmlSchemaException("'guid' attribute cannot be parsed as a guid");

                // The attribute name is matched case-sensitively as "instanceid", even though the
                // error message spells it "instanceId".
                var instanceIdAttribute = alarmElement.Attribute("instanceid");
                if (instanceIdAttribute == null)
                    throw new XmlSchemaException("<alarm> element is missing 'instanceId' attribute");
                // The id must fit in an int; values such as "abc" or "99999999999" are rejected as
                // schema errors.
                if (int.TryParse(instanceIdAttribute.Value, out int instanceIdAsInteger) == false)
                    throw new XmlSchemaException("'instanceId' attribute cannot be parsed as an integer");

                result.Add(new Tuple<Guid, int>(alarmGuid, instanceIdAsInteger));
            }

            return result;
        }

        /// <summary>
        /// Disposes resources used by the component.
        /// </summary>
        /// <remarks>This method is called by the framework.</remarks>
        public void Dispose()
        {
            if (m_logger != null)
            {
                m_logger.Dispose();
                m_logger = null;
            }

            GC.SuppressFinalize(this);
        }
    }
}
