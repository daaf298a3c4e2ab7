namespace Lantedor.Mobile.Interop.Video
{
    using System;
    using System.Globalization;
    using System.Text;
    using Common.Messages;

    /// <summary>
    /// Handles the logic to stream mjpeg frames over HTTP.
    /// This streamer only handles the mobile streaming scenario.
    /// </summary>
    internal class MobileMjpegVideoStreamerV1 : VideoStreamerBase
    {
        /// <summary>
        /// Frames that arrive before SetupResponse cannot be written, because the multipart headers
        /// are not yet set.
        /// </summary>
        private bool m_setupResponseDone;
        /// <summary>
        /// Holds only the latest early frame; each newer early frame replaces the previous one.
        /// </summary>
        private VideoFrameContent m_initialFrame;

        public override int Version
        {
            get
            {
                return 1;
            }
        }

        public MobileMjpegVideoStreamerV1(Guid instanceId, Guid cameraGuid, SessionInfo sessionInfo, Common.Ccr.MessageQueue queue)
            : base(instanceId, cameraGuid, sessionInfo, VideoStreamerType.MobileMjpeg, new OneVideoFrameAtATimeThrottler(queue), false)
        {
        }

        protected override void SetupResponse()
        {
            m_context.Response.SendChunked = true;

            m_context.Response.KeepAlive = true;
            m_context.Response.ContentType = string.Format(CultureInfo.InvariantCulture, "multipart/x-mixed-replace;boundary={0}", BoundaryString);
            m_context.Response.StatusCode = 200;

            // The flag must be set before the initial frame is replayed, or StreamVideoFrame would
            // store it again instead of writing it.
            m_setupResponseDone = true;
            if (m_initialFrame != null)
            {
                // we have an initial frame while we were doing the response, stream it
                StreamVideoFrame(m_initialFrame);
                m_initialFrame = null;
            }
        }

        protected override void StreamVideoFrame(VideoFrameContent videoFrame)
        {
            try
            {
                // Locks on this to serialize writes with the early-frame handoff.
                lock (this)
                {
                    if (!m_setupResponseDone)
                    {
                        // HELLO!? We are sending a frame before doing the response!
                        // save the initial frame and send it later, after the response is done.
                        m_initialFrame = videoFrame;
                        return;
                    }

                    // prepare header
                    var header = string.Format(CultureInfo.InvariantCulture, "{0}\r\nContent-Type: image/jpeg\r\nContent-Length: {1}\r\n\r\n", BoundaryString, videoFrame.Data.Length);

                    // send header
                    var headerBytes = Encoding.ASCII.GetBytes(header);
                    m_context.Response.Write(headerBytes);
                    m_context.Response.Flush();
                    // send frame
                    m_context.Response.Write(videoFrame.Data);
                    m_context.Response.Flush();
                    // Only JPEG payload bytes are counted; part headers are left out.
                    OutboundBytesCount += videoFrame.Data.Length;

                    m_frameRateCounter.UpdateCounters(videoFrame.Data.Length);
                }
            }
            finally
            {
                // avoid deadlock!
                // throttler -> stop streaming -> streamer.Stop (lock) 
                // streamer lock -> add self from socket manager (lock)
                // SocketManager -> remove streamer -> stream.IsClosed Check (throttler lock)
                m_videoFrameThrottler.ReadyForMoreData();
            }

        }
    }
}
