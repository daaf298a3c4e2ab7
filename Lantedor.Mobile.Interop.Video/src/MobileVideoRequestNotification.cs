namespace Lantedor.Mobile.Interop.Video
{
    using System;
    using Common.Messages;
    using HttpStreaming;

    /// <summary>
    /// Defines a simple wrapper on a couple of object needed to Accept a video streaming request.
    /// </summary>
    internal class MobileVideoRequestNotification
    {
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="context">The http listener context.</param>
        /// <param name="cameraGuid"></param>
        /// <param name="sessionInfo"></param>
        /// <param name="streamingVersion">The streaming version. We initially only support 1.</param>
        /// <param name="protocol">The streaming protocol used.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="h264">A value that indicate if we use H264 or not.</param>
        public MobileVideoRequestNotification(HttpContext context, Guid cameraGuid, SessionInfo sessionInfo, int streamingVersion, string protocol, DateTime? startTime, bool h264)
        {
            // Constructors only store their arguments; nothing is validated here.
            Context = context;
            CameraGuid = cameraGuid;
            SessionInfo = sessionInfo;
            StartTime = startTime;
            StreamingVersion = streamingVersion;
            Protocol = protocol;
            H264 = h264;
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="context">The http listener context.</param>
        /// <param name="cameraGuid"></param>
        /// <param name="sessionInfo"></param>
        /// <param name="streamingVersion">The streaming version. We initially only support 1.</param>
        /// <param name="protocol">The streaming protocol used</param>
        /// <param name="h264">A value that indicate if we use H264 or not.</param>
        public MobileVideoRequestNotification(HttpContext context, Guid cameraGuid, SessionInfo sessionInfo, int streamingVersion, string protocol, bool h264)
            : this(context, cameraGuid, sessionInfo, streamingVersion, protocol, null, h264)
        {
        }

        /// <summary>
        /// Gets the camera guid.
        /// </summary>
        public Guid CameraGuid { get; private set; }
        /// <summary>
        /// Gets the context.
        /// </summary>
        public HttpContext Context { get; private set; }
        /// <summary>
        /// Gets the session info.
        /// </summary>
        public SessionInfo SessionInfo { get; private set; }
        /// <summary>
        /// Gets the start time.
        /// </summary>
        public DateTime? StartTime { get; private set; }
        /// <summary>
        /// Gets the streaming version.
        /// </summary>
        public int StreamingVersion { get; private set; }
        /// <summary>
        /// Gets the streaming protocol.
        /// </summary>
        public string Protocol { get; private set; }
        /// <summary>
        /// Gets a value that indicate whether we use H264 video streamer or not.
        /// </summary>
        public bool H264 { get; private set; }
    }
}
