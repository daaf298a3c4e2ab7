/*
 * Tests the shared core's live and playback camera tile view models against a FakeMobileServer
 * logged on through ScMobileSetup. ServeCamera registers camera info and a 302 from the camera's
 * mjpeg URL to a streaming route. That route serves a PartStream preloaded with instanceid,
 * serverid and camerainfo parts. Tests then push more parts and wait with ScMobileSetup.Until for
 * the frames or states they expect. Recording, bookmark, PTZ, seek, pause and play commands are
 * checked through the bodies and queries that server.Seen recorded.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;
using Lantedor.ScMobile.Core.ViewModels;
using Xunit;
using static Lantedor.Tests.ScMobileCore.PartStream;

namespace Lantedor.Tests.ScMobileCore
{
    [Collection("ScMobileCore")]
    public class CameraTileTests
    {
        /// <summary>
        /// Only its length is compared against the received frames.
        /// </summary>
        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
        private static readonly Guid Instance = Guid.NewGuid();
        /// <summary>
        /// A fixed UTC time, so timestamps in frames and command bodies can be compared as exact
        /// strings.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Only the ptz flag varies; the other constructor values stay the same in every test.
        /// </summary>
        private static Camera Camera(bool ptz = true) =>
            new Camera(ScMobileSetup.CameraGuid, "Lobby camera", "online", "mjpeg", false, false, false, ptz, false, true);

        /// <summary>Camera info, then a 302 from Cameras/{g}/Stream/mjpeg to the streaming server's multipart stream.</summary>
        private static PartStream ServeCamera(FakeMobileServer server)
        {
            var stream = new PartStream();
            server.Xml($"GET Cameras/{ScMobileSetup.CameraGuid}/Info", ScMobileSetup.CameraInfoXml);
            // The client must follow this 302 to reach the stream; tests read the version and
            // start queries from this first request.
            server.Routes[$"GET Cameras/{ScMobileSetup.CameraGuid}/Stream/mjpeg"] = (c, r) =>
            {
                c.Response.StatusCode = 302;
                c.Response.RedirectLocation = $"http://{server.Address}/streaming/Cameras/{ScMobileSetup.CameraGuid}/Stream/mjpeg";
                c.Response.Close();
            };
            // Every GET on the redirected route serves the same PartStream, so parts added before
            // or after the client connects all reach it.
            server.Routes[$"GET streaming/Cameras/{ScMobileSetup.CameraGuid}/Stream/mjpeg"] = (c, r) => stream.Serve(c, server.Stopping);
            stream.Video("instanceid", Bin(w => Str(w, Instance.ToString())));
            stream.Video("serverid", Bin(w => Str(w, "srv-1")));
            stream.Video("camerainfo", Bin(w => { Str(w, "Eastern Standard Time"); w.Write((byte)1); }));
            return stream;
        }

        /// <summary>
        /// Registers a bare ok answer for a route key such as "POST Cameras/{g}/StartRecording".
        /// </summary>
        private static void Ok(FakeMobileServer server, string key) => server.Xml(key, "<rsp status=\"ok\"/>");

        [Fact]
        public async Task LiveTile_DecodesTheStreamIntoFramesAndStates_RecordsAndBookmarks()
        {
            ScMobileSetup.Setup();
            using (var server = await ScMobileSetup.LoggedInServer())
            {
                var stream = ServeCamera(server);
                Ok(server, $"POST Cameras/{ScMobileSetup.CameraGuid}/StartRecording");
                Ok(server, $"POST Cameras/{ScMobileSetup.CameraGuid}/AddBookmark");
                var vm = new LiveCameraTileViewModel(Camera());
                var states = new ConcurrentQueue<CameraTileStateType>();
                var frames = new ConcurrentQueue<VideoFrameData>();
                vm.StateChangedEvent += (s, e) => states.Enqueue(e.StateType);
                vm.FrameReceivedEvent += (s, e) => frames.Enqueue(e.FrameReceived);

                // Stream is not awaited because it keeps running while the test pushes parts.
                _ = vm.Stream();
                stream.Video("playerstate", Bin(w => { w.Write((byte)PlayerState.Buffering); Str(w, ""); }));
                // The keepalive part carries an empty body and produces no frame.
                stream.Video("keepalive", new byte[0]);
                stream.Video("mjpegframe", Frame(T0, Jpeg));
                // The videoblocked part carries a timestamp, a -300 minute offset and an
                // abbreviation. It arrives as a frame of length 0, so two JPEG parts yield three
                // frames. It also switches the state to CameraBlocked until the next JPEG frame.
                stream.Video("videoblocked", Bin(w => { Time(w, T0.AddSeconds(1)); w.Write(-300); Str(w, "EST"); }));
                stream.Video("mjpegframe", Frame(T0.AddSeconds(2), Jpeg));
                await ScMobileSetup.Until(() => frames.Count == 3);

                Assert.True(vm.Privileges.CanViewLive && vm.Privileges.CanAddBookmark && vm.Privileges.CanRecordManually);
                Assert.Equal(Instance, vm.InstanceId);
                Assert.Equal("srv-1", vm.ServerId);
                Assert.Equal("Eastern Standard Time", vm.CameraTimeZoneId);
                Assert.Equal(new[] { Jpeg.Length, 0, Jpeg.Length }, frames.Select(f => f.Frame.Length));
                Assert.Equal(T0, frames.First().Timestamp);
                Assert.Equal(-300, frames.First().UtcOffset);

                Assert.True((await vm.StartRecording(true)).Succeeded);
                Assert.True((await vm.AddBookmark(T0, "Suspect")).Succeeded);
                var record = server.Seen("POST", $"Cameras/{ScMobileSetup.CameraGuid}/StartRecording").Single();
                // StartRecording(true) posts a startRecording document with force true, routed
                // through the stream's serverid in the routeto query.
                Assert.Equal("true", XElement.Parse(record.Body).Element("force").Value);
                Assert.Equal("startRecording", XElement.Parse(record.Body).Name.LocalName);
                Assert.Equal("srv-1", record.Query["routeto"]);
                var bookmark = server.Seen("POST", $"Cameras/{ScMobileSetup.CameraGuid}/AddBookmark").Single();
                Assert.Equal("addbookmark", XElement.Parse(bookmark.Body).Name.LocalName);
                // The bookmark timestamp is written in sortable form without a zone; the stream's
                // instance id goes in the instanceId query.
                Assert.Equal("2026-12-01T10:00:00", XElement.Parse(bookmark.Body).Element("timestamp").Value);
                Assert.Equal("Suspect", XElement.Parse(bookmark.Body).Element("message").Value);
                Assert.Equal(Instance.ToString(), bookmark.Query["instanceId"]);

                // The closing event stops the tile (Stream() itself keeps waiting: the app does not await it).
                stream.Video("closing", new byte[0]);
                await ScMobileSetup.Until(() => vm.StateType == CameraTileStateType.Stopped);
                // Each state must appear once, in this order, from contacting the server to the
                // closing part.
                Assert.Equal(new[] { CameraTileStateType.Contacting, CameraTileStateType.Starting, CameraTileStateType.Buffering, CameraTileStateType.Streaming, CameraTileStateType.CameraBlocked, CameraTileStateType.Streaming, CameraTileStateType.Stopped }, states);
                var location = server.Seen("GET", $"Cameras/{ScMobileSetup.CameraGuid}/Stream/mjpeg").Single().Query;
                // A version of 2 and no start query mark the stream request as live.
                Assert.Equal("2", location["version"]);
                Assert.Null(location["start"]); // live
            }
        }

        [Fact]
        public async Task LiveTile_PtzCommandsPostTheActionDocument()
        {
            ScMobileSetup.Setup();
            using (var server = await ScMobileSetup.LoggedInServer())
            {
                Ok(server, $"POST Cameras/{ScMobileSetup.CameraGuid}");
                var vm = new LiveCameraTileViewModel(Camera());

                Assert.True((await vm.SendPtzPanTiltCommand(50, -20)).Succeeded);
                Assert.True((await vm.SendPtzZoomCommand(10)).Succeeded);
                Assert.True((await vm.SendPtzPresetCommand(3)).Succeeded);
                Assert.True((await vm.SendPtzHomeCommand()).Succeeded);
                Assert.True((await vm.SendPtzFlipCommand()).Succeeded);
                Assert.True((await vm.SendPtzCenterAndClickCommand(200, 100, 50, 25)).Succeeded);

                var ptz = server.Seen("POST", $"Cameras/{ScMobileSetup.CameraGuid}").Select(r => XElement.Parse(r.Body)).ToArray();
                Assert.All(ptz, a => Assert.Equal("action", a.Name.LocalName));
                // Each command posts an action document, and the names of its ptz element's
                // children, in order, identify the command.
                Assert.Equal(new[] { "panspeed,tiltspeed", "zoomspeed", "preset", "home", "flip", "centerandzoom" },
                    ptz.Select(a => string.Join(",", a.Element("ptz").Elements().Select(e => e.Name.LocalName))));
                Assert.Equal("-20", ptz[0].Element("ptz").Element("tiltspeed").Value);
                Assert.Equal("3", ptz[2].Element("ptz").Element("preset").Value);

                // An out-of-range speed of 101 throws ArgumentException. A camera without PTZ
                // instead returns a result whose Error is NotSupportedException.
                await Assert.ThrowsAsync<ArgumentException>(() => vm.SendPtzPanTiltCommand(101, 0));
                Assert.IsType<NotSupportedException>((await new LiveCameraTileViewModel(Camera(ptz: false)).SendPtzHomeCommand()).Error);
            }
        }

        [Fact]
        public async Task PlaybackTile_SeekPauseAndPlay_ReachThePlaybackInstance()
        {
            ScMobileSetup.Setup();
            using (var server = await ScMobileSetup.LoggedInServer())
            {
                var stream = ServeCamera(server);
                foreach (var action in new[] { "Seek", "Pause", "Play" })
                    Ok(server, $"POST Cameras/{Instance}/Playback/{action}");
                var vm = new PlaybackCameraTileViewModel(Camera(), T0);
                var skipped = new TaskCompletionSource<bool>();
                vm.VideoSequenceSkippedEvent += (s, e) => skipped.TrySetResult(e.FromSeek);

                _ = vm.Stream();
                stream.Video("mjpegframe", Frame(T0, Jpeg));
                await ScMobileSetup.Until(() => vm.StateType == CameraTileStateType.Streaming);
                // A playback tile requests the stream from its start time, written as T0 in
                // sortable form.
                Assert.Equal(T0.ToString("s"), server.Seen("GET", $"Cameras/{ScMobileSetup.CameraGuid}/Stream/mjpeg").Single().Query["start"]);
                Assert.False(vm.BookmarkQueryAvailable); // the server gave no apiLevel

                Assert.True((await vm.Seek(T0.AddMinutes(5), false)).Succeeded);
                var seek = server.Seen("POST", $"Cameras/{Instance}/Playback/Seek").Single();
                Assert.Equal("playbackseek", XElement.Parse(seek.Body).Name.LocalName);
                Assert.Equal("2026-12-01T10:05:00", XElement.Parse(seek.Body).Element("timestamp").Value);
                Assert.Equal("srv-1", seek.Query["routeto"]);
                // A videosequenceskipped body of 1 is reported as FromSeek true.
                stream.Video("videosequenceskipped", new byte[] { 1 });
                Assert.True(await skipped.Task.WaitAsync(TimeSpan.FromSeconds(10)));

                Assert.True((await vm.Pause()).Succeeded);
                Assert.True(vm.IsPaused);
                // A second Pause fails without sending anything, so the server sees exactly one
                // Pause and one Play.
                Assert.False((await vm.Pause()).Succeeded); // already paused: nothing is sent
                Assert.True((await vm.Resume()).Succeeded);
                Assert.False(vm.IsPaused);
                Assert.Single(server.Seen("POST", $"Cameras/{Instance}/Playback/Pause"));
                Assert.Single(server.Seen("POST", $"Cameras/{Instance}/Playback/Play"));

                // Finish ends the multipart response, and the tile must reach Stopped.
                stream.Finish();
                await ScMobileSetup.Until(() => vm.StateType == CameraTileStateType.Stopped);
            }
        }

        [Theory]
        [InlineData(PlayerState.NoVideoSequenceAvailable, CameraTileStateType.NoVideo)]
        [InlineData(PlayerState.EndReached, CameraTileStateType.EndReached)]
        public async Task PlaybackTile_NoVideoOrEndReachedWhileStarting_LeavesStarting(PlayerState player, CameraTileStateType shown)
        {
            ScMobileSetup.Setup();
            using (var server = await ScMobileSetup.LoggedInServer())
            {
                var stream = ServeCamera(server);
                var vm = new PlaybackCameraTileViewModel(Camera(), T0);

                _ = vm.Stream();
                // A single playerstate part with the theory's state moves the tile out of Starting
                // into the matching shown state.
                stream.Video("playerstate", Bin(w => { w.Write((byte)player); Str(w, ""); }));
                await ScMobileSetup.Until(() => vm.StateType == shown);

                stream.Finish();
                await ScMobileSetup.Until(() => vm.StateType == CameraTileStateType.Stopped);
            }
        }

        [Fact]
        public async Task Tile_ServerRefusalAndUnreachableServer_EndInTheErrorState()
        {
            ScMobileSetup.Setup();
            var server = await ScMobileSetup.LoggedInServer();
            // The Info route is registered again with a failed answer, and the tile's error state
            // must carry that answer's message.
            server.Xml($"GET Cameras/{ScMobileSetup.CameraGuid}/Info", "<rsp status=\"fail\"><error code=\"1002\"><message>Insufficient privileges</message></error></rsp>");
            var refused = new LiveCameraTileViewModel(Camera());
            // Here Stream is awaited, since it returns once the tile ends in an error; WaitAsync
            // caps the wait.
            await refused.Stream().WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("Insufficient privileges", Assert.IsType<CameraTileStateError>(refused.CameraTileState).Message);

            // After the server is disposed, a new tile cannot reach it and must fail with
            // CannotContactServer; this case gets a longer limit than the refusal.
            server.Dispose();
            var unreachable = new LiveCameraTileViewModel(Camera());
            await unreachable.Stream().WaitAsync(TimeSpan.FromSeconds(20));
            Assert.Equal(CameraTileFailureReason.CannotContactServer, Assert.IsType<CameraTileStateError>(unreachable.CameraTileState).Reason);
        }
    }
}
