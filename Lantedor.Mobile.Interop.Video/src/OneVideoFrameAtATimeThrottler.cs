/*
 * Passes frames from Post to VideoFrameReady subscribers through a StreamingPort. That port's data
 * notifications run OnDataAvailable as an exclusive handler on the supplied MessageQueue, and
 * Close raises Closed through a teardown handler on that queue. IsClosed and IsReadyForFrame read
 * the port's state directly.
 */
namespace Lantedor.Mobile.Interop.Video
{
    using System;
    using Common.Ccr;

    /// <summary>
    /// Handles the logic to stream individual videos frames over HTTP.
    /// This streamer handles both Web and Mobile streaming scenarios.
    /// </summary>
    /// <remarks>Streams frames one by one.</remarks>
    internal class OneVideoFrameAtATimeThrottler : IVideoFrameThrottler
    {
        private readonly MessagePort<bool> m_closePort = new MessagePort<bool>();
        private readonly StreamingPort<VideoFrameContent> m_streamingPort = new StreamingPort<VideoFrameContent>();

        public bool IsClosed
        {
            get { return m_streamingPort.Closed; }
            set { m_streamingPort.Closed = value; }
        }

        /// <summary>
        /// True only while the port holds no frame.
        /// </summary>
        public bool IsReadyForFrame { get { return m_streamingPort.IsEmpty; } }

        public event EventHandler Closed;
        public event EventHandler<VideoFrameReadyEventArgs> VideoFrameReady;

        /// <summary>
        /// Initializes a new instance from the OneVideoFrameAtATimeThrottler class.
        /// </summary>
        /// <param name="queue">The queue.</param>
        public OneVideoFrameAtATimeThrottler(MessageQueue queue)
        {
            if (queue == null)
            {
                throw new ArgumentNullException("queue");
            }

            // Both handlers are registered on the caller's queue in one call, so OnDataAvailable
            // and OnClosed run through that queue and not on the thread that calls Post or Close.
            queue.ActivateTeardownExclusives(
                new TeardownHandlers(
                    m_closePort.Set(OnClosed)),
                new ExclusiveHandlers(
                    m_streamingPort.DataNotificationPort.Set(OnDataAvailable)
                ));
        }

        protected void OnDataAvailable(DataAvailable dataAvailable)
        {
            // Takes the frame with GetLatestData and raises the event on the queue's handler
            // thread; nothing happens if no one has subscribed.
            var videoFrameContent = m_streamingPort.GetLatestData();

            if (VideoFrameReady != null)
            {
                VideoFrameReady(this, new VideoFrameReadyEventArgs(videoFrameContent));
            }

        }

        private void OnClosed(bool closed)
        {
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }

        public void Close()
        {
            // The port is marked closed before the close message is posted, so IsClosed already
            // reads true before Closed is raised.
            m_streamingPort.Closed = true;
            m_closePort.Post(true);
        }

        public bool Post(VideoFrameContent videoFrameContent)
        {
            return m_streamingPort.Post(videoFrameContent);
        }


        public void ReadyForMoreData()
        {
            m_streamingPort.ReadyForMoreData();
        }
    }
}
