using System;

namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// Sits between a video source and a streamer, passing frames on only when the consumer can
    /// take them.
    /// </summary>
    public interface IVideoFrameThrottler
    {
        /// <summary>
        ///   Ignored if the queue is full.
        /// </summary>
        Boolean Post( VideoFrameContent videoFrameContent );

        /// <summary>
        /// Raised when a frame is released to the consumer.
        /// </summary>
        event EventHandler<VideoFrameReadyEventArgs> VideoFrameReady;
        event EventHandler Closed;

        /// <summary>
        /// False while the consumer still holds an unconsumed frame; posted frames may then be
        /// dropped.
        /// </summary>
        Boolean IsReadyForFrame { get; }
        void Close();
        Boolean IsClosed { get; set; }

        /// <summary>
        ///   Call this when requesting a new frame ( like in the MJPEG case with the image request )
        /// </summary>
        void ReadyForMoreData();
    }
}
