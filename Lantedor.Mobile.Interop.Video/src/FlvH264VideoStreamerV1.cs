/*
 * Turns H.264 frames into an FLV byte stream written to one HTTP response as soon as each frame
 * arrives. StreamVideoFrame writes nothing until a frame carries decoder parameters, then writes
 * the FLV header once and follows it with one FLV packet per frame. Stop writes an FLV trailer and
 * closes the context. Packet and trailer timestamps come from a counter that advances by a fixed
 * step per frame, not from the frames' own times. Any write failure disposes the streamer under
 * m_lock.
 */
namespace Lantedor.Mobile.Interop.Video
{
    using System;
    using System.IO;
    using Diagnostics;
    using FLV;
    using Lantedor.Diagnostics.Logging;
    using Lantedor.Mobile.Common.Messages;
    using HttpStreaming;

    /// <summary>
    /// Handles the logic to stream individual videos frames over multiple http chunks.
    /// This streamer only handles the web streaming scenario.
    /// </summary>
    /// <remarks>Streams frames as soon as they arrive.</remarks>
    internal class FlvH264VideoStreamerV1 : VideoStreamerBase, IWebVideoStreamer
    {
        /// <summary>
        /// Set right after the header is written and never reset, so each instance writes the
        /// header at most once.
        /// </summary>
        private bool m_headerSent;
        /// <summary>
        /// Running packet timestamp shared by SendFrame and SendEnd: the first packet gets 33, the
        /// second 66, and the trailer reuses the last value written.
        /// </summary>
        private uint m_lastTimestamp;

        public FlvH264VideoStreamerV1(Guid instanceId, Guid cameraGuid, SessionInfo sessionInfo, bool isWebSession)
            : base(instanceId, cameraGuid, sessionInfo, VideoStreamerType.WebFlv, new AllowAllThrottler(),
                   isWebSession)
        {
        }

        /// <summary>
        /// Updated only after a frame has gone through SendFrame, so frames dropped while waiting
        /// for decoder parameters leave it unchanged.
        /// </summary>
        public DateTime LastFrameDateTime { get; private set; }

        public bool NewSegmentStartedSinceLastRequest { get; set; }

        public override int Version
        {
            get { return 1; }
        }

        public override void Stop()
        {
            lock (m_lock)
            {
                // Checked under m_lock so a second Stop, or a Stop after the streamer closed
                // itself, returns without writing another trailer.
                if (IsClosed)
                {
                    return;
                }

                m_logger.TraceDebug("Stopping the video stream.");
                if (m_context != null)
                {
                    // Exceptions from building or writing the trailer are ignored so that Close
                    // and Dispose still run.
                    try
                    {
                        SendEnd();
                    }
                    catch (Exception)
                    {
                    }
                    m_context.Close();
                }

                Dispose();
            }
        }

        protected override void SetupResponse()
        {
            if (m_context == null)
            {
                return;
            }
            // The response is open-ended, so no fixed length is declared; KeepAlive and no-cache
            // below keep the connection in use while frames stream.
            m_context.Response.ContentLength = -1;

            m_context.Response.Headers.Add("Cache-Control", "no-cache");
            m_context.Response.KeepAlive = true;
            m_context.Response.ContentType = "application/octet-stream";
            m_context.Response.StatusCode = 200;
        }

        protected override void StreamVideoFrame(VideoFrameContent videoFrame)
        {
            var flvFrameContent = videoFrame as FlvEncodedVideoFrameContent;

            if (!m_headerSent)
            {
                // if we don't have a decoder param, we can't send a valid packet. postpone until we get it
                if (flvFrameContent.DecoderParams == null)
                {
                    // The frame is discarded, not buffered, so the first frame streamed is the one
                    // that brings the decoder parameters.
                    return;
                }

                byte[] header;
                using (var memory = new MemoryStream())
                {
                    var flv = new FlvStream(memory);
                    var flvHeader = new FlvHeader(0, 0, 30, flvFrameContent.DecoderParams);
                    flv.WriteHeader(flvHeader);

                    // The header is built fully in memory so it goes out in a single Write call.
                    header = memory.ToArray();
                }

                // m_headerSent is set even if this write fails; BeginSend then disposes the
                // streamer instead of throwing.
                BeginSend(header);
                m_headerSent = true;
            }

            SendFrame(flvFrameContent.NalUnits, flvFrameContent.IsKeyFrame);
            this.LastFrameDateTime = flvFrameContent.DateTime;
        }

        /// <summary>
        /// Writes synchronously despite its name. On an exception it disposes once under m_lock,
        /// using m_disposed to skip a second Dispose, and swallows the error, so callers such as
        /// SendFrame carry on.
        /// </summary>
        private void BeginSend(byte[] bytes)
        {
            try
            {
                m_context.Response.Write(bytes);
            }
            catch (Exception)
            {
                lock (m_lock)
                {
                    if (m_disposed)
                    {
                        return;
                    }

                    Dispose();
                }
            }
        }

        private void SendEnd()
        {
            using (var memory = new MemoryStream())
            {
                var flv = new FlvStream(memory);
                flv.WriteTrailer(m_lastTimestamp);

                BeginSend(memory.ToArray());
            }
        }

        private void SendFrame(System.Collections.ObjectModel.ReadOnlyCollection<byte[]> nalUnits, bool isKeyFrame)
        {
            m_lastTimestamp += 33;

            var flvPacket = new FlvPacket(nalUnits, isKeyFrame, m_lastTimestamp);
            byte[] bytes;
            using (var memory = new MemoryStream())
            {
                var flv = new FlvStream(memory);
                flv.WritePacket(flvPacket);
                bytes = memory.ToArray();
            }

            BeginSend(bytes);

            // Byte and frame-rate counters grow by the packet size whether or not the write above
            // succeeded.
            OutboundBytesCount += bytes.Length;
            m_frameRateCounter.UpdateCounters(bytes.Length);
        }
    }
}
