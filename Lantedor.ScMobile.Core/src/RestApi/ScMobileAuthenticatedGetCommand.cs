/*
 * Base for authenticated GET commands. It takes the server URL from
 * connectionInfo.ServerInformation and the session headers from ScMobileApiHelper, and both are
 * fixed at construction.
 */
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;
using System;

namespace Lantedor.ScMobile.Core.RestApi
{
    public abstract class ScMobileAuthenticatedGetCommand<T> : ScMobileRestApiGetCommand<T> where T : class
    {
         protected ScMobileAuthenticatedGetCommand(ConnectionInfo connectionInfo, System.TimeSpan timeout, string subUrl) : base(timeout, connectionInfo.ServerInformation.ServerUrl, subUrl, ScMobileApiHelper.AuthenticatedGetHeaders(connectionInfo))
        {
        }

        /// <summary>
        /// Leaves the timeout to the base type's own default.
        /// </summary>
        protected ScMobileAuthenticatedGetCommand(ConnectionInfo connectionInfo, string subUrl) : base(connectionInfo.ServerInformation.ServerUrl, subUrl, ScMobileApiHelper.AuthenticatedGetHeaders(connectionInfo))
        {
        }     
    }
}
