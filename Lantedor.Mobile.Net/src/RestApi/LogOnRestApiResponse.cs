using System;
using Lantedor.Mobile.Common.Messages;

namespace Lantedor.Mobile.Net.RestApi
{
    /// <summary>
    /// The data representation of a reponse to a login request by a REST client.
    /// </summary>
    [Serializable]
    public class LogOnRestApiResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogOnRestApiResponse"/> class.
        /// </summary>
        /// <param name="session">The session.</param>
        public LogOnRestApiResponse(SessionInfo session)
        {
            // A null session is rejected, so SessionInfo is never null after construction.
            if (null == session)
            {
                throw new ArgumentNullException("session");
            }
            
            SessionInfo = session;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogOnRestApiResponse"/> class.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="blackberryPushListeningPort">The blackberry push listening port.</param>
        public LogOnRestApiResponse(SessionInfo session, int blackberryPushListeningPort)
            : this(session)
        {
            BlackberryPushListeningPort = blackberryPushListeningPort;
        }

        /// <summary>
        /// Gets the session info.
        /// </summary>
        /// <value>The session info.</value>
        public SessionInfo SessionInfo { get; private set; }

        /// <summary>
        /// Gets the blackberry push listening port.
        /// </summary>
        /// <value>The blackberry push listening port.</value>
        public int BlackberryPushListeningPort { get; private set; }
    }
}
