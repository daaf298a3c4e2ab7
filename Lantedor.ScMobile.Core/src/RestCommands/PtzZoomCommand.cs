using System;
using System.Text;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands
{
    /// <summary>
    /// Performs zoom in/out.
    /// </summary>
    public class PtzZoomCommand : PtzCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PtzZoomCommand"/> class.
        /// </summary>
        /// <param name="connectionInfo">A connection object containing all information related to a specific connection.</param>
        /// <param name="cameraId">The Entity Id of the ptz camera.</param>
        /// <param name="serverId">The server id. This is required if the server is in failover mode.</param>
        /// <param name="zoomSpeed">The zoom speed and direction.</param>
        public PtzZoomCommand(ConnectionInfo connectionInfo, Guid cameraId, string serverId, int zoomSpeed) : base(connectionInfo, cameraId, serverId, GetPayload(zoomSpeed))
        {
        }

        private static byte[] GetPayload(int zoomSpeed)
        {
            // Sign selects zoom in or out; values beyond plus or minus 100 throw.
            if (zoomSpeed > 100 || zoomSpeed < -100)
            {
                throw new ArgumentException("the zoom speed value must be between -100 and 100");
            }

            var payloadXml = new PtzZoomCommandPayloadXml(zoomSpeed);
            var xmlPayload = SerializationHelper.ToXml(payloadXml);
            return Encoding.UTF8.GetBytes(xmlPayload.ToString(SaveOptions.DisableFormatting));
        }
    }
}
