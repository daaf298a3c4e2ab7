/*
 * Base for authenticated POST commands that send a byte payload to the connected server with the
 * session's XML POST headers. A non-empty serverId adds a "routeto" query parameter holding that
 * id. A null or empty serverId leaves the query string untouched.
 */
using System;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestApi;

namespace Lantedor.ScMobile.Core.RestApi
{ 
    public abstract class ScMobileAuthenticatedPostCommand<T> : ScMobileRestApiPostCommand<T> where T : class
    {
        protected ScMobileAuthenticatedPostCommand(ConnectionInfo connectionInfo, TimeSpan timeout, string subUrl, byte[] payload, string serverId = null)
            : base(timeout, connectionInfo.ServerInformation.ServerUrl, subUrl, payload, ScMobileApiHelper.AuthenticatedPostHeaders(connectionInfo))
        {
            if (!string.IsNullOrEmpty(serverId))
            {
                EnableRoutingToSpecificMobileServerInstance(serverId);
            } 
        }

        /// <summary>
        /// Same as the first constructor, except that the timeout is left to the base type's
        /// default.
        /// </summary>
        protected ScMobileAuthenticatedPostCommand(ConnectionInfo connectionInfo, string subUrl, byte[] payload, string serverId=null)
            : base(connectionInfo.ServerInformation.ServerUrl, subUrl, payload, ScMobileApiHelper.AuthenticatedPostHeaders(connectionInfo))
        {
            if (!string.IsNullOrEmpty(serverId))
            {
                EnableRoutingToSpecificMobileServerInstance(serverId);
            }
        }

        private void EnableRoutingToSpecificMobileServerInstance(string serverId)
        {
            if (string.IsNullOrEmpty(serverId))
            {
                throw new ArgumentNullException(serverId);
            }
            // Added to QueryStringParameters, which the base type owns, once the base constructor
            // has run.
            QueryStringParameters.Add("routeto", serverId);
        }
    }
}
