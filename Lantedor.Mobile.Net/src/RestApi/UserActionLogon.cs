/*
 * Handles the Basic-authenticated "Users?action=login" REST request and turns it into a session.
 * Process checks the credentials and the optional XML body, applies the forced password check and
 * client version rules, then posts a LogOnRestApiAction to m_port and waits for a success, an
 * error or a timeout before it writes the HTTP answer. Activate resolves every outgoing port and
 * attaches OnLogOn to m_port on the shared queue. Each step in that chain posts a request and goes
 * on in a callback: the device-allowed check (only with device info), user authentication, session
 * creation, and for BlackBerry a push port lookup. Initialize registers m_port and sets the static
 * API version that every successful answer reports, and configuration changes set the forced
 * password check flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml.Linq;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Common.Security;
using Lantedor.Mobile.Common.Sessions;
using Lantedor.Mobile.Net.SDL;


namespace Lantedor.Mobile.Net.RestApi
{
    /// <summary>
    /// This command is used to logon a SDK client.
    /// </summary>
    [Command(RestApiTemplate = "Users?action=login")]
    internal class UserActionLogon : ICommandHandler, ISubWorkflow<RestApiConfiguration>, IConfigChangedHandler<GeneralOptionsConfiguration>
    {
        #region Fields

        /// <summary>
        /// Logger for this class
        /// </summary>
        private readonly ILogger m_logger = GlobalLogManager.GetClassLogger(typeof(UserActionLogon));

        /// <summary>
        /// Message port for LogOn results
        /// </summary>
        private readonly MessagePort<LogOnRestApiAction> m_port = new MessagePort<LogOnRestApiAction>();

        /// <summary>
        /// The api version
        /// </summary>
        private static string s_apiVersion;

        /// <summary>
        /// Banned device port
        /// </summary>
        private MessagePort<BannedDeviceConnectionAttemptNotification> m_bannedDeviceNotificationAttemptPort;

        /// <summary>
        /// The force password check upon logon configuration
        /// </summary>
        private bool m_forcePasswordCheckUponLogon;
        /// <summary>
        /// BlackBerry port
        /// </summary>
        private MessagePort<GetBlackberryPushListeningPortCommand> m_getBlackberryPushNotificationPort;

        /// <summary>
        /// Device configuration port
        /// </summary>
        private MessagePort<GetDeviceIsAllowedCommand> m_getDeviceIsAllowedPort;

        /// <summary>
        /// GetSecurityCenterUser port
        /// </summary>
        private MessagePort<GetAuthenticatedUserAction> m_getSecurityCenterUserPort;

        /// <summary>
        /// Invalid credential notification
        /// </summary>
        private MessagePort<InvalidCredentialNotification> m_invalidCredentialNotification;

        /// <summary>
        /// NewSession port
        /// </summary>
        private MessagePort<NewMobileSessionAction> m_newSessionPort;

        /// <summary>
        /// The message queue
        /// </summary>
        private MessageQueue m_queue;

        /// <summary>
        /// UpdateDevices action port
        /// </summary>
        private MessagePort<UpdateDevicesAction> m_updateDevicesActionPort;

        #endregion

        /// <summary>
        /// Gets or sets the unit test notification port.
        /// </summary>
        /// <value>The unit test notification port.</value> 
        internal static MessagePort<object> UnitTestNotificationPort { get; set; }

        /// <summary>
        /// Gets the listening port of the BlackBerry pusher and posts the logon result.
        /// </summary>
        /// <param name="message">The logon action.</param>
        /// <param name="port">Port on which the BlackBerry is listening.</param>
        /// <param name="session">The session.</param>
        private static void OnGetBlackberryPushListeningPort(LogOnRestApiAction message, int port, Session session)
        {
            // Builds the same session info as the non-BlackBerry path in OnNewSessionSucceeded and
            // adds the push listening port, which Serialize writes only when it is nonzero.
            LogOnRestApiResponse response = new LogOnRestApiResponse(new SessionInfo(session.User.Name, session.Id, session.User.Id, session.User.Permissions.SecurityLevel), port);
            message.PostResult(response);
        }

        /// <summary>
        /// Runs on the queue when the logon action succeeds. Picks a serializer from the request's
        /// Accept types and writes the response fields to the client with no-cache headers and a
        /// 200 status.
        /// </summary>
        private static void OnSendHttpAnswer(HttpListenerContext context, LogOnRestApiResponse response)
        {
            ICustomSerializer serializer = SerializationActivator.Get(context.Request.AcceptTypes, 256, true);
            Serialize(serializer, response);
            context.SendApiAnswer(serializer);
        }

        private static void OnSendHttpError(HttpListenerContext context, RestApiException error)
        {
            // SendApiError localizes the message from the client's first Accept-Language. It uses
            // the error code as the HTTP status only when the code is between 201 and 499, and
            // sends 200 otherwise.
            context.SendApiError(error);
        }


        /// <summary>
        /// Called when on configuration is changed
        /// </summary>
        /// <param name="newConfig">The new general configuration</param>
        public void OnConfigurationChanged(GeneralOptionsConfiguration newConfig)
        {
            // A null configuration keeps the previous value, and the field stays false until a
            // configuration arrives.
            if (newConfig != null)
            {
                // Process reads this on every later request, so the change applies to the next
                // logon without reactivation.
                m_forcePasswordCheckUponLogon = newConfig.ForcePasswordCheckUponLogon;
            }
        }

        /// <summary>
        /// This method is called when the device id verification succeeds.
        /// </summary>
        /// <param name="message">The device verification command</param>
        /// <param name="action">The message containing the request</param>
        private void OnGetDeviceIsAllowedSucceeded(GetDeviceIsAllowedCommand message, LogOnRestApiAction action)
        {
            // Authentication starts only when the device is allowed, so a refused device never has
            // its credentials checked.
            if (message.Result)
            {
                // Same request as the no-device branch of OnLogOn. The callbacks read
                // request.Result and request.Error instead of their own lambda arguments.
                GetAuthenticatedUserAction request = new GetAuthenticatedUserAction(action.Name, action.Password, action.AlarmNotificationsRequired,
               SecurityCenterApplicationType.Mobile);
                m_getSecurityCenterUserPort.Post(request);
                // No timeout branch is set here. An action that runs too long reaches the Timeout
                // branch that Process set, which answers 503.
                request.ActivateChoiceIgnoreTimeout(m_queue,
                    (SessionUser success) => OnGetSecurityCenterUserSucceeded(action, request.Result),
                    (SecurityCenterException error) => OnGetSecurityCenterUserFailed(action, request));
            }
            else
            {
                // Reports the refused device id, then fails the logon with SecurityCenterError and
                // resource 1308 as the localized message.
                BannedDeviceConnectionAttemptNotification notification = new BannedDeviceConnectionAttemptNotification(message.DeviceId);
                m_bannedDeviceNotificationAttemptPort.Post(notification);
                action.PostFailure(new RestApiException(RestApiCode.SecurityCenterError, new LanguageResourceInfo(1308)));
            }
        }

        /// <summary>
        /// This method is called when we have failed to retrieved the security center user.
        /// </summary>
        /// <param name="message">The message received by the web service</param>
        /// <param name="request">The message returned by the message broker</param>
        private void OnGetSecurityCenterUserFailed(LogOnRestApiAction message, GetAuthenticatedUserAction request)
        {
            // For TooManyAttempts, the failure is posted to the client by a 2-second timer on the
            // queue, while the invalid-credential notification below is posted at once.
            if (request.Error.Code == SecurityCenterExceptionCode.TooManyAttempts)
            {
                MessageDispatcher.ActivateActionTimer(m_queue, TimeSpan.FromSeconds(2), () => message.PostFailure(RestApiException.From(request.Error)));

                // The source is the caller id alone without device info, or "model name / caller
                // id" with it (see ExtractSource).
                string source = ExtractSource(message);

                m_invalidCredentialNotification.Post(new InvalidCredentialNotification(message.Name, SdlTarget.Mobile, source));
            }
            else
            {
                // Any other security error is converted by RestApiException.From and posted
                // immediately.
                message.PostFailure(RestApiException.From(request.Error));
            }
        }

        /// <summary>
        /// When the Security Center user is retrieved, this method creates a Mobile session.
        /// </summary>
        /// <param name="message">The logon message.</param>
        /// <param name="user">The authenticated user.</param>
        private void OnGetSecurityCenterUserSucceeded(LogOnRestApiAction message, SessionUser user)
        {
            // The same DeviceInfo object goes to the session request and later to
            // UpdateDevicesAction, so setting the user id here reaches both.
            if (message.DeviceInfo != null)
            {
                message.DeviceInfo.UserId = user.Id;
            }

            NewMobileSessionAction request = new NewMobileSessionAction(user, message.EndpointCallerId, message.DeviceInfo);
            m_newSessionPort.Post(request);
            // A MobileStoreException becomes LicenseError but keeps the store's resource info, so
            // the client still gets its localized message.
            request.ActivateChoiceIgnoreTimeout(m_queue,
                (Session success) => OnNewSessionSucceeded(message, request.Result),
                (MobileStoreException error) => message.PostFailure(new RestApiException(RestApiCode.LicenseError, error.LanguageResourceInfo)));
        }

        /// <summary>
        /// Handles Logon action messages.
        /// </summary>
        /// <param name="message">A logon action</param>
        private void OnLogOn(LogOnRestApiAction message)
        {
            // An action that has already timed out is dropped before any device check,
            // authentication or session request is posted for it.
            if (message.Timeout)
            {
                return;
            }
            // With device info, the device-allowed check runs first and authentication follows in
            // OnGetDeviceIsAllowedSucceeded. Without it, authentication starts directly.
            if (message.DeviceInfo != null)
            {
                GetDeviceIsAllowedCommand command = new GetDeviceIsAllowedCommand(message.DeviceInfo.Id);
                m_getDeviceIsAllowedPort.Post(command);
                command.ActivateChoiceIgnoreTimeout(m_queue,
                  (bool success) => OnGetDeviceIsAllowedSucceeded(command, message));
            }
            else
            {
                GetAuthenticatedUserAction request = new GetAuthenticatedUserAction(message.Name, message.Password, message.AlarmNotificationsRequired,
               SecurityCenterApplicationType.Mobile);
                m_getSecurityCenterUserPort.Post(request);
                request.ActivateChoiceIgnoreTimeout(m_queue,
                    (SessionUser success) => OnGetSecurityCenterUserSucceeded(message, request.Result),
                    (SecurityCenterException error) => OnGetSecurityCenterUserFailed(message, request));
            }
        }

        /// <summary>
        /// When new session is created, this method is called.
        /// </summary>
        /// <param name="message">The logon message.</param>
        /// <param name="session">The session returned by the strategy.</param>
        private void OnNewSessionSucceeded(LogOnRestApiAction message, Session session)
        {
            // BlackBerry clients get their result only after the push listening port reply
            // arrives. Every other client gets the session info at once, without a port.
            if (message.DeviceInfo != null && message.DeviceInfo.DeviceType == MobileDeviceType.BlackBerry)
            {
                GetBlackberryPushListeningPortCommand command = new GetBlackberryPushListeningPortCommand();
                m_getBlackberryPushNotificationPort.Post(command);
                command.ActivateChoiceIgnoreTimeout(m_queue,
                    (int port) => OnGetBlackberryPushListeningPort(message, port, session));
            }
            else
            {
                message.PostResult(new LogOnRestApiResponse(new SessionInfo(session.User.Name, session.Id, session.User.Id, session.User.Permissions.SecurityLevel)));
            }

            // The device update is posted for every client that sent device info, without waiting
            // for the result. For BlackBerry it goes out while the port lookup is still pending.
            if (message.DeviceInfo != null)
            {
                UpdateDevicesAction action = new UpdateDevicesAction(new List<DeviceInfo>() { message.DeviceInfo });
                m_updateDevicesActionPort.Post(action);
            }
        }

        #region ICommandHandler implementation

        /// <summary>
        /// Activates the command handler.
        /// </summary>
        /// <param name="ports">The ports manager.</param>
        public void Activate(IPortManager ports)
        {
            // Every port is resolved before the handler is attached, because OnLogOn and each of
            // its callbacks post to these fields and use m_queue.
            m_queue = ports.Queue;
            m_newSessionPort = ports.Get<NewMobileSessionAction>();
            m_getSecurityCenterUserPort = ports.Get<GetAuthenticatedUserAction>();
            m_updateDevicesActionPort = ports.Get<UpdateDevicesAction>();
            m_getBlackberryPushNotificationPort = ports.Get<GetBlackberryPushListeningPortCommand>();
            m_invalidCredentialNotification = ports.Get<InvalidCredentialNotification>();
            m_getDeviceIsAllowedPort = ports.Get<GetDeviceIsAllowedCommand>();
            m_bannedDeviceNotificationAttemptPort = ports.Get<BannedDeviceConnectionAttemptNotification>();
            // From here on, each LogOnRestApiAction that Process posts to m_port is handled by
            // OnLogOn on m_queue.
            MessageDispatcher.ActivateHandler(m_queue, m_port, OnLogOn);
        }
        #endregion

        #region ISubWorkflow implementation

        /// <summary>
        /// Add message port to the port manager.
        /// </summary>
        /// <param name="config">Used to initialize the sub workflow.</param>
        /// <param name="ports">The port manager</param>
        public void Initialize(RestApiConfiguration config, IPortManager ports)
        {
            s_apiVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(2);
            // Adds m_port to the port manager. Process posts its logon actions to this same
            // instance.
            ports.Add(m_port);
        }
        #endregion

        #region IHttpCommandHandler implementation
        /// <summary>
        /// This method is called when the Rest API receive a command request.
        /// </summary>
        /// <param name="context"> The HTTP context.</param>
        /// <param name="result"> The uri template match result.</param>
        public void Process(HttpListenerContext context, UriTemplateMatch result)
        {
            // Without credentials the client gets a Basic challenge and 401, and no action is
            // created.
            if (context.User == null)
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic Realm=\"Lantedor\"");
                context.SendHttpError(HttpStatusCode.Unauthorized);
                return;
            }

            // The cast assumes Basic authentication. Any other identity type throws
            // InvalidCastException here.
            HttpListenerBasicIdentity identity = (HttpListenerBasicIdentity)context.User.Identity;
            string userName = identity.Name;
            string password = identity.Password;

            if (userName != null)
            {
                // Trimming turns a name made only of spaces into an empty string, which the next
                // check rejects.
                userName = userName.Trim();
            }

            if (string.IsNullOrEmpty(userName))
            {
                // Goes through SendApiError, so the HTTP status is the code's value only if that
                // lies between 201 and 499.
                context.SendApiError(new RestApiException(RestApiCode.HttpUnauthorized, new LanguageResourceInfo(25)));
                return;
            }

            // Defaults for a request without a body: no device, no announced password check.
            DeviceInfo deviceInfo = null;
            bool passwordCheck = false;
            RestApiCode restApiCode = RestApiCode.ClientNoError;

            if (context.Request.HasEntityBody)
            {
                // The body is read once and parsed twice, for device info and for the security
                // flag. Both parsers catch every exception and return null or false instead of
                // throwing.
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                {
                    string body = reader.ReadToEnd();
                    deviceInfo = GetDeviceInfoFromBody(body, userName, out restApiCode);
                    passwordCheck = GetSecurityInfoFromBody(body);
                }
            }

            // When the server forces a password check and the client did not announce one, the
            // logon never goes on. A client without device info, or an older one, gets 1270, and a
            // newer one gets ConfirmationRequired with 1271.
            if (m_forcePasswordCheckUponLogon && !passwordCheck)
            {
                if (deviceInfo == null)
                {
                    context.SendApiError(new RestApiException(RestApiCode.SecurityCenterError, new LanguageResourceInfo(1270)));
                    return;
                }

                // A major version below 3, or exactly 3.0, counts as old. For example, 2.9 and 3.0
                // get 1270, while 3.1 or 4.0 fall through to ConfirmationRequired.
                int[] mobileServerVersion = deviceInfo.GetSoftwareVersionAsIntegers();

                if (mobileServerVersion[0] < 3 || (mobileServerVersion[0] == 3 && mobileServerVersion[1] == 0))
                {
                    context.SendApiError(new RestApiException(RestApiCode.SecurityCenterError, new LanguageResourceInfo(1270)));
                    return;
                }
                context.SendApiError(new RestApiException(RestApiCode.ConfirmationRequired, new LanguageResourceInfo(1271)));
                return;
            }

            // The equality test matches only when MissedAlarms is the only push type. An Android
            // client that adds another flag skips this version check but still gets alarm
            // notifications below through HasFlag.
            if (deviceInfo != null && deviceInfo.DeviceType == MobileDeviceType.Android
                && deviceInfo.PushNotificationTypes == PushNotificationTypes.MissedAlarms)
            {
                int[] mobileServerVersion = deviceInfo.GetSoftwareVersionAsIntegers();

                // Same old-version rule as above: 3.0 or below is refused with 1440, and 3.1 and
                // up go on.
                if (mobileServerVersion[0] < 3 || (mobileServerVersion[0] == 3 && mobileServerVersion[1] == 0))
                {
                    context.SendApiError(new RestApiException(RestApiCode.SecurityCenterError, new LanguageResourceInfo(1440)));
                    return;
                }
            }

            LogOnRestApiAction message = new LogOnRestApiAction(userName, new PasswordString(password, false), context.GetCallerId())
            {
                DeviceInfo = deviceInfo,
                AlarmNotificationsRequired = deviceInfo != null && deviceInfo.PushNotificationTypes.HasFlag(PushNotificationTypes.MissedAlarms)
            };

            // The action is posted before the choice is attached. One of the three branches
            // answers the request: the serialized response, the localized error, or 503 on
            // timeout.
            m_port.Post(message);
            message.ActivateChoice(m_queue,
                (LogOnRestApiResponse success) => OnSendHttpAnswer(context, message.Result),
                (RestApiException error) => OnSendHttpError(context, message.Error),
                (Timeout timeout) => context.SendHttpError(HttpStatusCode.ServiceUnavailable));
        }

        #endregion

        /// <summary>
        /// Looks for the device information in the XML document provided by the client device.
        /// </summary>
        /// <returns>The client device information</returns>
        internal DeviceInfo GetDeviceInfoFromBody(string body, string userName, out RestApiCode apiErrorCode)
        {
            // Any exception, such as malformed XML or a non-numeric apptype or push type, is
            // caught and reported as ClientError with a null result.
            try
            {
                string deviceId = null;
                MobileDeviceType deviceType = MobileDeviceType.Undefined;
                string deviceModel = null;
                string deviceToken = null;
                string osVersion = null;
                string softwareVersion = null;
                PushNotificationTypes pushNotificationTypes = PushNotificationTypes.None;
                string deviceName = string.Empty;
                string phoneNumber = string.Empty;
                MobileAppType appType = MobileAppType.SecurityCenter;

                // The root element must be named login. Otherwise the result is ClientError and
                // null.
                XElement element = XElement.Parse(body);
                if (element.Name != "login")
                {
                    apiErrorCode = RestApiCode.ClientError;
                    return null;
                }

                // Only the first device child is read. A login without one yields
                // ClientDeviceInfoInvalid and null, and Process then goes on without device info.
                XElement device = element.Elements("device").FirstOrDefault();
                if (device != null)
                {
                    XAttribute attrDeviceId = device.Attribute("id");
                    if (attrDeviceId != null)
                    {
                        deviceId = attrDeviceId.Value;
                    }

                    // A missing or empty id attribute rejects the whole device with
                    // ClientIdRequired, even if the other fields are valid.
                    if (string.IsNullOrEmpty(deviceId))
                    {
                        m_logger.TraceInformation("action=login for user {0}. Device Id is null/empty. Device is discarded...", userName);
                        apiErrorCode = RestApiCode.ClientIdRequired;
                        return null;
                    }

                    XAttribute attrDeviceType = device.Attribute("type");
                    if (attrDeviceType != null)
                    {
                        // Matching ignores case. For example, type="iPhone OS" becomes iOS, and an
                        // unknown or missing type leaves Undefined.
                        switch (attrDeviceType.Value.ToUpperInvariant())
                        {
                            case "BLACKBERRY":
                                {
                                    deviceType = MobileDeviceType.BlackBerry;
                                    break;
                                }
                            case "IPHONE OS":
                                {
                                    deviceType = MobileDeviceType.iOS;
                                    break;
                                }
                            case "ANDROID":
                                {
                                    deviceType = MobileDeviceType.Android;
                                    break;
                                }
                            case "WINDOWSPHONE8":
                                {
                                    deviceType = MobileDeviceType.WindowsPhone8;
                                    break;
                                }
                            case "WINDOWS8":
                                {
                                    deviceType = MobileDeviceType.Windows8;
                                    break;
                                }
                            default:
                                {
                                    deviceType = MobileDeviceType.Undefined;
                                    break;
                                }
                        }
                    }

                    XAttribute attrDeviceModel = device.Attribute("model");
                    if (attrDeviceModel != null)
                    {
                        deviceModel = attrDeviceModel.Value;
                    }
                    XElement osVersionNode = device.Element("osversion");
                    if (osVersionNode != null)
                    {
                        osVersion = osVersionNode.Value;
                    }
                    XElement softwareVersionNode = device.Element("softwareversion");
                    if (softwareVersionNode != null)
                    {
                        softwareVersion = softwareVersionNode.Value;
                        // apptype is read only on the softwareversion element. Without it the app
                        // type stays SecurityCenter.
                        XAttribute attrAppType = softwareVersionNode.Attribute("apptype");

                        if (attrAppType != null)
                        {
                            // Any integer is cast to the enum unchecked, and a non-numeric value
                            // throws into the ClientError catch.
                            appType = (MobileAppType)Convert.ToInt32(attrAppType.Value,
                                System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                    XElement tokenNode = device.Element("token");
                    if (tokenNode != null)
                    {
                        deviceToken = tokenNode.Value;
                    }

                    // For Android, gcmtoken replaces the generic token when it is sent; the apps
                    // send the token in the token element.
                    if (deviceType == MobileDeviceType.Android)
                    {
                        // This runs after the token element is read, so a gcmtoken overwrites it
                        // for Android only. Other device types ignore gcmtoken.
                        XElement gcmtokenNode = device.Element("gcmtoken");

                        if (gcmtokenNode != null)
                        {
                            deviceToken = gcmtokenNode.Value;
                        }
                    }

                    XElement pushNodeTypes = device.Element("pushnotificationtypes");
                    if (pushNodeTypes != null)
                    {
                        // Parsed as an integer flag set with the invariant culture. Process tests
                        // these flags for MissedAlarms.
                        pushNotificationTypes = (PushNotificationTypes)int.Parse(pushNodeTypes.Value, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    // Name and phone number stay empty strings, not null, when absent.
                    XAttribute attrName = device.Attribute("name");
                    if (attrName != null)
                    {
                        deviceName = attrName.Value;
                    }
                    XElement phoneNumberNode = device.Element("phonenumber");
                    if (phoneNumberNode != null)
                    {
                        phoneNumber = phoneNumberNode.Value;
                    }
                    apiErrorCode = RestApiCode.ClientNoError;
                    // LastUserName records the trimmed name that Process passed in.
                    return new DeviceInfo(deviceId, deviceType, appType, deviceModel, deviceToken, osVersion, softwareVersion)
                    {
                        PushNotificationTypes = pushNotificationTypes,
                        Name = deviceName,
                        PhoneNumber = phoneNumber,
                        LastUserName = userName
                    };
                }
                apiErrorCode = RestApiCode.ClientDeviceInfoInvalid;
                return null;
            }
#pragma warning disable 168
            catch (Exception ex)
#pragma warning restore 168
            {
                apiErrorCode = RestApiCode.ClientError;
                return null;
            }
        }

        /// <summary>
        /// Returns true only for a login root with a security child whose passwordcheck attribute
        /// equals "true" in any case. Bad XML, or a security element without that attribute, ends
        /// in the catch and returns false.
        /// </summary>
        internal bool GetSecurityInfoFromBody(string body)
        {
            try
            {
                XElement element = XElement.Parse(body);
                if (element.Name != "login")
                {
                    return false;
                }

                // Only the first security child counts.
                XElement security = element.Elements("security").FirstOrDefault();

                if (security != null)
                {
                    XAttribute passwordCheck = security.Attribute("passwordcheck");
                    return passwordCheck.Value.ToUpperInvariant() == "TRUE";
                }

                return false;
            }
#pragma warning disable 168
            catch (Exception ex)
#pragma warning restore 168
            {
                return false;
            }
        }

        /// <summary>
        /// For example, model "X1", name "Desk", caller "::1" gives "X1 Desk / ::1".
        /// </summary>
        private static string ExtractSource(LogOnRestApiAction message)
        {
            if (message.DeviceInfo == null)
            {
                // Without device info the caller id alone identifies the source.
                return message.EndpointCallerId;
            }

            DeviceInfo deviceInfo = message.DeviceInfo;
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} / {2}", deviceInfo.Model, deviceInfo.Name, message.EndpointCallerId);
        }

        /// <summary>
        /// Writes sessionId, then pushListeningPort only when it is nonzero, then the apiVersion
        /// set in Initialize.
        /// </summary>
        private static void Serialize(ICustomSerializer serializer, LogOnRestApiResponse response)
        {
            serializer.AddElement("sessionId", response.SessionInfo.Id);
            // Only the BlackBerry path sets a port, so other clients never get this element.
            if (response.BlackberryPushListeningPort != 0)
            {
                serializer.AddElement("pushListeningPort", response.BlackberryPushListeningPort);
            }
            serializer.AddElement("apiVersion", s_apiVersion);
        }
    }
}
