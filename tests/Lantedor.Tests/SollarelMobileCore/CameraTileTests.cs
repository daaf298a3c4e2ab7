/*
 * Tests the camera tile view models against a cloud fixture shared through the
 * "SollarelMobileCore" collection and received in the constructor. Tile signs in to the portal and
 * then to the account's mobile server, and builds a live tile on the resulting connection.
 * ServeCamera sends the camera's stream route to a PartStream, which the test then feeds with
 * typed parts. Tests gather the tile's states and frames from its events, or poll its state. Each
 * test uses a new camera GUID, so its routes don't collide with those of other tests on the shared
 * fixture.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;
using Lantedor.Tests.ScMobileCore;
using Xunit;
using static Lantedor.Tests.ScMobileCore.PartStream;

namespace Lantedor.Tests.SollarelMobileCore
{
    [Collection("SollarelMobileCore")]
    public class CameraTileTests
    {
        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
        /// <summary>
        /// A fixed UTC timestamp from which the frame and block times are offset.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
        private readonly SollarelCloudFixture m_cloud;

        public CameraTileTests(SollarelCloudFixture cloud)
        {
            m_cloud = cloud;
        }

        /// <summary>Signs in to the portal, then to the account's mobile server, and makes a live tile for a camera.</summary>
        private async Task<LiveCameraTileViewModel> Tile(Guid camera)
        {
            var auth = await SollarelSetup.SignedIn(m_cloud, SollarelSetup.Alice, SollarelSetup.AliceKey);
            // A session reply is set before each mobile server login, so the login succeeds
            // whichever test runs first.
            m_cloud.MobileServer.Xml("POST users", "<rsp status=\"ok\"><sessionId>S-11</sessionId><apiVersion>5.10</apiVersion></rsp>");
            var login = await auth.LoginToMobileServerAsync(101, 1, "Head office", CancellationToken.None);
            // On failure the assertion message carries the login error.
            Assert.True(login.Succeeded, login.Error?.ToString());
            return new LiveCameraTileViewModel(new Camera(camera, "Dock camera", "online", "mjpeg", false, false, false, true, false, true), login.Result.ConnectionId);
        }

        /// <summary>Serves the camera's stream as the mobile server does: a redirect to its streaming location.</summary>
        private PartStream ServeCamera(Guid camera)
        {
            var server = m_cloud.MobileServer;
            var stream = new PartStream();
            server.RedirectStream(camera);
            // Every request for the streaming location is answered from the one PartStream the
            // test feeds.
            server.Routes[$"GET streaming/{camera}"] = (c, r) => stream.Serve(c, server.Stopping);
            return stream;
        }

        [Fact]
        public async Task LiveTile_ContactsStartsAndStreams_IsBlocked_ThenStops()
        {
            var camera = Guid.NewGuid();
            var stream = ServeCamera(camera);
            var vm = await Tile(camera);
            var states = new ConcurrentQueue<CameraTileStateType>();
            var frames = new ConcurrentQueue<VideoFrameData>();
            vm.StateChangedEvent += (s, e) => states.Enqueue(e.StateType);
            vm.FrameReceivedEvent += (s, e) => frames.Enqueue(e.FrameReceived);

            _ = vm.Stream(); // the app does not await it: after a cancel it may keep waiting
            // The parts arrive in order: server id, a connected-waiting player state, a frame, a
            // block notice with its offset and zone, then another frame.
            stream.Video("serverid", Bin(w => Str(w, "srv-2")));
            stream.Video("playerstate", Bin(w => { w.Write((byte)PlayerState.ConnectedWaitingForVideo); Str(w, ""); }));
            stream.Video("mjpegframe", Frame(T0, Jpeg));
            stream.Video("videoblocked", Bin(w => { Time(w, T0.AddSeconds(1)); w.Write(-300); Str(w, "EST"); }));
            stream.Video("mjpegframe", Frame(T0.AddSeconds(2), Jpeg));
            // Waits until the frame queue holds three entries, then cancels, which brings the
            // final Stopped state.
            await ScMobileCore.ScMobileSetup.Until(() => frames.Count == 3);
            vm.Cancel();

            Assert.Equal("srv-2", vm.ServerId);
            // States follow the parts: contacting and starting, waiting, streaming on the first
            // frame, blocked, streaming again, then stopped after the cancel.
            Assert.Equal(new[] { CameraTileStateType.Contacting, CameraTileStateType.Starting, CameraTileStateType.ConnectedWaiting, CameraTileStateType.Streaming,
                CameraTileStateType.CameraBlocked, CameraTileStateType.Streaming, CameraTileStateType.Stopped }, states);
        }

        [Fact]
        public async Task PlaybackTile_NoVideoWhileStarting_LeavesStarting()
        {
            var camera = Guid.NewGuid();
            var stream = ServeCamera(camera);
            var live = await Tile(camera);
            // The playback tile reuses the live tile's camera and connection, so no second login
            // is needed.
            var vm = new PlaybackCameraTileViewModel(live.Camera, T0, live.ConnectionId);

            _ = vm.Stream();
            stream.Video("serverid", Bin(w => Str(w, "srv-2")));
            stream.Video("playerstate", Bin(w => { w.Write((byte)PlayerState.NoVideoSequenceAvailable); Str(w, ""); }));
            // A no-video player state received while starting must move the tile to NoVideo.
            await ScMobileCore.ScMobileSetup.Until(() => vm.StateType == CameraTileStateType.NoVideo);
            vm.Cancel();
        }

        [Fact]
        public async Task LiveTile_TheServerRefusingTheStream_IsRetriedOnce_ThenAnErrorWithItsMessage()
        {
            var camera = Guid.NewGuid();
            // Every stream request gets a fail reply with code 1004, whose message must reach the
            // error state.
            m_cloud.MobileServer.Xml($"GET Cameras/{camera}/Stream/mjpeg", "<rsp status=\"fail\"><error code=\"1004\"><message>Camera is not streaming</message></error></rsp>");
            var vm = await Tile(camera);
            // The retry's state change is announced with the tile's lock free: another thread can read the state meanwhile.
            var lockFree = new ConcurrentQueue<bool>();
            // During each state change, reading the state from another thread must finish within
            // two seconds; false in the queue means the read was blocked.
            vm.StateChangedEvent += (s, e) => lockFree.Enqueue(Task.Run(() => vm.CameraTileState).Wait(2000));

            await vm.Stream();
            // Both the second request and the error state are awaited, since the retry runs after
            // the awaited Stream returns.
            await ScMobileCore.ScMobileSetup.Until(() => m_cloud.MobileServer.Seen("GET", $"Cameras/{camera}/Stream/mjpeg").Length == 2 && vm.CameraTileState is CameraTileStateError);

            Assert.All(lockFree, Assert.True);
            var error = Assert.IsType<CameraTileStateError>(vm.CameraTileState);
            Assert.Equal("Camera is not streaming", error.Message);
            Assert.Equal(2, m_cloud.MobileServer.Seen("GET", $"Cameras/{camera}/Stream/mjpeg").Length); // one retry
        }
    }
}
