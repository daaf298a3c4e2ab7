using System;
using System.Text;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands
{
    /// <summary>
    /// Performs 180 degree pan.
    /// </summary>
    public class PtzFlipCommand : PtzCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PtzFlipCommand"/> class.
        /// </summary>
        /// <param name="connectionInfo">A connection object containing all information related to a specific connection.</param>
        /// <param name="cameraId">The Entity Id of the ptz camera.</param>
        /// <param name="serverId">The server id. This is required if the server is in failover mode.</param>
        public PtzFlipCommand(ConnectionInfo connectionInfo, Guid cameraId, string serverId) : base(connectionInfo, cameraId, serverId, GetPayload())
        {
        }

        /// <summary>
        /// The flip payload has no parameters; the XML type alone identifies the action.
        /// </summary>
        private static byte[] GetPayload()
        {
            var payloadXml = new PtzFlipCommandPayloadXml();
            var xmlPayload = SerializationHelper.ToXml(payloadXml);
            return Encoding.UTF8.GetBytes(xmlPayload.ToString(SaveOptions.DisableFormatting));
        }
    }
}
