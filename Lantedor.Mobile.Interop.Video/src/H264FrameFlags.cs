using System;

namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// Provide information about the decoded H264 frame
    /// </summary>
    [FlagsAttribute]
    internal enum H264FrameFlags : byte
    {
        /// <summary>
        /// Frame is a key frame, a frame from which we can start a stream or a seek
        /// </summary>
        KeyFrame = 1,

        /// <summary>
        /// Frame was decoded but not copied into final buffer because of a backward seek.
        /// </summary>
        HiddenFrame = 2
    }
}
