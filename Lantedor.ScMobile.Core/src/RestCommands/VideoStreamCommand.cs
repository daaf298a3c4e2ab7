using System;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.ScMobile.Core.RestCommands
{
    /// <summary>
    /// The command for retrieving a video stream.
    /// </summary>
    public class VideoStreamCommand : ScMobileAuthenticatedGetStreamCommand<VideoStreamDecoder>
    {
        /// <summary>
        /// Reads and writes on the open stream may stall for up to 15 seconds, kept apart from the
        /// command timeout that governs setup.
        /// </summary>
        private static readonly TimeSpan ReadWriteTimeout = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoStreamCommand"/> class.
        /// </summary>
        /// <param name="connectionInfo"> A connection object containing all information related to a specific connection.</param>
        /// <param name="fullUri">The full URI.</param>
        public VideoStreamCommand(ConnectionInfo connectionInfo, Uri fullUri) : base(connectionInfo, ScMobileApiHelper.DefaultCommandTimeoutInSecs, ReadWriteTimeout, fullUri)
        {
        }
    }
}
