/*
 * Sends an authenticated POST with no body that pauses playback for one instance id, forwarding
 * the given server id to the base command. The reply body is ignored and the shared empty result
 * is returned.
 */
using System;
using System.Globalization;

using Lantedor.Mobile.Core.Http;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestApi;

namespace Lantedor.ScMobile.Core.RestCommands
{
    public class CameraPlaybackPauseCommand : ScMobileAuthenticatedPostCommand<EmptyCommandResult>
    {
        #region Constructors

        /// <summary>
        /// The null argument is the request payload, so the POST goes out with no body.
        /// </summary>
        public CameraPlaybackPauseCommand(ConnectionInfo connectionInfo, Guid instanceId, string serverId)
            : base(connectionInfo, GetSubUrl(instanceId), null, serverId)
        {
        }

        #endregion

        #region Instance Methods

        protected override EmptyCommandResult GetResultFromResponse(HttpResponseInformation response)
        {
            // Success is decided by the base command; any content the server returns is discarded
            // here.
            return EmptyCommandResult.SharedInstance;
        }
        #endregion

        #region Static methods

        private static string GetSubUrl(Guid instanceId)
        {
            // Rejecting Guid.Empty here makes the constructor throw before the base command is
            // built.
            if (instanceId == Guid.Empty)
                throw new ArgumentException("InstanceId should not be empty", "instanceId");

            return string.Format(CultureInfo.InvariantCulture, "Cameras/{0}/Playback/Pause", instanceId);
        }
        #endregion
    }
}
