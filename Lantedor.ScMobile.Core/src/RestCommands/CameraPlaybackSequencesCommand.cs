using System;
using System.Globalization;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Http;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Entities.Automapper;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands
{
    /// <summary>
    /// Command to retrieve a list of media for the specified interval.
    /// </summary>
    public class CameraPlaybackSequencesCommand : ScMobileAuthenticatedGetCommand<CameraPlaybackSequencesCommandResult>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CameraPlaybackSequencesCommand"/> class.
        /// </summary>
        /// <param name="connectionInfo">Information about the connection</param>
        /// <param name="cameraGuid">Unique identifier of the camera for which to retrieve the media list</param>
        /// <param name="startTimeUtc">Start time for which to retrieve media list - Time UTC ISO 8601 standard</param>
        /// <param name="endTimeUtc">End time for which to retrieve media list -  Time UTC ISO 8601 standard</param>
        /// <param name="precision">Precision of the media list output</param>
        public CameraPlaybackSequencesCommand(ConnectionInfo connectionInfo, Guid cameraGuid, DateTime startTimeUtc, DateTime endTimeUtc, TimeSpan precision)
            : base(connectionInfo, GetSubUrl(cameraGuid))
        {
            // The "s" format gives a sortable time with no offset, for example
            // 2020-03-01T14:05:09; the value's Kind is not written, so callers must pass UTC as
            // the parameter names say.
            QueryStringParameters.Add("startTime", startTimeUtc.ToString("s"));
            QueryStringParameters.Add("endTime", endTimeUtc.ToString("s"));

            // Precision below one second, including zero or negative spans, is raised to one
            // second, so the server never receives zero.
            if (precision.TotalSeconds < 1)
            {
                precision = TimeSpan.FromSeconds(1);
            }

            // Rounds to whole seconds, so 1.4 s becomes 1 and 2.5 s becomes 2 under banker's
            // rounding. A span too large for a UInt32 makes Convert throw an OverflowException.
            var precisionInSeconds = Convert.ToUInt32(Math.Round(precision.TotalSeconds));
            QueryStringParameters.Add("precision", precisionInSeconds.ToString());
        }

        /// <summary>
        /// Get the command result from the response. Default command result is EmptyCommandResult.
        /// </summary>
        /// <param name="response"> Response for the command</param>
        /// <returns>
        /// Command result
        /// </returns>
        protected override CameraPlaybackSequencesCommandResult GetResultFromResponse(HttpResponseInformation response)
        {
            // A response without a content type cannot be parsed, so it is rejected instead of
            // being guessed at.
            if(string.IsNullOrEmpty(response.ContentType))
            {
                throw new ArgumentException("Content type not set in response.");
            }

            // Only an exact "application/xml" match is accepted; a value with a charset suffix
            // falls through to NotSupportedException.
            if(response.ContentType == "application/xml")
            {
                var resultXml = XElement.Parse(response.Content).ConvertToXmlObject<CameraPlaybackSequencesCommandResultXml>();
                // The XML object is mapped to the public result type through the shared AutoMapper
                // instance, so a mapping for this pair must be registered there.
                return AutoMapperFactory.SharedMapperInstance.Map<CameraPlaybackSequencesCommandResultXml, CameraPlaybackSequencesCommandResult>(resultXml);
            }
            else
            {
                throw new NotSupportedException("Content type not currently supported.");
            }
        }

        private static string GetSubUrl(Guid cameraGuid)
        {
            if (cameraGuid == Guid.Empty)
            {
                throw new ArgumentException("cameraGuid should not be empty", "cameraGuid");
            }

            return string.Format(CultureInfo.InvariantCulture, "Cameras/{0}/Playback/Sequences", cameraGuid);
        }
    }
}
