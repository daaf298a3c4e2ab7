/*
 * Serves a camera stream to an HLS client: the event stream announces a playlist URL and periodic
 * frame timestamps, while separate HTTP requests fetch the playlist and the TS segments.
 * StreamVideoFrame timestamps each frame and feeds it to an MPEG-2 TS muxer, whose packets arrive
 * in OnNewTsPacketAvailable and go to the oldest segment request queued by EnqueueTsFileRequest. A
 * ManualResetEvent guarded by m_waitForRequestLock lets that callback wait for a request, and each
 * completed segment advances m_tsFileCount, shifting the playlist window. Start and Stop toggle
 * m_running, which gates request intake and packet delivery.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Interop.Video.HLS.MPEG2;
using System.IO;
using System.IO.Compression;
using HttpContext = Lantedor.Mobile.Interop.Video.HttpStreaming.HttpContext;

namespace Lantedor.Mobile.Interop.Video
{
    internal class MobileHlsVideoInstanceStreamerV2 : EventStreamerBase, IMobileHlsVideoInstanceStreamer
    {
        /// <summary>
        /// Number of completed segments; it becomes the playlist's media sequence number.
        /// </summary>
        private UInt32 m_tsFileCount;
        private double m_targetDuration;
        /// <summary>
        /// Segment requests in arrival order; the head receives muxer output until its byte
        /// threshold is reached.
        /// </summary>
        private ConcurrentQueue<MobileHlsTsFileRequestNotification> m_pendingRequests = new ConcurrentQueue<MobileHlsTsFileRequestNotification>();
        private readonly object m_waitForRequestLock = new object();
        /// <summary>
        /// Reset while no request is pending and Set by EnqueueTsFileRequest; nulled during Dispose
        /// under m_waitForRequestLock.
        /// </summary>
        private ManualResetEvent m_waitForRequest = new ManualResetEvent(false);
        private bool m_running;

        // Lock that mutually exclude Start() and Stop() methods.
        private object m_startLock = new object();
        /// <summary>
        /// Serializes frame feeding in StreamVideoFrame with muxer teardown in Dispose.
        /// </summary>
        private readonly object m_framesProcessingLock = new object();

        private Mpeg2TsMuxer m_muxer;
        private Input m_videoInput;
        /// <summary>
        /// Running timestamp for the muxer, starting at 1000 and advanced by elapsed capture time
        /// in milliseconds times 1000.
        /// </summary>
        private long m_dtsReference;
        private DateTime m_lastFrameTime;
        private readonly object m_playlistLock = new object();
        /// <summary>
        /// Timestamp of the last HlsFrameDateStreamEvent, used to send one about every 500000
        /// units.
        /// </summary>
        private long m_lastTimeStampSentPts;
        private bool m_firstTsRequestArrived;
        private Timer m_timer;

        public MobileHlsVideoInstanceStreamerV2(Guid instanceId, Guid cameraGuid, SessionInfo sessionInfo, string serverId)
            : base(instanceId, cameraGuid, sessionInfo, serverId, new HlsFramesThrottler(), VideoStreamerType.MobileHls, SerializationType.Binary, false)
        {
            // A single H.264 video input is added to the muxer; its output comes back through
            // OnNewTsPacketAvailable.
            m_videoInput = new Input { ESFormat = new ESFormat { Category = EsFormatCategory.Video, Codec = Codec.H264 } };
            m_muxer = new Mpeg2TsMuxer();
            m_muxer.AddStream(m_videoInput);

            m_muxer.RegisterForPacketEvents(OnNewTsPacketAvailable);
        }

        public override int Version
        {
            get { return 2; }
        }

        /// <summary>
        /// Empty: no-frame markers are not sent on this stream.
        /// </summary>
        public override void HandleNoVideoFrame(DateTime frameTime)
        {
            // Do nothing concerning video frames.
        }

        protected override void SetupResponse()
        {
            base.SetupResponse();

            var httpCtx = m_context as HttpContext;

            var protocol = httpCtx.Request.Url.OriginalString.IndexOf(@"https://", StringComparison.OrdinalIgnoreCase) == -1 ? @"http://" : @"https://";

            // The playlist URL reuses the request's host and port and carries the camera, instance
            // and server ids.
            StreamData(new HlsPlaylistStreamEvent(protocol + httpCtx.Request.Url.Host + ":" + httpCtx.Request.Url.Port +
                           "/Streaming/Cameras/" + CameraGuid + "/HlsPlaylist.m3u8?instance=" + InstanceId + "&server=" + m_serverId));

            // Keep-alive event every 30 seconds, the first one 30 seconds after setup.
            m_timer = new Timer(x =>
            {
                StreamData(new KeepAliveStreamEvent());
            }, null, 30000, 30000);

            // Running must be true before segment requests are accepted or muxer packets are
            // delivered.
            Start();
        }

        public void HandleMasterPlaylistRequest(HttpContext context)
        {
        }

        public void HandlePlaylistRequest(HttpContext context)
        {
            // Holding m_playlistLock serializes concurrent playlist requests so their responses do
            // not interleave.
            lock (m_playlistLock)
            {
                StringBuilder currentPlaylist = GetCurrentPlaylist();
                
                byte[] playlistResponse = Encoding.UTF8.GetBytes(currentPlaylist.ToString());

                context.Response.KeepAlive = false;
                context.Response.StatusCode = 200;
                // No-cache headers make clients fetch the current window of segments on each
                // request.
                context.Response.Headers.Add("Cache-Control", "no-cache, must-revalidate");
                context.Response.Headers.Add("Pragma", "no-cache");
                context.Response.Headers.Add("Expires", "Mon, 26 Jul 1997 05:00:00 GMT");
                context.Response.ContentType = "audio/x-mpegurl";


                bool isGzipAuthorized = false;

                // Gzip is chosen when Accept-Encoding contains "gzip" anywhere in its value.
                if (context.Request.Headers["Accept-Encoding"] != null)
                {
                    string acceptEncoding = Convert.ToString(context.Request.Headers["Accept-Encoding"]);
                    if (acceptEncoding.Contains("gzip"))
                    {
                        isGzipAuthorized = true;
                    }
                }

                try
                {
                    if (isGzipAuthorized)
                    {
                        playlistResponse = GzipData(playlistResponse);
                        context.Response.Headers.Add("Content-Encoding", "gzip");
                    }
                    // ContentLength is set after compression so it matches the bytes actually
                    // written.
                    context.Response.ContentLength = playlistResponse.Length;
                    context.Response.Write(playlistResponse);
                }
                catch (Exception ex)
                {
                    m_logger.TraceDebug("exception while trying to send playlist " + ex.Message);
                    System.Diagnostics.Trace.WriteLine("EXCEPTION WHILE TRYING TO SEND PLAYLIST " + ex.Message);
                }
                finally
                {
                    // The connection is closed in every case, so a failed write still ends the
                    // request.
                    context.Close();
                }
            }
        }

        public static byte[] GzipData(byte[] raw)
        {
            using (MemoryStream mem = new MemoryStream())
            {
                // Disposing the GZipStream writes its final block before ToArray runs; leaveOpen
                // keeps the MemoryStream usable for that read.
                using (GZipStream gzip = new GZipStream(mem, CompressionMode.Compress, true))
                {
                    gzip.Write(raw, 0, raw.Length);
                }
                return mem.ToArray();
            }
        }

        public void Start()
        {
            lock (m_startLock)
            {
                if (!m_running)
                {
                    m_running = true;
                }
            }
        }

        /// <summary>
        /// Clearing m_running before base.Stop makes later packets and segment requests be ignored.
        /// </summary>
        public override void Stop()
        {
            lock (m_startLock)
            {
                if (m_running)
                {
                    m_running = false;
                }
            }

            base.Stop();
        }

        protected override void Dispose(bool disposing)
        {
            // Unregister muxer events and deleting.
            lock (m_framesProcessingLock)
            {
                if (m_muxer != null)
                {
                    m_muxer.UnregisterForPacketEvents(OnNewTsPacketAvailable);
                    m_muxer = null;
                }
            }

            if (disposing)
            {
                if (m_timer != null)
                    m_timer.Dispose();

                lock (m_waitForRequestLock)
                {
                    if (m_waitForRequest != null)
                        m_waitForRequest.Dispose();
                }
            }

            m_timer = null;
            // With the event nulled, OnNewTsPacketAvailable returns instead of waiting.
            lock (m_waitForRequestLock)
                m_waitForRequest = null;

            // Pending segment requests are closed; a failure ends the loop and is ignored.
            if (m_pendingRequests.Count > 0)
            {
                try
                {
                    foreach (var ts in m_pendingRequests)
                    {
                        ts.Context.Close();
                    }
                }
                catch
                {
                    // Nothing special to do...
                }
            }

            lock (m_framesProcessingLock)
                m_videoInput = null;

            base.Dispose(disposing);
        }

        public void OnNewTsPacketAvailable(HlsTsFrame tsList)
        {
            // Packets produced while stopped are dropped.
            if (!m_running)
            {
                return;
            }

            if (m_pendingRequests.IsEmpty)
            {
                ManualResetEvent waitForRequest;
                // Emptiness is checked again under the lock that EnqueueTsFileRequest holds while
                // it enqueues and calls Set, so a request arriving between the two checks is not
                // lost to a Reset.
                lock (m_waitForRequestLock)
                {
                    waitForRequest = m_waitForRequest;
                    if (waitForRequest == null)
                        return;
                    if (m_pendingRequests.IsEmpty)
                    {
                        waitForRequest.Reset();
                    }
                }
                try
                {
                    // Waits up to 20 seconds for the first segment request and up to 10 seconds
                    // afterwards.
                    if (!m_firstTsRequestArrived)
                    {
                        //Taking little bit more time in case the client is late or the dll thread to process video before TS files are created.
                        waitForRequest.WaitOne(20000);
                    }
                    else
                    {
                        waitForRequest.WaitOne(10000);
                    }
                }
                catch (ObjectDisposedException)
                {
                    // The event was disposed by Dispose while this thread was waiting on it.
                    return;
                }
                if (m_pendingRequests.IsEmpty)
                {
                    // No request arrived within the wait, so the whole event stream is stopped.
                    ForceStopStreaming();
                    return;
                }
            }

            MobileHlsTsFileRequestNotification currentRequest;
            // Peek, not dequeue: the request stays at the head so the following packets keep
            // filling the same segment.
            if (m_pendingRequests.TryPeek(out currentRequest))
            {
                try
                {
                    // Stream the content
                    foreach (var dataBlock in tsList.DataBlocks)
                    {
                        currentRequest.DataSentLength += dataBlock.Length;
                        currentRequest.Context.Response.Write(dataBlock.Buffer);
                        currentRequest.Context.Response.Flush();
                    }
                }
                catch (Exception ex)
                {
                    m_logger.TraceDebug("MobileHlsVideoInstanceStreamverV1-OnNewTsPacketAvailable: Exception while processing request Segment: " + currentRequest.SegmentId + "  " + ex);
                }
                finally
                {
                    // Example: a SegmentLength of 500 gives a threshold of 500000 bytes; the check
                    // runs in finally, so lengths added before a failed write still count and can
                    // complete the segment.
                    var segmentLength = currentRequest.SegmentLength * 1000;
                    //We should still be able to continue with empty content just in case it failed at first or something is corrupted
                    if (currentRequest.DataSentLength >= segmentLength)
                    {
                        m_logger.TraceDebug("Done with request for segment: " + currentRequest.SegmentId);
                        System.Diagnostics.Trace.WriteLine("Done with request for segment: " + currentRequest.SegmentId);

                        var success = m_pendingRequests.TryDequeue(out currentRequest);
                        if (!success)
                            System.Diagnostics.Debugger.Break();

                        try
                        {
                            currentRequest.Context.Close();
                        }
                        catch
                        {
                            // Nothing special to do...
                        }

                        // Advancing the count moves the playlist's media sequence and its window
                        // forward by one segment.
                        m_tsFileCount++;
                    }
                }
            }
            else
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        public void EnqueueTsFileRequest(MobileHlsTsFileRequestNotification request)
        {
            // This is the same lock that guards the Reset in OnNewTsPacketAvailable, so a stale
            // Reset cannot undo this Set.
            lock (m_waitForRequestLock)
            {
                // Null requests and requests arriving while stopped are ignored.
                if (request != null && m_running)
                {
                    if (!m_firstTsRequestArrived)
                        m_firstTsRequestArrived = true;

                    request.Context.Response.StatusCode = (int)HttpStatusCode.OK;
                    // Chunked MP2T response; packets are streamed as they arrive, and the context
                    // is closed once the segment's threshold is reached.
                    request.Context.Response.SendChunked = true;
                    request.Context.Response.ContentType = "video/MP2T";
                    request.DataSentLength = 0;
                    m_pendingRequests.Enqueue(request);

                    m_waitForRequest.Set();
                }
            }
        }

        private StringBuilder GetCurrentPlaylist()
        {
            // The local copy keeps the media sequence and segment ids consistent if m_tsFileCount
            // changes mid-build.
            UInt32 localTsFileCount = m_tsFileCount;
            StringBuilder playlistBuilder = new StringBuilder();

            playlistBuilder.AppendLine("#EXTM3U");
            playlistBuilder.AppendLine(@"#EXT-X-TARGETDURATION:" + m_targetDuration);
            playlistBuilder.AppendLine("#EXT-X-VERSION:4");
            playlistBuilder.AppendLine("#EXT-X-MEDIA-SEQUENCE:" + localTsFileCount);
            // Lists seven segments, with i running from 0 to 6 inclusive; when m_tsFileCount is 12
            // the ids are 12 through 18.
            for (uint i = 0; i <= 6; i++)
            {
                AppendSegmentToPlaylist(playlistBuilder, localTsFileCount + i);
            }

            return playlistBuilder;
        }

        protected override void StreamVideoFrame(VideoFrameContent videoFrame)
        {
            lock (m_framesProcessingLock)
            {
                // This class can cast without problems since it has been checked in VideoSource.AddVideoStreamer()
                var encodedVideoFrameContent = videoFrame as EncodedVideoFrameContent;

                // Frames without data, or frames arriving after Dispose has cleared the muxer or
                // input, are skipped.
                if (encodedVideoFrameContent == null || encodedVideoFrameContent.Data == null || m_muxer == null || m_videoInput == null) return;

                var currentCaptureTime = videoFrame.DateTime;

                // Initial DTS
                if (m_dtsReference == 0)
                {
                    // First video frame has to be a key frame.
                    if (!encodedVideoFrameContent.IsKeyFrame)
                        return;

                    // Frames are dropped until the first key frame, which sets the base timestamp
                    // to 1000.
                    m_dtsReference = 1000;
                }
                else
                {
                    // dts will be the difference of dts with the dtsReference
                    var delta = videoFrame.DateTime - m_lastFrameTime;
                    // Example: frames 40 ms apart add 40000 to the running timestamp.
                    var dts = (long)(delta.TotalMilliseconds * 1000);
                    m_dtsReference += dts;
                }
                m_lastFrameTime = currentCaptureTime;
                var pts = m_dtsReference;
                var timeStampPts = pts;
                // A date event goes out for the first frame and then whenever the timestamp has
                // advanced by at least 500000, which is 500 ms of capture time; it carries the
                // timestamp divided by 1000.
                if ((m_lastTimeStampSentPts == 0) || ((timeStampPts - m_lastTimeStampSentPts) >= 500000))
                {
                    StreamData(new HlsFrameDateStreamEvent(timeStampPts / 1000, encodedVideoFrameContent.DateTime));
                    m_lastTimeStampSentPts = timeStampPts;
                }
                // Key frames are flagged Key and other frames PtsDts; DTS and PTS take the same
                // value.
                var data = new DataBlock
                {
                    Buffer = encodedVideoFrameContent.Data,
                    Flags = encodedVideoFrameContent.IsKeyFrame ? DataBlockFlags.Key : DataBlockFlags.PtsDts,
                    Dts = pts,
                    Pts = timeStampPts,
                    Length = 0,
                };

                System.Diagnostics.Trace.WriteLine("m_dtsReference " + m_dtsReference + " dts: " + pts + " pts: " + timeStampPts);
                m_dtsReference = pts;
                // Queueing the block and calling OnData lets the muxer emit TS packets, which are
                // delivered to OnNewTsPacketAvailable.
                m_videoInput.Fifo.Enqueue(data);
                m_muxer.OnData();
            }
        }

        private void AppendSegmentToPlaylist(StringBuilder builder, UInt32 segmentId)
        {
            // Every segment is advertised as 0.5 seconds, and the same value times 1000 goes into
            // the URL's time parameter, giving time=500.
            var targetDuration = 0.5;
            var relativeUrl = string.Format(CultureInfo.InvariantCulture, "/Streaming/Cameras/Hls/segment{0}.ts?instance={1}&time={2}", segmentId, InstanceId, targetDuration * 1000.0);
            var extInfo = string.Format(CultureInfo.InvariantCulture, "#EXTINF:{0},", targetDuration);

            builder.AppendLine(extInfo);
            builder.AppendLine(relativeUrl);
        }

    }
}
