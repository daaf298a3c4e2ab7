/*
 * Asks the server to start recording on one camera by posting a payload with the force flag to
 * "Cameras/{guid}/StartRecording", optionally routed to a given server.
 */
using System;
using System.Text;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml.Camera;
using System.Globalization;

namespace Lantedor.ScMobile.Core.RestCommands.Camera
{
    public class CameraStartRecordingCommand : ScMobileAuthenticatedPostCommand<EmptyCommandResult>
    {
        public CameraStartRecordingCommand(ConnectionInfo connectionInfo, Guid cameraId, bool force, string serverId) 
            : base(connectionInfo, GetSubUrl(cameraId), GetPayload(force), serverId)
        {
        }

        protected override EmptyCommandResult GetResultFromResponse(HttpResponseInformation response)
        {
            // The response is not read; every call returns the same shared EmptyCommandResult.
            return EmptyCommandResult.SharedInstance;
        }

        private static byte[] GetPayload(bool force)
        {
            var payload = new CameraStartRecordingPayloadXml(force);
            return Encoding.UTF8.GetBytes(payload.ToXml(SerializerType.DataContractSerializer).ToString());
        }

        private static string GetSubUrl(Guid guid)
        {
            // Checked while the base-constructor arguments are evaluated, so an empty guid throws
            // before the payload is built.
            if (guid == Guid.Empty)
            {
                throw new ArgumentException("Camera's guid should not be empty", "guid");
            }

            return string.Format(CultureInfo.InvariantCulture, "Cameras/{0}/StartRecording", guid);
        }
    }
}
