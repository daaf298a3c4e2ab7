/*
 * Bridges camera streaming requests from mobile and web clients to a cache of video streamers. It
 * also routes PTZ commands through a privilege check before they reach the live video source.
 * Initialize creates the streamer cache and registers every inbound port; Activate gathers the
 * outbound ports, binds each inbound port to its handler on the streaming queue and arms a cleanup
 * timer. Handlers create, find, reset or remove streamers in the shared m_streamerCache. Removal
 * always comes before Stop, so only the caller whose TryRemoveStreamer succeeds stops a given
 * streamer. When a streamer closes, its callback posts metering and activity-trail messages for
 * the session that owned it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Net.RestApi;
using Lantedor.Mobile.Resources;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Media;
using Camera = Lantedor.Sdk.Entities.Camera;
using PtzCommandType = Lantedor.Mobile.Common.Messages.PtzCommandType;
using System.Web;
using System.ServiceModel;
using Lantedor.Mobile.Interop.SecurityCenter;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Interop.Video
{
    /// <summary>
    /// Receives close callbacks from the streamers it starts, because it passes itself as the
    /// IStreamerEventListener when a streamer is initialized. Its handlers use m_sdkMaster, m_queue
    /// and m_streamerCache, which only Initialize sets, so Initialize has to run before Activate
    /// arms any handler or the timer.
    /// </summary>
    internal class StreamingWorkflow : IVideoSubWorkflow, IStreamerEventListener, IDisposable, IConfigChangedHandler<HttpStreamingConfiguration>
    {
        #region Members

        // Readonly

        private readonly MessagePort<DoPtzAction> m_doPtzPort = new MessagePort<DoPtzAction>();
        /// <summary>
        /// Each readonly port below is created with the workflow, added to the port manager in
        /// Initialize, and bound to one handler in Activate.
        /// </summary>
        private readonly MessagePort<GetAllVideoStreamersCommand> m_getAllVideoStreamersPorts = new MessagePort<GetAllVideoStreamersCommand>();
        private readonly MessagePort<PlaybackGetLastFrameTimeAction> m_getLastFrameTimeActionPort = new MessagePort<PlaybackGetLastFrameTimeAction>();
        /// <summary>
        /// Period of the cleanup timer. The 30000 ms idle threshold in OnCleanup is a separate
        /// literal, so changing this interval does not change how long a streamer may sit idle.
        /// </summary>
        private readonly TimeSpan m_interval = TimeSpan.FromSeconds(30);
        private readonly MessagePort<IsCameraStreamingAction> m_isCameraStreamingActionPort = new MessagePort<IsCameraStreamingAction>();
        private readonly MessagePort<KickUserFromCamerasNotification> m_kickUserFromCamerasPort = new MessagePort<KickUserFromCamerasNotification>();
        private readonly MessagePort<PlaybackActionNotification> m_playbackActionNotificationPort = new MessagePort<PlaybackActionNotification>();
        private readonly MessagePort<ResetStreamTimeoutNotification> m_resetStreamTimeoutNotificationPort = new MessagePort<ResetStreamTimeoutNotification>();
        private readonly MessagePort<StartWebVideoStreamingAction> m_startWebVideoStreamingActionPort = new MessagePort<StartWebVideoStreamingAction>();
        private readonly MessagePort<StopCameraStreamingNotification> m_stopCameraStreamingNotificationPort = new MessagePort<StopCameraStreamingNotification>();
        private readonly MessagePort<StopWebVideoStreamingNotification> m_stopwebVideoStreamingNotificationPort = new MessagePort<StopWebVideoStreamingNotification>();
        private readonly MessagePort<StopWebVideoStreamingForSessionNotification> m_stopWebStreamingForSessionPort = new MessagePort<StopWebVideoStreamingForSessionNotification>();
        /// <summary>
        /// Timer tick port: each timer firing posts a DateTime here, which runs OnCleanup.
        /// </summary>
        private readonly MessagePort<DateTime> m_timerPort = new MessagePort<DateTime>();
        private readonly MessagePort<MobileVideoRequestNotification> m_videoRequestNotificationPort = new MessagePort<MobileVideoRequestNotification>();
        private readonly MessagePort<WebVideoRequestNotification> m_webVideoRequestNotificationPort = new MessagePort<WebVideoRequestNotification>();

        // H264

        private readonly MessagePort<MobileHlsPlaylistHandlerNotification> m_mobileHlsPlaylistHandlerNotificationPort = new MessagePort<MobileHlsPlaylistHandlerNotification>();
        /// <summary>
        /// HLS playlist and TS segment requests are bound with ActivateHandler in Activate, apart
        /// from the exclusive group.
        /// </summary>
        private readonly MessagePort<MobileHlsTsFileRequestNotification> m_mobileHlsTsFileRequestNotificationPort = new MessagePort<MobileHlsTsFileRequestNotification>();

        /// <summary>
        /// Outbound ports fetched in Activate. The two metering ports come from TryGet and may stay
        /// null, so every use of them is null-checked.
        /// </summary>
        private MessagePort<ActivityTrailNotification> m_activityTrailNotificationPort;
        private bool m_disposed;
        private ILogger m_logger;
        private MessageQueue m_mainQueue;
        private MessagePort<StartMeteringStreamingNotification> m_startMeteringNotificationPort;
        private MessagePort<StopMeteringStreamingNotification> m_stopMeteringNotificationPort;
        /// <summary>
        /// Holds both pending and active streamers keyed by instance id. It is created in
        /// Initialize and disposed in Dispose.
        /// </summary>
        private IStreamerCache m_streamerCache;
        private MessagePort<HttpStreaming.StreamerPlaybackActionNotification> m_streamerPlaybackActionNotificationPort;
        private MessageQueue m_streamingQueue;
        private MessagePort<ValidateActivityAndGetCultureCommand> m_validateActivityAndGetCultureCommandPort;
        private MessagePort<ValidatePrivilegeCommand> m_validatePrivilegeCommandPort;

        /// <summary>
        /// The queue from the port manager. Privilege, converter-PTZ and activity-trail
        /// continuations run on it, and it is handed to each streamer at start.
        /// </summary>
        private MessageQueue m_queue;
        /// <summary>
        /// Engine used to resolve camera entities by Guid, for existence checks and for time zones.
        /// </summary>
        private IEngine m_sdkMaster;
        /// <summary>
        /// Port handed to every streamer at start; it is fetched in Activate.
        /// </summary>
        private MessagePort<StartVideoStreamingAction> m_videoStreamingActionPort;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Only the logger is created here; every port binding and the cache wait for Initialize
        /// and Activate.
        /// </summary>
        public StreamingWorkflow()
        {
            m_logger = GlobalLogManager.CreateInstanceLogger(this);
        }

        #endregion Constructors

        #region ITId

        /// <summary>
        /// Runs the shared disposal path and skips finalization, since no finalizer is declared
        /// here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion ITId

        /// <summary>
        /// Server instance id from the farm configuration. It is used to build the cache and is
        /// passed to every streamer start.
        /// </summary>
        private string m_serverId;
        /// <summary>
        /// Static and null in normal runs. When a test sets it, several handlers post their message
        /// or result here so the test can see that handling finished.
        /// </summary>
        internal static MessagePort<object> UnitTestNotificationPort { get; set; }

        #region Protected methods

        /// <summary>
        /// Disposes the streamer cache and logger only on the first call with disposing true. The
        /// flag is set at the end whether or not the block ran, so later calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            //
            // Check to see if Dispose has already been called.
            //
            if (!m_disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    if (m_streamerCache != null)
                    {
                        m_streamerCache.Dispose();
                    }

                    if (m_logger != null)
                    {
                        m_logger.Dispose();
                    }

                    // Drops the engine reference; the engine is not disposed here, since it was
                    // passed in through Initialize.
                    m_sdkMaster = null;
                }

                // Call the appropriate methods to clean up unmanaged resources here.
                // If disposing is false, only the following code is executed.

                m_logger = null;

                // Note that this is not thread safe.
                // Another thread could start disposing the object
                // after the managed resources are disposed,
                // but before the disposed flag is set to true.
                // If thread safety is necessary, it must be
                // implemented by the client.
            }
            m_disposed = true;
        }

        /// <summary>
        /// Completion of the converter PTZ action. If the original request has already timed out,
        /// nobody is waiting for it, so only the test port is notified; otherwise the caller gets
        /// true.
        /// </summary>
        private static void OnDoConverterPtzResult(DoPtzAction message)
        {
            if (message.Timeout)
            {
                if (UnitTestNotificationPort != null)
                {
                    UnitTestNotificationPort.Post(message);
                }
                return;
            }
            // No exception for result on ptz on converter, we just ignore the result
            message.PostResult(true);
        }

        #endregion Protected methods

        #region IConfigChangedHandler

        /// <summary>
        /// Configuration changes are accepted but have no effect on running streamers.
        /// </summary>
        public void OnConfigurationChanged(HttpStreamingConfiguration newConfig)
        {
        }

        #endregion IConfigChangedHandler

        #region IStreamerEventListener

        /// <summary>
        /// Called by a streamer as it closes. Removing from the cache first means a streamer that
        /// closes on its own, without a stop handler, still leaves the cache; if a handler already
        /// removed it, the removal simply fails and the rest runs anyway.
        /// </summary>
        public void OnStreamerClosing(IVideoStreamer streamer)
        {
            IVideoStreamer unused;
            m_streamerCache.TryRemoveStreamer(streamer.InstanceId, out unused);

            var isWebClient = streamer.IsWebSession;

            // Reports final outbound bytes for metering, but only when the optional metering port
            // was available at Activate.
            if (m_stopMeteringNotificationPort != null)
            {
                var stopMeteringNotification = new StopMeteringStreamingNotification(streamer.CameraGuid, streamer.InstanceId, streamer.OutboundBytesCount);
                m_stopMeteringNotificationPort.Post(stopMeteringNotification);
            }

            if (streamer.IsPlayingLive)
            {
                SendEntityActivityTrail(streamer.SessionInfo.Id, streamer.StreamName, streamer.CameraGuid, isWebClient, ActivityType.LiveVideo);
            }
            else
            {
                // Playback streamers own a playback source that has to be closed with them. That
                // source's audit report is appended to the streamer's own reports so every range
                // viewed gets into the trail.
                var playbackVideoSource = streamer.OwnerVideoSource as IPlaybackVideoSource;
                if (playbackVideoSource != null)
                {
                    // when we stop the streamer, we should stop the playback video source.
                    playbackVideoSource.ForceClose();

                    if (playbackVideoSource.PlaybackAuditReport != null)
                    {
                        streamer.PlaybackAuditReports.Add(playbackVideoSource.PlaybackAuditReport);
                    }
                }
            }

            // Runs for live streamers too; SendPlaybackActivityTrail returns at once when the
            // report collection is null or empty.
            SendPlaybackActivityTrail(streamer.SessionInfo.Id, streamer.CameraGuid, isWebClient, streamer.PlaybackAuditReports);
        }

        #endregion IStreamerEventListener

        #region Messages Callbacks

        /// <summary>
        /// Timer handler that stops web MJPEG V1 streamers whose clients have stopped polling for
        /// frames. Every other streamer type is left to its own timeout.
        /// </summary>
        private void OnCleanup(DateTime timer)
        {
            try
            {
                // Milliseconds since system start. Subtracting LastRequestTicks gives the idle
                // time even after the int counter wraps, because the subtraction wraps the same
                // way.
                int runTick = Environment.TickCount;

                //We must remove uninactive streamers. 
                //Over here we are only removing the streamers which do not receive a 
                //request for 30 seconds (no one is watching them).

                foreach (var streamer in m_streamerCache.ActiveStreamers)
                {
                    var webStreamer = streamer as WebMjpegVideoStreamerV1;
                    // Example: runTick 100000 and LastRequestTicks 65000 give 35000 ms idle, which
                    // is over 30000, so that streamer is removed and stopped.
                    if (webStreamer != null && webStreamer.StreamerType == VideoStreamerType.WebMjpeg && (runTick - webStreamer.LastRequestTicks) > 30000)
                    {
                        IVideoStreamer removedStreamer;
                        // Stop is called only when this removal succeeds, so a streamer already
                        // removed by another handler is not stopped twice.
                        if (m_streamerCache.TryRemoveStreamer(streamer.InstanceId, out removedStreamer))
                        {
                            m_logger.TraceDebug("Removing streamer with instance id {0} since it has been more than 30 seconds since we received a request.", streamer.InstanceId);
                            streamer.Stop();
                        }
                    }
                }
            }
            finally
            {
                //We do not want exception to stop our cleanup timer.
                MessageDispatcher.ActivateTimer(m_streamingQueue, m_interval, m_timerPort);
            }
        }

        /// <summary>
        /// PTZ entry point. It finds the streamer the request belongs to, resets its idle timeout,
        /// checks that the streamer is live and in the caller's session, then posts a privilege
        /// check. The rest of the work continues in OnValidatePtzPrivilege.
        /// </summary>
        private void OnDoPtz(DoPtzAction message)
        {
            if (message.Timeout)
            {
                if (UnitTestNotificationPort != null)
                {
                    UnitTestNotificationPort.Post(message);
                }
                return;
            }

            DoWebPtzAction webPtzMessage;
            IVideoStreamer streamer = null;
            // Web requests name a single streamer by instance id. Mobile requests name a camera
            // and session, so every matching live streamer is refreshed.
            if (message.WebClientSession)
            {
                webPtzMessage = message as DoWebPtzAction;
                if (webPtzMessage == null)
                {
                    // A message of the wrong concrete type is answered with true and otherwise
                    // ignored.
                    message.PostResult(true);
                    return;
                }

                m_streamerCache.TryGetStreamer(webPtzMessage.InstanceId, false, out streamer);
                if (streamer != null)
                {
                    streamer.ResetVideoTimeout();
                }
            }
            else
            {
                DoMobilePtzAction mobilePtzMessage = message as DoMobilePtzAction;
                if (mobilePtzMessage == null)
                {
                    message.PostResult(true);
                    return;
                }

                // Deferred LINQ query over ActiveStreamers. It is enumerated once by the foreach
                // and again by FirstOrDefault, so both passes read the cache as it is at that
                // moment.
                var cameraStreamers = m_streamerCache.ActiveStreamers.Where(streamers => streamers.CameraGuid == (mobilePtzMessage)
                    .CameraId && streamers.IsPlayingLive && streamers.SessionInfo.Id == mobilePtzMessage.SessionId);
                foreach (IVideoStreamer tmpStreamer in cameraStreamers)
                {
                    tmpStreamer.ResetVideoTimeout();
                }
                streamer = cameraStreamers.FirstOrDefault();
            }

            // Fails with false when no streamer matched, when its source is not live (playback
            // cannot be steered), or when the request's session differs from the streamer's
            // session.
            if (streamer == null || !(streamer.OwnerVideoSource is ILiveVideoSource) || message.SessionId != streamer.SessionInfo.Id)
            {
                message.PostResult(false);
                return;
            }

            var camId = streamer.CameraGuid;
            var videoSource = streamer.OwnerVideoSource as ILiveVideoSource;

            ValidatePrivilegeCommand validatePrivilegeCommand;
            // Picks the privilege needed for the command: presets need UsePtzPresets, patterns
            // need UsePtzPatterns, and every other command type needs BasicPtzOperations. All
            // three report errors under the CameraPtz error type.
            switch (message.PtzCommand.PtzCommandType)
            {
                case PtzCommandType.Preset:
                    {
                        validatePrivilegeCommand = new ValidatePrivilegeCommand(message.UserId, camId, SdkPrivilege.UsePtzPresets,
                            (Int32)PrivilegesErrorType.CameraPtz);
                    }
                    break;

                case PtzCommandType.Pattern:
                    {
                        validatePrivilegeCommand = new ValidatePrivilegeCommand(message.UserId, camId,
                            SdkPrivilege.UsePtzPatterns, (Int32)PrivilegesErrorType.CameraPtz);
                    }
                    break;

                default:
                    {
                        validatePrivilegeCommand = new ValidatePrivilegeCommand(message.UserId, camId, SdkPrivilege.BasicPtzOperations, (Int32)PrivilegesErrorType.CameraPtz);
                    }
                    break;
            }

            m_validatePrivilegeCommandPort.Post(validatePrivilegeCommand);
            // The streamer's session security level is captured here and passed on with the
            // command, so the video source can weigh this request against others.
            validatePrivilegeCommand.ActivateChoiceIgnoreTimeout(m_queue, result => OnValidatePtzPrivilege(message, result, videoSource, streamer.SessionInfo.SecurityLevel));
        }

        /// <summary>
        /// Snapshot of every active streamer's camera, session, user, rates and byte count. An
        /// empty cache yields an empty array, not a failure.
        /// </summary>
        private void OnGetAllVideoStreamers(GetAllVideoStreamersCommand message)
        {
            if (message.Timeout)
            {
                return;
            }

            List<VideoStreamerData> result = new List<VideoStreamerData>();
            foreach (VideoStreamerBase videoStreamer in m_streamerCache.ActiveStreamers)
            {
                result.Add(new VideoStreamerData
                {
                    CameraId = videoStreamer.CameraGuid,
                    SessionId = videoStreamer.SessionInfo.Id,
                    CounterFramesPerSecond = videoStreamer.CounterFramesPerSecond,
                    CountKiloBytesPerSecond = videoStreamer.CountKiloBytesPerSecond,
                    UserName = videoStreamer.SessionInfo.UserName,
                    InstanceId = videoStreamer.InstanceId,
                    OutboundBytesCount = videoStreamer.OutboundBytesCount
                });
            }
            message.PostResult(result.ToArray());
        }

        /// <summary>
        /// Reports when the last frame shown to a web playback client was captured, converted to
        /// the camera's time zone. This handler has no Timeout check, unlike most handlers here.
        /// </summary>
        private void OnGetLastFrameTimeAction(PlaybackGetLastFrameTimeAction action)
        {
            IVideoStreamer streamer;
            if (m_streamerCache.TryGetStreamer(action.InstanceId, true, out streamer))
            {
                var webStreamer = streamer as IWebVideoStreamer;
                if (webStreamer != null)
                {
                    // Uses the camera's time zone when the streamer has a source, and the server's
                    // local zone when it does not.
                    var timeZone = streamer.OwnerVideoSource != null ? streamer.OwnerVideoSource.CameraTimeZone : TimeZoneInfo.Local;
                    var dateOfLastUpdatedFrame = webStreamer.LastFrameDateTime;
                    var dateOfLastFrame = string.Empty;
                    // DateTime.MinValue means no frame has arrived yet; the formatted date then
                    // stays empty while the raw Ticks still go out.
                    if (dateOfLastUpdatedFrame != DateTime.MinValue)
                    {
                        dateOfLastFrame = TimeZoneInfo.ConvertTimeFromUtc(dateOfLastUpdatedFrame, timeZone).ToString(webStreamer.UserCulture);
                    }

                    var result = new PlaybackGetLastFrameTimeResponse(dateOfLastFrame, webStreamer.NewSegmentStartedSinceLastRequest,
                        Lantedor.Mobile.Resources.StringManager.GetTimeZoneAbbreviation(webStreamer.UserCulture, timeZone, dateOfLastUpdatedFrame),
                        dateOfLastUpdatedFrame.Ticks);
                    // Cleared after being read, so each new segment is reported to exactly one
                    // request.
                    webStreamer.NewSegmentStartedSinceLastRequest = false;
                    action.PostResult(result);
                    return;
                }
            }
            // Reached when the instance is unknown or is not a web streamer; both cases get the
            // same failure.
            action.PostFailure(new VideoException(StringId.PlaybackNoLaterArchiveAvailable));
        }

        /// <summary>
        /// True only when the instance exists and belongs to the asking web session, so one session
        /// cannot probe another session's streamers.
        /// </summary>
        private void OnIsCameraStreaming(IsCameraStreamingAction isCameraStreamingAction)
        {
            if (isCameraStreamingAction.Timeout)
            {
                return;
            }

            IVideoStreamer streamer;
            bool result = false;
            if (m_streamerCache.TryGetStreamer(isCameraStreamingAction.InstanceId, false, out streamer))
            {
                if (streamer.SessionInfo.Id == isCameraStreamingAction.WebSessionInfo.Id)
                {
                    result = true;
                }
            }

            isCameraStreamingAction.PostResult(result);
            if (UnitTestNotificationPort != null)
            {
                UnitTestNotificationPort.Post(result);
            }
        }

        /// <summary>
        /// Stops one user's streamers of one client kind only: MobileSessions true kicks non-web
        /// streamers, and false kicks web streamers, leaving the user's other kind running.
        /// </summary>
        private void OnKick(KickUserFromCamerasNotification message)
        {
            foreach (IVideoStreamer videoStreamer in m_streamerCache.ActiveStreamers)
            {
                if (videoStreamer.SessionInfo.UserName == message.Name)
                {
                    if ((message.MobileSessions && !videoStreamer.IsWebSession) || (!message.MobileSessions && videoStreamer.IsWebSession))
                    {
                        IVideoStreamer removedStraemer;
                        if (m_streamerCache.TryRemoveStreamer(videoStreamer.InstanceId, out removedStraemer))
                        {
                            videoStreamer.Stop();
                        }
                    }
                }
            }
            if (UnitTestNotificationPort != null)
            {
                UnitTestNotificationPort.Post(message);
            }
        }

        /// <summary>
        /// Handles a mobile HTTP video request. It fails with an API error for an unknown camera,
        /// or an HTTP 400 if the cache cannot create the streamer; otherwise it starts the streamer
        /// on the request's own context.
        /// </summary>
        private void OnMobileVideoRequestNotification(MobileVideoRequestNotification message)
        {
            Camera camera = m_sdkMaster.GetEntity(message.CameraGuid) as Camera;
            if (camera == null)
            {
                RestApiException apiException = RestApiException.From(new VideoException(VideoExceptionCode.CameraNotFound, StringId.CameraNotFound));
                message.Context.SendApiError(apiException);
                return;
            }

            Guid instanceId;
            try
            {
                instanceId = m_streamerCache.CreateMobileStreamer(message.CameraGuid, message.SessionInfo,
                        message.StreamingVersion, message.H264, message.Protocol);
            }
            catch (Exception e)
            {
                m_logger.TraceError(e, "Error creating mobile streamer");
                message.Context.SendHttpError(System.Net.HttpStatusCode.BadRequest);
                return;
            }

            // Mobile streamers always use the invariant culture; only web V1 MJPEG streamers
            // receive the user's culture.
            m_streamerCache.InitializeAndStartStreamer(instanceId, m_serverId, message.Context, m_queue, m_videoStreamingActionPort, CultureInfo.InvariantCulture, this, message.StartTime);
            if (UnitTestNotificationPort != null)
            {
                UnitTestNotificationPort.Post(message);
            }
        }

        /// <summary>
        /// A playback command from a client. Commands from a session other than the streamer's are
        /// dropped with no reply. Accepted ones reset the idle timeout and are forwarded with the
        /// streamer attached.
        /// </summary>
        private void OnPlaybackActionNotification(PlaybackActionNotification message)
        {
            IVideoStreamer streamer;
            if (m_streamerCache.TryGetStreamer(message.InstanceId, true, out streamer))
            {
                if (message.SessionInfo.Id != streamer.SessionInfo.Id)
                {
                    return;
                }

                streamer.ResetVideoTimeout();
                HttpStreaming.StreamerPlaybackActionNotification notification = new HttpStreaming.StreamerPlaybackActionNotification(streamer, message);
                m_streamerPlaybackActionNotificationPort.Post(notification);
            }
        }

        /// <summary>
        /// Serving a playlist runs on a thread-pool task so the streaming queue is not held.
        /// Unknown instance ids get no response here.
        /// </summary>
        private void OnHlsPlaylistRequest(MobileHlsPlaylistHandlerNotification message)
        {
            IVideoStreamer streamer;
            if (m_streamerCache.TryGetStreamer(message.InstanceId, true, out streamer))
            {
                Task.Factory.StartNew(() =>
                {
                    var hlsStreamer = streamer as IMobileHlsVideoInstanceStreamer;
                    if (message.IsMasterRequest)
                    {
                        hlsStreamer.HandleMasterPlaylistRequest(message.Context);
                    }
                    else
                    {
                        hlsStreamer.HandlePlaylistRequest(message.Context);
                    }
                });
            }
        }

        /// <summary>
        /// Each TS segment request is queued on the HLS streamer from a task, for the same reason
        /// as playlist requests.
        /// </summary>
        private void OnHlsTsFileRequest(MobileHlsTsFileRequestNotification message)
        {
            IVideoStreamer streamer;
            if (m_streamerCache.TryGetStreamer(message.InstanceId, true, out streamer))
            {
                Task.Factory.StartNew(() =>
                {
                    var hlsStreamer = streamer as IMobileHlsVideoInstanceStreamer;
                    hlsStreamer.EnqueueTsFileRequest(message);
                });
            }
        }

        /// <summary>
        /// Keep-alive from a client that keeps a streamer from timing out. A null message or an
        /// unknown instance id is ignored.
        /// </summary>
        private void OnResetStreamTimeout(ResetStreamTimeoutNotification message)
        {
            if (message == null)
            {
                return;
            }

            IVideoStreamer streamer;
            m_streamerCache.TryGetStreamer(message.InstanceId, false, out streamer);
            if (streamer != null)
            {
                streamer.ResetVideoTimeout();
            }
        }

        /// <summary>
        /// Creates a web streamer and answers the start request. V1 MJPEG without H264 starts at
        /// once through the cache. Every other combination only replies with a stream URL; the
        /// pending streamer is started when OnWebVideoRequestNotification receives a request for
        /// that instance id.
        /// </summary>
        private void OnStartWebStreaming(StartWebVideoStreamingAction startWebVideoStreamingAction)
        {
            if (startWebVideoStreamingAction.Timeout)
            {
                return;
            }

            m_logger.TraceDebug("Received StartWebVideoStreamingAction request {0}", startWebVideoStreamingAction);

            try
            {
                Camera camera = m_sdkMaster.GetEntity(startWebVideoStreamingAction.Camera) as Camera;
                if (camera == null)
                {
                    // The camera has to exist in the engine before a streamer is created for it.
                    startWebVideoStreamingAction.PostFailure(new SecurityCenterException(StringId.CameraNotFound));
                    return;
                }

                Guid instanceId;
                try
                {
                    instanceId = m_streamerCache.CreateWebStreamer(startWebVideoStreamingAction.Camera, startWebVideoStreamingAction.WebSessionInfo,
                        startWebVideoStreamingAction.H264, startWebVideoStreamingAction.Version, startWebVideoStreamingAction.Protocol);
                }
                catch (Exception e)
                {
                    startWebVideoStreamingAction.PostFailure(new SecurityCenterException(StringId.VideoAdaptive, e));
                    return;
                }

                if (!startWebVideoStreamingAction.H264 && startWebVideoStreamingAction.Version == 1)
                {
                    // This branch posts no result here; the action itself is handed to the cache.
                    m_streamerCache.InitializeAndStartWebMjpegV1Streamer(instanceId, m_serverId, startWebVideoStreamingAction,
                        m_queue, m_videoStreamingActionPort, startWebVideoStreamingAction.UserCulture, this);
                }
                else
                {
                    // The scheme follows SecureConnection, and the session id is URL-encoded
                    // because it becomes a query value.
                    var url = string.Format("{0}://{1}/Video/Cameras/Stream?instanceid={2}&SessionId={3}",
                        startWebVideoStreamingAction.SecureConnection ? "https" : "http",
                        startWebVideoStreamingAction.UrlHost, instanceId,
                        HttpUtility.UrlEncode(startWebVideoStreamingAction.WebSessionInfo.Id));

                    startWebVideoStreamingAction.PostResult(new StartWebVideoStreamingActionResult(instanceId, string.Empty, url));
                }

                m_logger.TraceDebug("Added streamer with instance id {0}", instanceId);

                // Metering starts here for web streamers only, tagged with the host the client
                // used.
                if (m_startMeteringNotificationPort != null)
                {
                    var notification = new StartMeteringStreamingNotification(startWebVideoStreamingAction.Camera, instanceId, startWebVideoStreamingAction.UrlHost);
                    m_startMeteringNotificationPort.Post(notification);
                }
            }
            catch (Exception e)
            {
                startWebVideoStreamingAction.PostFailure(new SecurityCenterException(StringId.VideoAdaptive, e));
            }
        }

        private void OnStopCameraStreaming(StopCameraStreamingNotification message)
        {
            foreach (IVideoStreamer videoStreamer in m_streamerCache.ActiveStreamers)
            {
                // Guid.Empty as the camera id stops every active streamer on every camera.
                if (videoStreamer.CameraGuid == message.CameraId || message.CameraId == Guid.Empty)
                {
                    IVideoStreamer removedStreamer;
                    if (m_streamerCache.TryRemoveStreamer(videoStreamer.InstanceId, out removedStreamer))
                    {
                        videoStreamer.Stop();
                    }
                }
            }

            if (UnitTestNotificationPort != null)
            {
                UnitTestNotificationPort.Post(message);
            }
        }

        /// <summary>
        /// Stops a web streamer only if the request comes from the session that owns it.
        /// </summary>
        private void OnStopWebStreaming(StopWebVideoStreamingNotification message)
        {
            IVideoStreamer streamer;
            if (m_streamerCache.TryGetStreamer(message.InstanceId, true, out streamer))
            {
                if (streamer.SessionInfo.Id == message.WebSessionId)
                {
                    IVideoStreamer removedStreamer;
                    if (m_streamerCache.TryRemoveStreamer(message.InstanceId, out removedStreamer))
                    {
                        streamer.Stop();
                    }
                }

                if (m_stopMeteringNotificationPort != null)
                {
                    var notification = new StopMeteringStreamingNotification(streamer.CameraGuid, streamer.InstanceId, streamer.OutboundBytesCount);
                    m_stopMeteringNotificationPort.Post(notification);
                }
            }
        }

        /// <summary>
        /// Stops every streamer owned by the given session id, whether web or mobile.
        /// </summary>
        private void OnStopWebVideoStreamingForSession(StopWebVideoStreamingForSessionNotification message)
        {
            foreach (IVideoStreamer videoStreamer in m_streamerCache.ActiveStreamers)
            {
                if (videoStreamer.SessionInfo.Id == message.SessionId)
                {
                    IVideoStreamer removedStreamer;
                    if (m_streamerCache.TryRemoveStreamer(videoStreamer.InstanceId, out removedStreamer))
                    {
                        videoStreamer.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Continuation of the PTZ privilege check; a null exception means the check passed. The
        /// command is then wrapped and queued on the live source, and the original request is
        /// answered when the wrapper completes or fails.
        /// </summary>
        private void OnValidatePtzPrivilege(DoPtzAction message, SecurityCenterException validatePrivilegeResult,
            ILiveVideoSource videoSource, byte securityLevel)
        {
            if (validatePrivilegeResult == null)
            {
                var doConverterPtzAction = new DoConverterPtzAction(message);
                // Nothing returned from DoConverterPtzAction
                doConverterPtzAction.ActivateChoiceIgnoreTimeout(m_queue, success => OnDoConverterPtzResult(message), error => message.PostFailure(error));

                // The security level lets the source order or refuse this command against commands
                // from other users.
                videoSource.EnqueueDoPtz(doConverterPtzAction, securityLevel);
            }
            else
            {
                // A denial is reported as CameraAccessDenied, carrying the privilege check's
                // localized message.
                message.PostFailure(new VideoException(VideoExceptionCode.CameraAccessDenied, validatePrivilegeResult.LanguageResourceInfo));
            }
        }

        /// <summary>
        /// Handles the HTTP request a web client makes against a stream URL. A pending streamer,
        /// created by OnStartWebStreaming but not yet started, is tried before an active one; when
        /// neither exists the reply is HTTP 204.
        /// </summary>
        private void OnWebVideoRequestNotification(WebVideoRequestNotification message)
        {
            IVideoStreamer streamer;
            //Search for pending streamer.Pending mean instancid created but the streamer workflow has not completed yet.
            if (!m_streamerCache.TryGetPendingStreamer(message.InstanceId, out streamer))
            {
                //Try with non pending streamer. Full featured streamer
                if (!m_streamerCache.TryGetStreamer(message.InstanceId, true, out streamer))

                {
                    //Error
                    message.ListenerContext.SendHttpError(System.Net.HttpStatusCode.NoContent);
                    return;
                }
            }

            //V1
            WebMjpegVideoStreamerV1 v1Streamer = streamer as WebMjpegVideoStreamerV1;
            if (v1Streamer != null)
            {
                //for mjpeg 1.0
                message.ListenerContext.Response.Headers.Add("Cache-Control", "no-cache, must-revalidate");
                message.ListenerContext.Response.Headers.Add("Pragma", "no-cache");
                message.ListenerContext.Response.Headers.Add("Expires", "Mon, 26 Jul 1997 05:00:00 GMT");

                v1Streamer.ReturnNextFrameAsync(message.ListenerContext);
                return;
            }
            else
            {
                // Non-V1 streamers start on this request's context, wrapped to the context type
                // the cache expects, using the invariant culture.
                m_streamerCache.InitializeAndStartStreamer(message.InstanceId, m_serverId, new HttpListenterContextWrapper(message.ListenerContext), m_queue, m_videoStreamingActionPort, CultureInfo.InvariantCulture, this, message.StartTime);
                if (UnitTestNotificationPort != null)
                {
                    UnitTestNotificationPort.Post(message);
                }
            }
        }

        #endregion Messages Callbacks

        #region IVideoWorkflow

        /// <summary>
        /// Second start-up step. It fetches outbound ports, binds handlers to the streaming queue,
        /// logs the stream duration limit and arms the first cleanup tick.
        /// </summary>
        public void Activate(Common.Ccr.IPortManager ports)
        {
            m_mainQueue = ports.Queue;

            m_streamingQueue = ports.StreamingQueue;

            m_videoStreamingActionPort = ports.Get<StartVideoStreamingAction>();
            m_streamerPlaybackActionNotificationPort = ports.Get<HttpStreaming.StreamerPlaybackActionNotification>();
            m_validateActivityAndGetCultureCommandPort = ports.Get<ValidateActivityAndGetCultureCommand>();
            m_activityTrailNotificationPort = ports.Get<ActivityTrailNotification>();
            m_validatePrivilegeCommandPort = ports.Get<ValidatePrivilegeCommand>();

            // Metering is optional: TryGet leaves these ports null when no metering component
            // registered them.
            m_startMeteringNotificationPort = ports.TryGet<StartMeteringStreamingNotification>();
            m_stopMeteringNotificationPort = ports.TryGet<StopMeteringStreamingNotification>();
            
            // Control and lifecycle messages are bound as one exclusive handler group on the
            // streaming queue. Frame and segment request handlers are bound on their own below.
            MessageDispatcher.ActivateExclusiveHandlers(m_streamingQueue,
                                             MessageHandler.Set(m_timerPort, OnCleanup),
                                             MessageHandler.Set(m_kickUserFromCamerasPort, OnKick),
                                             MessageHandler.Set(m_stopCameraStreamingNotificationPort, OnStopCameraStreaming),
                                             MessageHandler.Set(m_startWebVideoStreamingActionPort, OnStartWebStreaming),
                                             MessageHandler.Set(m_isCameraStreamingActionPort, OnIsCameraStreaming),
                                             MessageHandler.Set(m_stopwebVideoStreamingNotificationPort, OnStopWebStreaming),
                                             MessageHandler.Set(m_getAllVideoStreamersPorts, OnGetAllVideoStreamers),
                                             MessageHandler.Set(m_playbackActionNotificationPort, OnPlaybackActionNotification),
                                             MessageHandler.Set(m_getLastFrameTimeActionPort, OnGetLastFrameTimeAction),
                                             MessageHandler.Set(m_doPtzPort, OnDoPtz),
                                             MessageHandler.Set(m_stopWebStreamingForSessionPort, OnStopWebVideoStreamingForSession),
                                             MessageHandler.Set(m_resetStreamTimeoutNotificationPort, OnResetStreamTimeout));

            MessageDispatcher.ActivateHandler(m_streamingQueue, m_videoRequestNotificationPort, OnMobileVideoRequestNotification);
            MessageDispatcher.ActivateHandler(m_streamingQueue, m_webVideoRequestNotificationPort, OnWebVideoRequestNotification);
            MessageDispatcher.ActivateHandler(m_streamingQueue, m_mobileHlsPlaylistHandlerNotificationPort, OnHlsPlaylistRequest);
            MessageDispatcher.ActivateHandler(m_streamingQueue, m_mobileHlsTsFileRequestNotificationPort, OnHlsTsFileRequest);

            var logger = GlobalLogManager.GetClassLogger(GetType());
            // A limit of zero or less means streams have no duration limit.
            if (VideoStreamerBase.VideoLimitInMinutes <= 0d)
            {
                logger.TraceInformation("No duration limit to video streams");
            }
            else
            {
                logger.TraceInformation("Limit video stream to {0} minutes", VideoStreamerBase.VideoLimitInMinutes);
            }

            MessageDispatcher.ActivateTimer(m_streamingQueue, m_interval, m_timerPort);
        }

        /// <summary>
        /// First start-up step. It stores the engine and queue, builds the streamer cache for this
        /// server id, and adds every inbound port so other components can post to them.
        /// </summary>
        public void Initialize(IEngine sdkMaster, Common.Ccr.IPortManager ports, String installationDirectory, ServerFarmConfiguration serverConfig)
        {
            m_sdkMaster = sdkMaster;
            m_queue = ports.Queue;

            m_serverId = serverConfig.InstanceId;
            m_streamerCache = new StreamerCache(m_serverId, m_queue);

            ports.Add(m_videoRequestNotificationPort);
            ports.Add(m_webVideoRequestNotificationPort);
            ports.Add(m_playbackActionNotificationPort);
            ports.Add(m_kickUserFromCamerasPort);
            ports.Add(m_stopCameraStreamingNotificationPort);
            ports.Add(m_startWebVideoStreamingActionPort);
            ports.Add(m_stopwebVideoStreamingNotificationPort);
            ports.Add(m_getAllVideoStreamersPorts);
            ports.Add(m_isCameraStreamingActionPort);
            ports.Add(m_getLastFrameTimeActionPort);
            ports.Add(m_doPtzPort);
            ports.Add(m_stopWebStreamingForSessionPort);
            ports.Add(m_resetStreamTimeoutNotificationPort);
            ports.Add(m_mobileHlsPlaylistHandlerNotificationPort);
            ports.Add(m_mobileHlsTsFileRequestNotificationPort);
        }

        #endregion IVideoWorkflow

        #region Private methods

        /// <summary>
        /// Posts a live-video activity trail for a session. The continuation is registered before
        /// the command is posted, so the reply cannot arrive with no handler waiting.
        /// </summary>
        private void SendEntityActivityTrail(String sessionId, String streamName, Guid cameraId, Boolean webClientSession, ActivityType activityType)
        {
            var command = new ValidateActivityAndGetCultureCommand(activityType);
            command.ActivateChoiceIgnoreTimeout(m_queue, success =>
            {
                // Workspace is shut down.
                if (command.Result == null)
                {
                    return;
                }

                // The command's result is the culture used to localize the description, with the
                // stream name filled into it.
                var trailDescription = StringManager.GetString(command.Result, StringId.ActivityTrailLiveVideoSourceDescription, streamName);

                ActivityTrailInfo trailInfo;
                // The trail type follows the client kind: mobile devices and web clients get
                // different trail info classes.
                if (!webClientSession)
                {
                    trailInfo = new MobileDeviceActivityTrailInfo(activityType, trailDescription, cameraId);
                }
                else
                {
                    trailInfo = new WebClientActivityTrailInfo(activityType, trailDescription, cameraId);
                }

                var trailMessage = new ActivityTrailNotification(sessionId, trailInfo);
                m_activityTrailNotificationPort.Post(trailMessage);
            });

            m_validateActivityAndGetCultureCommandPort.Post(command);
        }

        /// <summary>
        /// Posts one playback activity trail for each non-empty range in every audit report.
        /// Example: two reports of three ranges each, with one range of equal start and end, give
        /// five notifications.
        /// </summary>
        private void SendPlaybackActivityTrail(String sessionId, Guid cameraId, Boolean webClientSession, Collection<PlaybackAuditReport> playbackAuditReports)
        {
            if (playbackAuditReports == null || !playbackAuditReports.Any())
            {
                return;
            }

            var command = new ValidateActivityAndGetCultureCommand(ActivityType.Playback);
            command.ActivateChoiceIgnoreTimeout(m_queue, success =>
            {
                // Workspace is shut down.
                if (command.Result == null)
                {
                    return;
                }

                foreach (PlaybackAuditReport playbackAuditReport in playbackAuditReports)
                {
                    foreach (PlaybackRange playbackRange in playbackAuditReport.PlaybackRanges)
                    {
                        // Ranges that start and end at the same time are skipped, since no video
                        // was actually shown.
                        if (playbackRange.StartTime == playbackRange.EndTime)
                        {
                            continue;
                        }

                        // The camera is resolved again for each range; an unknown camera falls
                        // back to the server's local time zone.
                        var camera = m_sdkMaster.GetEntity(cameraId) as Camera;
                        var timeZone = camera != null ? camera.TimeZone : TimeZoneInfo.Local;
                        // Start and end are converted to the camera's zone and formatted with the
                        // returned culture before being filled into the description.
                        var descriptionString = StringManager.GetString(command.Result, StringId.ActivityTrailPlaybackDescription,
                            TimeZoneInfo.ConvertTimeBySystemTimeZoneId(playbackRange.StartTime, timeZone.Id).ToString(command.Result),
                            TimeZoneInfo.ConvertTimeBySystemTimeZoneId(playbackRange.EndTime, timeZone.Id).ToString(command.Result));

                        ActivityTrailInfo trailInfo;
                        if (!webClientSession)
                        {
                            // The trail is timestamped with the end of the range's SeenWithin
                            // period, converted to UTC.
                            trailInfo = new MobileDeviceActivityTrailInfo(ActivityType.Playback, descriptionString, cameraId)
                                        { Timestamp = playbackRange.SeenWithin.EndTime.ToUniversalTime() };
                        }
                        else
                        {
                            trailInfo = new WebClientActivityTrailInfo(ActivityType.Playback, descriptionString, cameraId)
                                        { Timestamp = playbackRange.SeenWithin.EndTime.ToUniversalTime() };
                        }

                        ActivityTrailNotification trailMessage = new ActivityTrailNotification(sessionId, trailInfo);
                        m_activityTrailNotificationPort.Post(trailMessage);
                    }
                }
            });

            // Posted only after the continuation above is registered, as in
            // SendEntityActivityTrail.
            m_validateActivityAndGetCultureCommandPort.Post(command);
        }

        #endregion Private methods
    }
}
