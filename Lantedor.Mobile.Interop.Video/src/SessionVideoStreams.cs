/*
 * Holds the video streamers that belong to one session, together with a flag that tells whether
 * the session comes from a web client.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Web;
using Lantedor.Configuration;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Common.PerformanceCounters;
using Lantedor.Mobile.Interop.SecurityCenter;
using Lantedor.Net.Streaming;

namespace Lantedor.Mobile.Interop.Video
{
    internal class SessionVideoStreams
    {
        /// <summary>
        /// Being a set, it keeps a streamer only once even if the same one is added again.
        /// </summary>
        public HashSet<IVideoStreamer> VideoStreamers { get; set; }
        public bool WebClientSession { get; set; }

        public SessionVideoStreams()
        {
            VideoStreamers = new HashSet<IVideoStreamer>();
            // Sessions start as non-web-client sessions until a caller sets the flag.
            WebClientSession = false;
        }
    }
}
