/*
 * Adds playback signals to the camera tile context: buffering progress and skipped video
 * sequences, with a flag for skips caused by a seek.
 */
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Lantedor.ScMobile.Core.ViewModels;

namespace Lantedor.ScMobile.Core
{
    public interface IPlaybackCameraTileContext : ICameraTileContext
    {
        void RaiseBufferingProgress(int progress);
        void RaiseVideoSequenceSkipped(bool fromSeek);
    }
}
