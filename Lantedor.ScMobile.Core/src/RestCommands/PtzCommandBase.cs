using System;
using System.Globalization;
using Lantedor.Mobile.Core.Http;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestApi;

namespace Lantedor.ScMobile.Core.RestCommands
{
    /// <summary>
    /// Base class for ptz command.
    /// </summary>
    public abstract class PtzCommandBase : ScMobileAuthenticatedPostCommand<EmptyCommandResult>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PtzCommandBase"/> class.
        /// </summary>
        /// <param name="connectionInfo">A connection object containing all information related to a specific connection.</param>
        /// <param name="cameraId">The Entity Id of the ptz camera.</param>
        /// <param name="serverId">The server id. This is required if the server is in failover mode.</param>
        /// <param name="payload">The payload to use for the Ptz command.</param>
        protected PtzCommandBase(ConnectionInfo connectionInfo, Guid cameraId, string serverId, byte[] payload) : base(connectionInfo, GetSubUrl(cameraId), payload, serverId)
        {
        }

        /// <summary>
        /// Get the command result from the response. Default command result is <see cref="EmptyCommandResult.SharedInstance"/>.
        /// </summary>
        /// <param name="response"> Response for the command.</param>
        /// <returns>
        /// The command result.
        /// </returns>
        protected override EmptyCommandResult GetResultFromResponse(HttpResponseInformation response)
        {
            // PTZ responses carry no data the client uses, so the shared instance is returned
            // without reading the response.
            return EmptyCommandResult.SharedInstance;
        }

        /// <summary>
        /// Every PTZ command posts to the camera's own URL; only the payload tells the commands
        /// apart.
        /// </summary>
        private static string GetSubUrl(Guid cameraId)
        {
            // Checked while building the base arguments, so an empty camera id throws before any
            // request is set up.
            if (cameraId == Guid.Empty)
            {
                throw new ArgumentException("cameraId should not be empty", "cameraId");
            }

            return string.Format(CultureInfo.InvariantCulture, "Cameras/{0}", cameraId);
        }
    }
}
