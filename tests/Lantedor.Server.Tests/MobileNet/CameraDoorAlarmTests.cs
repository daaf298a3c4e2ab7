using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Lantedor.Sdk.Entities;
using Xunit;

namespace Lantedor.Server.Tests.MobileNet
{
    /// <summary>
    /// Every class in the "server" collection shares one ServerFixture, and xUnit never runs them
    /// in parallel. State one test changes is therefore seen by the others.
    /// </summary>
    [Collection("server")]
    public class CameraTests
    {
        private readonly ServerFixture m_server;
        private readonly string m_admin;

        public CameraTests(ServerFixture server)
        {
            m_server = server;
            // xUnit builds the class anew for each test, so each test gets its own admin session.
            m_admin = Api.Session(server.Server, "admin");
        }

        private static string Camera(Guid camera, string rest)
        {
            // The "N" format gives the 32 hex digits without hyphens, which is the form used in
            // the paths and reply attributes.
            return "Cameras/" + camera.ToString("N") + rest;
        }

        [Fact]
        public void StartRecordingAndBookmarkNeedTheirPrivileges()
        {
            Assert.Equal("ok", Api.Post(Camera(ServerFixture.Lobby, "/StartRecording"), "<startRecording><force>true</force></startRecording>", m_admin).Xml.Attribute("status").Value);
            // The server's own entity is checked, not just the reply.
            Assert.True(((Camera)m_server.Server.SecurityCenter.Engine.GetEntity(ServerFixture.Lobby)).IsRecording);

            // Each bookmark request carries a fresh instanceId.
            string instance = Guid.NewGuid().ToString();
            Reply bookmark = Api.Post(Camera(ServerFixture.Lobby, "/AddBookmark?instanceId=" + instance),
                "<addbookmark><timestamp>2026-12-13T08:30:00</timestamp><message>Parcel left</message></addbookmark>", m_admin);
            Assert.Equal("ok", bookmark.Xml.Attribute("status").Value);
            Assert.Contains(((Camera)m_server.Server.SecurityCenter.Engine.GetEntity(ServerFixture.Lobby)).Bookmarks, b => b.Text == "Parcel left");

            // The refusal shows as status "fail" in the body. Only that is asserted, not the HTTP
            // status.
            string viewer = Api.Session(m_server.Server, "viewer");
            Reply refused = Api.Post(Camera(ServerFixture.Lobby, "/StartRecording"), "<startRecording><force>false</force></startRecording>", viewer);
            Assert.Equal("fail", refused.Xml.Attribute("status").Value);
        }

        [Fact]
        public void StreamLocationRedirectsToTheStreamingPort()
        {
            // The stream answers with a redirect instead of content, so any Accept is sent.
            Reply reply = Api.Send("GET", Camera(ServerFixture.Lobby, "/Stream/mjpeg?version=2&start=2026-12-13T08:00:00&width=320&height=240"), accept: "*/*", session: m_admin);
            Assert.Equal(302, reply.Status);
            var location = new Uri(reply.Headers["Location"]);
            Assert.Equal(ServerFixture.StreamingPort, location.Port);
            Assert.Equal("/streaming/Cameras/" + ServerFixture.Lobby.ToString("N") + "/Stream/mjpeg", location.AbsolutePath);
            // The start argument must survive into the redirect's query.
            Assert.Contains("start=2026-12-13T", location.Query);

            Assert.Equal(302, Api.Send("GET", Camera(ServerFixture.Lobby, "/Stream/h264?version=2"), accept: "*/*", session: m_admin).Status);
        }

        [Fact]
        public void PtzCommandWithoutPtzElementIsABadRequest()
        {
            // The first body has no ptz element. The second has one with a command it does not
            // know. Both are 400.
            Assert.Equal(400, Api.Post(Camera(ServerFixture.ParkingPtz, string.Empty), "<action><zoom/></action>", m_admin).Status);
            Assert.Equal(400, Api.Post(Camera(ServerFixture.ParkingPtz, string.Empty), "<action><ptz><spin/></ptz></action>", m_admin).Status);
        }

        [Fact]
        public void BookmarkWithoutItsAddBookmarkElementIsABadRequest()
        {
            // Same content as a valid bookmark, but the root element is bookmark, not addbookmark.
            Reply reply = Api.Post(Camera(ServerFixture.Lobby, "/AddBookmark?instanceId=" + Guid.NewGuid()),
                "<bookmark><timestamp>2026-12-13T08:30:00</timestamp><message>Parcel left</message></bookmark>", m_admin);

            Assert.Equal(400, reply.Status);
        }
    }

    [Collection("server")]
    public class DoorTests
    {
        private readonly string m_admin;

        public DoorTests(ServerFixture server)
        {
            m_admin = Api.Session(server.Server, "admin");
        }

        private Reply Door(string body = null)
        {
            string path = "Doors/" + ServerFixture.MainEntrance.ToString("N");
            return body == null ? Api.Get(path, m_admin) : Api.Post(path, body, m_admin);
        }

        [Fact]
        public void DoorActionsChangeTheDoor()
        {
            Assert.Equal("ok", Door("<door><maintenancemode><enabled>true</enabled></maintenancemode></door>").Xml.Attribute("status").Value);
            Assert.Equal("True", Door().Xml.Element("door").Element("maintenanceMode").Value);
            // Maintenance mode is switched off again because the door is shared with the other
            // tests in the collection.
            Door("<door><maintenancemode><enabled>false</enabled></maintenancemode></door>");

            // An unlocking override of 30 minutes. Both times are DateTime.MinValue, and the
            // duration is the only span given.
            Door("<door><override><endTime>0001-01-01T00:00:00</endTime><locked>False</locked><startTime>0001-01-01T00:00:00</startTime><duration units=\"minutes\">30</duration></override></door>");
            XElement overridden = Door().Xml.Element("door").Element("override");
            Assert.Equal("False", overridden.Element("locked").Value);

            Door("<door><canceloverrides /></door>");
            Assert.Null(Door().Xml.Element("door").Element("override"));

            Assert.Equal("ok", Door("<door><unlock /></door>").Xml.Attribute("status").Value);
            Assert.Equal("False", Door().Xml.Element("door").Attribute("isLocked").Value);
        }

        [Fact]
        public void DoorSidesListTheirCameras()
        {
            XElement entities = Api.Get("Doors/" + ServerFixture.MainEntrance.ToString("N") + "/Entities", m_admin).Xml.Element("entities");
            // The door has two sides.
            Assert.Equal("2", entities.Attribute("total").Value);
            XElement side = entities.Elements("doorside").First();
            Assert.Equal("1", side.Element("attachedentities").Attribute("total").Value);
            Assert.Equal(ServerFixture.Lobby.ToString("N"), side.Element("attachedentities").Element("camera").Attribute("guid").Value);
        }

        [Fact]
        public void DoorEventStreamSendsTheDoorThenItsEvents()
        {
            // Built by hand because Send reads to the end, and this stream stays open.
            var request = (HttpWebRequest)WebRequest.Create(Api.Url("Doors/" + ServerFixture.MainEntrance.ToString("N") + "/Eventstream"));
            request.Accept = "multipart/x-mixed-replace";
            request.Headers["Authorization"] = "SessionId " + m_admin;
            request.Timeout = 20000;
            // Bounds each read of the open stream, so a missing part fails the test instead of
            // hanging it.
            request.ReadWriteTimeout = 20000;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                Assert.StartsWith("multipart/x-mixed-replace;boundary=", response.ContentType);
                // The first part is the door itself, before any event.
                Assert.Contains("<door guid=", ReadPart(stream));

                // The unlock goes through a separate request while the stream stays open. The next
                // part must be its event.
                Assert.Equal(200, Door("<door><unlock /></door>").Status);
                string part = ReadPart(stream);
                Assert.Contains("<doorEvent>", part);
                Assert.Contains("<name>Door manually unlocked</name>", part);
            }
        }

        /// <summary>Reads one part: its headers, then Content-Length bytes.</summary>
        private static string ReadPart(Stream stream)
        {
            // -1 means no Content-Length seen yet. Blank lines before it, such as the one before a
            // boundary, are skipped. The loop stops only at the blank line after the headers.
            int length = -1;
            string line;
            while ((line = ReadLine(stream)) != "" || length < 0)
            {
                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                {
                    length = int.Parse(line.Substring("Content-Length:".Length).Trim());
                }
            }
            var data = new byte[length];
            // Read may return fewer bytes than asked, so it is repeated until the whole part is
            // in.
            for (int read = 0; read < length;)
            {
                read += stream.Read(data, read, length - read);
            }
            return Encoding.UTF8.GetString(data);
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int b;
            // Reads one byte at a time so nothing past the line leaves the stream. CR is dropped,
            // so CRLF and LF both end a line. Each byte becomes one char, which suits ASCII
            // headers.
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return line.ToString();
        }
    }

    [Collection("server")]
    public class AlarmTests
    {
        private readonly ServerFixture m_server;
        private readonly string m_admin;

        public AlarmTests(ServerFixture server)
        {
            m_server = server;
            m_admin = Api.Session(server.Server, "admin");
        }

        [Fact]
        public void RaisedAlarmIsListedDetailedAndAcknowledged()
        {
            // Two instances of the same alarm, each with its own InstanceId.
            int first = m_server.Server.SecurityCenter.Engine.AlarmManager.TriggerAlarm(ServerFixture.ForcedDoorAlarm, ServerFixture.MainEntrance).InstanceId;
            int second = m_server.Server.SecurityCenter.Engine.AlarmManager.TriggerAlarm(ServerFixture.ForcedDoorAlarm, ServerFixture.MainEntrance).InstanceId;
            string alarm = ServerFixture.ForcedDoorAlarm.ToString("N");

            XElement list = Api.Get("Alarms/Unacknowledged?count=50&start=0", m_admin).Xml.Element("entities");
            Assert.Contains(list.Elements("alarm"), a => a.Attribute("instanceId").Value == first.ToString());

            // One instance is addressed by the alarm guid and its InstanceId.
            XElement detail = Api.Get("Alarms/" + alarm + "/" + second, m_admin).Xml.Element("alarm");
            Assert.Equal("Forced door", detail.Element("name").Value);
            Assert.Equal("playback", detail.Element("video").Attribute("defaultMode").Value);

            // Both ways of acknowledging: attributes on Alarms/Acknowledge, and an ack element
            // under Alarms/{guid}.
            Assert.Equal("ok", Api.Post("Alarms/Acknowledge", "<action><alarm guid=\"" + alarm + "\" instanceid=\"" + first + "\" /></action>", m_admin).Xml.Attribute("status").Value);
            Assert.Equal("ok", Api.Post("Alarms/" + alarm, "<action><alarm instanceid=\"" + second + "\"><ack /></alarm></action>", m_admin).Xml.Attribute("status").Value);
            XElement after = Api.Get("Alarms/Unacknowledged", m_admin).Xml.Element("entities");
            Assert.DoesNotContain(after.Elements("alarm"), a => a.Attribute("instanceId").Value == first.ToString() || a.Attribute("instanceId").Value == second.ToString());
        }
    }
}
