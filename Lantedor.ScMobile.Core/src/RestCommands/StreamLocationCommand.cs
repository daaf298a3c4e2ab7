using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands
{
    /// <summary>
    /// Command to retrieve the link used to get the video stream for a camera.
    /// </summary>
    public class StreamLocationCommand : ScMobileAuthenticatedGetCommand<Uri>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StreamLocationCommand"/> class.
        /// </summary>
        /// <param name="connectionInfo">The connection information.</param>
        /// <param name="cameraId">The camera id from which to get the video stream.</param>
        public StreamLocationCommand(ConnectionInfo connectionInfo, Guid cameraId) : this(connectionInfo, cameraId, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamLocationCommand"/> class.
        /// </summary>
        /// <param name="connectionInfo">The connection information.</param>
        /// <param name="cameraId">The camera id from which to get the streaming video.</param>
        /// <param name="startTime">The start time of the streaming video, or null if we want the live video.</param>
        /// <param name="timeZoneId">The e time zone id. Set only if the startTime is not null.</param>
        public StreamLocationCommand(ConnectionInfo connectionInfo, Guid cameraId, DateTime? startTime, string timeZoneId) : this(connectionInfo, cameraId, startTime, timeZoneId, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamLocationCommand"/> class.
        /// </summary>
        /// <param name="connectionInfo">The connection information.</param>
        /// <param name="cameraId">The camera id from which to get the streaming video.</param>
        /// <param name="startTime">The start time of the streaming video, or null if we want the live video.</param>
        /// <param name="timeZoneId">The e time zone id. Set only if the startTime is not null.</param>
        /// <param name="desiredResolution">The desired resolution of the streaming video.</param>
        public StreamLocationCommand(ConnectionInfo connectionInfo, Guid cameraId, DateTime? startTime, string timeZoneId, Size desiredResolution) : base(connectionInfo, GetSubUrl(cameraId))
        {
            // Stream location can return a full uri we want to use.
            DefaultRequestHeaders["Accept"] = new Collection<string>
            {
                "*/*"
            };

            // Version 2 of the stream endpoint is always requested.
            QueryStringParameters.Add("version", "2");

            // With no start time the request is for live video; a time zone id is sent only
            // together with a start time and is dropped otherwise.
            if (startTime != null)
            {
                // Sortable "s" format with no offset; the startTimeZoneId parameter, when present,
                // says how the server should read it.
                QueryStringParameters.Add("start", startTime.Value.ToString("s"));

                if (!string.IsNullOrEmpty(timeZoneId))
                {
                    QueryStringParameters.Add("startTimeZoneId", timeZoneId);
                }
            }

            // Width and height are sent only when a size is given, leaving the choice to the
            // server otherwise.
            if (desiredResolution != null)
            {
                QueryStringParameters.Add("width", desiredResolution.Width.ToString());
                QueryStringParameters.Add("height", desiredResolution.Height.ToString());
            }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="StreamLocationCommand"/> .
        /// </summary>
        /// <param name="connectionInfo">The connection information.</param>
        /// <param name="cameraId">The camera id from which to get the streaming video.</param>
        /// <param name="desiredResolution">The desired resolution of the streaming video.</param>
        public StreamLocationCommand(ConnectionInfo connectionInfo, Guid cameraId, Size desiredResolution) : this(connectionInfo, cameraId, null, null, desiredResolution)
        {
        }

        /// <summary>
        /// Does the actual execution of the command. Command is already prepared.
        /// </summary>
        /// <param name="restApiRequest">The request to the rest api.</param>
        /// <param name="cancellationToken">A token to cancel the command.</param>
        /// <returns>
        /// The <see cref="RestApiCommandResult"/>.
        /// </returns>
        protected override async System.Threading.Tasks.Task<RestApiCommandResult<Uri>> OnExecuteAsync(IRestApiRequest restApiRequest, System.Nullable<CancellationToken> cancellationToken)
        {
            // This override handles status codes itself because the stream link arrives in a
            // redirect rather than in a body.
            var response = await restApiRequest.RetrieveResponseAsync(cancellationToken);

            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                    // A 200 reply never holds the link. A root whose first attribute is "fail"
                    // carries a structured error; any other 200 body is reported as a recoverable
                    // error with the raw content.
                    var xElementResult = XElement.Parse(response.Content);
                    if (xElementResult.FirstAttribute != null && xElementResult.FirstAttribute.Value.Equals("fail"))
                    {
                        // The error details are read from the first descendant element of the
                        // failed reply.
                        var rspError = xElementResult.Descendants().First().ConvertToXmlObject<RspErrorXml>();
                        return new RestApiCommandResult<Uri>(new RestApiResponseException(rspError.ErrorCode, rspError.Message, false), ChannelId);
                    }

                    return new RestApiCommandResult<Uri>(new RestApiResponseException((int) response.StatusCode, response.Content, true), ChannelId);
                // A 302 Found carries the stream link in its Location header. Without that header,
                // FirstOrDefault yields null and the Uri constructor throws.
                case HttpStatusCode.Found:
                    return new RestApiCommandResult<Uri>(new Uri(response.ResponseHeaders["Location"].FirstOrDefault()), ChannelId);
            }

            // Every other status is wrapped as a recoverable error holding the raw status code and
            // content.
            return new RestApiCommandResult<Uri>(new RestApiResponseException((int) response.StatusCode, response.Content, true), ChannelId);
        }

        private static string GetSubUrl(Guid cameraId)
        {
            if (cameraId == Guid.Empty)
            {
                throw new ArgumentException("CameraId should not be empty", "cameraId");
            }

            // The path always names the mjpeg stream; the time and resolution choices travel only
            // in the query string.
            return string.Format(CultureInfo.InvariantCulture, "Cameras/{0}/Stream/mjpeg", cameraId);
        }
    }
}
