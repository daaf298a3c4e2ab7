using System;
using System.Text;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands
{
    /// <summary>
    /// Performs pan and tilt.
    /// </summary>
    public class PtzPanTiltCommand : PtzCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PtzPanTiltCommand"/> class.
        /// </summary>
        /// <param name="connectionInfo">A connection object containing all information related to a specific connection.</param>
        /// <param name="cameraId">The Entity Id of the ptz camera.</param>
        /// <param name="serverId">The server id. This is required if the server is in failover mode.</param>
        /// <param name="panSpeed">The pan speed and direction.</param>
        /// <param name="tiltSpeed">The tilt speed and direction.</param>
        public PtzPanTiltCommand(ConnectionInfo connectionInfo, Guid cameraId, string serverId, int panSpeed, int tiltSpeed) : base(connectionInfo, cameraId, serverId, GetPayload(panSpeed, tiltSpeed))
        {
        }

        private static byte[] GetPayload(int panSpeed, int tiltSpeed)
        {
            // Each axis is checked on its own; pan is checked first, so it is the one reported
            // when both are out of range.
            if (panSpeed > 100 || panSpeed < -100)
            {
                throw new ArgumentException("the pan speed value must be between -100 and 100");
            }

            if (tiltSpeed > 100 || tiltSpeed < -100)
            {
                throw new ArgumentException("the tilt speed value must be between -100 and 100");
            }

            var payloadXml = new PtzPanTiltCommandPayloadXml(panSpeed, tiltSpeed);
            var xmlPayload = SerializationHelper.ToXml(payloadXml);
            return Encoding.UTF8.GetBytes(xmlPayload.ToString(SaveOptions.DisableFormatting));
        }
    }
}
