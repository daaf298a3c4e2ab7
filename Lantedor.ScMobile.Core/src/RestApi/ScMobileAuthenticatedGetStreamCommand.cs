/*
 * Base for authenticated streaming GET commands whose constructors pass session headers built from
 * the connection to RestApiGetStreamCommand. The connection is validated inside the
 * base-constructor argument, so a null connection throws AuthenticationException before any header
 * is built.
 */
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;
using System;

namespace Lantedor.ScMobile.Core.RestApi
{
    /// <summary>
    /// Streaming GET with session headers, typed by the stream decoder.
    /// </summary>
    public abstract class ScMobileAuthenticatedGetStreamCommand<T> : RestApiGetStreamCommand<T> where T : GetStreamResult
    {
        /// <summary>
        /// Takes the whole address as url and passes string.Empty as the sub-URL.
        /// </summary>
        protected ScMobileAuthenticatedGetStreamCommand(ConnectionInfo connectionInfo, TimeSpan timeout, TimeSpan readWriteTimeout, Uri url) : base(timeout, readWriteTimeout, url, string.Empty, ScMobileApiHelper.AuthenticatedGetStreamHeaders(RequireConnected(connectionInfo)))
        {
            // connectionInfo is checked by RequireConnected before the headers are built in the base call.
            if (connectionInfo == null)
            {
                throw new AuthenticationException(string.Format("Must be connected before executing an authenticated command of type : {0}", typeof(T)));
            }
        }

        /// <summary>
        /// Splits the address into a base URL and a sub-URL, and checks the connection during the
        /// base call in the same way.
        /// </summary>
        protected ScMobileAuthenticatedGetStreamCommand(ConnectionInfo connectionInfo, TimeSpan timeout, TimeSpan readWriteTimeout, Uri baseUrl, string subUrl) : base(timeout, readWriteTimeout, baseUrl, subUrl, ScMobileApiHelper.AuthenticatedGetStreamHeaders(RequireConnected(connectionInfo)))
        {
            if (connectionInfo == null)
            {
                throw new AuthenticationException(string.Format("Must be connected before executing an authenticated command of type : {0}", typeof(T)));
            }
        }

        /// <summary>
        /// Returns its argument unchanged so it can sit inside a base-constructor argument list,
        /// which runs before any constructor body.
        /// </summary>
        private static ConnectionInfo RequireConnected(ConnectionInfo connectionInfo)
        {
            if (connectionInfo == null)
            {
                // The message names the result type T of the failing command.
                throw new AuthenticationException(string.Format("Must be connected before executing an authenticated command of type : {0}", typeof(T)));
            }
            return connectionInfo;
        }
    }

}
