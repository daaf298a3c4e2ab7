using System;
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Http;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands
{
    /// <summary>
    /// Seek playback to a specific time
    /// </summary>
    public class CameraPlaybackSeekCommand : ScMobileAuthenticatedPostCommand<EmptyCommandResult>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CameraPlaybackSeekCommand"/> class.
        /// </summary>
        /// <param name="connectionInfo">Information about the connection</param>
        /// <param name="instanceId">Instance Id of the playback</param>
        /// <param name="serverId">Name of the archiver</param>
        /// <param name="seekTime">Time where to seek</param>
        /// <param name="seekBeforeGap">Should seek before a sequence gap</param>
        public CameraPlaybackSeekCommand(ConnectionInfo connectionInfo, Guid instanceId, string serverId, DateTime seekTime, bool seekBeforeGap) : this(connectionInfo, instanceId, serverId, seekTime, seekBeforeGap, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraPlaybackSeekCommand"/> class.
        /// </summary>
        /// <param name="connectionInfo">Information about the connection</param>
        /// <param name="instanceId">Instance Id of the playback</param>
        /// <param name="serverId">Name of the archiver</param>
        /// <param name="seekTime">Time where to seek</param>
        /// <param name="seekBeforeGap">Should seek before a sequence gap</param>
        /// <param name="timezoneId">Timezone to use for the seek time</param>
        public CameraPlaybackSeekCommand(ConnectionInfo connectionInfo, Guid instanceId, string serverId, DateTime seekTime, bool seekBeforeGap, string timezoneId) : base(connectionInfo, GetSubUrl(instanceId), GetPayload(seekTime, seekBeforeGap, timezoneId), serverId)
        {
        }

        /// <summary>
        /// Get the command result from the response. Default command result is EmptyCommandResult.
        /// </summary>
        /// <param name="response">Response for the command</param>
        /// <returns>
        /// Command result
        /// </returns>
        protected override EmptyCommandResult GetResultFromResponse(HttpResponseInformation response)
        {
            return EmptyCommandResult.SharedInstance;
        }

        /// <summary>
        /// The payload is built inside a static method because it must exist before the base
        /// constructor runs. An empty or null time zone id is always sent as an empty string, so
        /// the serialized element keeps the same shape either way.
        /// </summary>
        private static byte[] GetPayload(DateTime seekTime, bool seekBeforeGap, string timezoneId)
        {
            var payloadXml = new CameraPlaybackSeekPayloadXml(seekTime)
            {
                SeekBeforeGap = seekBeforeGap,
                TimeZoneId = !string.IsNullOrEmpty(timezoneId) ? timezoneId : string.Empty
            };

            var xmlPayload = SerializationHelper.ToXml(payloadXml);
            // Formatting is disabled so the body carries no indentation or line breaks; the bytes
            // sent are UTF-8 of the compact XML string.
            return Encoding.UTF8.GetBytes(xmlPayload.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>
        /// Runs while the base constructor arguments are evaluated, so an empty instance id fails
        /// before any request object exists.
        /// </summary>
        private static string GetSubUrl(Guid instanceId)
        {
            if (instanceId == Guid.Empty)
            {
                throw new ArgumentException("InstanceId should not be empty", "instanceId");
            }

            // Invariant culture keeps the URL independent of the device locale; the Guid is
            // written in its default hyphenated form.
            return string.Format(CultureInfo.InvariantCulture, "Cameras/{0}/Playback/Seek", instanceId);
        }
    }
}
