using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;
using System;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Event args containing a new <see cref="VideoFrameData"/> event data.
    /// </summary>
    public class FrameReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// <see cref="VideoFrameData"/> associated with the event.
        /// </summary>
        public VideoFrameData FrameReceived { get; private set; }

        /// <summary>
        /// Initializes a new instance of type <see cref="FrameReceivedEventArgs"/>.
        /// </summary>
        /// <param name="frame"></param>
        public FrameReceivedEventArgs(VideoFrameData frame)
        {
            FrameReceived = frame;
        }
    }
}
