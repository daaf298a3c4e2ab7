// Stand-in for the Security Center SDK (Lantedor.Sdk.Entities.Camera): a camera from the data file.
// It keeps a PTZ position that PTZ commands move, an archive covering the last archiveHours hours,
// manual recording and bookmarks, and it draws its frames (JPEG with its name, the time and the PTZ
// position) for live and playback.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Lantedor.Sdk.Events;
using Lantedor.Sdk.Media;
using Lantedor.Sdk.Media.Ptz;

namespace Lantedor.Sdk.Entities
{
    public class Camera : Entity
    {
        private static readonly object s_drawLock = new object();
        private readonly object m_ptzLock = new object();
        private readonly PtzCoordinatesInfo m_ptzInfo;
        private readonly Dictionary<int, double[]> m_presets = new Dictionary<int, double[]>();
        private readonly List<Bookmark> m_bookmarks = new List<Bookmark>();
        private readonly DateTime m_archiveStart;
        private readonly List<Tuple<DateTimeRange, byte>> m_blocks;
        private double m_pan, m_tilt, m_zoom = 1;
        private double m_panSpeed, m_tiltSpeed, m_zoomSpeed;
        private DateTime m_movedAt = DateTime.UtcNow;

        internal Camera(Engine engine, XElement element)
            : base(engine, EntityType.Camera, element)
        {
            IsPtz = Bool(element, "ptz", false);
            PtzIdleDelay = (int)Number(element, "ptzIdleSeconds", 5);
            Width = (int)Number(element, "width", 640);
            Height = (int)Number(element, "height", 480);
            FrameRate = Number(element, "frameRate", 10);
            string timeZone = Attr(element, "timeZone");
            TimeZone = timeZone == null ? TimeZoneInfo.Utc : TimeZoneInfo.FindSystemTimeZoneById(timeZone);
            m_archiveStart = DateTime.UtcNow - TimeSpan.FromHours(Number(element, "archiveHours", 24));
            IsRecording = Bool(element, "recording", false);
            SourceArchivers = GuidList(element, "archivers").ToList();
            string federationUser = Attr(element, "federationUser");
            FederationUserId = federationUser == null ? Guid.Empty : new Guid(federationUser);
            FederationUserSecurityLevel = (byte)Number(element, "federationUserSecurityLevel", 254);
            StreamNamesByStreamingType = new Dictionary<StreamingType, string>
            {
                { StreamingType.Live, Attr(element, "liveStream") ?? "Live" },
                { StreamingType.Playback, Attr(element, "playbackStream") ?? "Recording" },
                { StreamingType.PlaybackAndExport, Attr(element, "playbackStream") ?? "Recording" }
            };
            PtzCapabilities = IsPtz ? new PtzCapabilities(NameList(Attr(element, "ptzUnsupported"))) : null;
            var ptzElement = element.Element("ptz");
            m_ptzInfo = new PtzCoordinatesInfo(ptzElement ?? new XElement("ptz"));
            m_blocks = element.Elements("block").Select(block => Tuple.Create(
                new DateTimeRange { StartTime = DateTime.Parse(Attr(block, "start"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
                                    EndTime = DateTime.Parse(Attr(block, "end"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal) },
                (byte)Number(block, "level", 1))).ToList();
            foreach (var preset in element.Elements("preset"))
            {
                m_presets[(int)Number(preset, "number", 1)] = new[] { Number(preset, "pan", 0), Number(preset, "tilt", 0), Number(preset, "zoom", 1) };
            }
        }

        public bool IsPtz { get; private set; }

        /// <summary>The commands the camera runs, or null when it is not a PTZ camera.</summary>
        public PtzCapabilities PtzCapabilities { get; private set; }

        /// <summary>Seconds without a PTZ command after which PTZ counts as stopped.</summary>
        public int PtzIdleDelay { get; private set; }

        public IList<Guid> SourceArchivers { get; private set; }

        public IDictionary<StreamingType, string> StreamNamesByStreamingType { get; private set; }

        public TimeZoneInfo TimeZone { get; private set; }

        /// <summary>For a camera of a federated system: the user it is reached through, else Guid.Empty.</summary>
        public Guid FederationUserId { get; private set; }

        public byte FederationUserSecurityLevel { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public double FrameRate { get; private set; }

        public bool IsRecording { get; private set; }

        public IList<Bookmark> Bookmarks
        {
            get { lock (m_bookmarks) { return m_bookmarks.ToList(); } }
        }

        /// <summary>The recorded video: one sequence from archiveHours ago until now.</summary>
        public DateTimeRange ArchiveRange
        {
            get { return new DateTimeRange { StartTime = m_archiveStart, EndTime = DateTime.UtcNow }; }
        }

        public IPtzCoordinates GetPtzCooordinatesInfo()
        {
            return IsPtz ? m_ptzInfo : null;
        }

        /// <summary>Current PTZ position: pan and tilt in degrees, zoom factor.</summary>
        public PtzPosition PtzPosition
        {
            get
            {
                lock (m_ptzLock)
                {
                    Advance();
                    return new PtzPosition(m_pan, m_tilt, m_zoom);
                }
            }
        }

        public void StartRecording(Guid user)
        {
            IsRecording = true;
            Engine.Raise(new Event(EventType.CameraRecordingStarted) { SourceEntity = Guid, UserGuid = user, Timestamp = DateTime.UtcNow });
        }

        public void StopRecording(Guid user)
        {
            IsRecording = false;
            Engine.Raise(new Event(EventType.CameraRecordingStopped) { SourceEntity = Guid, UserGuid = user, Timestamp = DateTime.UtcNow });
        }

        public Bookmark AddBookmark(DateTime time, string text, Guid user)
        {
            var bookmark = new Bookmark(Guid, time.ToUniversalTime(), text ?? string.Empty, user);
            lock (m_bookmarks)
            {
                m_bookmarks.Add(bookmark);
            }
            Engine.Raise(new Event(EventType.BookmarkAdded) { SourceEntity = Guid, UserGuid = user, Timestamp = DateTime.UtcNow });
            return bookmark;
        }

        /// <summary>The camera's picture at <paramref name="time"/> as JPEG.</summary>
        public byte[] GetJpegFrame(DateTime time, bool live)
        {
            using (var bitmap = DrawFrame(time, live))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        /// <summary>Draws the camera's picture at <paramref name="time"/>: a grid that moves with the PTZ position, the name, the time and the position.</summary>
        internal Bitmap DrawFrame(DateTime time, bool live)
        {
            var position = PtzPosition;
            var bitmap = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);
            lock (s_drawLock)
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(8, Height / 24f)))
            using (var handPen = new Pen(Color.Yellow))
            using (var textBrush = new SolidBrush(Color.White))
            {
                int hash = Guid.GetHashCode();
                graphics.Clear(Color.FromArgb(40 + (hash & 0x3f), 40 + ((hash >> 8) & 0x3f), 40 + ((hash >> 16) & 0x3f)));
                double step = Math.Max(8, 40 * position.Zoom);
                double offsetX = -(position.Pan * 4 * position.Zoom) % step;
                double offsetY = (position.Tilt * 4 * position.Zoom) % step;
                using (var pen = new Pen(Color.FromArgb(90, 200, 200, 200)))
                {
                    for (double x = offsetX; x < Width; x += step)
                    {
                        graphics.DrawLine(pen, (float)x, 0, (float)x, Height);
                    }
                    for (double y = offsetY; y < Height; y += step)
                    {
                        graphics.DrawLine(pen, 0, (float)y, Width, (float)y);
                    }
                }
                // A hand that turns once a minute shows the frames moving.
                double angle = (time.Second + time.Millisecond / 1000.0) / 60 * 2 * Math.PI;
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.DrawLine(handPen, Width / 2f, Height / 2f, Width / 2f + (float)(Math.Sin(angle) * Height / 3), Height / 2f - (float)(Math.Cos(angle) * Height / 3));
                DateTime local = TimeZoneInfo.ConvertTimeFromUtc(time.ToUniversalTime(), TimeZone);
                string text = string.Format(CultureInfo.InvariantCulture, "{0}\n{1} {2:yyyy-MM-dd HH:mm:ss.fff}{3}",
                    Name, live ? "LIVE" : "PLAYBACK", local,
                    IsPtz ? string.Format(CultureInfo.InvariantCulture, "\nPTZ pan {0:0.0} tilt {1:0.0} zoom {2:0.00}", position.Pan, position.Tilt, position.Zoom) : string.Empty);
                graphics.DrawString(text, font, textBrush, 8, 8);
            }
            return bitmap;
        }

        /// <summary>The camera's blocked video (data file: &lt;block start="" end="" level=""/&gt;, times UTC).</summary>
        internal MediaBlockingConfiguration BlockingConfiguration()
        {
            return new MediaBlockingConfiguration(m_blocks);
        }

        internal bool HasVideoAt(DateTime time)
        {
            return ArchiveRange.ContainsTime(time);
        }

        /// <summary>Runs one PTZ command (see PtzCoordinatesManager.ControlPtz for the arguments).</summary>
        internal void ControlPtz(PtzCommandType command, int arg1, int arg2)
        {
            lock (m_ptzLock)
            {
                Advance();
                switch (command)
                {
                    case PtzCommandType.StartPanTilt:
                        // Speeds -100..100; full speed turns 60 degrees a second.
                        m_panSpeed = arg1 * 0.6;
                        m_tiltSpeed = arg2 * 0.6;
                        break;
                    case PtzCommandType.StopPanTilt:
                        m_panSpeed = m_tiltSpeed = 0;
                        break;
                    case PtzCommandType.StartZoom:
                        // Speed -100..100; full speed doubles the zoom factor a second.
                        m_zoomSpeed = arg1 / 100.0;
                        break;
                    case PtzCommandType.StopZoom:
                        m_zoomSpeed = 0;
                        break;
                    case PtzCommandType.SelectPreset:
                    case PtzCommandType.PtzActivateTourByIndex:
                        double[] preset;
                        if (!m_presets.TryGetValue(arg1, out preset))
                        {
                            preset = new[] { (arg1 * 45.0) % 360, -10.0, 1.0 };
                        }
                        MoveTo(preset[0], preset[1], preset[2]);
                        break;
                    case PtzCommandType.GoHome:
                        double[] home;
                        MoveTo(m_presets.TryGetValue(0, out home) ? home[0] : 0, home != null ? home[1] : 0, home != null ? home[2] : 1);
                        break;
                    case PtzCommandType.Flip:
                        MoveTo(m_pan + 180, m_tilt, m_zoom);
                        break;
                    case PtzCommandType.AutoZoom:
                        MoveTo(m_pan, m_tilt, m_zoom * 2);
                        break;
                    case PtzCommandType.Center:
                        // Arguments as the mobile server packs them (PtzCoordinatesManagerHelpers.ReadPtzArgument).
                        double x, y, zoomFactor;
                        PtzCoordinatesManagerHelpers.ReadPtzArgument(arg1, arg2, out x, out y, out zoomFactor);
                        MoveTo(m_pan + (x - 0.5) * m_ptzInfo.HorizontalFieldOfView / m_zoom,
                               m_tilt - (y - 0.5) * m_ptzInfo.VerticalFieldOfView / m_zoom,
                               m_zoom * zoomFactor);
                        break;
                    default:
                        throw new NotSupportedException("PTZ command " + command + " takes coordinates");
                }
            }
        }

        /// <summary>Moves to absolute coordinates, or by relative ones added to the current position.</summary>
        internal void SetCoordinates(bool relative, double pan, double tilt, double zoom)
        {
            lock (m_ptzLock)
            {
                Advance();
                if (relative)
                {
                    MoveTo(m_pan + pan, m_tilt + tilt, m_zoom * (zoom == 0 ? 1 : zoom));
                }
                else
                {
                    MoveTo(pan, tilt, zoom);
                }
            }
        }

        private void MoveTo(double pan, double tilt, double zoom)
        {
            m_panSpeed = m_tiltSpeed = m_zoomSpeed = 0;
            m_pan = pan;
            m_tilt = tilt;
            m_zoom = zoom;
            Clamp();
        }

        /// <summary>Moves the position on by the time passed at the current speeds.</summary>
        private void Advance()
        {
            DateTime now = DateTime.UtcNow;
            double seconds = (now - m_movedAt).TotalSeconds;
            m_movedAt = now;
            if (m_panSpeed == 0 && m_tiltSpeed == 0 && m_zoomSpeed == 0)
            {
                return;
            }
            m_pan += m_panSpeed * seconds;
            m_tilt += m_tiltSpeed * seconds;
            m_zoom *= Math.Pow(2, m_zoomSpeed * seconds);
            Clamp();
        }

        private void Clamp()
        {
            var info = m_ptzInfo;
            if (info.MaximumPanAngle - info.MinimumPanAngle >= 360)
            {
                m_pan = info.MinimumPanAngle + (((m_pan - info.MinimumPanAngle) % 360) + 360) % 360;
            }
            else
            {
                m_pan = Math.Max(info.MinimumPanAngle, Math.Min(info.MaximumPanAngle, m_pan));
            }
            m_tilt = Math.Max(info.MinimumTiltAngle, Math.Min(info.MaximumTiltAngle, m_tilt));
            m_zoom = Math.Max(1, Math.Min(info.MaxZoomFactor, m_zoom));
        }

        private static IEnumerable<string> NameList(string text)
        {
            return (text ?? string.Empty).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    public struct PtzPosition
    {
        public PtzPosition(double pan, double tilt, double zoom)
            : this()
        {
            Pan = pan;
            Tilt = tilt;
            Zoom = zoom;
        }

        public double Pan { get; private set; }

        public double Tilt { get; private set; }

        public double Zoom { get; private set; }
    }

    public class PtzCapabilities
    {
        private readonly HashSet<PtzCommandType> m_unsupported;

        internal PtzCapabilities(IEnumerable<string> unsupported)
        {
            m_unsupported = new HashSet<PtzCommandType>(unsupported.Select(name => (PtzCommandType)Enum.Parse(typeof(PtzCommandType), name)));
        }

        public bool IsSupportedCommand(PtzCommandType command)
        {
            return !m_unsupported.Contains(command);
        }
    }

    public enum FlipMode
    {
        None,
        NormalFlip,
        Equivalent
    }

    /// <summary>What a PTZ camera's coordinates mean: its angles, fields of view and zoom range.</summary>
    public interface IPtzCoordinates
    {
        bool UseCoordinatesControls { get; }
        double HorizontalFieldOfView { get; }
        double VerticalFieldOfView { get; }
        double MinimumPanAngle { get; }
        double MaximumPanAngle { get; }
        double MinimumTiltAngle { get; }
        double MaximumTiltAngle { get; }
        double MaxZoomFactor { get; }
        bool InvertPanAxis { get; }
        bool InvertTiltAxis { get; }
        FlipMode TiltFlipMode { get; }
    }

    internal sealed class PtzCoordinatesInfo : IPtzCoordinates
    {
        internal PtzCoordinatesInfo(XElement element)
        {
            UseCoordinatesControls = Entity.Bool(element, "coordinates", true);
            HorizontalFieldOfView = Entity.Number(element, "hfov", 60);
            VerticalFieldOfView = Entity.Number(element, "vfov", 45);
            MinimumPanAngle = Entity.Number(element, "minPan", 0);
            MaximumPanAngle = Entity.Number(element, "maxPan", 360);
            MinimumTiltAngle = Entity.Number(element, "minTilt", -90);
            MaximumTiltAngle = Entity.Number(element, "maxTilt", 90);
            MaxZoomFactor = Entity.Number(element, "maxZoom", 20);
            InvertPanAxis = Entity.Bool(element, "invertPan", false);
            InvertTiltAxis = Entity.Bool(element, "invertTilt", false);
            string flip = Entity.Attr(element, "flip");
            TiltFlipMode = flip == null ? FlipMode.None : (FlipMode)Enum.Parse(typeof(FlipMode), flip);
        }

        public bool UseCoordinatesControls { get; private set; }
        public double HorizontalFieldOfView { get; private set; }
        public double VerticalFieldOfView { get; private set; }
        public double MinimumPanAngle { get; private set; }
        public double MaximumPanAngle { get; private set; }
        public double MinimumTiltAngle { get; private set; }
        public double MaximumTiltAngle { get; private set; }
        public double MaxZoomFactor { get; private set; }
        public bool InvertPanAxis { get; private set; }
        public bool InvertTiltAxis { get; private set; }
        public FlipMode TiltFlipMode { get; private set; }
    }

    public class Bookmark
    {
        internal Bookmark(Guid camera, DateTime time, string text, Guid user)
        {
            Camera = camera;
            Time = time;
            Text = text;
            User = user;
        }

        public Guid Camera { get; private set; }

        /// <summary>UTC.</summary>
        public DateTime Time { get; private set; }

        public string Text { get; private set; }

        public Guid User { get; private set; }
    }
}
