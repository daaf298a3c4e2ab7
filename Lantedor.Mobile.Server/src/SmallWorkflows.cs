using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Common.Messages.Web;
using Lantedor.Mobile.Database.Common;
using Lantedor.Mobile.Diagnostics;
using Lantedor.Mobile.Net;
using Lantedor.Mobile.Security;

namespace Lantedor.Mobile.Server
{
    /// <summary>Keeps the last state reported for each part of the server.</summary>
    public sealed class HealthMonitorWorkflow : WorkflowBase
    {
        private readonly Dictionary<HealthDataId, HealthData> m_states = new Dictionary<HealthDataId, HealthData>();
        private readonly MessagePort<UpdateHealthMonitor> m_updatePort = new MessagePort<UpdateHealthMonitor>();
        private readonly MessagePort<GetHealthDataCommand> m_getPort = new MessagePort<GetHealthDataCommand>();

        public HealthMonitorWorkflow()
            : base("HealthMonitor")
        {
        }

        public override void Initialize(IConfigurationManager config, IPortManager ports)
        {
            ports.Add(m_updatePort);
            ports.Add(m_getPort);
        }

        public override void Activate(IPortManager ports)
        {
            MessageDispatcher.ActivateExclusiveHandlers(ports.Queue,
                MessageHandler.Set(m_updatePort, OnUpdate),
                MessageHandler.Set(m_getPort, command => command.PostResult(m_states.Values.ToArray())));
        }

        private void OnUpdate(UpdateHealthMonitor update)
        {
            // The last report for an id replaces any earlier one.
            m_states[update.Data.Id] = update.Data;
            if (update.Data.IsProblem)
            {
                Logger.TraceWarning("Health {0}: {1} {2}", update.Data.Id, update.Data.State, update.Data.Message);
            }
        }

        public override void Start()
        {
        }

        public override void Stop()
        {
            Dispose();
        }
    }

    /// <summary>
    /// Chooses where video streams go (this server's streaming port) and where the servers of the farm are; a PTZ
    /// command that names no server goes to this server's PTZ port, where its streams are.
    /// </summary>
    public sealed class LoadBalancerWorkflow : WorkflowBase
    {
        private readonly MessagePort<LoadBalanceMobileStreamAction> m_streamPort = new MessagePort<LoadBalanceMobileStreamAction>();
        private readonly MessagePort<GetServerInstanceAction> m_instancePort = new MessagePort<GetServerInstanceAction>();
        private readonly MessagePort<DoMobilePtzLegacyNotification> m_legacyPtzPort = new MessagePort<DoMobilePtzLegacyNotification>();
        private readonly MessagePort<HttpStreamingConfiguration> m_streamingConfigPort = new MessagePort<HttpStreamingConfiguration>();
        private HttpStreamingConfiguration m_streaming;
        private FarmMember[] m_farm;

        public LoadBalancerWorkflow()
            : base("LoadBalancer")
        {
        }

        public override void Initialize(IConfigurationManager config, IPortManager ports)
        {
            // The initial streaming settings. Later changes arrive on m_streamingConfigPort, whose
            // handler replaces m_streaming.
            m_streaming = config.GetAndRegister(m_streamingConfigPort);
            // A missing farm list becomes empty, so lookups fail with "No server" rather than a
            // null reference.
            m_farm = config.GetConfiguration<MobileServerConfiguration>().FarmMembers ?? new FarmMember[0];
            ports.Add(m_streamPort);
            ports.Add(m_instancePort);
            ports.Add(m_legacyPtzPort);
        }

        public override void Activate(IPortManager ports)
        {
            MessagePort<DoPtzAction> ptzPort = ports.Get<DoPtzAction>();
            MessageDispatcher.ActivateExclusiveHandlers(ports.Queue,
                MessageHandler.Set(m_streamPort, action => action.PostResult(m_streaming.Port)),
                MessageHandler.Set(m_legacyPtzPort, notification => ptzPort.Post(notification.Action)),
                MessageHandler.Set(m_instancePort, OnGetServerInstance),
                MessageHandler.Set(m_streamingConfigPort, config => m_streaming = config));
        }

        private void OnGetServerInstance(GetServerInstanceAction action)
        {
            // Server ids are compared case-insensitively.
            FarmMember member = m_farm.FirstOrDefault(m => string.Equals(m.ServerId, action.ServerId, StringComparison.OrdinalIgnoreCase));
            if (member == null)
            {
                // An unknown server fails the action; nothing is thrown.
                action.PostFailure(new ArgumentException("No server " + action.ServerId + " in the farm"));
                return;
            }
            action.PostResult(new MobileServerInstance(member.ServerId, member.IPAddress));
        }

        public override void Start()
        {
        }

        public override void Stop()
        {
            Dispose();
        }
    }

    /// <summary>
    /// Stands in for the licence server, which can't be had here: it always refuses, so there is no licence
    /// information and no licence for a mobile session.
    /// </summary>
    public sealed class LicenseWorkflow : WorkflowBase
    {
        private const int NoLicenseResource = 1704;
        private readonly MessagePort<GetLicenseInformationAction> m_port = new MessagePort<GetLicenseInformationAction>();

        public LicenseWorkflow()
            : base("License")
        {
        }

        public override void Initialize(IConfigurationManager config, IPortManager ports)
        {
            ports.Add(m_port);
        }

        public override void Activate(IPortManager ports)
        {
            // A plain handler on the time-consuming queue: it keeps no state, so it needs no
            // exclusive activation.
            MessageDispatcher.ActivateHandler(ports.TimeConsumingQueue, m_port, OnGetLicenseInformation);
        }

        private void OnGetLicenseInformation(GetLicenseInformationAction action)
        {
            // Every request is refused with this resource, so SessionStoreWorkflow's AskLicense
            // fails every session open.
            action.PostFailure(new LicenseException(new LanguageResourceInfo(NoLicenseResource)));
        }

        public override void Start()
        {
        }

        public override void Stop()
        {
            Dispose();
        }
    }

    /// <summary>Sends Apple push notifications: a JSON payload posted to the push address with the device token in the path.</summary>
    public sealed class ApplePushMessageWorkflow : WorkflowBase
    {
        private readonly MessagePort<SendApplePushMessage<ApplePushMessage>> m_port = new MessagePort<SendApplePushMessage<ApplePushMessage>>();
        private MessagePort<UpdateHealthMonitor> m_healthPort;
        private MessagePort<UpdateLastNotificationForTokenMessage> m_lastNotificationPort;
        private string m_address;

        public ApplePushMessageWorkflow()
            : base("ApplePush")
        {
        }

        public override void Initialize(IConfigurationManager config, IPortManager ports)
        {
            m_address = config.GetConfiguration<MobileServerConfiguration>().ApplePushAddress;
            ports.Add(m_port);
        }

        public override void Activate(IPortManager ports)
        {
            m_healthPort = ports.Get<UpdateHealthMonitor>();
            m_lastNotificationPort = ports.Get<UpdateLastNotificationForTokenMessage>();
            // On the time-consuming queue because OnSend blocks on an HTTP request and its
            // response.
            MessageDispatcher.ActivateExclusiveHandlers(ports.TimeConsumingQueue, MessageHandler.Set(m_port, OnSend));
        }

        private void OnSend(SendApplePushMessage<ApplePushMessage> message)
        {
            // Without an address the push is dropped, and the push health state is left as it was.
            if (string.IsNullOrEmpty(m_address))
            {
                Logger.TraceWarning("No Apple push address: push to {0} dropped", message.DeviceToken);
                return;
            }
            ApplePushMessage aps = message.ApplePushMessage.Message;
            var json = new StringBuilder();
            // Example: alert "Hi", badge 3, no sound and the custom value id=7 give
            // {"aps":{"alert":"Hi","badge":3},"id":"7"}. Custom values sit beside "aps" at the top
            // level. The invariant culture keeps the badge digits independent of the server's
            // culture.
            json.Append("{\"aps\":{\"alert\":").Append(JsonString(aps.Alert)).Append(",\"badge\":").Append(message.Badge.ToString(CultureInfo.InvariantCulture));
            if (aps.Sound != null)
            {
                json.Append(",\"sound\":").Append(JsonString(aps.Sound));
            }
            json.Append('}');
            foreach (KeyValuePair<string, string> value in message.ApplePushMessage.CustomValues)
            {
                json.Append(',').Append(JsonString(value.Key)).Append(':').Append(JsonString(value.Value));
            }
            json.Append('}');
            try
            {
                // Trailing slashes are trimmed so there is exactly one slash before the token. The
                // token is escaped as a single path segment, so "a/b" becomes "a%2Fb".
                var request = (HttpWebRequest)WebRequest.Create(m_address.TrimEnd('/') + "/" + Uri.EscapeDataString(message.DeviceToken));
                request.Method = "POST";
                request.ContentType = "application/json";
                byte[] body = Encoding.UTF8.GetBytes(json.ToString());
                // The length in UTF-8 bytes, which is larger than the character count when the
                // text has non-ASCII characters.
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                // The response is disposed unread. HttpWebRequest throws WebException on a failing
                // status, which lands in the catch below.
                using (request.GetResponse())
                {
                }
                // The last-notification time is local time, not UTC.
                m_lastNotificationPort.Post(new UpdateLastNotificationForTokenMessage(message.DeviceToken, DateTime.Now));
                m_healthPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.PushNotification, HealthState.Operational)));
            }
            catch (WebException ex)
            {
                // Only WebException is caught; any other exception leaves the handler, and the
                // health state is not updated.
                Logger.TraceError("Apple push to {0} failed: {1}", message.DeviceToken, ex.Message);
                m_healthPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.PushNotification, HealthState.Error)));
            }
        }

        private static string JsonString(string value)
        {
            if (value == null)
            {
                // A null value becomes the JSON literal null, not a string.
                return "null";
            }
            var text = new StringBuilder("\"");
            foreach (char c in value)
            {
                if (c == '"' || c == '\\')
                {
                    text.Append('\\').Append(c);
                }
                else if (c < ' ')
                {
                    text.AppendFormat(CultureInfo.InvariantCulture, "\\u{0:x4}", (int)c);
                }
                else
                {
                    text.Append(c);
                }
            }
            return text.Append('"').ToString();
        }

        public override void Start()
        {
        }

        public override void Stop()
        {
            Dispose();
        }
    }
}
