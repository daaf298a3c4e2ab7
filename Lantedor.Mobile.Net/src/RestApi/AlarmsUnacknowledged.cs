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
    /// Gets a list of alarm instances which were not acknowledged for a given user.
    /// </summary>
    [Command(RestApiTemplate = "Alarms/Unacknowledged?count={count}&start={start}")]
    internal class AlarmsUnacknowledged : ISecuredCommandHandler, ISubWorkflow<RestApiConfiguration>
    {
        /// <summary>
        /// Gets or sets the port for getting the unacknowledged alarm instances of the given user.
        /// </summary>
        private MessagePort<GetUnacknowledgedAlarmInstances> m_getUnacknowledgedAlarmsPort;

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        private ILogger m_logger;

        /// <summary>
        /// Gets or sets the message queue of this workflow.
        /// </summary>
        private MessageQueue m_queue;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmsUnacknowledged"/> class.
        /// </summary>
        public AlarmsUnacknowledged()
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this);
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

        /// <summary>
        /// Invoked when the list of unacknowledged alarm instances has been loaded.
        /// </summary>
        /// <param name="alarmInstances">The list of unacknowledged alarm instances to serialize.</param>
        /// <param name="context">The HTTP listener context to send the answer to.</param>
        /// <param name="uriStart">The index where to start the list of unacknowledged alarm instances.</param>
        /// <param name="uriCount">The number of unacknowledged alarm instances from the index to include.</param>
        private static void OnUnacknowledgedAlarmInstancesSuccess(IEnumerable<AlarmInstance> alarmInstances, HttpListenerContext context, int uriStart, int uriCount)
        {
            // The alarm count times 80 bytes only sizes the serializer's initial buffer so it
            // rarely grows. For example, 10 alarms reserve 800 bytes.
            int estimatedSize = alarmInstances.Count() * 80; //  arbitrary estimate of the size of one entity... just to avoid expanding buffer
            var serializer = SerializationActivator.Get(context.Request.AcceptTypes, estimatedSize, true);

            // Newest first, so start=0 always pages from the most recent trigger.
            alarmInstances = alarmInstances.OrderByDescending(i => i.TriggerTime);
            // Total is counted before paging so clients see the full number of unacknowledged
            // alarms. For example, with 25 alarms, start=20 and count=10, total is 25 and 5 are
            // returned.
            var total = alarmInstances.Count();

            // A start or count of zero or less means "no limit" on that side, so start=-3 behaves
            // like start=0.
            if (uriStart > 0)
            {
                alarmInstances = alarmInstances.Skip(uriStart);
            }

            if (uriCount > 0)
            {
                alarmInstances = alarmInstances.Take(uriCount);
            }

            serializer.BeginNode("entities");
            serializer.AddAttribute("total", total);

            alarmInstances.Serialize(serializer, context.GetCulture());

            serializer.EndNode();

            context.SendApiAnswer(serializer);
        }

        /// <summary>
        /// Invoked when the given URI has been requested.
        /// </summary>
        /// <param name="context">The HTTP listener context.</param>
        /// <param name="result">The URI template match information.</param>
        /// <param name="session">The client's session.</param>
        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            // Only GET is served; any other method is answered with 400.
            if (context.Request.HttpMethod.Equals("GET"))
            {
                int uriCount = 0;
                // A count that is missing or not a number silently falls back to 0, which returns
                // every item.
                var uriCountAsString = result.BoundVariables["count"];
                if (!string.IsNullOrEmpty(uriCountAsString))
                {
                    if (int.TryParse(uriCountAsString, out int count))
                    {
                        uriCount = count;
                    }
                }

                int uriStart = 0;
                var uriStartAsString = result.BoundVariables["start"];
                if (!string.IsNullOrEmpty(uriStartAsString))
                {
                    if (int.TryParse(uriStartAsString, out int start))
                    {
                        uriStart = start;
                    }
                }

                var request = new GetUnacknowledgedAlarmInstances(session.User.Id);
                // Continuations are registered before the request is posted, so the reply cannot
                // be missed.
                request.ActivateChoice(
                m_queue,
                success => OnUnacknowledgedAlarmInstancesSuccess(success, context, uriStart, uriCount),
                error => context.SendApiError(RestApiException.From(error)),
                timeout => context.SendHttpError(HttpStatusCode.RequestTimeout));

                m_getUnacknowledgedAlarmsPort.Post(request);
            }
            else
            {
                context.SendHttpError(HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        /// <param name="ports">The ports for inter-workflow communication.</param>
        public void Activate(IPortManager ports)
        {
            m_getUnacknowledgedAlarmsPort = ports.Get<GetUnacknowledgedAlarmInstances>();
        }

        /// <inheritdoc cref="ISubWorkflow{TEntityType}.Initialize"/>
        public void Initialize(RestApiConfiguration config, IPortManager ports)
        {
            m_queue = ports.Queue;
        }
    }
}
