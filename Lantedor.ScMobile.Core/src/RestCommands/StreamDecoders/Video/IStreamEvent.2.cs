namespace Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video
{
    /// <summary>
    /// An event read from a video stream.
    /// </summary>
    public interface IStreamEvent
    {
        /// <summary>
        /// Displayable localized string of the event type.
        /// </summary>
        string EventTypeName { get; }
    }
}
