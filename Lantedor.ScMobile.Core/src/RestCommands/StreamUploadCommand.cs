/*
 * Opens an authenticated persistent POST for stream upload, keeping only the path and query of the
 * given URL and passing ScMobileBoundary as the boundary.
 */
using System;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;

namespace Lantedor.ScMobile.Core.RestCommands
{
    public class StreamUploadCommand : ScMobileAuthenticatedPersistentPostCommand
    {
        internal static string ScMobileBoundary = "--jYTmUnGxUKjudOos";
        public StreamUploadCommand(ConnectionInfo connectionInfo, string streamUploadUrl) : base(connectionInfo, new Uri(streamUploadUrl).PathAndQuery, ScMobileBoundary)
        {
        }
    }
}
