/*
 * Contract for one streamer that delivers a camera's frames. It is initialized with a queue, a
 * start port, a culture and a closing listener, started with an HTTP context and an optional start
 * time, given frames through Post, and stopped or disposed. OwnerVideoSource links it back to its
 * IVideoSource.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Sdk.Media;

namespace Lantedor.Mobile.Interop.Video
{
    public interface IVideoStreamer : IDisposable
    {
        void Initialize( MessageQueue queue, MessagePort<StartVideoStreamingAction> startVideoStreamingActionPort,
            CultureInfo userCulture, IStreamerEventListener streamingHandler);

        Boolean IsClosed { get; }

        void ResetVideoTimeout();

        Guid CameraGuid { get; }

        VideoStreamerType StreamerType { get; }

        String StreamName { get; }

        SessionInfo SessionInfo { get; }
        Boolean IsWebSession { get; }
        Guid InstanceId { get; }

        Boolean IsPlayingLive { get; set; }
        System.Collections.ObjectModel.Collection<PlaybackAuditReport> PlaybackAuditReports { get; }

        IVideoSource OwnerVideoSource { get; set; }

        void Stop();

        CultureInfo UserCulture { get; }

        Int64 OutboundBytesCount { get; }

        Boolean Post( VideoFrameContent videoFrameContent );

        Boolean IsStreamingH264 { get; }
        Int32 Version { get; }
        /// <summary>
        /// startTime is nullable, so a streamer can be started without one.
        /// </summary>
        void Start( IHttpContext context, DateTime? startTime );
    }

    /// <summary>
    /// MobileMjpeg is member zero, so it is the default value.
    /// </summary>
    public enum VideoStreamerType
    {
        MobileMjpeg,
        MobileH264,
        WebMjpeg,
        WebFlv,
        WebH264,
        MobileHls,
    }

    /// <summary>
    /// Internal extension for web streamers that adds the last frame time and a settable
    /// new-segment flag.
    /// </summary>
    internal interface IWebVideoStreamer : IVideoStreamer
    {
        DateTime LastFrameDateTime { get; }

        Boolean NewSegmentStartedSinceLastRequest { get; set; }
    }
}
