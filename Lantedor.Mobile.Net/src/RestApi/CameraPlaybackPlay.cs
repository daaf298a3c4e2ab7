/*
 * Handles a POST to a camera's Play playback route. It parses the camera guid bound from the URL,
 * wraps it with the caller's session details in a play notification, posts that to a message port
 * and answers at once. The port comes from Activate, which therefore has to run before any request
 * is processed.
 */
using System;
using System.Net;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;

namespace Lantedor.Mobile.Net.RestApi 
{
    [ Command(RestApiTemplate = "Cameras/{guid}/Playback/Play" )]
    internal class CameraPlaybackPlay : ISecuredCommandHandler, ISubWorkflow<RestApiConfiguration>
    {
        private readonly ILogger m_logger;
        /// <summary>
        /// Remains null until Activate assigns it.
        /// </summary>
        private MessagePort<PlaybackActionNotification> m_playbackActionNotification;

        public CameraPlaybackPlay()
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this);
        }

        public void OnProcess(HttpListenerContext context, UriTemplateMatch result, Session session)
        {
            string guidAsString = result.BoundVariables["guid"];
            Guid guid;
            // The guid check comes first, so a bad guid yields 400 regardless of the HTTP method.
            if (!Guid.TryParse(guidAsString, out guid))
            {
                m_logger.TraceWarning("Error parsing guid {0}, Request URL {1}", guidAsString, context.Request.Url);
                context.SendHttpError(HttpStatusCode.BadRequest);
                return;
            }

            // The comparison is ordinal, so only the exact uppercase "POST" passes.
            if (context.Request.HttpMethod.Equals("POST"))
            {
                var action = new PlaybackActionNotification(new SessionInfo(session.User.Name, session.Id, session.User.Id,
                        session.User.Permissions.SecurityLevel), guid, VideoControlType.Play);

                m_logger.TraceDebug("Sending PlaybackActionNotification {0}", action.ToString());

                // The answer is sent without waiting on the notification, so it cannot report a
                // playback failure.
                m_playbackActionNotification.Post(action);

                ICustomSerializer serializer = SerializationActivator.Get(context.Request.AcceptTypes,
                    SerializableCommandResults.Unused, true);
                context.SendApiAnswer(serializer);
            }
            else
            {
                context.SendHttpError(HttpStatusCode.BadRequest);
            }
        }

        public void Activate(IPortManager ports)
        {
            m_playbackActionNotification = ports.Get<PlaybackActionNotification>();
        }

        public void Initialize(RestApiConfiguration config, IPortManager ports)
        {
        }
    }
}
