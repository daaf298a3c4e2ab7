using System;

namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// Notification sent when a streamer gets closed.
    /// It notify the <see cref="LiveVideoManager"/> that the streamer has been removed.
    /// </summary>
    public class StreamerClosedNotification
    {
        #region Constructors

        #region .ctor(IVideoSource videoSource, IVideoStreamer removedStreamer)

        /// <summary>
        /// Both arguments are required; a null throws before any property is set, so the properties
        /// are never null.
        /// </summary>
        public StreamerClosedNotification(IVideoSource videoSource, IVideoStreamer removedStreamer)
        {
            if (videoSource == null) { throw new ArgumentNullException("videoSource"); }
            if (removedStreamer == null) { throw new ArgumentNullException("removedStreamer"); }
            this.VideoSource = videoSource;
            this.RemovedStreamer = removedStreamer;
        }

        #endregion

        #endregion
        #region Properties

        public IVideoSource VideoSource { get; private set; }

        public IVideoStreamer RemovedStreamer { get; private set; }

        #endregion
    }
}
