/*
 * Sends an authenticated POST asking the server to change the resolution of one camera stream.
 * Both the URL and the XML body are computed by static helpers inside the base constructor call,
 * so they are fixed once the command exists. The reply carries no data and is mapped to the shared
 * empty result.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Http;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands
{
    public class CameraStreamUpdateResolutionCommand : ScMobileAuthenticatedPostCommand<EmptyCommandResult>
    {
        #region Constructors

        /// <summary>
        /// serverId is optional here and, when omitted, null is passed on to the base command.
        /// </summary>
        public CameraStreamUpdateResolutionCommand(ConnectionInfo connectionInfo,  Guid instanceId, Size desiredStreamSizeResolution, string serverId = null)
            : base(connectionInfo, GetSubUrl(instanceId), GetPayload(desiredStreamSizeResolution), serverId)
        {
        }

        #endregion

        #region Instance Methods

        protected override EmptyCommandResult GetResultFromResponse(HttpResponseInformation response)
        {
            return EmptyCommandResult.SharedInstance;
        }
        #endregion

        #region Static methods

        /// <summary>
        /// The size is wrapped in its XML payload type, written without indentation or line breaks,
        /// and encoded as UTF-8 bytes for the request body.
        /// </summary>
        private static byte[] GetPayload(Size desiredStreamSizeResolution)
        {
            CameraStreamUpdateResolutionPayloadXml request = new CameraStreamUpdateResolutionPayloadXml(desiredStreamSizeResolution);
            return Encoding.UTF8.GetBytes(request.ToXml().ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>
        /// The instance id becomes a segment under CameraStreams, and Guid.Empty is refused before
        /// any request is built.
        /// </summary>
        private static string GetSubUrl(Guid instanceId)
        {
            if (instanceId == Guid.Empty)
                throw new ArgumentException("InstanceId should not be empty", "instanceId");

            return string.Format(CultureInfo.InvariantCulture, "CameraStreams/{0}/Resolution", instanceId);
        }
        #endregion

    }
}
