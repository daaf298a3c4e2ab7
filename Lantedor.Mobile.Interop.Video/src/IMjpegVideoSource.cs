/*
 * Exposes the video frame content an MJPEG source currently holds.
 */
using Lantedor.Mobile.Common;

namespace Lantedor.Mobile.Interop.Video
{
    internal interface IMjpegVideoSource
    {
        VideoFrameContent CurrentVideoFrame { get; }
    }
}
