using System;
using System.Globalization;
using Lantedor.Mobile.Common.Ccr;

namespace Lantedor.Mobile.Common.Messages
{
    /// <summary>
    /// A web client asks to stream a camera: the answer gives the streamer's instance id and the
    /// URL the browser reads the stream from.
    /// </summary>
    [Serializable]
    public class StartWebVideoStreamingAction : ActionMessage<StartWebVideoStreamingActionResult, SecurityCenterException>
    {
        public StartWebVideoStreamingAction(SessionInfo webSessionInfo, Guid camera, DateTime? startTime, bool h264, int version, string protocol,
            string urlHost, bool secureConnection, CultureInfo userCulture)
        {
            WebSessionInfo = webSessionInfo;
            Camera = camera;
            StartTime = startTime;
            H264 = h264;
            Version = version;
            Protocol = protocol;
            UrlHost = urlHost;
            SecureConnection = secureConnection;
            UserCulture = userCulture;
        }

        public SessionInfo WebSessionInfo { get; private set; }
        public Guid Camera { get; private set; }
        /// <summary>Playback start (UTC), or null for live.</summary>
        public DateTime? StartTime { get; private set; }
        public bool H264 { get; private set; }
        public int Version { get; private set; }
        public string Protocol { get; private set; }
        /// <summary>Host (and port) the browser reached the server through.</summary>
        public string UrlHost { get; private set; }
        public bool SecureConnection { get; private set; }
        public CultureInfo UserCulture { get; private set; }
    }

    [Serializable]
    public class StartWebVideoStreamingActionResult
    {
        public StartWebVideoStreamingActionResult(Guid instanceId, string streamName, string url)
        {
            InstanceId = instanceId;
            StreamName = streamName;
            Url = url;
        }

        public Guid InstanceId { get; private set; }
        public string StreamName { get; private set; }
        public string Url { get; private set; }
    }

    /// <summary>Stops one web streamer of a web session.</summary>
    [Serializable]
    public class StopWebVideoStreamingNotification
    {
        public StopWebVideoStreamingNotification(string webSessionId, Guid instanceId)
        {
            WebSessionId = webSessionId;
            InstanceId = instanceId;
        }

        public string WebSessionId { get; private set; }
        public Guid InstanceId { get; private set; }
    }

    /// <summary>Stops every streamer of a session (it logged off or expired).</summary>
    [Serializable]
    public class StopWebVideoStreamingForSessionNotification
    {
        public StopWebVideoStreamingForSessionNotification(string sessionId)
        {
            SessionId = sessionId;
        }

        public string SessionId { get; private set; }
    }

    /// <summary>Stops the streams of a user, on mobile or on web client sessions.</summary>
    [Serializable]
    public class KickUserFromCamerasNotification
    {
        public KickUserFromCamerasNotification(string name, bool mobileSessions)
        {
            Name = name;
            MobileSessions = mobileSessions;
        }

        public string Name { get; private set; }
        public bool MobileSessions { get; private set; }
    }

    /// <summary>Asks whether a streamer instance streams for the given web session.</summary>
    [Serializable]
    public class IsCameraStreamingAction : ActionMessage<bool, Exception>
    {
        public IsCameraStreamingAction(SessionInfo webSessionInfo, Guid instanceId)
        {
            WebSessionInfo = webSessionInfo;
            InstanceId = instanceId;
        }

        public SessionInfo WebSessionInfo { get; private set; }
        public Guid InstanceId { get; private set; }
    }

    /// <summary>Asks a web playback streamer for the time of its last frame.</summary>
    [Serializable]
    public class PlaybackGetLastFrameTimeAction : ActionMessage<PlaybackGetLastFrameTimeResponse, VideoException>
    {
        public PlaybackGetLastFrameTimeAction(Guid instanceId)
        {
            InstanceId = instanceId;
        }

        public Guid InstanceId { get; private set; }
    }

    [Serializable]
    public class PlaybackGetLastFrameTimeResponse
    {
        public PlaybackGetLastFrameTimeResponse(string lastFrameTime, bool newSegmentStarted, string timeZoneAbbreviation, long lastFrameTicks)
        {
            LastFrameTime = lastFrameTime;
            NewSegmentStarted = newSegmentStarted;
            TimeZoneAbbreviation = timeZoneAbbreviation;
            LastFrameTicks = lastFrameTicks;
        }

        /// <summary>The time in the camera's time zone, in the user's culture (empty before the first frame).</summary>
        public string LastFrameTime { get; private set; }
        public bool NewSegmentStarted { get; private set; }
        public string TimeZoneAbbreviation { get; private set; }
        /// <summary>Ticks of the UTC time of the last frame.</summary>
        public long LastFrameTicks { get; private set; }
    }

    /// <summary>A PTZ command of a web client on the camera of one of its streamers.</summary>
    [Serializable]
    public class DoWebPtzAction : DoPtzAction
    {
        public DoWebPtzAction(string sessionId, Guid userId, Guid instanceId, PtzCommand ptzCommand)
            : base(sessionId, userId, ptzCommand)
        {
            InstanceId = instanceId;
            WebClientSession = true;
        }

        public Guid InstanceId { get; private set; }
    }

    /// <summary>A stream starts: metering counts it for the camera.</summary>
    [Serializable]
    public class StartMeteringStreamingNotification
    {
        public StartMeteringStreamingNotification(Guid cameraId, Guid instanceId, string host)
        {
            CameraId = cameraId;
            InstanceId = instanceId;
            Host = host;
        }

        public Guid CameraId { get; private set; }
        public Guid InstanceId { get; private set; }
        public string Host { get; private set; }
    }

    /// <summary>A stream ends, with the bytes it sent.</summary>
    [Serializable]
    public class StopMeteringStreamingNotification
    {
        public StopMeteringStreamingNotification(Guid cameraId, Guid instanceId, long outboundBytesCount)
        {
            CameraId = cameraId;
            InstanceId = instanceId;
            OutboundBytesCount = outboundBytesCount;
        }

        public Guid CameraId { get; private set; }
        public Guid InstanceId { get; private set; }
        public long OutboundBytesCount { get; private set; }
    }

    /// <summary>The video streaming load of this server, 0 (idle) to 10 (full), for the load balancer.</summary>
    [Serializable]
    public class UpdateVideoStreamingLevelNotification
    {
        public UpdateVideoStreamingLevelNotification(int level)
        {
            Level = level;
        }

        public int Level { get; private set; }
    }
}

namespace Lantedor.Mobile.Common.Messages.Web
{
    /// <summary>The browser of a web client request.</summary>
    public enum BrowserType
    {
        Other,
        Ie,
        Chrome,
        Safari,
        Opera
    }
}
