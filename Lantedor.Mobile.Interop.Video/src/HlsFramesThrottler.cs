using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Threading.Tasks;


namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// A frame queue specifically designed for HLS streaming.
    /// It queues existing keyframes, and when it receives a new keyframe, drops the old
    /// frames if not read by the consumer.
    /// The consumer is not the webserver thread, so a msg queue is not an option.
    /// </summary>
    internal class HlsFramesThrottler : IVideoFrameThrottler
    {
        /// <summary>
        /// Frames are delivered on a dedicated long-running task rather than the caller's thread.
        /// </summary>
        public event EventHandler Closed;
        public event EventHandler<VideoFrameReadyEventArgs> VideoFrameReady;

        public bool IsClosed { get; set; }

        /// <summary>
        /// Always true: this throttler never applies back-pressure and drops stale frames itself.
        /// </summary>
        public bool IsReadyForFrame { get { return true; } }

        private readonly Queue<EncodedVideoFrameContent> m_h264Frames = new Queue<EncodedVideoFrameContent>();
        private object m_queueLock = new object();
        private TimeSpan m_droppedVideoTimeSpan = TimeSpan.FromSeconds(0);

        public HlsFramesThrottler()
        {
            Task.Factory.StartNew(HandleFrames, TaskCreationOptions.LongRunning);
        }

        public void Close()
        {
            IsClosed = true;
            // The queue is cleared outside m_queueLock, and the Closed event is raised on the
            // thread pool so Close never runs handlers on the caller's thread.
            m_h264Frames.Clear();
            ThreadPool.QueueUserWorkItem(state =>
            {
                if (Closed != null)
                {
                    Closed(this, EventArgs.Empty);
                }
            });
        }


        /// <summary>
        /// Posts the specified video frame content for streaming.
        /// </summary>
        /// <param name="videoFrameContent"></param>
        /// <returns>returns if the frame was accepted for streaming</returns>
        public bool Post(VideoFrameContent videoFrameContent)
        {
            if (IsClosed)
            {
                return false;
            }

            EncodedVideoFrameContent h264Content = (EncodedVideoFrameContent)videoFrameContent;
            
            lock (m_queueLock)
            {
                // A new live keyframe means older queued frames can be dropped without breaking
                // decoding. Playback frames are never dropped.
                if (!h264Content.IsPlaybackFrame && h264Content.IsKeyFrame && m_h264Frames.Count > 0)
                {
                    var oldDateTime = m_h264Frames.Peek().DateTime.AddMilliseconds(m_droppedVideoTimeSpan.TotalMilliseconds);
                    Trace.WriteLine("Dropping Frames. Current count: " + m_h264Frames.Count);
                    m_h264Frames.Clear();
                    var timespan = h264Content.DateTime - oldDateTime;
                    // Total dropped time: if a keyframe at 10:00:05 clears a queue headed by a
                    // frame at 10:00:02, 3000 ms are added.
                    m_droppedVideoTimeSpan = m_droppedVideoTimeSpan.Add(TimeSpan.FromMilliseconds(timespan.TotalMilliseconds));
                }
                Trace.WriteLine("Dropped frames timespan (ms): " + m_droppedVideoTimeSpan.TotalMilliseconds);
                // Every later frame is shifted back by the total dropped time, so output
                // timestamps stay continuous with no gap.
                h264Content.DateTime = h264Content.DateTime.AddMilliseconds(-1 * m_droppedVideoTimeSpan.TotalMilliseconds);
                m_h264Frames.Enqueue(h264Content);
            }

            return true;
        }

        /// <summary>
        /// The other side is ready to handle a new frame.
        /// </summary>
        public void ReadyForMoreData()
        {
        }

        private void HandleFrames()
        {
            EncodedVideoFrameContent h264Content;

            while (!IsClosed)
            {
                // Count is read outside the lock for a cheap polling check. Only this loop
                // dequeues, so a non-empty count stays non-empty until the Dequeue.
                if (m_h264Frames.Count == 0)
                {
                    Thread.Sleep(20);
                    continue;
                }
                h264Content = null;

                lock (m_queueLock)
                {
                    h264Content = m_h264Frames.Dequeue();
                }
                try
                {
                    // Handler exceptions are only traced, so a failing subscriber cannot end the
                    // delivery loop.
                    if (VideoFrameReady != null)
                    {
                        VideoFrameReady(this, new VideoFrameReadyEventArgs(h264Content));
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Exception while sending event VideoFrameReady: " + e);
                }
            }
        }
    }
}
