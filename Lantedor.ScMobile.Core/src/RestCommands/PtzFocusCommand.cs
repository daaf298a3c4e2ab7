using System;
using System.Text;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands
{
    /// <summary>
    /// Performs focus in or out (from closer to infinity).
    /// </summary>
    public class PtzFocusCommand : PtzCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PtzFocusCommand"/> class.
        /// </summary>
        /// <param name="connectionInfo">A connection object containing all information related to a specific connection.</param>
        /// <param name="cameraId">The Entity Id of the ptz camera.</param>
        /// <param name="serverId">The server id. This is required if the server is in failover mode.</param>
        /// <param name="focusSpeed">The focus speed and direction.</param>
        public PtzFocusCommand(ConnectionInfo connectionInfo, Guid cameraId, string serverId, int focusSpeed) : base(connectionInfo, cameraId, serverId, GetPayload(focusSpeed))
        {
        }

        private static byte[] GetPayload(int focusSpeed)
        {
            // Speed sign gives direction; values outside -100 to 100 throw before any payload is
            // built.
            if (focusSpeed > 100 || focusSpeed < -100)
            {
                throw new ArgumentException("the focusSpeed speed value must be between -100 and 100");
            }

            var payloadXml = new PtzFocusCommandPayloadXml(focusSpeed);
            var xmlPayload = SerializationHelper.ToXml(payloadXml);
            return Encoding.UTF8.GetBytes(xmlPayload.ToString(SaveOptions.DisableFormatting));
        }
    }
}
