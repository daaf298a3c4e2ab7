/*
 * Pairs a playback action notification with the streamer it concerns, so both travel as one
 * object; the constructor sets both values and they cannot be changed afterwards.
 */
namespace Lantedor.Mobile.Interop.Video.HttpStreaming
{
    using Common.Messages;

    /// <summary>
    /// Defines a simple wrapper on the playback notification object.
    /// </summary>
    internal class StreamerPlaybackActionNotification
    {
        public PlaybackActionNotification PlaybackActionNotification { get; private set; }
        public IVideoStreamer Streamer { get; private set; }

        public StreamerPlaybackActionNotification(IVideoStreamer streamer, PlaybackActionNotification playbackActionNotification)
        {
            Streamer = streamer;
            PlaybackActionNotification = playbackActionNotification;
        }
    }
}
