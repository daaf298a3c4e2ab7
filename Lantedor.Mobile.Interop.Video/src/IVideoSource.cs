/*
 * Contract for a camera video source. Open receives an SDK engine, a queue, a camera id and ports,
 * and Close ends the source. Streamers are attached with Add and detached with RemoveStreamer or
 * HandleStreamerDisposed. It reports size, frame rate, traffic counters, liveness, online status
 * and a VideoSourceState.
 */
using System;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Sdk;
using Lantedor.Sdk.Media;
using Lantedor.Mobile.Resources;

namespace Lantedor.Mobile.Interop.Video
{
    public interface IVideoSource
    {
        // Stream information
        Double SourceHeight { get; }
        Double SourceWidth { get; }
        Double SourceFrameRate { get; }
        String KeyForVideoSourceCache { get; }

        // Codec information
        Boolean IsNative { get; }

        DateTime LastVideoFrameTime { get; }

        /// <summary>
        /// Takes four ports, for streamer-closed notifications, two validate-and-get-culture
        /// commands, and activity trail notifications.
        /// </summary>
        void Open( IEngine sdkEngine, MessageQueue queue, Guid cameraId,
            MessagePort<StreamerClosedNotification> notificationPort,
            MessagePort<ValidateActivityAndGetCultureCommand> validateActivityAndGetCulturePort,
            MessagePort<ValidateEventAndGetCultureCommand> validateEventAndGetCulturePort,
            MessagePort<ActivityTrailNotification> activityTrailNotificationPort );

        void Close();

        Int32 StreamersCount { get; }

        // User Notification information
        Guid CameraId { get; }
        String CameraName { get; }
        String StreamName { get; }
        /// <summary>
        /// Sent and received rates, in frames per second and kilobytes per second, each a whole
        /// Int32.
        /// </summary>
        Int32 CounterSentFramesPerSecond { get; }
        Int32 CountSentKiloBytesPerSecond { get; }
        Int32 CountReceivedKiloBytesPerSecond { get; }
        Int32 CounterReceivedFramesPerSecond { get; }
        VideoSourceState State { get; }

        void Add( IVideoStreamer streamer );
        /// <summary>
        /// Returns a Boolean, unlike Add, which returns nothing.
        /// </summary>
        Boolean RemoveStreamer( IVideoStreamer videoStreamer );

        Boolean IsLive { get; }

        StreamType StreamType { get; }

        void HandleStreamerDisposed( IVideoStreamer streamer );

        TimeZoneInfo CameraTimeZone { get; }

        Boolean IsOnline { get; }

        MediaBlockingConfiguration BlockingConfiguration { get; }
    }

    /// <summary>
    /// Starting is member zero, so it is the default value.
    /// </summary>
    public enum VideoSourceState
    {
        Starting,
        ConnectedWaitingForVideo,
        Streaming,
        Closed,
        Error,
        NoVideoSequenceAvailable,
        Buffering,
        EndReached,
    }
}
