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
            // This check runs only after the chained constructor, which already dereferenced
            // connectionInfo.
            if (connectionInfo == null)
            {
                throw new AuthenticationException("Must be connected before executing a persistent authenticated command");
            }
        }

        /// <summary>
        /// The base call reads connectionInfo before the body runs, so the body's null check comes
        /// after that use.
        /// </summary>
        protected ScMobileAuthenticatedPersistentPostCommand(ConnectionInfo connectionInfo, System.TimeSpan timeout, string subUrl, string boundary) : base(timeout, connectionInfo.ServerInformation.ServerUrl, subUrl, ScMobileApiHelper.AuthenticatedMultipartPostHeaders(connectionInfo, boundary))
        {
            if (connectionInfo == null)
            {
                throw new AuthenticationException("Must be connected before executing a persistent authenticated command");
            }
        }
    }
}
