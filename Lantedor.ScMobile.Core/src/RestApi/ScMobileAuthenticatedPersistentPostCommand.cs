using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestApi;

namespace Lantedor.ScMobile.Core.RestApi
{
    /// <summary>
    /// Multipart persistent POST with the session Authorization header added.
    /// </summary>
    public abstract class ScMobileAuthenticatedPersistentPostCommand : ScMobilePersistentPostCommand
    {
        protected ScMobileAuthenticatedPersistentPostCommand(ConnectionInfo connectionInfo, string subUrl, string boundary) : this(connectionInfo, ScMobileApiHelper.DefaultCommandTimeoutInSecs, subUrl, boundary)
        {
            // This check runs only after the chained constructor, which already checked
            // connectionInfo before reading it.
            if (connectionInfo == null)
            {
                throw new AuthenticationException("Must be connected before executing a persistent authenticated command");
            }
        }

        /// <summary>
        /// The base call runs before the body, so connectionInfo is checked in the base call before
        /// it is read.
        /// </summary>
        protected ScMobileAuthenticatedPersistentPostCommand(ConnectionInfo connectionInfo, System.TimeSpan timeout, string subUrl, string boundary) : base(timeout, RequireConnection(connectionInfo).ServerInformation.ServerUrl, subUrl, ScMobileApiHelper.AuthenticatedMultipartPostHeaders(connectionInfo, boundary))
        {
            if (connectionInfo == null)
            {
                throw new AuthenticationException("Must be connected before executing a persistent authenticated command");
            }
        }

        private static ConnectionInfo RequireConnection(ConnectionInfo connectionInfo)
        {
            if (connectionInfo == null)
            {
                throw new AuthenticationException("Must be connected before executing a persistent authenticated command");
            }
            return connectionInfo;
        }
    }
}
