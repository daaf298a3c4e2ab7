/*
 * Callback that receives the closing streamer; IVideoStreamer.Initialize takes it as
 * streamingHandler.
 */
namespace Lantedor.Mobile.Interop.Video
{
    public interface IStreamerEventListener
    {
        void OnStreamerClosing( IVideoStreamer streamer );
    }
}
