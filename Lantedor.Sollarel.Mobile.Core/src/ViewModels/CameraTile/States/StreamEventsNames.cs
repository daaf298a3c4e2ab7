using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States
{
    /// <summary>
    /// The EventTypeName of each stream event the tile states switch on.
    /// </summary>
    public static class StreamEventsNames
    {
        public const string CameraInfoEventName = CameraInfoStreamEvent.TypeName;
        public const string MjpegFrameEventName = MjpegFrameStreamEvent.TypeName;
        public const string PlayerStateEventName = PlayerStateStreamEvent.TypeName;
        public const string VideoBlockedEventName = VideoBlockedStreamEvent.TypeName;
    }
}
