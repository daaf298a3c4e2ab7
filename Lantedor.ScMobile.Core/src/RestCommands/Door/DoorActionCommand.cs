using System;
using System.Globalization;
using Lantedor.Mobile.Core.Http;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands.Door
{
    /// <summary>
    /// Base class for door POST commands whose response body is ignored.
    /// </summary>
    public abstract class DoorActionCommand : ScMobileAuthenticatedPostCommand<EmptyCommandResult>
    {
        /// <summary>
        /// Authenticated POST command without POST response
        /// </summary>
        /// <param name="connectionInfo">The server info, security info and tiles server info</param>
        /// <param name="subUrl">Sub URL</param>
        /// <param name="payload">optional payload</param>
        /// <param name="serverId">optional action server id</param>
        protected DoorActionCommand(ConnectionInfo connectionInfo, string subUrl, byte[] payload, string serverId = null)
            : base(connectionInfo, subUrl, payload, serverId)
        {
        }


        /// <summary>
        /// The response is not read, and every call returns the same shared instance.
        /// </summary>
        protected override EmptyCommandResult GetResultFromResponse(HttpResponseInformation response)
        {
            return EmptyCommandResult.SharedInstance;
        }

 

        /// <summary>
        /// Guid.Empty is rejected. Otherwise the result is "Doors/" followed by the 36-character
        /// hyphenated form of the guid.
        /// </summary>
        protected static string GetSubUrl(Guid guid)
        {
            if (guid == Guid.Empty)
            {
                throw new ArgumentException("Door's guid should not be empty", "guid");
            }

            return string.Format(CultureInfo.InvariantCulture, "Doors/{0}", guid);
        }


    }
}
