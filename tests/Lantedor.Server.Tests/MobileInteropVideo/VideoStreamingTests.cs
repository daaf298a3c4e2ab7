using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Lantedor.Mobile.Common.Messages;
using Camera = Lantedor.Sdk.Entities.Camera;
using Lantedor.Sdk.Media.Export;
using Xunit;

namespace Lantedor.Server.Tests.MobileInteropVideo
{
    /// <summary>The mobile video jobs through the streaming port, as the ScMobile client streams and decodes them.</summary>
    [Collection("video011")]
    public class VideoStreamingTests
    {
        private readonly VideoServerFixture m_server;

        public VideoStreamingTests(VideoServerFixture server)
        {
            m_server = server;
        }

        [Fact]
        public void LiveMjpegStreamSendsTheEventsTheClientDecodes()
        {
            string session = m_server.Session("admin");
            using (HttpWebResponse response = VideoServerFixture.OpenStream(VideoServerFixture.Lobby, session, "version=2"))
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                // The boundary here must be the one StreamEvent.Read checks at the start of every
                // part.
                Assert.Equal("multipart/x-mixed-replace;boundary=--jYTmUnGxUKjudOos", response.ContentType);
                Stream stream = response.GetResponseStream();

                // The opening events (frames and state changes of the source may come between them).
                var opening = new Dictionary<string, StreamEvent>();
                // Loops until all three types have been seen. A repeated type just replaces the
                // earlier part.
                while (opening.Count < 3)
                {
                    StreamEvent part = StreamEvent.ReadNext(stream, "instanceid serverid camerainfo");
                    opening[part.Type] = part;
                }
                // ParseExact throws unless the id is 32 hex digits, so this line is the check.
                Guid.ParseExact(opening["instanceid"].Reader.ReadText(), "N");
                Assert.Equal(VideoServerFixture.ServerId, opening["serverid"].Reader.ReadText());
                Assert.NotEmpty(opening["camerainfo"].Reader.ReadText());
                Assert.Equal(1, opening["camerainfo"].Reader.ReadByte());

                for (int i = 0; i < 2; i++)
                {
                    StreamEvent frame = StreamEvent.ReadNext(stream, "mjpegframe");
                    // Fields must be read in their wire order: time, an int32, a text, then the
                    // JPEG block. The middle two are read only to reach the block.
                    DateTime time = frame.Reader.ReadTime().Value;
                    Assert.InRange(time, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
                    frame.Reader.ReadInt32();
                    frame.Reader.ReadText();
                    byte[] jpeg = frame.Reader.ReadBlock();
                    // FF D8 is the JPEG start-of-image marker.
                    Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2).ToArray());
                }
            }
        }

        [Fact]
        public void PlaybackStartsAtTheTimeAndFollowsPauseSeekAndPlay()
        {
            string session = m_server.Session("admin");
            // "s" gives yyyy-MM-ddTHH:mm:ss with no zone suffix.
            DateTime start = DateTime.UtcNow.AddHours(-2);
            using (HttpWebResponse response = VideoServerFixture.OpenStream(VideoServerFixture.Lobby, session,
                "version=2&start=" + start.ToString("s", CultureInfo.InvariantCulture)))
            {
                Stream stream = response.GetResponseStream();
                // Playback commands address the stream instance id from the stream, not the
                // camera's Guid.
                string instance = StreamEvent.ReadNext(stream, "instanceid").Reader.ReadText();
                Assert.InRange(StreamEvent.ReadNext(stream, "mjpegframe").Reader.ReadTime().Value, start.AddMinutes(-1), start.AddMinutes(1));

                string playback = "Cameras/" + instance + "/Playback/";
                Assert.Equal("ok", VideoServerFixture.Post(playback + "Pause", string.Empty, session));
                DateTime seek = DateTime.UtcNow.AddHours(-1);
                Assert.Equal("ok", VideoServerFixture.Post(playback + "Seek",
                    "<playbackseek><seekbeforegap>false</seekbeforegap><timestamp>" + seek.ToString("s", CultureInfo.InvariantCulture) + "</timestamp></playbackseek>", session));
                Assert.Equal("ok", VideoServerFixture.Post(playback + "Play", string.Empty, session));

                DateTime frameTime = DateTime.MinValue;
                // Frames already sent before the seek may still be in the stream, so up to 100
                // frames are read until one is within a minute of the seek. frameTime starts at
                // MinValue, so at least one frame is read.
                for (int i = 0; i < 100 && Math.Abs((frameTime - seek).TotalMinutes) > 1; i++)
                {
                    frameTime = StreamEvent.ReadNext(stream, "mjpegframe").Reader.ReadTime().Value;
                }
                Assert.InRange(frameTime, seek.AddMinutes(-1), seek.AddMinutes(1));
            }
        }

        [Fact]
        public void PtzPresetFromTheLiveStreamMovesTheCameraWithThePrivilege()
        {
            string admin = m_server.Session("admin");
            string viewer = m_server.Session("viewer");
            // RouteTo names this server's id as the one that runs the command.
            string ptz = "Cameras/" + VideoServerFixture.ParkingPtz.ToString("N") + "?RouteTo=" + VideoServerFixture.ServerId;
            using (HttpWebResponse adminStream = VideoServerFixture.OpenStream(VideoServerFixture.ParkingPtz, admin, "version=2"))
            using (HttpWebResponse viewerStream = VideoServerFixture.OpenStream(VideoServerFixture.ParkingPtz, viewer, "version=2"))
            {
                StreamEvent.ReadNext(adminStream.GetResponseStream(), "mjpegframe");
                StreamEvent.ReadNext(viewerStream.GetResponseStream(), "mjpegframe");

                // Both sessions have the stream open, so the only difference between the answers
                // is the user's privilege.
                Assert.Equal("fail", VideoServerFixture.Post(ptz, "<ptz><preset>1</preset></ptz>", viewer));
                Assert.Equal("ok", VideoServerFixture.Post(ptz, "<ptz><preset>1</preset></ptz>", admin));
                var camera = (Camera)m_server.Engine.GetEntity(VideoServerFixture.ParkingPtz);
                // Checked to one decimal place.
                Assert.Equal(90, camera.PtzPosition.Pan, 1);
                Assert.Equal(-20, camera.PtzPosition.Tilt, 1);
            }
        }

        [Fact]
        public void CenterAndZoomWithoutRouteToCentresAndZoomsOnTheRectangle()
        {
            string admin = m_server.Session("admin");
            string ptz = "Cameras/" + VideoServerFixture.ParkingPtz.ToString("N");
            using (HttpWebResponse stream = VideoServerFixture.OpenStream(VideoServerFixture.ParkingPtz, admin, "version=2"))
            {
                StreamEvent.ReadNext(stream.GetResponseStream(), "mjpegframe");
                // Moving to preset 1 first gives a known start of pan 90, tilt -20.
                Assert.Equal("ok", VideoServerFixture.Post(ptz, "<ptz><preset>1</preset></ptz>", admin));
                // A quarter of the picture wide, centred an eighth of it right of the centre and an eighth above.
                Assert.Equal("ok", VideoServerFixture.Post(ptz, "<ptz><centerandzoom><zoomrect><x>200</x><y>100</y><width>100</width><height>100</height></zoomrect>"
                    + "<parentsize><width>400</width><height>400</height></parentsize></centerandzoom></ptz>", admin));
                var camera = (Camera)m_server.Engine.GetEntity(VideoServerFixture.ParkingPtz);
                // The rectangle's centre (250,150) is 50 px right of and 50 px above (200,200), an
                // eighth of 400 each way. The expected pan is 93.75 and the expected tilt is
                // -17.1875.
                Assert.Equal(90 + 60 / 2.0 / 8, camera.PtzPosition.Pan, 2);
                Assert.Equal(-20 + 45 / 2.0 / 8, camera.PtzPosition.Tilt, 2);
                // The rectangle is 100 of 400 px wide, a quarter of the picture, so 2 * 4 = 8.
                Assert.Equal(2 * 4, camera.PtzPosition.Zoom, 2);
            }
        }

        [Fact]
        public void PlaybackWhereThereIsNoRecordingSaysSo()
        {
            string session = m_server.Session("admin");
            using (HttpWebResponse response = VideoServerFixture.OpenStream(VideoServerFixture.Lobby, session,
                "version=2&start=" + DateTime.UtcNow.AddDays(-5).ToString("s", CultureInfo.InvariantCulture)))
            using (new System.Threading.Timer(_ => response.Close(), null, 20000, -1))
            {
                StreamEvent state;
                do
                {
                    state = StreamEvent.ReadNext(response.GetResponseStream(), "playerstate");
                }
                while (state.Reader.ReadByte() != (byte)Lantedor.Mobile.Interop.Video.VideoSourceState.NoVideoSequenceAvailable);
            }
        }

        [Fact]
        public void UnknownCameraAndMissingPlaybackPrivilegeAreRefused()
        {
            string viewer = m_server.Session("viewer");
            using (HttpWebResponse unknown = VideoServerFixture.OpenStream(Guid.NewGuid(), viewer, "version=2"))
            {
                // A refused stream answers with an XML body carrying status="fail", not with an
                // event stream.
                Assert.Equal("fail", (string)System.Xml.Linq.XElement.Load(unknown.GetResponseStream()).Attribute("status"));
            }
            // A start time makes this a playback request, which this viewer session is refused.
            using (HttpWebResponse playback = VideoServerFixture.OpenStream(VideoServerFixture.Lobby, viewer,
                "version=2&start=" + DateTime.UtcNow.AddHours(-1).ToString("s", CultureInfo.InvariantCulture)))
            {
                Assert.Equal("fail", (string)System.Xml.Linq.XElement.Load(playback.GetResponseStream()).Attribute("status"));
            }
        }

        [Fact]
        public void LiveH264StreamSendsH264Frames()
        {
            string session = m_server.Session("admin");
            // Built by hand because OpenStream always asks for mjpeg. Here an error status throws
            // out of GetResponse.
            var request = (HttpWebRequest)WebRequest.Create(string.Format(CultureInfo.InvariantCulture,
                "http://127.0.0.1:{0}/streaming/Cameras/{1}/Stream/h264?version=1", VideoServerFixture.StreamingPort, VideoServerFixture.Lobby.ToString("N")));
            request.Headers["Authorization"] = "SessionId " + session;
            request.Timeout = 20000;
            request.ReadWriteTimeout = 20000;
            request.KeepAlive = false;
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                StreamEvent.ReadNext(response.GetResponseStream(), "h264frame");
            }
        }

        [Fact]
        public void PtzCommandOnACameraWithoutPtzIsAnswered()
        {
            string admin = m_server.Session("admin");
            string ptz = "Cameras/" + VideoServerFixture.Lobby.ToString("N") + "?RouteTo=" + VideoServerFixture.ServerId;
            using (HttpWebResponse stream = VideoServerFixture.OpenStream(VideoServerFixture.Lobby, admin, "version=2"))
            {
                StreamEvent.ReadNext(stream.GetResponseStream(), "mjpegframe");
                // A PTZ command to a camera without PTZ is still answered "ok".
                Assert.Equal("ok", VideoServerFixture.Post(ptz, "<ptz><preset>1</preset></ptz>", admin));
            }
        }
    }

    /// <summary>Export of a camera's video over a time range, through the export workflow's ports.</summary>
    [Collection("video011")]
    public class VideoExportTests
    {
        private static readonly Guid Admin = new Guid("5f1c0f0e-0000-4000-8000-000000000001");
        private readonly VideoServerFixture m_server;

        public VideoExportTests(VideoServerFixture server)
        {
            m_server = server;
        }

        [Fact]
        public void ExportOfATimeRangeReportsProgressUntilItsFileIsReady()
        {
            DateTime end = DateTime.UtcNow.AddMinutes(-30);
            // A five-second range ending 30 minutes ago.
            var export = new DoExportVideoAction("export-session", Admin, "admin", VideoServerFixture.Lobby, end.AddSeconds(-5), end, new ExportVideoFormatG64(), Guid.Empty);
            m_server.Server.Ports.Get<DoExportVideoAction>().Post(export);
            // Actions posted to a port complete asynchronously and are polled through IsCompleted.
            Answered(() => export.IsCompleted);
            Assert.Null(export.Error);

            // A finished export reports the Running state with the Completed sub-state.
            ProgressExportVideo progress = null;
            // Polls up to 100 times, 200 ms apart, so about 20 s at most.
            for (int i = 0; i < 100 && (progress == null || progress.SubState != ExportRunningSubState.Completed); i++)
            {
                var ask = new GetExportVideoProgressAction(export.Result.ExportId, Admin);
                m_server.Server.Ports.Get<GetExportVideoProgressAction>().Post(ask);
                Answered(() => ask.IsCompleted);
                progress = ask.Result;
                // A failed export ends the test at once instead of using up the polls.
                Assert.NotEqual(ExportVideoState.Failed, progress.State);
                System.Threading.Thread.Sleep(200);
            }
            Assert.Equal(ExportRunningSubState.Completed, progress.SubState);

            var path = new GetExportVideoFilePathAction(export.Result.ExportId, Admin);
            m_server.Server.Ports.Get<GetExportVideoFilePathAction>().Post(path);
            Answered(() => path.IsCompleted);
            Assert.True(new FileInfo(path.Result.PhysicalFileName).Length > 0);
        }

        private static void Answered(Func<bool> isCompleted)
        {
            // Up to 200 waits of 50 ms: 10 s.
            for (int i = 0; i < 200 && !isCompleted(); i++)
            {
                System.Threading.Thread.Sleep(50);
            }
            Assert.True(isCompleted(), "answered");
        }
    }

    /// <summary>One part of the event stream (boundary, Event-Type and Content-Length lines) and its binary fields.</summary>
    internal sealed class StreamEvent
    {
        public string Type;
        public EventReader Reader;

        public static StreamEvent Read(Stream stream)
        {
            // Every part starts with the boundary line. Any other line means the reader has lost
            // its place in the stream.
            Assert.Equal("--jYTmUnGxUKjudOos", ReadLine(stream));
            var part = new StreamEvent();
            int length = 0;
            string line;
            while ((line = ReadLine(stream)).Length > 0)
            {
                if (line.StartsWith("Event-Type:", StringComparison.Ordinal))
                {
                    // The type is taken exactly as it follows the colon. ReadNext compares it
                    // exactly.
                    part.Type = line.Substring("Event-Type:".Length);
                }
                else if (line.StartsWith("Content-Length: ", StringComparison.Ordinal))
                {
                    // A part without Content-Length has length 0 and an empty reader.
                    length = int.Parse(line.Substring("Content-Length: ".Length), CultureInfo.InvariantCulture);
                }
            }
            var data = new byte[length];
            // Stream.Read may return fewer bytes than asked, so it loops. A return of 0 means the
            // stream ended.
            for (int read = 0; read < length;)
            {
                int count = stream.Read(data, read, length - read);
                Assert.True(count > 0, "stream ended inside a part");
                read += count;
            }
            if (length > 0)
            {
                // A body is followed by a line ending before the next boundary.
                Assert.Equal(string.Empty, ReadLine(stream));
            }
            part.Reader = new EventReader(data);
            return part;
        }

        /// <summary>The next event of one of the <paramref name="types"/> (separated by spaces).</summary>
        public static StreamEvent ReadNext(Stream stream, string types)
        {
            // Skips at most 200 parts of other types, so a stream that never sends the type fails
            // instead of blocking forever.
            for (int i = 0; i < 200; i++)
            {
                StreamEvent part = Read(stream);
                if (types.Split(' ').Contains(part.Type))
                {
                    return part;
                }
            }
            throw new InvalidOperationException("no " + types + " event");
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int b;
            // Reads byte by byte so nothing after the line is taken from the stream, which leaves
            // the body in place. CR is dropped, so CRLF and LF endings both work.
            while ((b = stream.ReadByte()) != '\n')
            {
                // ReadByte gives -1 at the end of the stream.
                Assert.True(b >= 0, "stream ended");
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return line.ToString();
        }
    }

    /// <summary>The client's field decoding: little-endian, texts and blocks after an int32 length, times in ms since 1970 (-1: none).</summary>
    internal sealed class EventReader : BinaryReader
    {
        public EventReader(byte[] data) : base(new MemoryStream(data))
        {
        }

        public string ReadText()
        {
            return Encoding.UTF8.GetString(ReadBlock());
        }

        public byte[] ReadBlock()
        {
            return ReadBytes(ReadInt32());
        }

        public DateTime? ReadTime()
        {
            long milliseconds = ReadInt64();
            // -1 means no time. Otherwise the value is milliseconds since the Unix epoch in UTC;
            // for example, 1500 is 1.5 s after it.
            return milliseconds == -1 ? (DateTime?)null : new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds);
        }
    }
}
