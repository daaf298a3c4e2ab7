using System;
using System.Text;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands
{
    /// <summary>
    /// Performs pan, tilt, and zoom by centering the ptz on the provided coordinates and zooming in or out.
    /// </summary>
    public class PtzCenterAndClickCommand : PtzCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PtzCenterAndClickCommand"/> class.
        /// </summary>
        /// <param name="connectionInfo"> A connection object containing all information related to a specific connection. </param>
        /// <param name="cameraId">The Entity Id of the ptz camera.</param>
        /// <param name="serverId">The server id. This is required if the server is in failover mode.</param>
        /// <param name="parentWidth">The current width of the video ptz.</param>
        /// <param name="parentHeight">The current height of the video ptz.</param>
        /// <param name="clickPositionX">The x coordinate of the click relative to the parent container.</param>
        /// <param name="clickPositionY">The y coordinate of the click relative to the parent container.</param>
        public PtzCenterAndClickCommand(ConnectionInfo connectionInfo, Guid cameraId, string serverId, int parentWidth, int parentHeight, int clickPositionX, int clickPositionY) : base(connectionInfo, cameraId, serverId, GetPayload(parentWidth, parentHeight, clickPositionX, clickPositionY))
        {
        }

        /// <summary>
        /// The four values are passed through unchecked; click coordinates are relative to a parent
        /// of the given width and height.
        /// </summary>
        private static byte[] GetPayload(int parentWidth, int parentHeight, int clickPositionX, int clickPositionY)
        {
            var payloadXml = new PtzCenterAndClickCommandPayloadXml(parentWidth, parentHeight, clickPositionX, clickPositionY);
            var xmlPayload = SerializationHelper.ToXml(payloadXml);
            return Encoding.UTF8.GetBytes(xmlPayload.ToString(SaveOptions.DisableFormatting));
        }
    }
}
