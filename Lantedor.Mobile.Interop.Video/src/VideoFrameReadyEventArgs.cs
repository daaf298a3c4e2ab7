namespace Lantedor.Mobile.Interop.Video
{
    using System;

    /// <summary>
    /// Defines a simple event argument to be used by the throttler video frame ready event.
    /// </summary>
    public class VideoFrameReadyEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the video frame content.
        /// </summary>
        public VideoFrameContent VideoFrameContent { get; private set; }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="videoFrameContent">The frame video content.</param>
        public VideoFrameReadyEventArgs(VideoFrameContent videoFrameContent)
        {
            // Carries one frame, of any VideoFrameContent subtype, to VideoFrameReady subscribers.
            VideoFrameContent = videoFrameContent;
        }
    }
}
