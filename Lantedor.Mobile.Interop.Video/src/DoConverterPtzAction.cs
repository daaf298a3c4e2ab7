/*
 * Turns either a DoPtzAction or a DoWebPtzAction into one action message type by copying the PTZ
 * command, target-node session id, user id and web-client flag. Both request kinds are then
 * handled as one message type, which completes with ActionDone or VideoException.
 */
using System;
using System.Globalization;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Messages;
namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// Do ptz action object
    /// </summary>
    public class DoConverterPtzAction : ActionMessage<ActionDone, VideoException>
    {
        /// <summary>
        /// Placeholders are filled by ToLogString in this order: {0} the PTZ command, {1} the user
        /// id, {2} the web-client flag; the session id is not logged.
        /// </summary>
        internal const string LogStringFormat = "DoPtzAction PtzCommand={0} for user {1}. Webclient = {2}";

        public PtzCommand PtzCommand { get; internal set; }

        /// <summary>
        /// SessionId in target nodes(Not local node session id).
        /// </summary>
        public string SessionId { get; private set; }

        public Guid UserId { get; private set; }

        /// <summary>
        /// Represents if the session is the Web Client session.
        /// </summary>
        public bool WebClientSession { get; private set; }

        /// <summary>
        /// Throws ArgumentNullException on a null source; the four copied values match the
        /// DoWebPtzAction overload exactly, so code downstream cannot tell which request type
        /// produced the message.
        /// </summary>
        public DoConverterPtzAction(DoPtzAction originalMessage) : base()
        {
            if (originalMessage == null)
            {
                throw new ArgumentNullException("originalMessage", "originalMessage cannot be null.");
            }

            this.PtzCommand = originalMessage.PtzCommand;
            this.SessionId = originalMessage.SessionId;
            this.WebClientSession = originalMessage.WebClientSession;
            this.UserId = originalMessage.UserId;
        }

        public DoConverterPtzAction(DoWebPtzAction originalMessage) : base()
        {
            if (originalMessage == null)
            {
                throw new ArgumentNullException("originalMessage", "originalMessage cannot be null.");
            }

            this.PtzCommand = originalMessage.PtzCommand;
            this.SessionId = originalMessage.SessionId;
            this.WebClientSession = originalMessage.WebClientSession;
            this.UserId = originalMessage.UserId;
        }

        /// <summary>
        /// Invariant culture keeps the log text the same whatever the current thread culture is.
        /// </summary>
        protected override string ToLogString()
        {
            return string.Format(CultureInfo.InvariantCulture, LogStringFormat, this.PtzCommand, this.UserId, this.WebClientSession);
        }
    }
}
