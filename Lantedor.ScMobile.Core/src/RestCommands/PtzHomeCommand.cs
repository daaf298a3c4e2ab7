using System;
using System.Text;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands
{
    /// <summary>
    /// Performs homing of the ptz to the default preset.
    /// </summary>
    public class PtzHomeCommand : PtzCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PtzHomeCommand"/> class.
        /// </summary>
        /// <param name="connectionInfo">A connection object containing all information related to a specific connection.</param>
        /// <param name="cameraId">The Entity Id of the ptz camera.</param>
        /// <param name="serverId">The server id. This is required if the server is in failover mode.</param>
        public PtzHomeCommand(ConnectionInfo connectionInfo, Guid cameraId, string serverId) : base(connectionInfo, cameraId, serverId, GetPayload())
        {
        }

        /// <summary>
        /// Homing takes no parameters, so the payload is the bare serialized element.
        /// </summary>
        private static byte[] GetPayload()
        {
            var payloadXml = new PtzHomeCommandPayloadXml();
            var xmlPayload = SerializationHelper.ToXml(payloadXml);
            return Encoding.UTF8.GetBytes(xmlPayload.ToString(SaveOptions.DisableFormatting));
        }
    }
}
