/*
 * Keeps one shared cache of live video sources, one per camera and codec, plus per-instance
 * playback sources, and tracks which client sessions hold which streamers. Initialize registers
 * the incoming ports, subscribes to engine events and prepares the default image and playback
 * cache folder. Activate must follow, because it binds the handlers to the message queue and arms
 * the two self-rearming timers. A start request is privilege-checked through a posted command and
 * then continues in OnStartVideoStreamingPostValidation on the queue. Playback actions move a
 * streamer from a live source to its own playback source and back, with each closed streamer
 * releasing its session entry and, once unused, its source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Lantedor.Diagnostics;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mobile.Common;
using Lantedor.Mobile.Common.Ccr;
using Lantedor.Mobile.Common.Configuration;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Mobile.Common.Messages.Web;
using Lantedor.Mobile.Resources;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Media;
using Lantedor.Sdk.Streaming.Mobile;

namespace Lantedor.Mobile.Interop.Video
{
  /// <summary>
  /// This class contains the business logic to handle video streaming for
  /// live (Stratos) and playback (Archiver)
  /// </summary>
  internal class VideoSourceCache : IVideoSubWorkflow, IDisposable, IConfigChangedHandler<SecurityCenterOptions>
  {
    #region Fields

    /// <summary>
    /// Streamers grouped by session id. It is locked on itself rather than on
    /// m_lockCacheAndPendings; where both are held, the shown code takes the cache lock first, and
    /// OnStreamingPortClosed releases this lock before taking the cache lock.
    /// </summary>
    internal readonly Dictionary<string, SessionVideoStreams> SessionStreamingPorts =
      new Dictionary<string, SessionVideoStreams>();

    /// <summary>
    /// Lookups use the camera GUID plus "264" or "MJPEG" for live sources and the streamer instance
    /// id for playback sources, so one camera can have one live source per codec. Reads and writes
    /// go under m_lockCacheAndPendings.
    /// </summary>
    internal readonly Dictionary<string, IVideoSource> VideoCache = new Dictionary<string, IVideoSource>();
    /// <summary>
    /// Guards VideoCache; taken again on the same thread in nested calls, which Monitor-based lock
    /// allows.
    /// </summary>
    private readonly object m_lockCacheAndPendings = new object();
    /// <summary>
    /// Incoming ports: Initialize adds them to the port manager and Activate binds their handlers
    /// on the main queue.
    /// </summary>
    private readonly MessagePort<GetAllVideoSourcesCommand> m_portGetAllVideoConverters
      = new MessagePort<GetAllVideoSourcesCommand>();
    private readonly MessagePort<StartVideoStreamingAction> m_portStartVideoStreaming
      = new MessagePort<StartVideoStreamingAction>();
    private readonly MessagePort<HttpStreaming.StreamerPlaybackActionNotification>
      m_portStreamerPlaybackActionNotification = new MessagePort<HttpStreaming.StreamerPlaybackActionNotification>();
    private readonly MessagePort<StreamerClosedNotification> m_portStreamingPortClosedNotification
      = new MessagePort<StreamerClosedNotification>();
    /// <summary>
    /// Timer port; each tick is handled by OnKeepSessionsAlive, which re-arms it.
    /// </summary>
    private readonly MessagePort<DateTime> m_timerKeepAlivePort = new MessagePort<DateTime>();
    /// <summary>
    /// Timer port for OnRefreshVideoStreamingLevel, which re-arms it with either this interval or a
    /// shorter one.
    /// </summary>
    private readonly MessagePort<DateTime> m_timerRefreshVideoStreamingLevel = new MessagePort<DateTime>();

    private static readonly TimeSpan RefreshVideoStreamingLevelInterval = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Static, so OnConfigurationChanged on any instance changes it for all of them.
    /// </summary>
    internal static TimeSpan SeekTimeSpan = TimeSpan.FromSeconds(20);

    /// <summary>
    /// Initial keep-alive period; SetKeepAliveInterval can replace it.
    /// </summary>
    private TimeSpan m_intervalKeepAlive = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Null when no JPEG encoder is installed, because FirstOrDefault finds none.
    /// </summary>
    private readonly ImageCodecInfo m_jpegEncoder;

    private MessagePort<ActivityTrailNotification> m_activityTrailNotificationPort;
    /// <summary>
    /// Filled with the JPEG of the placeholder image in Initialize; its buffer is handed to every
    /// live MJPEG source.
    /// </summary>
    private MemoryStream m_defaultImage;
    private bool m_disposed;
    private IFailSafeEnforcer m_failSafeEnforcer;
    private MessagePort<KeepMobileSessionAliveNotification> m_keepSessionAliveNotificationPort;
    private MessagePort<KeepWebSessionAliveNotification> m_keepWebSessionAliveNotificationPort;
    private ILogger m_logger;
    private IPlaybackCacheController m_playbackCacheController;
    private MessageQueue m_queue;
    private IEngine m_sdkMaster;
    private MessagePort<StopCameraStreamingNotification> m_stopCameraStreamingNotificationPort;
    private MessageQueue m_timeConsumingQueue;
    private MessagePort<UpdateVideoStreamingLevelNotification> m_updateVideoStreamingLevelNotificationPort;
    private MessagePort<ValidateActivityAndGetCultureCommand> m_validateActivityAndGetCultureCommandPort;
    private MessagePort<ValidateEventAndGetCultureCommand> m_validateEventAndGetCultureCommandPort;
    private MessagePort<ValidatePrivilegeCommand> m_validatePrivilegeCommandPort;
    #endregion

    /// <summary>
    /// Port used only by unit test to be notified about end of message processing
    /// </summary>
    internal MessagePort<object> UnitTestNotificationPort { get; set; }

    /// <summary>
    /// Initializes a new instance of the VideoSourceCache class.
    /// </summary>
    public VideoSourceCache():this(null, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the VideoSourceCache class.
    /// </summary>
    /// <param name="failSafeEnforcer">Programs limit</param>
    /// <param name="playbackCacheController">Controller to switch to playback source when live source is disposed, use
    /// only for test</param>
    internal VideoSourceCache(IFailSafeEnforcer failSafeEnforcer, IPlaybackCacheController playbackCacheController)
    {
      // The logger must exist before any other step, since Initialize and the handlers log through
      // it.
      m_logger = GlobalLogManager.CreateInstanceLogger(this, "VideoSourceCache");

      // A caller-supplied enforcer is used as given; otherwise a default one is built.
      m_failSafeEnforcer = failSafeEnforcer ?? new FailSafeEnforcer();
      // May stay null here; Initialize then creates the engine-backed wrapper.
      m_playbackCacheController = playbackCacheController;

      m_jpegEncoder = ImageCodecInfo.GetImageEncoders().FirstOrDefault(codec => codec.FormatID == ImageFormat.Jpeg.Guid);

      // Static value set on every construction, so it affects all video sources, not only those of
      // this instance.
      AbstractVideoSource.TimerIntervalMs = 5000;
    }

    /// <summary>
    /// Standard dispose pattern: the managed work runs once, guarded by m_disposed.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      if (!m_disposed)
      {
        if (disposing)
        {
          if (m_logger != null)
          {
            m_logger.Dispose();
          }

          if (m_playbackCacheController != null)
          {
            m_playbackCacheController.Dispose();
          }

          if (m_defaultImage != null)
          {
            m_defaultImage.Dispose();
          }

          if (m_sdkMaster != null)
          {
            // Unhooks the handlers attached in Initialize so the engine no longer calls into a
            // disposed instance.
            m_sdkMaster.EntityRemoved -= OnSdkMasterEntityRemoved;
            m_sdkMaster.LoggedOff -= OnSdkMasterLoggedOff;
            m_sdkMaster = null;
          }

          if (m_failSafeEnforcer != null)
          {
            m_failSafeEnforcer.Dispose();
          }

          // Closes every cached source, live and playback, without emptying the dictionary.
          foreach (var keyValuePair in VideoCache)
          {
            keyValuePair.Value.Close();
          }
        }

        // Nulling these makes later handler calls fail on null rather than use disposed objects.
        m_failSafeEnforcer = null;
        m_logger = null;
        m_defaultImage = null;
        m_disposed = true;
      }
    }

    #region IConfigChangedHandler<SecurityCenterOptions>
    public void OnConfigurationChanged(SecurityCenterOptions newConfig)
    {
      // Converts the configured seconds, e.g. 30 gives a 30-second SeekTimeSpan.
      SeekTimeSpan = TimeSpan.FromSeconds(newConfig.PlaybackSeekTimeInSeconds);
    }
    #endregion

    /// <summary>
    /// Reports only sources that currently have streamers, as a snapshot of their counters and
    /// state.
    /// </summary>
    private void OnGetAllVideoConverters(GetAllVideoSourcesCommand command)
    {
      IEnumerable<VideoSourceData> videoSources;
      lock (m_lockCacheAndPendings)
      {
        // The projection is materialised by ToArray inside the lock, so the live sources are read
        // while the cache cannot change.
        videoSources = VideoCache.Values
          .Where(videoSource => videoSource.StreamersCount > 0)
          .Select(videoSource => new VideoSourceData
          {
            CameraName = videoSource.CameraName,
            CameraId = videoSource.CameraId,
            StreamersCount = videoSource.StreamersCount,
            CounterSentFramesPerSecond = videoSource.CounterSentFramesPerSecond,
            CountReceivedKiloBytesPerSecond = videoSource.CountReceivedKiloBytesPerSecond,
            CountSentKiloBytesPerSecond = videoSource.CountSentKiloBytesPerSecond,
            CounterReceivedFramesPerSecond = videoSource.CounterReceivedFramesPerSecond,
            State = videoSource.State,
            IsLive = videoSource.IsLive,
            StreamType = videoSource.StreamType,
          }).ToArray();
      }

      command.PostResult(videoSources.ToArray());
    }

    /// <summary>
    /// Posts one keep-alive per session that holds streamers, to the web or mobile port according
    /// to the flag set when the session entry was created.
    /// </summary>
    private void OnKeepSessionsAlive(DateTime timer)
    {
      try
      {
        lock (SessionStreamingPorts)
        {
          foreach (var sessionStreamer in SessionStreamingPorts)
          {
            if (sessionStreamer.Value.WebClientSession)
            {
              var webClientKeepAlive = new KeepWebSessionAliveNotification(sessionStreamer.Key);
              m_keepWebSessionAliveNotificationPort.Post(webClientKeepAlive);
            }
            else
            {
              var keepAlive = new KeepMobileSessionAliveNotification(sessionStreamer.Key);
              m_keepSessionAliveNotificationPort.Post(keepAlive);
            }
          }
        }
      }
      finally
      {
        // Re-arming in finally keeps the keep-alive chain running even when a post throws.
        MessageDispatcher.ActivateTimer(m_queue, m_intervalKeepAlive, m_timerKeepAlivePort);
      }
    }

    /// <summary>
    /// SwitchToLive handles its own action fully; every other action is applied to a playback
    /// source, created on demand.
    /// </summary>
    private void OnPlaybackActionNotification(HttpStreaming.StreamerPlaybackActionNotification message)
    {
      m_logger.TraceInformation("Received playback action {0} for camera {1}", message.PlaybackActionNotification, message.Streamer.CameraGuid);

      if (message.PlaybackActionNotification.VideoControlType == VideoControlType.SwitchToLive)
      {
        SwitchToLive(message);
        return;
      }

      //Could fail if camera became inactive and source not closed correctly
      var videoSource = SwitchToPlaybackIfNecessary(message);
      // Null when no playback source could be found or built, so the action is dropped.
      if (videoSource == null)
      {
        return;
      }
      videoSource.EnqueuePlaybackAction(message.PlaybackActionNotification);
    }

    /// <summary>
    /// Publishes the load level computed by GetVideoStreamingLevel and picks the next check time
    /// from it.
    /// </summary>
    private void OnRefreshVideoStreamingLevel(DateTime obj)
    {
      // Starts at 10 so that a failure inside GetVideoStreamingLevel still leads to the shorter
      // retry interval below.
      int streamingLevel = 10;
      try
      {
        streamingLevel = GetVideoStreamingLevel();
        m_updateVideoStreamingLevelNotificationPort.Post(new UpdateVideoStreamingLevelNotification(streamingLevel));
      }
      catch (Exception ex)
      {
        m_logger.TraceWarning(ex, "Error refreshing video streaming level.");
      }
      finally
      {
        // Exactly 10 gives a 15-second retry; any other value, including one above 10, waits the
        // regular one minute.
        var nextInterval = streamingLevel == 10 ? TimeSpan.FromSeconds(15) : RefreshVideoStreamingLevelInterval;
        MessageDispatcher.ActivateTimer(m_queue, nextInterval, m_timerRefreshVideoStreamingLevel);
      }
    }

    /// <summary>
    /// Runs from the engine event rather than through the queue, so it reads the cache under the
    /// lock itself.
    /// </summary>
    private void OnSdkMasterEntityRemoved(object sender, EntityRemovedEventArgs e)
    {
      // only stop streaming when the removed camera has a video source
      lock (m_lockCacheAndPendings)
      {
        if (e.EntityType == EntityType.Camera && VideoCache.Any(kvp => kvp.Value.CameraId == e.EntityGuid))
        {
          var notification = new StopCameraStreamingNotification(e.EntityGuid);
          m_stopCameraStreamingNotificationPort.Post(notification);
        }
      }
    }

    /// <summary>
    /// Unlike entity removal, log-off posts a stop notification whatever the cache holds.
    /// </summary>
    private void OnSdkMasterLoggedOff(object sender, LoggedOffEventArgs e)
    {
      var notification = new StopCameraStreamingNotification(Guid.Empty);
      m_stopCameraStreamingNotificationPort.Post(notification);
    }

    /// <summary>
    /// Second stage of a start request, run on the queue once the privilege command answers;
    /// SwitchToLive also calls it directly with a null result.
    /// </summary>
    private void OnStartVideoStreamingPostValidation(StartVideoStreamingAction message,
      SecurityCenterException validatePrivilegeResult)
    {
      // A non-null result is the denial raised by the privilege check.
      if (validatePrivilegeResult != null)
      {
        message.PostFailure(new VideoException(VideoExceptionCode.Other, validatePrivilegeResult.LanguageResourceInfo));
        return;
      }

      IVideoSource videoSource;
      // Live request: reuse or create the shared source for this camera and codec, all under the
      // cache lock so two requests cannot both create it.
      if (!message.StartTime.HasValue)
      {
        lock (m_lockCacheAndPendings)
        {
          // ValidateFailSafeBouncer posts the failure itself, so this path just returns.
          if (!ValidateFailSafeBouncer(message))
          {
            return;
          }

          // Key example: camera GUID text followed by "264" for an H.264 streamer or "MJPEG"
          // otherwise.
          if (VideoCache.TryGetValue(message.VideoStreamer.CameraGuid + (message.VideoStreamer.IsStreamingH264 ? "264" : "MJPEG"), out videoSource))
          {
            // The existing source only gains a streamer; the session map and activity trail are
            // updated as they are for a new source.
            UpdateSessionStreamers(message.VideoStreamer);
            SendEntityConnectionActivityTrail(message.VideoStreamer.SessionInfo.Id, videoSource.StreamName,
              videoSource.CameraId, message.VideoStreamer.IsWebSession, true);

            videoSource.Add(message.VideoStreamer);
            message.PostResult(videoSource.StreamName);
            return;
          }

          // InitializeLiveConverter adds the source to the cache and the streamer to it; only
          // VideoException is turned into a reply failure.
          try
          {
            videoSource = InitializeLiveConverter(message.VideoStreamer);
          }
          catch (VideoException ex)
          {
            message.PostFailure(ex);
            return;
          }
        }
      }
      else
      {
        // Playback request: each gets its own playback source, seeded with an empty frame at the
        // requested start time.
        try
        {
          var frameContent = new VideoFrameContent(new byte[0], message.StartTime.Value);
          // After the source opens, a SpecificTime action asks it to jump to StartTime.
          videoSource = InitializePlaybackConverter(frameContent, message.VideoStreamer, null);
          ((IPlaybackVideoSource)videoSource).EnqueuePlaybackAction(
            new PlaybackActionNotification(message.VideoStreamer.SessionInfo, message.VideoStreamer.InstanceId,
            VideoControlType.SpecificTime) { Parameter = message.StartTime });
        }
        catch (VideoException ex)
        {
          message.PostFailure(ex);
          return;
        }
      }

      message.PostResult(videoSource.StreamName);
    }

    /// <summary>
    /// First stage of a start request, run on the queue: drops timed-out requests, rejects when the
    /// engine is offline, then asks for the privilege check.
    /// </summary>
    private void OnStartVideoStreamingPreValidation(StartVideoStreamingAction message)
    {
      // A request flagged as timed out gets no reply; only the unit-test port sees it.
      if (message.Timeout)
      {
        if (UnitTestNotificationPort != null)
        {
          UnitTestNotificationPort.Post(message);
        }
        return;
      }

      if (!m_sdkMaster.IsConnected)
      {
        message.PostFailure(new VideoException(VideoExceptionCode.ConnectionFailure,
          new LanguageResourceInfo((int)LanguageResourceEnum.EngineNotConnected)));
        return;
      }

      ValidatePrivilegeCommand validationCommand;

      // Live and playback need different privileges and report different denial texts.
      if (!message.StartTime.HasValue)
      {
        validationCommand = new ValidatePrivilegeCommand(message.VideoStreamer.SessionInfo.UserId,
          message.VideoStreamer.CameraGuid, SdkPrivilege.AllowVideo, (int)LanguageResourceEnum.AccessDenied);
      }
      else
      {
        validationCommand = new ValidatePrivilegeCommand(message.VideoStreamer.SessionInfo.UserId,
          message.VideoStreamer.CameraGuid, SdkPrivilege.AllowPlaybackVideo,
          (int)LanguageResourceEnum.AccessDeniedForPlayback);
      }

      m_validatePrivilegeCommandPort.Post(validationCommand);

      // The continuation runs on m_queue with the check result; a null result means the privilege
      // was granted.
      validationCommand.ActivateChoiceIgnoreTimeout(m_queue,
        result => OnStartVideoStreamingPostValidation(message, result));
    }

    /// <summary>
    /// Handles a streamer that closed: removes it from its session, drops the session when it was
    /// the last streamer, then releases the source if it has no streamers left.
    /// </summary>
    private void OnStreamingPortClosed(StreamerClosedNotification message)
    {
      lock (SessionStreamingPorts)
      {
        try
        {
          // First throws InvalidOperationException when no session holds the streamer; the catch
          // logs it and processing continues.
          KeyValuePair<string, SessionVideoStreams> kvp = SessionStreamingPorts.First(
            sessionStreams => sessionStreams.Value.VideoStreamers.Contains(message.RemovedStreamer));

          m_logger.TraceDebug("Removed port for session {0}", kvp.Key);
          kvp.Value.VideoStreamers.Remove(message.RemovedStreamer);

          if (kvp.Value.VideoStreamers.Count == 0)
          {
            m_logger.TraceDebug("Removed session {0}", kvp.Key);
            SessionStreamingPorts.Remove(kvp.Key);
          }
        }
        catch (InvalidOperationException ex)
        {
          m_logger.TraceWarning(ex, "No matching streamer.");
        }
      }

      // Called after the session lock is released, keeping the cache-then-session lock order.
      RemoveVideoSourceIfNecessary(message.VideoSource);

      if (UnitTestNotificationPort != null)
      {
        UnitTestNotificationPort.Post(message);
      }
    }

    /// <summary>
    /// Must run after Initialize, which sets the engine that the handlers use; it stores the
    /// queues, arms both timers, fetches the outgoing ports and binds the handlers.
    /// </summary>
    public void Activate(IPortManager ports)
    {
      m_queue = ports.Queue;
      m_timeConsumingQueue = ports.TimeConsumingQueue;

      // First keep-alive after m_intervalKeepAlive and first level refresh after one minute; each
      // handler re-arms its own timer.
      MessageDispatcher.ActivateTimer(m_queue, m_intervalKeepAlive, m_timerKeepAlivePort);
      MessageDispatcher.ActivateTimer(m_queue, RefreshVideoStreamingLevelInterval, m_timerRefreshVideoStreamingLevel);

      m_keepSessionAliveNotificationPort = ports.Get<KeepMobileSessionAliveNotification>();
      m_keepWebSessionAliveNotificationPort = ports.Get<KeepWebSessionAliveNotification>();
      m_stopCameraStreamingNotificationPort = ports.Get<StopCameraStreamingNotification>();
      m_validatePrivilegeCommandPort = ports.Get<ValidatePrivilegeCommand>();
      m_validateActivityAndGetCultureCommandPort = ports.Get<ValidateActivityAndGetCultureCommand>();
      m_validateEventAndGetCultureCommandPort = ports.Get<ValidateEventAndGetCultureCommand>();
      m_activityTrailNotificationPort = ports.Get<ActivityTrailNotification>();
      m_updateVideoStreamingLevelNotificationPort = ports.Get<UpdateVideoStreamingLevelNotification>();

      // All these handlers run on the main queue; only live MJPEG sources and playback MJPEG
      // sources are given the time-consuming queue.
      MessageDispatcher.ActivateHandlers(ports.Queue,
        m_portStartVideoStreaming.Set(OnStartVideoStreamingPreValidation),
        m_portStreamingPortClosedNotification.Set(OnStreamingPortClosed),
        m_timerKeepAlivePort.Set(OnKeepSessionsAlive),
        m_portGetAllVideoConverters.Set(OnGetAllVideoConverters),
        m_portStreamerPlaybackActionNotification.Set(OnPlaybackActionNotification),
        m_timerRefreshVideoStreamingLevel.Set(OnRefreshVideoStreamingLevel));
    }

    /// <summary>
    /// Debug command to empty the playback cache on request.
    /// </summary>
    [DebuggerNonUserCode]
    [UserCommand("Mobile")]
    [DebugMethod(DisplayName = "Cleanup Playback Cache")]
    public string ForceCleanupPlaybackCache()
    {
      try
      {
        // Returns a refusal text instead of deleting while any playback source is cached; an
        // exception is returned as text rather than thrown.
        return CleanupPlaybackCacheIfNecessary() ? "DONE!" : "Playback instances in progress. Cannot clear cache at the moment.";
      }
      catch (Exception ex)
      {
        return ex.ToString();
      }
    }

    /// <summary>
    /// Wires this instance to the engine and port manager, renders the placeholder image and
    /// prepares the playback cache folder; Activate comes after.
    /// </summary>
    public void Initialize(IEngine sdkMaster, IPortManager ports, string installationDirectory,
      ServerFarmConfiguration serverConfig)
    {
      m_sdkMaster = sdkMaster;

      // Only the four request ports are added; the two timer ports are bound in Activate without
      // being added here.
      ports.Add(m_portStartVideoStreaming);
      ports.Add(m_portStreamingPortClosedNotification);
      ports.Add(m_portGetAllVideoConverters);
      ports.Add(m_portStreamerPlaybackActionNotification);

      // Detached again in Dispose.
      m_sdkMaster.EntityRemoved += OnSdkMasterEntityRemoved;
      m_sdkMaster.LoggedOff += OnSdkMasterLoggedOff;

      using (var ep = new EncoderParameters(1))
      {
        // JPEG quality 80 for the placeholder image.
        ep.Param[0] = new EncoderParameter(Encoder.Quality, 80L);

        // We need to cache the default image because we can't use automatic bitmap and Windows 8 fire exception
        m_defaultImage = new MemoryStream();

        // The farm mode decides which of the two embedded images becomes the placeholder.
        if (serverConfig.FarmMode == ServerFarmMode.FaultTolerantCluster)
        {
          Resource.CameraStratos.Save(m_defaultImage, m_jpegEncoder, ep);
        }
        else
        {
          Resource.Camera.Save(m_defaultImage, m_jpegEncoder, ep);
        }
      }

      // Keeps a controller passed to the constructor; otherwise builds one on the engine.
      m_playbackCacheController = m_playbackCacheController ?? new PlaybackCacheControllerWrapper(m_sdkMaster);
      string cacheDirectory = Path.Combine(installationDirectory, "PlaybackCache");

      try
      {
        if (!Directory.Exists(cacheDirectory))
        {
          Directory.CreateDirectory(cacheDirectory);
        }
        m_playbackCacheController.CacheRootLocation = cacheDirectory;

        // Clears leftovers from earlier runs at startup; the cache is empty here, so no playback
        // source blocks it.
        CleanupPlaybackCacheIfNecessary();
      }
      catch (Exception ex)
      {
        m_logger.TraceError(ex, "Error initializing directory {0} for the playback cache", cacheDirectory);
        // Rethrown after logging so a folder problem makes initialization fail.
        throw;
      }
    }

    /// <summary>
    /// Needs m_queue, so it can only be called after Activate; OnKeepSessionsAlive re-arms later
    /// ticks with the new interval.
    /// </summary>
    internal void SetKeepAliveInterval(TimeSpan timeout)
    {
      m_intervalKeepAlive = timeout;
      MessageDispatcher.ActivateTimer(m_queue, m_intervalKeepAlive, m_timerKeepAlivePort);
    }

    /// <summary>
    /// Builds the camera's video URL through the concrete engine type and treats it as federated
    /// when the URL starts with the given prefix, compared case-insensitively.
    /// </summary>
    private bool CameraIsFederated(Guid cameraGuid)
    {
      var url = MediaUrl.BuildVideoUrl((Engine)m_sdkMaster, cameraGuid, false);
      return url.StartsWith("omnp", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Deletes cached playback data only while no playback source is cached, returning false in
    /// that case and true otherwise, even when nothing was there to delete.
    /// </summary>
    private bool CleanupPlaybackCacheIfNecessary()
    {
      try
      {
        lock (m_lockCacheAndPendings)
        {
          // Any non-live source means playback is running and its files may be in use.
          if (VideoCache.Any(converter => converter.Value.IsLive == false))
          {
            return false;
          }

          m_logger.TraceDebug("Cleaning up playback cache.");

          var rootDirectory = new DirectoryInfo(m_playbackCacheController.CacheRootLocation);

          // Only the first subdirectory of the root is treated as the session folder; each
          // directory inside it is deleted recursively, files directly inside it are kept.
          if (rootDirectory.GetDirectories().Any())
          {
            var sessionDirectory = rootDirectory.GetDirectories()[0];
            foreach (DirectoryInfo instanceDirectory in sessionDirectory.GetDirectories())
            {
              instanceDirectory.Delete(true);
            }

            m_logger.TraceDebug("Cleaned up playback cache.");
          }

          // The cache lock is held during deletion, so no playback source can be created
          // meanwhile.
          return true;
        }
      }
      catch (Exception ex)
      {
        m_logger.TraceWarning(ex, "Error in playback cache cleanup");
        throw;
      }
    }

    /// <summary>
    /// Load level as the larger of a CPU ratio and a stream-count ratio, each scaled to tenths of
    /// its maximum and truncated.
    /// </summary>
    private int GetVideoStreamingLevel()
    {
      double cpuUsageAverage = m_failSafeEnforcer.GetAverageCpuUsage();

      // Example: an average of 45 against a maximum of 90 gives 450 / 90 = 5; the cast truncates,
      // so 5.9 becomes 5.
      int cpuStreamingLevel = (int)((cpuUsageAverage * 10) / FailSafeEnforcer.MaximumCpuUsage);
      int sessionStreamingLevel = 0;

      // When the stream limit is -1, the session term stays 0 and CPU alone decides.
      if (FailSafeEnforcer.MaximumNumberOfConcurrentVideoStreams != -1)
      {
        double totalSessionStreamers;
        lock (SessionStreamingPorts)
        {
          totalSessionStreamers = SessionStreamingPorts.Values.Sum(videoStreams => videoStreams.VideoStreamers.Count);
        }
        // Example: 12 streamers against a limit of 40 gives 120 / 40 = 3, so with the CPU level of
        // 5 the result is 5; loads above the maximums give values above 10.
        sessionStreamingLevel = (int)((totalSessionStreamers * 10) /
                                      FailSafeEnforcer.MaximumNumberOfConcurrentVideoStreams);
      }

      return Math.Max(cpuStreamingLevel, sessionStreamingLevel);
    }

    /// <summary>
    /// Opens a new source and, only if that succeeds, caches it, records the streamer's session and
    /// attaches the streamer.
    /// </summary>
    private void InitializeConverter(IVideoStreamer videoStreamer, IVideoSource videoSource)
    {
      lock (m_lockCacheAndPendings)
      {
        try
        {
          // The source gets the closed-streamer port, so its streamers later reach
          // OnStreamingPortClosed.
          videoSource.Open(m_sdkMaster, m_queue, videoStreamer.CameraGuid, m_portStreamingPortClosedNotification,
              m_validateActivityAndGetCultureCommandPort, m_validateEventAndGetCultureCommandPort, m_activityTrailNotificationPort);
        }
        catch (VideoException ex)
        {
          m_logger.TraceError(ex, "InitializeConverter failed for camera" + videoStreamer.CameraGuid);
          // Throw to expose the correct error code to the client
          throw;
        }
        catch (Exception ex)
        {
          // Any other exception becomes a VideoException carrying the original message, so callers
          // only catch VideoException.
          m_logger.TraceError(ex, "InitializeConverter failed for camera" + videoStreamer.CameraGuid);
          // Stratos could not be initialized
          throw new VideoException(VideoExceptionCode.Unknown,
            new LanguageResourceInfo((int)LanguageResourceEnum.ExceptionMessage, ex.Message));
        }

        // Dictionary.Add throws on a key already present; the live path looks the key up first
        // under the same lock.
        VideoCache.Add(videoSource.KeyForVideoSourceCache, videoSource);

        UpdateSessionStreamers(videoStreamer);

        videoSource.Add(videoStreamer);
      }
    }

    /// <summary>
    /// Checks the camera first, which throws CameraNotFound for an unknown id, then builds an
    /// encoded or MJPEG live source.
    /// </summary>
    private ILiveVideoSource InitializeLiveConverter(IVideoStreamer videoStreamer)
    {
      var isFederated = ValidateCameraAndCheckForFederation(videoStreamer.CameraGuid);

      // The MJPEG source also receives the placeholder image bytes, the federation flag and the
      // time-consuming queue.
      ILiveVideoSource videoSource = videoStreamer.IsStreamingH264 ?
        (ILiveVideoSource)new LiveEncodedVideoSource(m_failSafeEnforcer) :
        new LiveMjpegVideoSource(m_jpegEncoder, m_defaultImage.GetBuffer(), m_failSafeEnforcer, isFederated, m_timeConsumingQueue);

      InitializeConverter(videoStreamer, videoSource);

      // The connection trail is sent only after the source opened without error.
      SendEntityConnectionActivityTrail(videoStreamer.SessionInfo.Id, videoSource.StreamName, videoSource.CameraId,
        videoStreamer.IsWebSession, true);
      return videoSource;
    }

    /// <summary>
    /// Builds a playback source for one streamer instance, starting from the given frame;
    /// oldBlockingConfig carries the blocking settings of the live source it replaces.
    /// </summary>
    private IPlaybackVideoSource InitializePlaybackConverter(VideoFrameContent initialFrameContent,
      IVideoStreamer videoStreamer, MediaBlockingConfiguration oldBlockingConfig)
    {
      var isFederated = ValidateCameraAndCheckForFederation(videoStreamer.CameraGuid);
      IPlaybackVideoSource videoSource;
      // MJPEG playback gets the whole initial frame, encoder, culture and blocking settings;
      // encoded playback gets only the start time.
      if (!videoStreamer.IsStreamingH264)
      {
        videoSource = new PlaybackMjpegVideoSource(videoStreamer.InstanceId, videoStreamer.SessionInfo.UserId,
          initialFrameContent,
          m_jpegEncoder,
          m_failSafeEnforcer, isFederated, m_timeConsumingQueue, videoStreamer.UserCulture, oldBlockingConfig);
      }
      else
      {
        // A null initial frame starts encoded playback at DateTime.MinValue.
        videoSource = new PlaybackEncodedVideoSource(videoStreamer.InstanceId,
          videoStreamer.SessionInfo.UserId,
          initialFrameContent != null ? initialFrameContent.DateTime : DateTime.MinValue,
          m_failSafeEnforcer);
      }

      InitializeConverter(videoStreamer, videoSource);
      return videoSource;
    }

    /// <summary>
    /// Removes and closes a source once no streamers remain.
    /// </summary>
    private void RemoveVideoSourceIfNecessary(IVideoSource videoSource)
    {
      bool videoSourceClosed = false;

      lock (m_lockCacheAndPendings)
      {
        if (videoSource.StreamersCount == 0)
        {
          // Remove returns false when another path already took the source out, so Close below is
          // not repeated here.
          videoSourceClosed = VideoCache.Remove(videoSource.KeyForVideoSourceCache);
        }
      }

      // Close runs outside this method's lock, though a caller may still hold it.
      if (videoSourceClosed)
      {
        m_logger.TraceDebug("Removed VideoSource {0}", videoSource.KeyForVideoSourceCache);
        videoSource.Close();
      }
    }

    /// <summary>
    /// Posts an activity trail entry for a session once the culture command answers; callers pass
    /// true on connecting and false when a streamer leaves a live source.
    /// </summary>
    private void SendEntityConnectionActivityTrail(string sessionId, string streamName, Guid cameraId, bool webClientSession, bool entityConnection)
    {
      // The flag selects between camera connection and audio connection entries.
      var activityType = entityConnection ? ActivityType.CameraConnection : ActivityType.AudioConnection;
      var requestTrailInfo = new ValidateActivityAndGetCultureCommand(activityType);
      // The continuation is registered before the command is posted below.
      requestTrailInfo.ActivateChoiceIgnoreTimeout(m_queue, success =>
      {
        if (requestTrailInfo.Result == null)
        {// No activity trail in this connection profile
          return;
        }

        // The entry text is a localized resource filled with the stream name, in the culture
        // returned by the command.
        var transaction = StringManager.GetString(requestTrailInfo.Result, (int)LanguageResourceEnum.VideoSourceMobileId, streamName);

        ActivityTrailInfo activityTrailInfo;
        if (!webClientSession)
        {
          activityTrailInfo = new MobileDeviceActivityTrailInfo(activityType, transaction, cameraId);
        }
        else
        {
          activityTrailInfo = new WebClientActivityTrailInfo(activityType, transaction, cameraId);
        }

        var notification = new ActivityTrailNotification(sessionId, activityTrailInfo);
        m_activityTrailNotificationPort.Post(notification);
      });

      m_validateActivityAndGetCultureCommandPort.Post(requestTrailInfo);
    }

    /// <summary>
    /// Closes this streamer's playback source, keeps its audit report on the streamer, then
    /// restarts live streaming for it through the normal start logic.
    /// </summary>
    private void SwitchToLive(HttpStreaming.StreamerPlaybackActionNotification message)
    {
      lock (m_lockCacheAndPendings)
      {
        IVideoSource videoSource;
        var instanceId = message.Streamer.InstanceId.ToString();

        // Playback sources are keyed by instance id, so this finds only the streamer's own
        // playback source.
        if (VideoCache.TryGetValue(instanceId, out videoSource))
        {
          m_logger.TraceDebug("Closing playback VideoSource for camera {0}, instance id {1}", videoSource.CameraName,
            message.Streamer.InstanceId);
          videoSource.Close();

          // The source is cast as a playback source, relying on instance-id keys being used for
          // playback sources.
          var auditReport = ((IPlaybackVideoSource)videoSource).PlaybackAuditReport;
          if (auditReport != null)
          {
            message.Streamer.PlaybackAuditReports.Add(auditReport);
          }
          if (VideoCache.Remove(instanceId))
          {
            m_logger.TraceDebug("Removed playback VideoSource for camera {0}, instance id {1} from VideoSource cache.",
              videoSource.CameraName, message.Streamer.InstanceId);
          }
        }

        // A null result skips the privilege check but still runs the fail-safe check and the live
        // cache lookup; the reply goes to a new action, not to the incoming notification.
        OnStartVideoStreamingPostValidation(new StartVideoStreamingAction(message.Streamer), null);
      }
    }

    /// <summary>
    /// Returns the playback source for the streamer's instance, creating it from the live source
    /// the streamer is leaving, or null when neither exists.
    /// </summary>
    private IPlaybackVideoSource SwitchToPlaybackIfNecessary(HttpStreaming.StreamerPlaybackActionNotification message)
    {
      lock (m_lockCacheAndPendings)
      {
        IPlaybackVideoSource playbackSource = null;

        string newKey = message.Streamer.CameraGuid + (message.Streamer.IsStreamingH264 ? "264" : "MJPEG");

        IVideoSource videoSource;
        // An existing source under the instance id is reused; the cast yields null if it is not a
        // playback source.
        if (VideoCache.TryGetValue(message.Streamer.InstanceId.ToString(), out videoSource))
        {
          m_logger.TraceDebug("Playback source already exists for instance {0}. Reusing.", message.Streamer.InstanceId);
          return videoSource as IPlaybackVideoSource;
        }

        // Only a streamer still attached to the live source for its camera and codec is moved to
        // playback.
        if (VideoCache.TryGetValue(newKey, out videoSource) && videoSource.RemoveStreamer(message.Streamer))
        {
          m_logger.TraceDebug("Remove streamer with instance id {0} from live source for camera {1}",
            message.Streamer.InstanceId, videoSource.CameraName);

          SendEntityConnectionActivityTrail(message.Streamer.SessionInfo.Id, videoSource.StreamName,
            videoSource.CameraId, message.Streamer.IsWebSession, false);

          VideoFrameContent lastFrameContent;
          var mjpegLiveSource = videoSource as LiveMjpegVideoSource;

          // A live MJPEG source with a current frame hands over a copy of that frame; otherwise
          // playback resumes at the last frame time with no image data.
          if (mjpegLiveSource != null && mjpegLiveSource.CurrentVideoFrame != null)
          {
            // If we switch from live video during negative seek, last received frame can be older than last frame received.
            lastFrameContent = new VideoFrameContent(mjpegLiveSource.CurrentVideoFrame.Data, mjpegLiveSource.CurrentVideoFrame.DateTime,
              mjpegLiveSource.CurrentVideoFrame.VideoFrameToValidate);
          }
          else
          { // We want to resume play at the last sent frame (if exists)
            lastFrameContent = new VideoFrameContent(null, videoSource.LastVideoFrameTime);
          }

          // Merging into a fresh configuration copies the live source's blocking settings before
          // that source may be closed below.
          var oldBlockingConfig = new MediaBlockingConfiguration();
          oldBlockingConfig.Merge(videoSource.BlockingConfiguration);

          // Closes the live source only if this was its last streamer.
          RemoveVideoSourceIfNecessary(videoSource);

          // Without a session the streamer has already left the live source but gets no playback
          // source.
          if (message.Streamer.SessionInfo == null)
          {
            return null;
          }

          playbackSource = InitializePlaybackConverter(lastFrameContent, message.Streamer, oldBlockingConfig);
        }

        // Retries the instance-id lookup when no live source held the streamer.
        if (playbackSource == null)
        {
          VideoCache.TryGetValue(message.Streamer.InstanceId.ToString(), out videoSource);
          playbackSource = videoSource as IPlaybackVideoSource;
        }

        if (playbackSource != null)
        {
          m_logger.TraceDebug("Playback source successfully added for instance id {0}", message.Streamer.InstanceId);
          // For Play, a seek to the last frame time in UTC is queued first; the caller then queues
          // the Play action itself.
          if (message.PlaybackActionNotification.VideoControlType == VideoControlType.Play)
          {
            playbackSource.EnqueuePlaybackAction(
              new PlaybackActionNotification(message.Streamer.SessionInfo, message.Streamer.InstanceId, VideoControlType.SpecificTime)
              {
                Parameter = playbackSource.LastVideoFrameTime.ToUniversalTime(),
              });
          }
        }

        return playbackSource;
      }
    }

    /// <summary>
    /// Adds a streamer to its session's list, creating the session entry on first use; the web flag
    /// comes from the first streamer of a session and is not changed later.
    /// </summary>
    private void UpdateSessionStreamers(IVideoStreamer streamer)
    {
      SessionVideoStreams sessionStreamers;
      lock (SessionStreamingPorts)
      {
        if (SessionStreamingPorts.TryGetValue(streamer.SessionInfo.Id, out sessionStreamers))
        {
          // Skips a streamer already listed, so repeated calls do not count it twice.
          if (sessionStreamers.VideoStreamers.Contains(streamer) == false)
          {
            m_logger.TraceDebug("Adding streamer for existing session {0}", streamer.SessionInfo.Id);
            sessionStreamers.VideoStreamers.Add(streamer);
          }
        }
        else
        {
          m_logger.TraceDebug("Adding streamer for new session {0}", streamer.SessionInfo.Id);
          sessionStreamers = new SessionVideoStreams { WebClientSession = streamer.IsWebSession }; // live streaming
          sessionStreamers.VideoStreamers.Add(streamer);
          SessionStreamingPorts.Add(streamer.SessionInfo.Id, sessionStreamers);
        }
      }
    }

    /// <summary>
    /// Gets info about a camera from the engine and checks that the camera is not federated
    /// </summary>
    /// <param name="cameraId">Camera id used to get entity</param>
    /// <returns>Wether the camera is federated</returns>
    private bool ValidateCameraAndCheckForFederation(Guid cameraId)
    {
      var cameraEntity = m_sdkMaster.GetEntity(cameraId);
      if (cameraEntity == null)
      {
        throw new VideoException(VideoExceptionCode.CameraNotFound, new LanguageResourceInfo((int)LanguageResourceEnum.CameraNotFound));
      }

      bool isFederated;
      try
      {
        // Any failure, including the cast inside CameraIsFederated, is turned into a
        // VideoException.
        isFederated = CameraIsFederated(cameraId);
      }
      catch (Exception ex)
      {
        m_logger.TraceError(ex, "Error checking if camera is federated");
        // Stratos/Archiver connection error
        throw new VideoException(VideoExceptionCode.Unknown,
          new LanguageResourceInfo((int)LanguageResourceEnum.ExceptionMessage, ex.Message));
      }

      return isFederated;
    }

    /// <summary>
    /// Check if streaming is available in fail safe enforcer.
    /// </summary>
    /// <param name="message">start request </param>
    /// <returns>true when streaming can start</returns>
    private bool ValidateFailSafeBouncer(StartVideoStreamingAction message)
    {
      // Must be called while holding the cache lock, since it reads VideoCache.
      int streamerCount;

      lock (SessionStreamingPorts)
      {
        streamerCount = SessionStreamingPorts.Values.Sum(videoStreams => videoStreams.VideoStreamers.Count);
      }

      // The enforcer gets the total streamer count, the number of cached sources and how many of
      // them report IsNative.
      var bounceCheck = m_failSafeEnforcer.ValidateRequest(streamerCount, VideoCache.Count,
        VideoCache.Values.Count(converter => converter.IsNative));

      // A non-null result is the rejection itself: the level 10 notification is posted and the
      // request fails with that exception.
      if (bounceCheck != null)
      {
        m_updateVideoStreamingLevelNotificationPort.Post(new UpdateVideoStreamingLevelNotification(10));
        message.PostFailure(bounceCheck);
        return false;
      }

      return true;
    }
  }
}
