// Stand-in for the Security Center SDK's video source filters (Lantedor.Sdk.Media): a filter opens one
// camera for live or playback and raises its frames at the camera's frame rate, drawn by the camera
// (no native decoder). VideoSourceFilter raises decoded pictures; EncodedVideoSourceFilter raises
// H.264 access units. Playback plays the camera's archive from a seek position, with pause, resume
// and speed, and reports what was watched (GetPlaybackAuditReport).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Media.Core;

namespace Lantedor.Sdk.Media
{
    public enum PlayerState
    {
        Stopped,
        Buffering,
        Playing,
        Paused,
        OutOfArchive,
        NotAvailable,
        Faulted,
        Closed
    }

    public class ErrorDetails
    {
        internal ErrorDetails(string details)
        {
            Details = details;
        }

        public string Details { get; private set; }
    }

    public class PlayerStateChangedEventArgs : EventArgs
    {
        internal PlayerStateChangedEventArgs(PlayerState state) { State = state; }

        public PlayerState State { get; private set; }
    }

    public class BlockCameraUpdatedEventArgs : EventArgs
    {
        internal BlockCameraUpdatedEventArgs(MediaBlockingConfiguration configuration) { Configuration = configuration; }

        public MediaBlockingConfiguration Configuration { get; private set; }
    }

    public class BufferingProgressChangedEventArgs : EventArgs
    {
        internal BufferingProgressChangedEventArgs(int percentage) { BufferingProgressPercentage = percentage; }

        public int BufferingProgressPercentage { get; private set; }
    }

    public class FrameDecodedEventArgs : EventArgs
    {
        internal FrameDecodedEventArgs(DecodedFrameContent content, DateTime frameTime)
        {
            DecodedFrameContent = content;
            FrameTime = frameTime;
        }

        public DecodedFrameContent DecodedFrameContent { get; private set; }

        /// <summary>UTC time of the frame.</summary>
        public DateTime FrameTime { get; private set; }
    }

    public class VideoDimensionRefreshedEventArgs : EventArgs
    {
        internal VideoDimensionRefreshedEventArgs(Size dimension) { RenderingDimension = dimension; }

        public Size RenderingDimension { get; private set; }
    }

    public class EncodedFrameReceivedEventArgs : EventArgs
    {
        internal EncodedFrameReceivedEventArgs(EncodedFrameContent content, DateTime frameTime, bool isKeyFrame)
        {
            EncodedFrameContent = content;
            FrameTime = frameTime;
            IsKeyFrame = isKeyFrame;
        }

        public EncodedFrameContent EncodedFrameContent { get; private set; }

        /// <summary>UTC time of the frame.</summary>
        public DateTime FrameTime { get; private set; }

        public bool IsKeyFrame { get; private set; }
    }

    /// <summary>What a user watched in playback: ranges of video time, each with the wall-clock span it was seen within.</summary>
    public class PlaybackAuditReport
    {
        internal PlaybackAuditReport(IList<PlaybackRange> ranges) { PlaybackRanges = ranges; }

        public IList<PlaybackRange> PlaybackRanges { get; private set; }
    }

    public class PlaybackRange
    {
        internal PlaybackRange(DateTime start, DateTime seenAt)
        {
            StartTime = start;
            EndTime = start;
            SeenWithin = new DateTimeRange { StartTime = seenAt, EndTime = seenAt };
        }

        /// <summary>Video time (UTC) of the first frame seen.</summary>
        public DateTime StartTime { get; private set; }

        /// <summary>Video time (UTC) of the last frame seen.</summary>
        public DateTime EndTime { get; internal set; }

        /// <summary>Wall-clock time (UTC) the range was watched within.</summary>
        public DateTimeRange SeenWithin { get; private set; }
    }

    /// <summary>
    /// Which video is blocked from which users: a time span is blocked for users whose security level
    /// number is greater than (less trusted than) the span's level.
    /// </summary>
    public class MediaBlockingConfiguration : IDisposable
    {
        private readonly List<Tuple<DateTimeRange, byte>> m_blocks = new List<Tuple<DateTimeRange, byte>>();

        internal MediaBlockingConfiguration(IEnumerable<Tuple<DateTimeRange, byte>> blocks)
        {
            m_blocks.AddRange(blocks);
        }

        public MediaBlockingConfiguration()
        {
        }

        public bool IsBlocked(DateTime time, byte securityLevel)
        {
            lock (m_blocks)
            {
                return m_blocks.Any(block => block.Item1.ContainsTime(time) && securityLevel > block.Item2);
            }
        }

        /// <summary>Adds the blocked spans of <paramref name="other"/>.</summary>
        public void Merge(MediaBlockingConfiguration other)
        {
            if (other == null || other == this)
            {
                return;
            }
            List<Tuple<DateTimeRange, byte>> blocks;
            lock (other.m_blocks)
            {
                blocks = other.m_blocks.ToList();
            }
            lock (m_blocks)
            {
                m_blocks.AddRange(blocks);
            }
        }

        public void Dispose()
        {
            lock (m_blocks)
            {
                m_blocks.Clear();
            }
        }
    }

    public abstract class VideoSourceFilterBase : IDisposable
    {
        private static readonly List<VideoSourceFilterBase> s_running = new List<VideoSourceFilterBase>();
        private readonly object m_lock = new object();
        private readonly List<PlaybackRange> m_watched = new List<PlaybackRange>();
        private Timer m_timer;
        private int m_ticking;
        private Camera m_camera;
        private bool m_live;
        private bool m_paused;
        private DateTime m_position;
        private DateTime m_lastTick;
        private PlaybackRange m_currentRange;
        private List<DateTimeRange> m_sequences = new List<DateTimeRange>();

        protected VideoSourceFilterBase()
        {
            Speed = 1;
        }

        public event EventHandler<PlayerStateChangedEventArgs> PlayerStateChanged;

        public event EventHandler<BlockCameraUpdatedEventArgs> BlockCameraUpdated;

        public event UnhandledExceptionEventHandler UnhandledException;

        /// <summary>Raised (on the thread pool) after SetTimeLineRange has worked out PlaybackSequencesList.</summary>
        public event EventHandler PlaybackSequenceListRetreived;

        public event EventHandler<BufferingProgressChangedEventArgs> BufferingProgressChanged;

        public bool AllowSharedPlayback { get; set; }

        public bool EnableSmoothReversePlayback { get; set; }

        public bool IsLiveCachingEnabled { get; set; }

        public bool IsEngineInitialized { get; private set; }

        public PlayerState State { get; private set; }

        public ErrorDetails ErrorDetails { get; private set; }

        /// <summary>Picture size; empty until a camera is opened.</summary>
        public Size Dimension { get; protected set; }

        public double FrameRate { get; private set; }

        /// <summary>Playback speed: 1 is real time, negative plays backwards.</summary>
        public double Speed { get; set; }

        /// <summary>The range given to SetTimeLineRange, or null.</summary>
        public DateTimeRange TimeLineRange { get; private set; }

        /// <summary>The recorded sequences within TimeLineRange (the same objects until the next SetTimeLineRange).</summary>
        public List<DateTimeRange> PlaybackSequencesList
        {
            get { lock (m_lock) { return m_sequences.ToList(); } }
        }

        public void Initialize(IEngine engine, Guid camera, Guid playbackId, StreamingType streamingType, PhysicalAddress address)
        {
            Initialize(engine, camera, playbackId, streamingType, address, Guid.Empty);
        }

        public void Initialize(IEngine engine, Guid camera, Guid playbackId, StreamingType streamingType, PhysicalAddress address, Guid user)
        {
            if (engine == null)
            {
                throw new ArgumentNullException("engine");
            }
            var cameraEntity = engine.GetEntity(camera) as Camera;
            lock (m_lock)
            {
                m_live = streamingType == StreamingType.Live;
                m_camera = cameraEntity;
                IsEngineInitialized = true;
            }
            if (cameraEntity == null)
            {
                ErrorDetails = new ErrorDetails("Camera " + camera + " not found");
                SetState(PlayerState.Faulted);
                return;
            }
            FrameRate = cameraEntity.FrameRate;
            Dimension = new Size(cameraEntity.Width, cameraEntity.Height);
            var handler = BlockCameraUpdated;
            if (handler != null)
            {
                handler(this, new BlockCameraUpdatedEventArgs(cameraEntity.BlockingConfiguration()));
            }
        }

        /// <summary>Starts the live video.</summary>
        public void PlayLive()
        {
            lock (m_lock)
            {
                m_live = true;
            }
            Start();
        }

        public void SetTimeLineRange(DateTime startTime, DateTime endTime)
        {
            var range = new DateTimeRange { StartTime = startTime, EndTime = endTime };
            lock (m_lock)
            {
                TimeLineRange = range;
                m_sequences = new List<DateTimeRange>();
                if (m_camera != null)
                {
                    var archive = m_camera.ArchiveRange;
                    DateTime start = archive.StartTime > startTime ? archive.StartTime : startTime;
                    DateTime end = archive.EndTime < endTime ? archive.EndTime : endTime;
                    if (start < end)
                    {
                        m_sequences.Add(new DateTimeRange { StartTime = start, EndTime = end });
                    }
                }
            }
            ThreadPool.QueueUserWorkItem(state =>
            {
                var handler = PlaybackSequenceListRetreived;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            });
        }

        /// <summary>Plays the archive from <paramref name="time"/>; OutOfArchive when there is no video then.</summary>
        public void Seek(DateTime time)
        {
            Camera camera;
            lock (m_lock)
            {
                camera = m_camera;
                m_live = false;
                m_paused = false;
                m_position = time.ToUniversalTime();
                m_lastTick = DateTime.UtcNow;
                m_currentRange = null;
            }
            if (camera == null)
            {
                return;
            }
            if (!camera.HasVideoAt(time))
            {
                SetState(PlayerState.OutOfArchive);
                return;
            }
            SetState(PlayerState.Buffering);
            var handler = BufferingProgressChanged;
            if (handler != null)
            {
                handler(this, new BufferingProgressChangedEventArgs(100));
            }
            SetState(PlayerState.Playing);
            Start();
        }

        /// <summary>Stops the clock and the frames; State stays Playing (Paused is the end of the recorded video).</summary>
        public void Pause()
        {
            lock (m_lock)
            {
                if (m_live || m_paused || State != PlayerState.Playing)
                {
                    return;
                }
                Advance(DateTime.UtcNow);
                m_currentRange = null;
                m_paused = true;
            }
        }

        public void ResumePlaying()
        {
            lock (m_lock)
            {
                if (m_live || (!m_paused && State != PlayerState.Paused))
                {
                    return;
                }
                m_lastTick = DateTime.UtcNow;
                m_paused = false;
            }
            SetState(PlayerState.Playing);
            Start();
        }

        public void Stop()
        {
            StopTimer();
            if (State != PlayerState.Closed)
            {
                SetState(PlayerState.Stopped);
            }
        }

        public PlaybackAuditReport GetPlaybackAuditReport()
        {
            lock (m_lock)
            {
                return new PlaybackAuditReport(m_watched.ToList());
            }
        }

        public void Dispose()
        {
            StopTimer();
            State = PlayerState.Closed;
        }

        /// <summary>Hands one frame of <paramref name="camera"/> at <paramref name="time"/> to the caller.</summary>
        protected abstract void DeliverFrame(Camera camera, DateTime time, bool live);

        internal static void StopAll()
        {
            List<VideoSourceFilterBase> running;
            lock (s_running)
            {
                running = s_running.ToList();
            }
            foreach (var filter in running)
            {
                filter.Stop();
            }
        }

        private void Start()
        {
            lock (m_lock)
            {
                if (m_timer != null || m_camera == null)
                {
                    return;
                }
                int period = (int)Math.Max(10, 1000 / Math.Max(0.1, FrameRate));
                m_timer = new Timer(state => Tick(), null, 0, period);
            }
            lock (s_running)
            {
                s_running.Add(this);
            }
        }

        private void StopTimer()
        {
            lock (m_lock)
            {
                if (m_timer == null)
                {
                    return;
                }
                m_timer.Dispose();
                m_timer = null;
            }
            lock (s_running)
            {
                s_running.Remove(this);
            }
        }

        private void Tick()
        {
            if (Interlocked.Exchange(ref m_ticking, 1) == 1)
            {
                return;
            }
            try
            {
                Camera camera;
                DateTime time;
                bool live;
                PlayerState? newState = null;
                lock (m_lock)
                {
                    camera = m_camera;
                    live = m_live;
                    time = DateTime.UtcNow;
                    if (m_timer == null || camera == null)
                    {
                        return;
                    }
                    if (live)
                    {
                        newState = camera.IsOnline ? PlayerState.Playing : PlayerState.Stopped;
                    }
                    else
                    {
                        if (State != PlayerState.Playing || m_paused)
                        {
                            return;
                        }
                        Advance(time);
                        var archive = camera.ArchiveRange;
                        if (m_position > archive.EndTime || m_position < archive.StartTime)
                        {
                            // The end (or, backwards, the start) of the recorded video is reached.
                            m_position = m_position > archive.EndTime ? archive.EndTime : archive.StartTime;
                            m_currentRange = null;
                            newState = PlayerState.Paused;
                        }
                        else
                        {
                            if (m_currentRange == null)
                            {
                                m_currentRange = new PlaybackRange(m_position, time);
                                m_watched.Add(m_currentRange);
                            }
                            m_currentRange.EndTime = m_position;
                            m_currentRange.SeenWithin.EndTime = time;
                            time = m_position;
                        }
                    }
                }
                if (newState.HasValue)
                {
                    SetState(newState.Value);
                    if (newState.Value != PlayerState.Playing)
                    {
                        return;
                    }
                }
                DeliverFrame(camera, time, live);
            }
            catch (Exception ex)
            {
                var handler = UnhandledException;
                if (handler != null)
                {
                    handler(this, new UnhandledExceptionEventArgs(ex, false));
                }
            }
            finally
            {
                Interlocked.Exchange(ref m_ticking, 0);
            }
        }

        /// <summary>Moves the playback position on by the wall-clock time since the last tick, at Speed.</summary>
        private void Advance(DateTime now)
        {
            m_position += TimeSpan.FromTicks((long)((now - m_lastTick).Ticks * Speed));
            m_lastTick = now;
        }

        private void SetState(PlayerState state)
        {
            if (State == state)
            {
                return;
            }
            State = state;
            var handler = PlayerStateChanged;
            if (handler != null)
            {
                handler(this, new PlayerStateChangedEventArgs(state));
            }
        }
    }

    /// <summary>Raises each frame as a decoded picture.</summary>
    public class VideoSourceFilter : VideoSourceFilterBase
    {
        private bool m_dimensionSent;

        public event EventHandler<FrameDecodedEventArgs> FrameDecoded;

        public event EventHandler<VideoDimensionRefreshedEventArgs> VideoDimensionRefreshed;

        protected override void DeliverFrame(Camera camera, DateTime time, bool live)
        {
            if (!m_dimensionSent)
            {
                m_dimensionSent = true;
                var dimensionHandler = VideoDimensionRefreshed;
                if (dimensionHandler != null)
                {
                    dimensionHandler(this, new VideoDimensionRefreshedEventArgs(Dimension));
                }
            }
            var content = new DecodedFrameContent(camera.DrawFrame(time, live));
            var handler = FrameDecoded;
            if (handler != null)
            {
                handler(this, new FrameDecodedEventArgs(content, time));
            }
            else
            {
                content.Dispose();
            }
        }
    }

    /// <summary>Raises each frame as an H.264 access unit (every frame an IDR picture).</summary>
    public class EncodedVideoSourceFilter : VideoSourceFilterBase
    {
        /// <summary>Widest picture encoded; wider cameras are halved (the H.264 pictures are uncompressed samples).</summary>
        private const int MaximumEncodedWidth = 352;
        private byte[] m_parameterSets;
        private int m_idrPictureId;

        public event EventHandler<EncodedFrameReceivedEventArgs> EncodedFrameReceived;

        protected override void DeliverFrame(Camera camera, DateTime time, bool live)
        {
            var handler = EncodedFrameReceived;
            if (handler == null)
            {
                return;
            }
            byte[] data;
            using (var picture = camera.DrawFrame(time, live))
            {
                Bitmap source = picture;
                Bitmap scaled = null;
                if (picture.Width > MaximumEncodedWidth)
                {
                    scaled = new Bitmap(picture, picture.Width / 2, picture.Height / 2);
                    source = scaled;
                }
                try
                {
                    if (m_parameterSets == null)
                    {
                        m_parameterSets = H264PcmEncoder.ParameterSets(source.Width, source.Height);
                    }
                    data = H264PcmEncoder.EncodeIdr(source, m_idrPictureId++);
                }
                finally
                {
                    if (scaled != null)
                    {
                        scaled.Dispose();
                    }
                }
            }
            handler(this, new EncodedFrameReceivedEventArgs(new EncodedFrameContent(data, m_parameterSets), time, true));
        }
    }

    /// <summary>The playback cache: a folder for cached video.</summary>
    public class PlaybackCacheController : IDisposable
    {
        private string m_cacheRootLocation;

        public PlaybackCacheController(IEngine engine)
        {
        }

        public string CacheRootLocation
        {
            get { return m_cacheRootLocation; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    System.IO.Directory.CreateDirectory(value);
                }
                m_cacheRootLocation = value;
            }
        }

        public void Dispose()
        {
        }
    }

    public static class MediaPlayer
    {
        /// <summary>Stops every video source filter still playing (at shutdown).</summary>
        public static void CleanUpStaticResources()
        {
            VideoSourceFilterBase.StopAll();
        }
    }
}
