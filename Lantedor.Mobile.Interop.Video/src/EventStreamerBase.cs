/*
 * Writes typed events to a client as parts of a chunked multipart/x-mixed-replace HTTP response,
 * serialized as XML or binary per instance. SetupResponse must run first: it configures the
 * response, raises the ready flag and sends the opening instance, server, camera and player-state
 * events; until then every event is dropped. Every handler and override funnels through StreamData
 * into InternalStreamData, which serializes the event, writes a boundary header plus payload, and
 * turns any write failure into HandleClosedSocket.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Lantedor.Mobile.Common.Messages;
using System.Text;

namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// Sends a stream of events to the client through a multipart response.
    /// </summary>
    internal abstract class EventStreamerBase : VideoStreamerBase, IEventStreamer
    {
        #region Fields

        /// <summary>
        /// Header line prefixes written by InternalStreamData; the event-type line appears only in
        /// binary mode.
        /// </summary>
        internal const string ContentLengthPrefix = "Content-Length: ";
        internal const string EventTypePrefix = "Event-Type:";
        /// <summary>
        /// Raised by SetupResponse; while false, InternalStreamData writes nothing and returns 0.
        /// </summary>
        private bool m_setupResponseDone;
        private readonly SerializationType m_serializationType;
        protected readonly string m_serverId;
        /// <summary>
        /// CRLF appended after each non-empty payload to end the part.
        /// </summary>
        private static readonly byte[] NewLineBytes = Encoding.UTF8.GetBytes("\r\n");

        #endregion

        #region Constructors

        protected EventStreamerBase(Guid instanceId, Guid cameraGuid, SessionInfo sessionInfo, string serverId, IVideoFrameThrottler videoFrameThrottler, VideoStreamerType videoStreamerType, SerializationType serializationType, bool isWebSession)
            : base(instanceId, cameraGuid, sessionInfo, videoStreamerType, videoFrameThrottler, isWebSession)
        {
            // An empty serverId is rejected with the same exception as a null one.
            if (string.IsNullOrEmpty(serverId))
                throw new ArgumentNullException("serverId");

            m_serverId = serverId;
            m_serializationType = serializationType;
        }

        #endregion

        /// <summary>
        /// Occurs when the subscribed player's owner video source changes state (e.g., Idle, Live, Playback, Seek, etc...) 
        /// </summary>
        protected override void OnIsPlayingLiveChanged()
        {
            StreamData(new PlayerStateStreamEvent(OwnerVideoSource.State));
        }

        public abstract void HandleNoVideoFrame(DateTime frameTime);

        public virtual void HandleBlockedFrame(DateTime frameTime)
        {
        }

        public void HandleBufferProgressChanged(int progressPercentage)
        {
            StreamData(new PlayerStateStreamEvent(VideoSourceState.Buffering, progressPercentage.ToString(CultureInfo.InvariantCulture)));
        }

        public void HandleOnlineChanged(bool isOnline)
        {
            StreamData(new CameraInfoStreamEvent(OwnerVideoSource.CameraTimeZone.Id, OwnerVideoSource.IsOnline));
        }

        public void HandleVideoSourceStateChanged(VideoSourceState newState, string errorDetails)
        {
            StreamData(new PlayerStateStreamEvent(newState, errorDetails));
        }

        public void SendKeepAliveEvent()
        {
            StreamData(new KeepAliveStreamEvent());
        }

        public void SendVideoSequenceSkippedEvent(bool fromSeek)
        {
            StreamData(new VideoSequenceSkippedEvent(fromSeek));
        }

        protected override void ForceStopStreaming()
        {
            lock (m_lock)
            {
                // Sent before the base stop so the client receives it while the stream still
                // counts as open; InternalStreamData drops events once IsClosed or m_disposed is
                // set.
                StreamData(new ClosingStreamEvent());

                base.ForceStopStreaming();
            }
        }

        #region Implementation

        protected override void SetupResponse()
        {
            m_context.Response.SendChunked = true;
            m_context.Response.KeepAlive = true;

            m_context.Response.ContentType = string.Format(CultureInfo.InvariantCulture, "multipart/x-mixed-replace;boundary={0}", BoundaryString);
            m_context.Response.StatusCode = 200;

            // Set before the initial events below, which the gate in InternalStreamData would
            // otherwise drop; the instance id goes out first.
            m_setupResponseDone = true;

            StreamData(new InstanceIdStreamEvent(InstanceId));
            StreamData(new ServerIdStreamEvent(m_serverId));
            StreamData(new CameraInfoStreamEvent(OwnerVideoSource.CameraTimeZone.Id, OwnerVideoSource.IsOnline));
            StreamData(new PlayerStateStreamEvent(OwnerVideoSource.State));
        }

        protected int StreamData(IStreamEvent streamEvent)
        {
            return InternalStreamData(streamEvent);
        }

        /// <summary>
        /// Synchronized locks on this instance, so the header and payload of one event are never
        /// interleaved with another event written from a different thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private int InternalStreamData(IStreamEvent streamEvent)
        {
            // Don't stream anything while the InstanceId is not sent or while we're closing...
            if (!m_setupResponseDone || m_disposed || IsClosed)
                return 0;

            string header;
            byte[] payload;
            if (m_serializationType == SerializationType.Xml)
            {
                payload = Encoding.UTF8.GetBytes(streamEvent.ToXml());
                // Example, XML with a 42-byte payload: boundary, CRLF, "Content-Length: 42", a
                // blank line, then the payload and a CRLF.
                header = string.Format(CultureInfo.InvariantCulture, "{0}\r\n{1}{2}\r\n\r\n",
                    BoundaryString,
                    ContentLengthPrefix,
                    payload.Length);
            }
            else
            {
                // Binary
                payload = streamEvent.ToBinary();
                // Binary parts add an "Event-Type:" line carrying EventTypeName ahead of the
                // Content-Length line.
                header = string.Format(CultureInfo.InvariantCulture, "{0}\r\n{1}{2}\r\n{3}{4}\r\n\r\n",
                    BoundaryString,
                    EventTypePrefix,
                    streamEvent.EventTypeName,
                    ContentLengthPrefix,
                    payload.Length);
            }

            var headerBytes = Encoding.UTF8.GetBytes(header);

            try
            {

                if (m_logger != null && m_logger.IsDebugEnabled)
                    m_logger.TraceDebug("Sending event: {0}", streamEvent.ToLogString());

                m_context.Response.Write(headerBytes);
                m_context.Response.Flush();
                // An empty payload sends only the header, with no trailing CRLF.
                if (payload.Length > 0)
                {
                    m_context.Response.Write(payload);
                    m_context.Response.Write(NewLineBytes);
                    m_context.Response.Flush();
                }

                // The count excludes header bytes; callers add it to their outbound byte counters.
                return payload.Length;
            }
            catch (Exception)
            {
                // Any write failure is treated as a closed connection and reported as zero bytes
                // sent.
                HandleClosedSocket();
                return 0;
            }
        }

        #endregion
    }
}
