using System;
using System.Text;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands
{
    /// <summary>
    /// Performs iris open or close.
    /// </summary>
    public class PtzIrisCommand : PtzCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PtzIrisCommand"/> class.
        /// </summary>
        /// <param name="connectionInfo">A connection object containing all information related to a specific connection.</param>
        /// <param name="cameraId">The Entity Id of the ptz camera.</param>
        /// <param name="serverId">The server id. This is required if the server is in failover mode.</param>
        /// <param name="irisSpeed">The iris speed and direction.</param>
        public PtzIrisCommand(ConnectionInfo connectionInfo, Guid cameraId, string serverId, int irisSpeed) : base(connectionInfo, cameraId, serverId, GetPayload(irisSpeed))
        {
        }

        private static byte[] GetPayload(int irisSpeed)
        {
            // Sign selects open or close; the magnitude must not exceed 100.
            if (irisSpeed > 100 || irisSpeed < -100)
            {
                throw new ArgumentException("the iris speed value must be between -100 and 100");
            }

            var payloadXml = new PtzIrisCommandPayloadXml(irisSpeed);
            var xmlPayload = SerializationHelper.ToXml(payloadXml);
            return Encoding.UTF8.GetBytes(xmlPayload.ToString(SaveOptions.DisableFormatting));
        }
    }
}
