using System;
using System.Text;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands
{
    /// <summary>
    /// Performs homing directly to a preset number.
    /// </summary>
    public class PtzPresetCommand : PtzCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PtzPresetCommand"/> class.
        /// </summary>
        /// <param name="connectionInfo">A connection object containing all information related to a specific connection.</param>
        /// <param name="cameraId">The Entity Id of the ptz camera.</param>
        /// <param name="serverId">The server id. This is required if the server is in failover mode.</param>
        /// <param name="preset">The preset number.</param>
        public PtzPresetCommand(ConnectionInfo connectionInfo, Guid cameraId, string serverId, int preset) : base(connectionInfo, cameraId, serverId, GetPayload(preset))
        {
        }

        /// <summary>
        /// Only presets 0 to 9 are accepted; any other number throws here rather than being sent to
        /// the server.
        /// </summary>
        private static byte[] GetPayload(int preset)
        {
            if (preset < 0 || preset > 9)
            {
                throw new ArgumentException("the preset value must be between 0 and 9");
            }

            var payloadXml = new PtzPresetCommandPayloadXml(preset);
            var xmlPayload = SerializationHelper.ToXml(payloadXml);
            return Encoding.UTF8.GetBytes(xmlPayload.ToString(SaveOptions.DisableFormatting));
        }
    }
}
