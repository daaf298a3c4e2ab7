/*
 * Serves two alarm REST endpoints: one posts an acknowledge action against an alarm, the other
 * returns the details of one alarm instance. Each handler takes its message queue in Initialize
 * and its message port in Activate, and OnProcess uses both. OnProcess checks the route values,
 * builds an action message, registers success, error and timeout callbacks on the queue, then
 * posts the message to the port. The HTTP reply is written by whichever callback fires, so
 * OnProcess returns before the caller gets an answer.
 */
using System;
using System.IO;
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
using Lantedor.Mobile.Resources;

namespace Lantedor.Mobile.Net.RestApi
{
    #region /api/alarms/{guid}

    /// <summary>
    /// Accepts only a POST with a body shaped like &lt;action&gt;&lt;alarm
    /// instanceid="5"&gt;&lt;ack/&gt;&lt;/alarm&gt;&lt;/action&gt;, and turns it into one
    /// acknowledge request for the alarm named by the guid in the route.
    /// </summary>
    [Command(RestApiTemplate = "Alarms/{guid}")]
    class AlarmAction : ISecuredCommandHandler, ISubWorkflow<RestApiConfiguration>
    {
        private ILogger m_logger;
        private MessageQueue m_queue;
        private MessagePort<DoMultipleAlarmActions> m_alarmActionPort;

        public AlarmAction()
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this);
        }

        public void Dispose()
        {
            if(m_logger != null)
            {
                m_logger.Dispose();
                m_logger = null;
            }
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// An unparsable guid, a method other than POST, a missing body, or XML that fails any
        /// check below all end in 400; a request is posted only when every check passes.
        /// </summary>
        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            var user = session.User;

            var guidString = result.BoundVariables["guid"];
            Guid entityGuid;
            if (!Guid.TryParse(guidString, out entityGuid))
            {
                m_logger.TraceWarning("Error parsing guid {0}", guidString);
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }
            if (context.Request.HttpMethod.Equals("POST") && context.Request.HasEntityBody)
            {
                string xml;
                using (var sr = new StreamReader(context.Request.InputStream))
                {
                    xml = sr.ReadToEnd();
                }
                try
                {
                    XDocument xDoc;
                    // With DTDs prohibited and no resolver, a document carrying a DTD throws
                    // XmlException, which is answered with 400 below, and no external resource is
                    // fetched during parsing.
                    var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (var xmlReader = XmlReader.Create(new StringReader(xml), settings))
                        xDoc = XDocument.Load(xmlReader);
                    // Descendants searches at any depth, so the first <action> anywhere in the
                    // document is used and any later ones are ignored; the same holds for <alarm>
                    // inside it.
                    var @action = xDoc.Descendants("action").FirstOrDefault();
                    if (@action == null) 
                        throw new XmlSchemaException("document does not contain <action> element");

                    var alarm = action.Descendants("alarm").FirstOrDefault();
                    if (alarm == null) 
                        throw new XmlSchemaException("<action> element does contain <alarm> child");

                    var instanceIdAttribute = alarm.Attribute("instanceid");
                    if (instanceIdAttribute == null) 
                        throw new XmlSchemaException("<action> element does contain attribute 'instanceid'");

                    int instanceId;
                    if (!int.TryParse(instanceIdAttribute.Value, out instanceId)) 
                        throw new XmlSchemaException("Attribute 'instanceid' is not correctly formatted.");

                    // Unnamed Descendants returns elements in document order, so the first element
                    // under <alarm> picks the action kind and any further elements are ignored.
                    var el = alarm.Descendants().FirstOrDefault();
                    if (el == null) 
                        throw new XmlSchemaException("<alarm> element does not have any children");

                    AlarmActionType actionType;
                    // Upper-casing the local name makes the match case-insensitive: <ack>, <Ack>
                    // and <ACK> all mean Acknowledge, and any other name throws and yields 400.
                    switch (el.Name.LocalName.ToUpperInvariant())
                    {
                        case "ACK":  actionType = AlarmActionType.Acknowledge; break;
                        default:
                            var msg = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                                    "An unknown xml element <{0}> was encountered in a alarm action",
                                                    el.Name.LocalName);
                            throw new XmlSchemaException(msg);
                    }

                    // The action is wrapped as a batch holding a single entry, built from the
                    // session user's id, the route guid and the parsed instance id.
                    var alarmActions = new DoMultipleAlarmActions(new DoAlarmAction(user.Id, entityGuid, instanceId, actionType));

                    // The error callback ignores its argument and reads the error from the message
                    // itself through the cast before converting it to an API error.
                    alarmActions.ActivateChoice(m_queue, success => OnAlarmActionSuccess(context), 
                        error => OnAlarmActionError(((ActionMessage<ActionDone, SecurityCenterException>)alarmActions).Error, context), 
                        timeout => context.SendHttpError(HttpStatusCode.RequestTimeout));

                    m_alarmActionPort.Post(alarmActions);
                }
                catch (XmlSchemaException x)
                {
                    // Only schema and XML parse errors are mapped to 400 here; any other exception
                    // leaves this method unhandled.
                    m_logger.TraceError(x.Message);
                    context.SendHttpError(HttpStatusCode.BadRequest);
                }
                catch (XmlException x)
                {
                    m_logger.TraceError(x.Message);
                    context.SendHttpError(HttpStatusCode.BadRequest);
                }
            }
            else
                context.SendHttpError(HttpStatusCode.BadRequest);
        }

        /// <summary>
        /// The logged text is the exception's string form; the reply status and body come from
        /// RestApiException.From.
        /// </summary>
        private void OnAlarmActionError(SecurityCenterException exception, HttpListenerContext context)
        {
            m_logger.TraceError("OnAlarmActionError: " + exception);
            context.SendApiError(RestApiException.From(exception));
        }

        private void OnAlarmActionSuccess(HttpListenerContext context)
        {
            m_logger.TraceDebug("On Alarm Action Success");
            // Nothing from the action result is serialized before sending, so the reply holds only
            // what the serializer picked from the Accept types produces.
            var serializer = SerializationActivator.Get(context.Request.AcceptTypes, 256, true);
            context.SendApiAnswer(serializer);
        }

        /// <summary>
        /// Runs separately from Initialize; OnProcess needs both the port set here and the queue
        /// set there.
        /// </summary>
        public void Activate(IPortManager ports)
        {
            m_alarmActionPort = ports.Get<DoMultipleAlarmActions>();
        }

        public void Initialize(RestApiConfiguration config, IPortManager ports)
        {
            m_queue = ports.Queue;
        }
    }
    #endregion

    #region /api/alarms/{guid}/{instanceId}
    /// <summary>
    /// Returns the details of one alarm instance, picked by the numeric instanceId in the route,
    /// serialized in the request's culture.
    /// </summary>
    [Command(RestApiTemplate = "Alarms/{guid}/{instanceId}")]
    class AlarmInstanceDetail : ISecuredCommandHandler, ISubWorkflow<RestApiConfiguration>
    {
        private MessagePort<GetAlarmInstanceDetailsAction> m_getAlarmInstanceDetailsPort;
        private ILogger m_logger;
        private MessageQueue m_queue;

        public AlarmInstanceDetail()
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this);
        }

        public void Dispose()
        {
            if (m_logger != null)
            {
                m_logger.Dispose();
                m_logger = null;
            }
            GC.SuppressFinalize(this);
        }

        private static void OnGetAlarmInstanceSuccess(AlarmInstance alarmInstance, HttpListenerContext context)
        {
            var serializer = SerializationActivator.Get(context.Request.AcceptTypes, 80, true);
            SerializationHelper.Serialize(alarmInstance, serializer, context.GetCulture());
            context.SendApiAnswer(serializer);
        }

        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            Guid alarmGuid;
            // A guid that parses but equals Guid.Empty is rejected with 400 as well.
            if (!Guid.TryParse(result.BoundVariables["guid"], out alarmGuid) || Guid.Empty.Equals(alarmGuid))
            {
                m_logger.TraceError("Invalid guid ({0}) passed to AlarmInstanceDetail action", alarmGuid);
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }

            int alarmActionId;
            // NumberStyles.Integer with the invariant culture accepts surrounding spaces and a
            // leading sign, so " -3 " parses, while "1,000" or "1.5" fail with 400.
            if (!int.TryParse(result.BoundVariables["instanceId"], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out alarmActionId))
            {
                m_logger.TraceError("Invalid InstanceId ({0}) passed to AlarmInstanceDetail action",result.BoundVariables["instanceId"]);
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }

            // The request carries the session user's id and the parsed instance number.
            var action = new GetAlarmInstanceDetailsAction(session.User.Id, alarmActionId);
            // Success serializes the instance with the request culture; errors go through
            // RestApiException.From; a timeout answers 408.
            action.ActivateChoice(m_queue, alarmInstanceDetail => OnGetAlarmInstanceSuccess(alarmInstanceDetail, context), 
                exception => context.SendApiError(RestApiException.From(exception)), 
                timeout => context.SendHttpError(HttpStatusCode.RequestTimeout));

            m_getAlarmInstanceDetailsPort.Post(action);
        }

        public void Activate(IPortManager ports)
        {
            m_getAlarmInstanceDetailsPort = ports.Get<GetAlarmInstanceDetailsAction>();
        }

        /// <summary>
        /// Only the queue is taken here; the configuration argument is not used.
        /// </summary>
        public void Initialize(RestApiConfiguration config, IPortManager ports)
        {
            m_queue = ports.Queue;
        }
    }

    #endregion

}
