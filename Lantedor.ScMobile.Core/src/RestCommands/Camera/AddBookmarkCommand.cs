/*
 * Posts a bookmark with a time and message for one camera to "Cameras/{guid}/AddBookmark",
 * optionally routed to a given server. The request also carries an instanceId query parameter, and
 * the response body is ignored.
 */
using System;
using System.Globalization;
using System.Text;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Http;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml.Camera;

namespace Lantedor.ScMobile.Core.RestCommands.Camera
{
    public class AddBookmarkCommand : ScMobileAuthenticatedPostCommand<EmptyCommandResult>
    {
        /// <summary>
        /// GetSubUrl and GetPayload run as base-constructor arguments, so an empty camera guid
        /// throws before the base object exists. The instanceId check runs only after the base
        /// constructor.
        /// </summary>
        public AddBookmarkCommand(ConnectionInfo connectionInfo, DateTime timeBookmark, string message, Guid guid, Guid instanceId, string serverId)
             : base(connectionInfo, GetSubUrl(guid), GetPayload(timeBookmark, message), serverId)
        {
            if (instanceId == Guid.Empty)
            {
                throw new ArgumentException("InstanceId should not be empty", nameof(instanceId));
            }
            QueryStringParameters.Add("instanceId", instanceId.ToString());
        }

        protected override EmptyCommandResult GetResultFromResponse(HttpResponseInformation response)
        {
            return EmptyCommandResult.SharedInstance;
        }

        private static byte[] GetPayload(DateTime timeBookmark, string message)
        {
            var payload = new AddBookmarkPayloadXml(timeBookmark) { Message = message };
            // Serialized with DataContractSerializer and sent as UTF-8 bytes.
            return Encoding.UTF8.GetBytes(payload.ToXml(SerializerType.DataContractSerializer).ToString());
        }

        private static string GetSubUrl(Guid guid)
        {
            if (guid == Guid.Empty)
            {
                throw new ArgumentException("Camera's guid should not be empty", nameof(guid));
            }

            // A guid formats in the default hyphenated form. For example,
            // 0f8fad5b-d9cb-469f-a165-70867728950e gives
            // "Cameras/0f8fad5b-d9cb-469f-a165-70867728950e/AddBookmark".
            return string.Format(CultureInfo.InvariantCulture, "Cameras/{0}/AddBookmark", guid);
        }
    }
}
