/*
 * Holds video streamers keyed by a Guid instance id. The two Create methods take a camera Guid and
 * session info and each return a Guid. The other lookup, removal and start methods take a Guid
 * instanceId. Disposable, and it lists active streamers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Messages;

namespace Lantedor.Mobile.Interop.Video
{
    public interface IStreamerCache : IDisposable
    {
        Guid CreateWebStreamer( Guid cameraGuid, SessionInfo sessionInfo, bool h264, int version, string protocol );
        /// <summary>
        /// Argument order differs from CreateWebStreamer: here the version comes before the h264
        /// flag.
        /// </summary>
        Guid CreateMobileStreamer( Guid cameraGuid, SessionInfo sessionInfo, int streamingVersion, bool h264, string streamingProtocol );
        bool TryGetStreamer( Guid instanceId, bool localOnly, out IVideoStreamer videoStreamer );
        /// <summary>
        /// Looks up pending streamers, separate from TryGetStreamer, which takes an extra localOnly
        /// flag.
        /// </summary>
        bool TryGetPendingStreamer( Guid instanceId, out IVideoStreamer videoStreamer );
        bool TryRemoveStreamer( Guid instanceId, out IVideoStreamer videoStreamer );
        IEnumerable<IVideoStreamer> ActiveStreamers { get; }
        void InitializeAndStartStreamer( Guid instanceId, string serverId, IHttpContext context, MessageQueue queue, MessagePort<StartVideoStreamingAction> startVideoStreamingActionPort, CultureInfo userCulture, IStreamerEventListener streamingHandler, DateTime? startTime );
        /// <summary>
        /// Takes a StartWebVideoStreamingAction in place of an IHttpContext, and has no start time.
        /// </summary>
        void InitializeAndStartWebMjpegV1Streamer( Guid instanceId, string serverId, StartWebVideoStreamingAction startWebVideoStreamingAction, MessageQueue queue, MessagePort<StartVideoStreamingAction> startVideoStreamingActionPort, CultureInfo userCulture, IStreamerEventListener streamingHandler );
    }
}
