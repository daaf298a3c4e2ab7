/*
 * Delivers Android alarm notifications through the GCM HTTP endpoint and, when the server refuses
 * them, keeps them in memory and resends them from a timer. Send requests arrive on a message port
 * and go to OnSendAndroidPushMessage, which either posts them at once through
 * SendPushMessageForDevice or, while a retry timer is pending, adds them to QueuedMessages.
 * SendPushMessageForDevice sets the shared retry state (RetryAfter, m_timerIsEnqueued and
 * AuthenticationId) from the server's reply, and OnTimer later drains QueuedMessages through the
 * same method. Initialize must run before Activate, because Activate binds the handlers to the
 * queue that Initialize stores.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Ccr;
using System.Net.Security;

namespace Lantedor.Mobile.Net
{
    /// <summary>
    /// Keeps one retry queue and one backoff value for all devices, so a throttling reply for any
    /// device also delays later sends to every other device.
    /// </summary>
    public class AndroidPushMessageWorkflow : WorkflowBase
    {
        private const string LoggerName = "AndroidPushMessageWorkflow";
        /// <summary>
        /// Filled by the configuration manager in Initialize and bound to OnConfigurationChanged in
        /// Activate.
        /// </summary>
        private readonly MessagePort<DeviceManagerConfiguration> m_deviceManagerConfigPort = new MessagePort<DeviceManagerConfiguration>();
        /// <summary>
        /// Registered with the port manager in Initialize and handled by OnSendAndroidPushMessage
        /// once Activate has run.
        /// </summary>
        private readonly MessagePort<SendAndroidPushMessage<AndroidAlarmNotificationMessage>> m_sendAndroidPushMessagePort = new MessagePort<SendAndroidPushMessage<AndroidAlarmNotificationMessage>>();

        // GCM Information
        internal string GCMServerAddress = "https://android.googleapis.com/gcm/send";
        /// <summary>
        /// Copied into AuthenticationId by GetGCMAuthenticationIdForServer whenever
        /// AuthenticationId is empty.
        /// </summary>
        internal string GCMApiKey = "YOUR_GCM_API_KEY";
        /// <summary>
        /// Sent as "Authorization: key=&lt;value&gt;"; it is loaded from GCMApiKey on demand,
        /// replaced by an Update-Client-Auth response header and set to null after a 401 reply.
        /// </summary>
        internal string AuthenticationId { get; private set; }

        // Timer Settings
        internal const uint ExponentialBackoffStart = 2;
        /// <summary>
        /// True while a retry timer is pending: new sends are queued instead of posted, and a
        /// failing send inside OnTimer sets it again, which stops OnTimer's loops.
        /// </summary>
        internal volatile bool m_timerIsEnqueued;
        // GCM says stay above 2 seconds.
        // GCM Push Message Queue. The in-memory storage of messages that are being Queued due to the Retry-After period last returned by GCM Server.
        // The key is the RegId for the device coming from the push message sent, the inner map's key is the collapse key, and the inner map's value is the payload.
        internal Dictionary<string, Dictionary<string, string>> QueuedMessages;

        /// <summary>
        /// Ticks scheduled by MessageDispatcher.ActivateTimer arrive here and run OnTimer.
        /// </summary>
        private readonly MessagePort<DateTime> m_timerPort = new MessagePort<DateTime>();

        /// <summary>
        /// Retry delay in seconds. It starts at 2, doubles on each 503 or 403 reply without a
        /// Retry-After header, takes the header's value when one is given, and goes back to 2 after
        /// a queued message is sent.
        /// </summary>
        internal uint RetryAfter { get; private set; }
        private MessageQueue m_queue;
        private MessagePort<UpdateHealthMonitor> m_updateHealthMonitorPort;
        private MessagePort<UpdateLastNotificationForTokenMessage> m_updateLastNotificationForTokenPort;
        private MessagePort<UpdatePushNotificationTypeForTokenMessage> m_updatePushNotificationTypeForTokenPort;

        /// <summary>
        /// Optional listener that is posted a bare object whenever a message has been handled.
        /// </summary>
        internal MessagePort<object> UnitTestNotificationPort { get; set; }

        public AndroidPushMessageWorkflow()
            : base(LoggerName)
        {
            RetryAfter = ExponentialBackoffStart;
            QueuedMessages = new Dictionary<string, Dictionary<string, string>>();
        }

        /// <summary>
        /// Rejects a null configuration with ArgumentNullException.
        /// </summary>
        internal void OnConfigurationChanged(DeviceManagerConfiguration newConfig)
        {
            if (newConfig == null)
            {
                throw new ArgumentNullException("newConfig");
            }
        }

        void OnSendAndroidPushMessage(SendAndroidPushMessage<AndroidAlarmNotificationMessage> message)
        {
            // The key is loaded lazily; because GetGCMAuthenticationIdForServer only copies
            // GCMApiKey, this abort happens only when that field is empty.
            if (string.IsNullOrEmpty(AuthenticationId))
            {
                GetGCMAuthenticationIdForServer();
                if (string.IsNullOrEmpty(AuthenticationId))
                {
                    Logger.TraceError("Unable to get Auth ID required for GCM, aborting push message for Android.");
                    m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.PushNotification, HealthState.Error)));

                    // A failed send that throws a WebException has already posted here inside
                    // SendPushMessageForDevice, so one message can signal twice.
                    if (UnitTestNotificationPort != null)
                    {
                        UnitTestNotificationPort.Post(new object());
                    }

                    return;
                }
            }

            var payload = message.AndroidPushMessage.Payload;
            var regId = message.RegistrationId;
            var cKey = message.AndroidPushMessage.CollapseKey;

            // While a retry is pending the message joins the queue keyed by registration ID and
            // collapse key, so a newer payload with the same collapse key replaces the older one.
            if (m_timerIsEnqueued)
            {
                EnqueuePushMessage(regId, cKey, payload);
                Logger.TraceDebug("An Android push message with collapse key:{0} has been added to the queue.", cKey);
            }
            else
            {
                // False comes either from a GCM error reply or from a caught WebException, and in
                // the second case any retry has already been scheduled inside the call.
                var success = SendPushMessageForDevice(regId, payload, cKey);
                if (success)
                {
                    m_updateLastNotificationForTokenPort.Post(new UpdateLastNotificationForTokenMessage(message.RegistrationId, DateTime.Now));
                    m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.PushNotification, HealthState.Operational)));
                }
                else
                {
                    Logger.TraceError("Error sending Android push message. (reg ID:{0})", regId);
                    m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.PushNotification, HealthState.Error)));
                }
            }

            if (UnitTestNotificationPort != null)
            {
                UnitTestNotificationPort.Post(new object());
            }
        }
        /// <summary>
        /// ServicePointManager's callback is process-wide, so the check applies to every HTTPS
        /// request made through it, and each call adds the handler again.
        /// </summary>
        public static void SetCertificatePolicy()
        {
            // SSL certificate validation support for the GCM servers.
            ServicePointManager.ServerCertificateValidationCallback += RemoteCertificateValidate;
        }

        /// <summary>
        /// Fetches the outgoing ports and reports a warning health state before any send, then
        /// binds the three handlers to the queue stored by Initialize.
        /// </summary>
        public override void Activate(IPortManager ports)
        {
            m_updatePushNotificationTypeForTokenPort = ports.Get<UpdatePushNotificationTypeForTokenMessage>();
            m_updateLastNotificationForTokenPort = ports.Get<UpdateLastNotificationForTokenMessage>();
            m_updateHealthMonitorPort = ports.Get<UpdateHealthMonitor>();
            m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.PushNotification, HealthState.OperationalWithWarning, new LanguageResourceInfo(1018))));

            MessageDispatcher.ActivateExclusiveHandlers(m_queue, 
                          MessageHandler.Set(m_sendAndroidPushMessagePort, OnSendAndroidPushMessage),
                          MessageHandler.Set(m_timerPort, OnTimer),
                          MessageHandler.Set(m_deviceManagerConfigPort, OnConfigurationChanged));
        }

        /// <summary>
        /// Stores the dispatcher queue that Activate and the retry timers use, and registers the
        /// configuration and send ports.
        /// </summary>
        public override void Initialize(IConfigurationManager config, IPortManager ports)
        {
            m_queue = ports.Queue;
            config.GetAndRegister(m_deviceManagerConfigPort);
            ports.Add(m_sendAndroidPushMessagePort);
        }
        public override void Start()
        {
            Logger.TraceDebug("AndroidPushMessageWorkflow:SetCertificatePolicy(): Validating SSL certificates...");
            SetCertificatePolicy();
        }
        public override void Stop()
        {
            Dispose();
        }

        /// <summary>
        /// Accepts a server certificate only when the platform found no policy errors, such as a
        /// name mismatch or an untrusted chain.
        /// </summary>
        internal static bool RemoteCertificateValidate(Object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            return error == SslPolicyErrors.None;
        }

        /// <summary>
        /// Posts one form-encoded message and returns true only when the reply body contains "id=".
        /// Auth and throttling failures are handled in the catch block by queueing the message and
        /// scheduling OnTimer, while a NotRegistered reply turns off pushes for the token instead.
        /// </summary>
        internal bool SendPushMessageForDevice(string regId, string payload, string cKey)
        {
            if (string.IsNullOrEmpty(AuthenticationId))
            {
                Logger.TraceError("Cannot send Android push using empty Auth ID.");
                return false;
            }

            HttpWebResponse myhttpWebResponse = null;
            try
            {
                var myhttpWebRequest = WebRequest.Create(GCMServerAddress);
                myhttpWebRequest.ContentType = "application/x-www-form-urlencoded";
                myhttpWebRequest.Method = "POST";
                myhttpWebRequest.Headers.Add("Authorization", "key=" + AuthenticationId);
                var senddata = new StringBuilder();
                // EscapeDataString turns a registration ID such as "a b/c" into "a%20b%2Fc", and a
                // null ID becomes an empty value.
                senddata.AppendFormat("registration_id={0}", Uri.EscapeDataString(regId ?? string.Empty));
                // The payload comes URL-encoded from its message (AndroidAlarmNotificationMessage),
                // so it is written as is.
                senddata.AppendFormat("&data.payload={0}", payload);
                senddata.AppendFormat("&collapse_key={0}", Uri.EscapeDataString(cKey ?? string.Empty));
                // The other form values are URL-encoded and the body is converted as UTF-8.
                var sendBytes = Encoding.UTF8.GetBytes(senddata.ToString());
                // The length is the UTF-8 byte count, which differs from the string length for
                // non-ASCII text.
                myhttpWebRequest.ContentLength = sendBytes.Length;
                var stream = myhttpWebRequest.GetRequestStream();
                stream.Write(sendBytes, 0, sendBytes.Length);
                stream.Close();

                myhttpWebResponse = (HttpWebResponse)myhttpWebRequest.GetResponse();
                var responseStream = myhttpWebResponse.GetResponseStream();
                var streamreader = new System.IO.StreamReader(responseStream);
                // When GCM sends this header, later sends use the new key.
                var id = myhttpWebResponse.Headers.Get("Update-Client-Auth");

                if (!string.IsNullOrEmpty(id))
                {
                    if (AuthenticationId != id)
                    {
                        Logger.TraceDebug("Got updated Auth ID from GCM servers.");
                        AuthenticationId = id;
                    }
                }

                var result = streamreader.ReadToEnd();
                var success = false;

                // Success is found by substring, so a reply with "id=..." counts and an
                // "Error=..." reply does not.
                if (result.Contains("id="))
                {
                    // Only one message was specified, so parse the message id:
                    success = true;
                    Logger.TraceDebug("Android/GCM Push succeeded. Response: {0}", result);
                    // multicast_id=4231574070163971607&success=1&failure=0&results=0:1379806312130056%9e8ede00f9fd7ecd&canonical_ids=0
                }
                else if (result.Contains("Error=NotRegistered"))
                {
                    Logger.TraceInformation("Invalid Registration ID: {0}, Disabling future push notifications for this device.", regId);
                    // The token is set to PushNotificationTypes.None, and the message is dropped
                    // rather than queued.
                    m_updatePushNotificationTypeForTokenPort.Post(new UpdatePushNotificationTypeForTokenMessage(regId, PushNotificationTypes.None));
                }
                else
                {
                    // Some other failure reported by GCM Server.
                    Logger.TraceDebug("Android/GCM Push failed: {0}", result);
                }

                streamreader.Close();
                return success;
            }
            catch (WebException ex)
            {
                Logger.TraceError("Exception occurred sending Android push message. Exception Message:{0}", ex.Message);
                // ex.Response is null for failures with no HTTP reply, such as a lost connection,
                // and those only report an error.
                myhttpWebResponse = (HttpWebResponse)ex.Response;

                if (myhttpWebResponse != null)
                {
                    if (myhttpWebResponse.StatusCode.Equals(HttpStatusCode.Unauthorized))
                    {
                        Logger.TraceDebug("Clearing Google GCM Auth ID.");
                        // Clearing the key makes OnTimer reload it from GCMApiKey before it
                        // resends.
                        AuthenticationId = null;
                        EnqueuePushMessage(regId, cKey, payload);
                        m_timerIsEnqueued = true;
                        // Retries after the current RetryAfter without changing it.
                        MessageDispatcher.ActivateTimer(m_queue, TimeSpan.FromSeconds(RetryAfter), m_timerPort);
                    }

                    if (myhttpWebResponse.StatusCode.Equals(HttpStatusCode.ServiceUnavailable)
                        || myhttpWebResponse.StatusCode.Equals(HttpStatusCode.Forbidden))
                    {
                        // GCM says stay above 2 seconds please!
                        var retryAfter = myhttpWebResponse.Headers.Get("Retry-After");
                        if (!string.IsNullOrEmpty(retryAfter)) // catches null & empty strings
                        {
                            Logger.TraceDebug("Google GCM servers are saying to retry after: " + retryAfter + " seconds.");
                            // The header is read as a whole number of seconds in invariant
                            // culture, and the retry waits exactly that long.
                            RetryAfter = Convert.ToUInt32(retryAfter, System.Globalization.CultureInfo.InvariantCulture);
                            EnqueuePushMessage(regId, cKey, payload);
                            m_timerIsEnqueued = true;
                            MessageDispatcher.ActivateTimer(m_queue, TimeSpan.FromSeconds(RetryAfter), m_timerPort);
                        }
                        else
                        {
                            // With no header the delay doubles: 2, 4, 8, … 4096, and then 8192
                            // reaches the 7200-second cap after twelve doublings.
                            RetryAfter *= 2;
                            if (RetryAfter >= 7200)
                            {
                                // Realistically, after X hours of exponential backoff, the logging would be flooded with failures to push to this device.
                                // That means the device probably uninstalled the client and won't get push messages.
                                // We will drop them, for the device, and clear them all so not to burden our server queue...
                                // Because messages are collapsed at the Exchange level, sending too many then gets no response from Google because we have been flagged for too many pushes sent too fast.
                                RetryAfter = ExponentialBackoffStart;
                                // At the cap the queue for every device is dropped and this
                                // message is not queued, and the backoff restarts at 2 with no
                                // timer set.
                                QueuedMessages.Clear();
                                m_timerIsEnqueued = false;
                            }
                            else
                            {
                                EnqueuePushMessage(regId, cKey, payload);
                                m_timerIsEnqueued = true;
                                MessageDispatcher.ActivateTimer(m_queue, TimeSpan.FromSeconds(RetryAfter), m_timerPort);
                            }
                        }
                    }

                    myhttpWebResponse.Close();
                }

                // Error is reported after every WebException, whether or not a retry was
                // scheduled.
                m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.PushNotification, HealthState.Error)));

                if (UnitTestNotificationPort != null)
                {
                    UnitTestNotificationPort.Post(new object());
                }

                return false;
            }
        }

        /// <summary>
        /// Resends queued messages from a snapshot of the outer map, stops as soon as a send
        /// schedules a new timer, and then removes the entries that were handled.
        /// </summary>
        void OnTimer(DateTime dateTime)
        {
            // A tick that arrives after the flag was cleared, for example after the cap dropped
            // the queue, does nothing.
            if (!m_timerIsEnqueued)
            {
                return;
            }
            
            // The flag is cleared before sending so that sends here go straight to GCM instead of
            // back into the queue, and so that a failing send can set it again to end the loop.
            m_timerIsEnqueued = false;
            if (QueuedMessages.Count == 0)
            {
                return;
            }

            #region confirm we have an auth ID first
            if (string.IsNullOrEmpty(AuthenticationId))
            {
                GetGCMAuthenticationIdForServer();
            }
            #endregion

            var sentMap = new Dictionary<string, List<string>>();

            // Only the outer map is copied. The Count check ends the loop if the cap cleared
            // QueuedMessages during a send.
            foreach (var regIdToCKeyToPayload in new List<KeyValuePair<string, Dictionary<string, string>>>(QueuedMessages))
            {
                if (m_timerIsEnqueued || QueuedMessages.Count == 0)
                {
                    break;
                }

                foreach (var cKeyToPayload in regIdToCKeyToPayload.Value)
                {
                    if (m_timerIsEnqueued || QueuedMessages.Count == 0)
                    {
                        break;
                    }

                    var regId = regIdToCKeyToPayload.Key;
                    var cKey = cKeyToPayload.Key;
                    var payload = cKeyToPayload.Value;
                    var success = SendPushMessageForDevice(regId, payload, cKey);

                    if (success)
                    {
                        // The backoff is reset only here; direct sends from
                        // OnSendAndroidPushMessage never reset it.
                        RetryAfter = ExponentialBackoffStart;

                        m_updateLastNotificationForTokenPort.Post(new UpdateLastNotificationForTokenMessage(regId, DateTime.Now));
                        m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.PushNotification, HealthState.Operational)));
                    }
                    else
                    {
                        Logger.TraceError("Error sending queued Android push message. (reg ID:{0})", regId);
                        m_updateHealthMonitorPort.Post(new UpdateHealthMonitor(new HealthData(HealthDataId.PushNotification, HealthState.Error)));
                    }

                    // A sent entry, or a failed one with no retry scheduled, is removed after the loop.
                    if (success || !m_timerIsEnqueued)
                    {
                        // For example, a NotRegistered reply returns false without setting the
                        // flag, so that entry is removed as well.
                        if (!sentMap.ContainsKey(regId))
                        {
                            sentMap.Add(regId, new List<string>());
                        }
                        if (!sentMap[regId].Contains(cKey))
                        {
                            sentMap[regId].Add(cKey);
                        }
                    }
                    
                    if (UnitTestNotificationPort != null)
                    {
                        UnitTestNotificationPort.Post(new object());
                    }
                }
            }

            // Sent entries are removed only after the loop because QueuedMessages cannot be
            // changed while it is being enumerated. Entries that were sent, or that failed with no
            // retry scheduled, are removed; the others stay queued.
            foreach (var regIdToCKeys in sentMap)
            {
                // Registration IDs that are already gone are skipped, which happens when the cap
                // cleared QueuedMessages during the loop.
                if (!QueuedMessages.ContainsKey(regIdToCKeys.Key))
                {
                    continue;
                }
                foreach (var cKey in regIdToCKeys.Value)
                {
                    QueuedMessages[regIdToCKeys.Key].Remove(cKey);
                }
                // The outer entry is dropped once its last collapse key is removed, so Count
                // covers only devices with pending messages.
                if (QueuedMessages[regIdToCKeys.Key].Count == 0)
                {
                    QueuedMessages.Remove(regIdToCKeys.Key);
                }
            }

            if (UnitTestNotificationPort != null)
            {
                UnitTestNotificationPort.Post(new object());
            }

            // The logged count is the number of registration IDs still queued, not the number of
            // messages.
            Logger.TraceDebug("Finished processing Android GCM message queue. Messages remaining in queue: {0}", QueuedMessages.Count);
        }

        /// <summary>
        /// Only copies the configured key and makes no request.
        /// </summary>
        private void GetGCMAuthenticationIdForServer()
        {
            AuthenticationId = GCMApiKey;
        }

        /// <summary>
        /// Keeps at most one payload per registration ID and collapse key, so two alarms with key A
        /// for device R leave only the second payload.
        /// </summary>
        private void EnqueuePushMessage(string regId, string cKey, string payload)
        {
            if (QueuedMessages.ContainsKey(regId))
            {
                if (QueuedMessages[regId].ContainsKey(cKey))
                {
                    if (!payload.Equals(QueuedMessages[regId][cKey]))
                    {
                        QueuedMessages[regId][cKey] = payload; // If it's the same payload for same regid/ckey combo, do nothing! Don't sweat it.
                    }
                }
                else
                {
                    QueuedMessages[regId].Add(cKey, payload);
                }
            }
            else
            {
                QueuedMessages.Add(regId, new Dictionary<string, string> { { cKey, payload } });
            }
        }

        /// <summary>
        /// Takes effect only while a test listener is attached and is ignored otherwise.
        /// </summary>
        internal void SetRetryAfter(uint value)
        {
            if (UnitTestNotificationPort != null)
            {
                RetryAfter = value;
            }
        }
    }
}
