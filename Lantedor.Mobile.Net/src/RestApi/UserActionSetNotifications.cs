namespace Lantedor.Mobile.Net.RestApi
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using Lantedor.Diagnostics.Logging;
    using Lantedor.Mobile.Common;
    using Lantedor.Mobile.Common.Ccr;
    using Lantedor.Mobile.Common.Configuration;
    using Lantedor.Mobile.Common.Messages;

    /// <summary>
    /// Handle requests to user api actions
    /// </summary>
    [Command(RestApiTemplate = "Users?action=setnotifications")] ////Rest Api Command
    internal class UserActionSetNotifications : ISecuredCommandHandler, ISubWorkflow<RestApiConfiguration>, IDisposable
    {
        /// <summary>
        /// The configured logger
        /// </summary>
        private ILogger m_logger;

        /// <summary>
        /// The action port for the <see cref="UpdateDevicesAction" />
        /// </summary>
        private MessagePort<UpdateDevicesAction> m_updateDevicesPort;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserActionSetNotifications" /> class.
        /// </summary>
        public UserActionSetNotifications()
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this);
        }

        #region IDisposable Members

        /// <summary>
        /// Terminates the service and releases all associated resources immediately.
        /// </summary>
        /// <remarks>
        /// Dispose is not part of the <see cref="ISecuredCommandHandler"/> interface, but it is part of the required conventions that a set of
        /// RestApi classes need to follow (see Rest Api test to verify with reflection, in VSM).
        /// </remarks>
        public void Dispose()
        {
            if (m_logger != null)
            {
                m_logger.Dispose();
                m_logger = null;
            }

            GC.SuppressFinalize(this);
        }

        #endregion

        #region ISecuredCommandHandler Members

        /// <summary>
        /// Called to process the HTTP command
        /// </summary>
        /// <param name="context">HTTP Listener Context</param>
        /// <param name="result">URI Template</param>
        /// <param name="session">User session</param>
        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            // Push settings are stored per device, so a session without device info is refused
            // before the body is read.
            if (session.DeviceInfo == null)
            {
                m_logger.TraceError("session.DeviceInfo is null");
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }

            try
            {
                if (context.Request.HasEntityBody)
                {
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        string body = reader.ReadToEnd();
                        // Parse errors from GetDataInfoFromBody, and any other exception in this
                        // block, are caught below and answered with 400.
                        Tuple<PushNotificationTypes, string> notificationInfo = GetDataInfoFromBody(body, session.DeviceInfo);

                        var pushNotificationTypes = notificationInfo.Item1;
                        var token = notificationInfo.Item2;

                        if (session.DeviceInfo.DeviceType == MobileDeviceType.Android && pushNotificationTypes == PushNotificationTypes.Allow)
                        {
                            // The version is compared by its parts: for example, 2.9 and 3.0.x are
                            // refused, while 3.1 and 4.0 are accepted.
                            var softwareVersion = session.DeviceInfo.GetSoftwareVersionAsIntegers(); //// 1.2.3.4
                            // This reads index 1, so the version must contain at least two parts
                            // or the index throws, and that ends as a 400.
                            if (softwareVersion[0] < 3 || (softwareVersion[0] == 3 && softwareVersion[1] == 0))
                            {
                                context.SendApiError(new RestApiException(RestApiCode.SecurityCenterError, new LanguageResourceInfo(1456)));
                                return;
                            }

                            // Android can only be told to allow notifications when a registration
                            // token was given.
                            if (string.IsNullOrEmpty(token))
                            {
                                context.SendApiError(new RestApiException(RestApiCode.SecurityCenterError, new LanguageResourceInfo(1442)));
                                return;
                            }
                        }

                        //// From 2.3 iOS notification yh have the last notification in the header made by ios
                        if (session.DeviceInfo.DeviceType == MobileDeviceType.Apple)
                        {
                            // For Apple devices the token already held in the session always
                            // replaces any token sent in the body.
                            token = session.DeviceInfo.Token;
                        }

                        // A copy of the session's device info is updated and posted; the session
                        // object itself is not changed here.
                        var deviceInfo = new DeviceInfo(session.DeviceInfo) { PushNotificationTypes = pushNotificationTypes, Token = token };
                        var updateDevicesAction = new UpdateDevicesAction(new List<DeviceInfo> { deviceInfo });
                        // The update is posted without waiting for a result, so the success answer
                        // below does not confirm it was stored.
                        m_updateDevicesPort.Post(updateDevicesAction);

                        var serializer = SerializationActivator.Get(context.Request.AcceptTypes, 256);
                        // This answer carries no data and only signals that the request was
                        // accepted.
                        context.SendApiAnswer(serializer);
                    }
                }
                else
                {
                    context.SendHttpError(HttpStatusCode.BadRequest);
                }
            }
            catch (Exception ex)
            {
                m_logger.TraceError(ex);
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
            m_updateDevicesPort = ports.Get<UpdateDevicesAction>();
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

        /// <summary>
        /// Gets the data info from body.
        /// </summary>
        /// <param name="body">The body.</param>
        /// <param name="deviceInfo">The device info.</param>
        /// <exception cref="System.Xml.Schema.XmlSchemaException"></exception>
        internal Tuple<PushNotificationTypes, string> GetDataInfoFromBody(string body, DeviceInfo deviceInfo)
        {
            // XElement.Parse throws XmlException on a malformed body.
            var xml = XElement.Parse(body);

            PushNotificationTypes pushNotificationTypes;
            string token = null;

            // The name comparison is case-sensitive, so only lowercase <pushnotificationtypes> is
            // accepted as the root.
            if (xml.Name == "pushnotificationtypes")
            {
                // The text is cast to the enum without a range check, so any integer value is
                // accepted.
                pushNotificationTypes = (PushNotificationTypes)int.Parse(xml.Value, CultureInfo.InvariantCulture);

                var attribute = xml.Attribute("token");
                if (attribute != null)
                {
                    token = attribute.Value;
                }

                if (deviceInfo.DeviceType == MobileDeviceType.Android)
                {
                    // For Android, the gcmtoken attribute replaces the token attribute when it is
                    // sent.
                    attribute = xml.Attribute("gcmtoken");
                    if (attribute != null)
                    {
                        token = attribute.Value;
                    }
                }
            }
            else
            {
                throw new XmlSchemaException("Tag <pushnotificationtypes> not defined.");
            }

            return new Tuple<PushNotificationTypes, string>(pushNotificationTypes, token);
        }
    }
}
