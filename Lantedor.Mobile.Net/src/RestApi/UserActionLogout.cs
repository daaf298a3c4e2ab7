/*
 * Handles Users?action=logout for an authenticated session. OnProcess posts a
 * RemoveMobileSessionNotification, carrying the session id and endpoint caller id, to the port
 * taken in Activate. It then answers with an empty reply in a format chosen from the Accept types.
 */
using System;
using System.Net;
using Lantedor.Diagnostics;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;

namespace Lantedor.Mobile.Net.RestApi
{
    [CommandAttribute(RestApiTemplate = "Users?action=logout")]
    class UserActionLogout : ISecuredCommandHandler
    {
        private MessagePort<RemoveMobileSessionNotification> m_removeSessionNotificationPort;

        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            var logoutRequest = new RemoveMobileSessionNotification(session.Id, session.EndpointCallerId);
            // The reply is sent right after posting, without waiting for the session to be
            // removed, so a successful answer only confirms that the notification was posted.
            m_removeSessionNotificationPort.Post(logoutRequest);

            var serializer = SerializationActivator.Get(context.Request.AcceptTypes);

            context.SendApiAnswer(serializer);
        }
        /// <summary>
        /// Activates the handler.
        /// </summary>
        /// <param name="ports">The ports service to use.</param>
        public void Activate(IPortManager ports)
        {
            m_removeSessionNotificationPort = ports.Get<RemoveMobileSessionNotification>();
        }

        /// <summary>
        /// Initializes the handler.
        /// </summary>
        /// <param name="config">The configuration to use.</param>
        /// <param name="ports">The shared ports provided by workflow.</param>
        public void Initialize(RestApiConfiguration config, IPortManager ports)
        {
        }
    }
}
