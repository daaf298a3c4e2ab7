using System;
using System.Globalization;
using System.Net;
using System.Web;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Data;
using Lantedor.Mobile.Common.Messages;

namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// Streamer serving the camera video to a web client as individual Jpeg frames,
    /// one frame per http request.
    /// </summary>
    internal class WebMjpegVideoStreamerV1 : VideoStreamerBase, IWebVideoStreamer
    {
        private class VideoFrame
        {
            public byte[] Data { get; private set; }

            public VideoFrame(byte[] data)
            {
                Data = data;
            }
        }

        /// <summary>
        /// Holds at most one client waiting for a frame; it is set only when no frame is stored, so
        /// a waiting client and a stored frame never exist together.
        /// </summary>
        private volatile HttpListenerContext m_httpListenerContext;

        /// <summary>
        /// Only the newest frame is kept; an unserved frame is overwritten by the next, so slow
        /// clients skip frames rather than queue them.
        /// </summary>
        private volatile byte[] m_lastFrame;

        private string m_serverId;

        #region IWebVideoStreamer Members
            
        public DateTime LastFrameDateTime { get; private set; }

        /// <summary>
        /// Environment.TickCount is refreshed on every frame request and wraps after about 24.9
        /// days, so comparisons should use the difference between values.
        /// </summary>
        public int LastRequestTicks { get; private set; }

        public bool NewSegmentStartedSinceLastRequest { get; set; }

        #endregion
        
        public override int Version
        {
            get 
            { 
                return 1; 
            }
        }
  
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="instanceId"> </param>
        /// <param name="cameraGuid">Camera Guid</param>
        /// <param name="sessionInfo">Web session Information</param>
        /// <param name="queue">Message queue</param>
        public WebMjpegVideoStreamerV1(Guid instanceId, Guid cameraGuid, SessionInfo sessionInfo, MessageQueue queue)
            : base(instanceId, cameraGuid, sessionInfo, VideoStreamerType.WebMjpeg, new AllowAllThrottler(), true)
        {
            // Starting the count at construction means a streamer that never receives a request
            // still ages from when it was created.
            LastRequestTicks = Environment.TickCount;
        }


        #region VideoStreamerBase class

        protected override void OnStreamingPortClosed()
        {
            base.OnStreamingPortClosed();

            // The same lock as ReturnNextFrameAsync and StreamVideoFrame, so a client parked at
            // this moment is not missed and answered twice.
            lock (this)
            {
                if (m_httpListenerContext != null)
                {
                    // A parked client gets 204 No Content, which tells it the stream has ended.
                    SendStopStreamingResponse(m_httpListenerContext);
                    m_httpListenerContext = null;
                }
            }
        }

        #endregion

        #region VideoStreamerInterface Members

        /// <summary>
        /// This method is called when the <see cref="StartVideoStreamingAction"/> failed or timed out.
        /// The failure is reported to the web client through the <see cref="StartWebVideoStreamingAction"/>.
        /// </summary>
        /// <param name="startWebVideoStreamingAction">StartWebVideoStreamingAction called when StartVideo() is completed</param>
        /// <param name="startAction">StartVideoStreamingAction associated with the Start operation</param>
        private void OnVideoStartError(StartWebVideoStreamingAction startWebVideoStreamingAction, StartVideoStreamingAction startAction)
        {
            lock (m_lock)
            {
                if (m_disposed)
                    return;

                // Closing the throttler makes later frame requests return 204 straight away
                // through ReturnNextFrameAsync.
                m_videoFrameThrottler.Close();

                startWebVideoStreamingAction.PostFailure(new SecurityCenterException(startAction.Error.LanguageResourceInfo, startAction.Error));

                m_logger.TraceError(startAction.Error, string.Format("StartVideoCommand failed - Camera: {0}, User: {1}", CameraGuid, SessionInfo.UserName));        
            }
        }

        /// <summary>
        /// This method is called once the VideoStreamer is properly connected to the device and is ready to stream the video data.
        /// </summary>
        /// <param name="startWebVideoStreamingAction">Start web video streaming action</param>
        /// <param name="startAction">Start video streaming action</param>
        /// <remarks>
        /// In terms of implementation, this method is called once StartVideoStreamingAction notifies that the
        /// video streaming had started successfully.
        /// This method posts the streaming url as the result of the <see cref="StartWebVideoStreamingAction"/>.
        /// </remarks>
        private void OnVideoStartSuccess(StartWebVideoStreamingAction startWebVideoStreamingAction, StartVideoStreamingAction startAction)
        {
            // Unlike the error path this check is done without taking m_lock.
            if (m_disposed)
                return;

            StreamName = startAction.Result;

            m_logger.TraceDebug("StartVideoCommand was successful");

            string newUrl = @"/Video/Cameras/{0}/LiveStream?SessionId={1}";

            // The development web server needs an absolute URL, so the scheme and localhost are
            // prefixed; otherwise the URL stays relative.
            bool inDebugHttpServerMode = (System.Diagnostics.Process.GetCurrentProcess().ProcessName == "WebDev.WebServer40");
            if (inDebugHttpServerMode)
            {
                //running on debug web server, needs to be prefixed with server path.
                string scheme = startWebVideoStreamingAction.SecureConnection ? "https" : "http";
                newUrl = scheme + "://localhost" + newUrl;
            }

            // The session id is URL-encoded because characters like '+', '/' and '=' would
            // otherwise corrupt the query string.
            newUrl = string.Format(CultureInfo.InvariantCulture, newUrl, startWebVideoStreamingAction.Camera, HttpUtility.UrlEncode(startWebVideoStreamingAction.WebSessionInfo.Id)); // DevNote: Needs to be encoded, in case session id contains base64 characters
            
            startWebVideoStreamingAction.PostResult(new StartWebVideoStreamingActionResult(InstanceId, m_serverId, newUrl));

            if (UnitTestNotificationPort != null) UnitTestNotificationPort.Post(startAction.Result);
        }

        /// <summary>
        /// Returns the stored frame to the caller if there is one, otherwise keeps the caller
        /// waiting until the next frame is streamed.
        /// </summary>
        /// <param name="listenerContext">Http context of the web client request</param>
        public void ReturnNextFrameAsync(HttpListenerContext listenerContext)
        {
            if (listenerContext == null)
                return;

            // When the stream is closed, the client receives 204 at once instead of being parked
            // forever.
            if (m_videoFrameThrottler.IsClosed)
            {
                SendStopStreamingResponse(listenerContext);
                return;
            }

            LastRequestTicks = Environment.TickCount;

            VideoFrame videoFrame = null;
            HttpListenerContext previousContext = null;

            lock (this)
            {
                if (m_lastFrame != null)
                {
                    // Taking the stored frame and clearing it together ensures the same frame is
                    // never sent twice.
                    videoFrame = new VideoFrame(m_lastFrame);
                    m_lastFrame = null;
                }
                else
                {
                    // Replaces any client already parked, which is then answered with 204 below.
                    previousContext = m_httpListenerContext;
                    m_httpListenerContext = listenerContext;
                }
            }

            if (previousContext != null)
                SendStopStreamingResponse(previousContext);

            if (videoFrame == null)
                return;

            // The write runs outside the lock so that a slow network send does not block frame
            // delivery.
            SendHttpResponse(listenerContext, videoFrame);
        }

        /// <summary>
        /// Starts the video streaming for the web client.
        /// </summary>
        /// <param name="serverId">Server identifier</param>
        /// <param name="startWebVideoStreamingAction">Start web video streaming action</param>
        public void Start(string serverId, StartWebVideoStreamingAction startWebVideoStreamingAction)
        {
            m_serverId = serverId;

            var videoAction = new StartVideoStreamingAction(this, startWebVideoStreamingAction.StartTime);
            m_startVideoStreamingActionPort.Post(videoAction);

            // Exactly one of success, error or timeout runs on m_queue; timeout goes through the
            // error path too.
            videoAction.ActivateChoice(m_queue,
                (string success) => OnVideoStartSuccess(startWebVideoStreamingAction, videoAction),
                (VideoException error) => OnVideoStartError(startWebVideoStreamingAction, videoAction),
                (Timeout timeout) => OnVideoStartError(startWebVideoStreamingAction, videoAction));
        }

        protected override void SetupResponse()
        {
        }

        #region Mjpeg http chunker
        
        /// <summary>
        /// Serves the next frame to waiting caller (via call to ReturnNextFrameAsync), or stores the
        /// frame until the next caller calls ReturnNextFrameAsync
        /// </summary>
        /// <param name="videoFrameContent">Frame data, header, and last modification datetime</param>
        protected override void StreamVideoFrame(VideoFrameContent videoFrameContent)
        {
            VideoFrame videoFrame = null;
            HttpListenerContext httpListenerContext = null;

            // The flag is set here only and is cleared by whoever reads it via the public setter.
            if(videoFrameContent.IsNewSequence)
            {
                NewSegmentStartedSinceLastRequest = true;
            }
            
            // Get lock to syncronize access to member properties m_lastFrame and m_httpListenerContext
            lock (this)
            {
                if (m_httpListenerContext != null) // if sender is waiting for a response, serve it
                {
                    videoFrame = new VideoFrame(videoFrameContent.Data);
                    
                    httpListenerContext = m_httpListenerContext;
                    m_httpListenerContext = null;
                }
                else // otherwise store the response for sender consumption
                {
                    m_lastFrame = videoFrameContent.Data;
                }
                // Updated for both served and stored frames, so it reflects the newest frame
                // received, not the newest one sent.
                LastFrameDateTime = videoFrameContent.DateTime;

            }

            // if sender was waiting for a response, and we called him back
            if (httpListenerContext == null)
                return;

            // we already got what we needed, just write it back
            SendHttpResponse(httpListenerContext, videoFrame);
        }

        /// <summary>  
        /// Sends stop streaming response to the web client. The response is a "No content" http error response. 
        /// </summary>
        /// <param name="httpListenerContext"></param>
        /// <exception cref="HttpListenerException"></exception>
        internal static void SendStopStreamingResponse(HttpListenerContext httpListenerContext)
        {
            HttpListenerContextHelper.SendHttpError
                (httpListenerContext, HttpStatusCode.NoContent);
        }

        /// <summary>
        /// Closes the streamer after a failure while writing to the http response.
        /// </summary>
        /// <param name="ex">Exception raised while writing</param>
        internal void CloseStreamerOnWriteException(Exception ex)
        {
            lock (m_lock)
            {
                if (m_disposed)
                    return;

                m_logger.TraceWarning("Exception while accesing HttpListenerResponse: {0}", ex);
                HandleClosedSocket();
            }
        }

        private void AsyncEndWrite(IAsyncResult result)
        {
            HttpListenerContext httpListenerContext = (HttpListenerContext)result.AsyncState;
            try
            {
                httpListenerContext.Response.OutputStream.EndWrite(result);
                httpListenerContext.Response.OutputStream.Flush();
                // Closing the response finishes this single-frame request; the client sends a
                // fresh request for the next frame.
                httpListenerContext.Response.Close();
            }
            catch (Exception ex)
            {
                // A failed write, for example when the client disconnected, shuts down the whole
                // streamer rather than only this request.
                CloseStreamerOnWriteException(ex);
            }
        }

        private void SendHttpResponse(HttpListenerContext httpListenerContext, VideoFrame frame)
        {
            // Chunking is off so that ContentLength64 can tell the client the exact JPEG size,
            // e.g. 48213 bytes.
            httpListenerContext.Response.SendChunked = false;
            httpListenerContext.Response.KeepAlive = true;
            httpListenerContext.Response.StatusCode = 200;
            httpListenerContext.Response.ContentType = "image/jpeg";
            httpListenerContext.Response.ContentLength64 = frame.Data.Length;
            httpListenerContext.Response.OutputStream.BeginWrite(frame.Data, 0, frame.Data.Length, AsyncEndWrite, httpListenerContext);

            // Called once the write has started, not when it ends, so the throttler can hand over
            // the next frame while this one is still being sent.
            m_videoFrameThrottler.ReadyForMoreData();

            OutboundBytesCount += frame.Data.Length;
            m_frameRateCounter.UpdateCounters(frame.Data.Length);
        }

        #endregion
        #endregion
    }
}
