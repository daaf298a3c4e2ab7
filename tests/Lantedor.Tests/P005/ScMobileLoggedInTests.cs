using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AndroidHost;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;
using Lantedor.Tests.P007;
using Xunit;
using static Lantedor.Tests.P007.PartStream;

namespace Lantedor.Tests.P005
{
    /// <summary>
    /// The app logged on to the test's mobile server (P007's FakeMobileServer): entity browser, a camera in a live tile
    /// and the screens it opens, saved layouts, log out.
    /// </summary>
    [Collection("AndroidHost")]
    public class ScMobileLoggedInTests
    {
        static string AppPath => Path.Combine(AppContext.BaseDirectory, "Lantedor.ScMobile.Android.Phone.dll");
        static readonly Guid Camera = P007.P007.CameraGuid;
        static readonly Guid Instance = Guid.NewGuid();

        // An 8x8 grey baseline JPEG: one block, DC and AC tables of a single one-bit code (DC 0, end of block).
        static readonly byte[] Jpeg = Convert.FromHexString("FFD8FFDB004300" + string.Concat(Enumerable.Repeat("01", 64)) + "FFC0000B080008000801011100" +
            "FFC400140001" + new string('0', 32) + "FFC400141001" + new string('0', 32) + "FFDA0008010100003F003FFFD9");

        /// <summary>Root holds the "Head office" area, which holds the "Lobby" camera; each stream request gets a new live stream.</summary>
        static FakeMobileServer Server()
        {
            var server = new FakeMobileServer();
            server.Xml("GET ServerApiVersion", "<rsp status=\"ok\"><apiVersion>5.10</apiVersion></rsp>");
            server.Xml("POST users", "<rsp status=\"ok\"><sessionId>S-42</sessionId><apiVersion>5.10</apiVersion></rsp>");
            server.Xml("GET Root/Entities", $"<rsp status=\"ok\"><entities total=\"1\">{P007.P007.AreaXml(P007.P007.AreaGuid, "Head office")}</entities></rsp>");
            server.Xml($"GET Areas/{P007.P007.AreaGuid}/Entities", $"<rsp status=\"ok\"><entities total=\"1\">{P007.P007.CameraXml(Camera, "Lobby")}</entities></rsp>");
            server.Xml($"GET Cameras/{Camera}/Info", P007.P007.CameraInfoXml);
            server.Xml($"POST Cameras/{Camera}/AddBookmark", "<rsp status=\"ok\"/>");
            server.Xml($"POST Cameras/{Instance}/Playback/Pause", "<rsp status=\"ok\"/>");
            server.Routes[$"GET Cameras/{Camera}/Stream/mjpeg"] = (c, r) =>
            {
                c.Response.StatusCode = 302;
                c.Response.RedirectLocation = $"http://{server.Address}/streaming/{Camera}";
                c.Response.Close();
            };
            server.Routes[$"GET streaming/{Camera}"] = (c, r) =>
            {
                var stream = new PartStream();
                stream.Video("instanceid", Bin(w => Str(w, Instance.ToString())));
                stream.Video("camerainfo", Bin(w => { Str(w, "Eastern Standard Time"); w.Write((byte)1); }));
                stream.Video("playerstate", Bin(w => { w.Write((byte)PlayerState.Buffering); Str(w, ""); }));
                // A frame every half second while the app reads the stream.
                var served = new System.Threading.CancellationTokenSource();
                System.Threading.Tasks.Task.Run(async () =>
                {
                    for (; !served.IsCancellationRequested && !server.Stopping.IsCancellationRequested; await System.Threading.Tasks.Task.Delay(500))
                        stream.Video("mjpegframe", Frame(DateTime.UtcNow, Jpeg));
                });
                stream.Serve(c, server.Stopping);
                served.Cancel();
            };
            return server;
        }

        static string WaitFor(Host host, string text, int seconds = 10)
        {
            var screen = host.Screen();
            for (int i = 0; i < seconds * 4 && !screen.Contains(text); i++)
                screen = host.Execute("wait 0.25");
            Assert.True(screen.Contains(text), "not on screen: " + text + Environment.NewLine + screen);
            return screen;
        }

        /// <summary>Starts the app and puts the camera in a live tile (LogOn).</summary>
        static Host LiveTile(FakeMobileServer server)
        {
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(Path.GetTempPath(), "p005-" + Guid.NewGuid().ToString("N")));
            var host = Host.Start(AppPath);
            LogOn(host, server);
            return host;
        }

        /// <summary>Logs on with the typed address, opens the area and puts its camera in a live tile.</summary>
        static void LogOn(Host host, FakeMobileServer server)
        {
            WaitFor(host, "LoginButton");
            host.Execute("type ServerEditText " + server.Address);
            host.Execute("type UsernameEditText admin");
            host.Execute("type PasswordEditText pw");
            host.Execute("tap LoginButton");
            var main = WaitFor(host, "[0] Head office");
            Assert.Contains("== Lantedor.ScMobile.Android.Core.MainActivity", main);
            Assert.Contains("- \"Clear all tiles\"", main);
            Assert.Contains("- \"Log out\"", main);
            host.Execute("tap EntityBrowserItemLayout");
            WaitFor(host, "[0] Lobby");
            host.Execute("tap EntityBrowserItemLayout");
            var live = WaitFor(host, "[0] Lobby | Live");
            live = WaitFor(host, "      AddBookmarkButton ImageButton\n");
            Assert.Contains("CameraNameTextView TextView \"Lobby\"", live);
            Assert.Contains("ProgressMessageTextView TextView \"\"", live);
            Assert.Contains("StartPtzModeButton ImageButton\n", live);
        }

        /// <summary>Taps Seek on a seek screen: the tile plays back from the time the screen showed (in EST).</summary>
        static string SeekToTheShownTime(Host host, FakeMobileServer server, string seek)
        {
            var shown = TimeSpan.Parse(System.Text.RegularExpressions.Regex.Match(seek, "TextTime Button \"([^\"]+)\"").Groups[1].Value);
            host.Execute("tap SeekButton");
            var playback = WaitFor(host, "[0] Lobby | Playback");
            var start = DateTime.Parse(server.Seen("GET", $"Cameras/{Camera}/Stream/mjpeg").Last().Query["start"]);
            Assert.Equal(shown, start.AddHours(-5).TimeOfDay);
            return playback;
        }

        [Fact]
        public void LiveTile_AddsABookmark_AndOpensTheDigitalZoom()
        {
            using var server = Server();
            var host = LiveTile(server);
            try
            {
                var bookmark = host.Execute("tap AddBookmarkButton");
                Assert.Contains("== Lantedor.ScMobile.Android.Core.AddBookmark", bookmark);
                Assert.Contains("AddBookmarkTimeText TextView", bookmark);
                host.Execute("type AddBookmarkInput Suspect");
                host.Execute("tap AddBookmarkConfirmButton");
                WaitFor(host, "== Lantedor.ScMobile.Android.Core.MainActivity");
                Assert.Equal("Suspect", XElement.Parse(server.Seen("POST", $"Cameras/{Camera}/AddBookmark").Single().Body).Element("message").Value);

                WaitFor(host, "      DigitalZoomButton ImageButton\n");
                host.Execute("tap DigitalZoomButton");
                var zoom = WaitFor(host, "== Lantedor.ScMobile.Android.Core.DigitalZoomActivity");
                Assert.Contains("ZoomFactor TextView \"1.0x\"", zoom);
                host.Execute("back");
                Assert.Contains("== Lantedor.ScMobile.Android.Core.MainActivity", WaitFor(host, "      AddBookmarkButton ImageButton\n"));
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void LiveTile_SeeksIntoPlayback_Pauses_AndGoesBackToLive()
        {
            using var server = Server();
            var host = LiveTile(server);
            try
            {
                WaitFor(host, "      PlaybackSeek ImageButton\n");
                host.Execute("tap PlaybackSeek");
                // This server gives no apiLevel, so the older seek screen opens at the last frame's time, in the frame's zone.
                var seek = WaitFor(host, "== Lantedor.ScMobile.Android.Core.OldPlaybackSeek");
                Assert.Contains("TextTzAbbreviation TextView \"(EST)\"", seek);
                Assert.Contains("PlaybackTimestamp TextView", SeekToTheShownTime(host, server, seek));

                host.Execute("tap PauseButton");
                WaitFor(host, "      ResumeFromPauseButton ImageButton\n");
                Assert.Single(server.Seen("POST", $"Cameras/{Instance}/Playback/Pause"));
                host.Execute("tap GoToLiveButton");
                WaitFor(host, "[0] Lobby | Live");
                Assert.Null(server.Seen("GET", $"Cameras/{Camera}/Stream/mjpeg").Last().Query["start"]);
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void LiveTile_OnAServerWithTimeZoneQueries_SeeksFromTheNewerScreen_IntoThePlaybackTimeline()
        {
            using var server = Server();
            var year = DateTime.UtcNow.Year;
            var hourAgo = DateTime.UtcNow.AddHours(-1).ToString("s");
            server.Xml("POST users", "<rsp status=\"ok\"><sessionId>S-42</sessionId><apiVersion>5.10</apiVersion><apiLevel>4</apiLevel></rsp>");
            server.Xml($"GET timezone/Eastern+Standard+Time/{year}", $"<rsp status=\"ok\"><timezoneinfo><spans><span><utcstart>{year}-01-01T05:00:00</utcstart><utcend>{year + 1}-01-01T04:59:59</utcend>" +
                $"<utcoffset>-300</utcoffset><abbr>EST</abbr></span></spans><timezoneid>Eastern Standard Time</timezoneid><year>{year}</year></timezoneinfo></rsp>");
            server.Xml($"GET Cameras/{Camera}/Playback/Sequences", $"<rsp status=\"ok\"><videoSequences><sequence><timeRange><start>{hourAgo}</start><end>{DateTime.UtcNow.AddHours(1):s}</end>" +
                "<offsetInMinutes>-300</offsetInMinutes><abbreviation>EST</abbreviation></timeRange></sequence></videoSequences></rsp>");
            server.Xml($"GET Cameras/{Camera}/Bookmarks", $"<rsp status=\"ok\"><bookmarks><bookmark><message>Suspect</message><offsetInMinutes>-300</offsetInMinutes><timestamp>{hourAgo}</timestamp></bookmark></bookmarks></rsp>");
            server.Xml($"GET Cameras/{Camera}/MotionEvents", "<rsp status=\"ok\"><motionevents/></rsp>");
            var host = LiveTile(server);
            try
            {
                WaitFor(host, "      PlaybackSeek ImageButton\n");
                host.Execute("tap PlaybackSeek");
                // The camera's day, from its local midnight, is asked for its recordings, bookmarks and motion.
                var seek = WaitFor(host, "    SeekButton Button \"Seek\"\n");
                Assert.Contains("== Lantedor.ScMobile.Android.Core.PlaybackSeek", seek);
                Assert.Contains("TextTzAbbreviation TextView \"(EST)\"", seek);
                var localMidnight = DateTime.UtcNow.AddHours(-5).Date.AddHours(5).ToString("s");
                foreach (var query in new[] { "Playback/Sequences", "Bookmarks", "MotionEvents" })
                    Assert.Equal(localMidnight, server.Seen("GET", $"Cameras/{Camera}/{query}").Last().Query["startTime"]);

                Assert.Contains("PlaybackTimeline Timeline", SeekToTheShownTime(host, server, seek));
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void AfterLoggingOnAgain_FullScreenOpensOnceWithTheTilesStream_ItsPtzModeReturnsWithIt_ShrinksBackWithIt_AndJumpBackSwitchesToPlayback()
        {
            using var server = Server();
            var host = LiveTile(server);
            try
            {
                // The logical view of the first log-on is gone: nothing of it may answer the tile's requests.
                host.Execute("menu Log out");
                host.Execute("tap Yes");
                LogOn(host, server);
                WaitFor(host, "      ExpandButton ImageButton\n");
                var streams = server.Seen("GET", $"streaming/{Camera}").Length;

                host.Execute("tap ExpandButton");
                var full = WaitFor(host, "    ShrinkButton ImageButton\n");
                Assert.Contains("== Lantedor.ScMobile.Android.Core.FullScreenActivity", full);
                Assert.Contains("CameraNameTextView TextView \"Lobby\"", full);
                // The full screen takes the tile's stream.
                host.Execute("wait 1");
                Assert.Equal(streams, server.Seen("GET", $"streaming/{Camera}").Length);
                // Its PTZ mode opens once, with the same stream, and returns to it.
                Assert.Contains("== Lantedor.ScMobile.Android.Core.PtzModeActivity", host.Execute("tap StartPtzModeButton"));
                Assert.Contains("== Lantedor.ScMobile.Android.Core.FullScreenActivity", host.Execute("tap StopPtzModeButton"));
                host.Execute("wait 1");
                Assert.Equal(streams, server.Seen("GET", $"streaming/{Camera}").Length);
                host.Execute("tap ShrinkButton");
                Assert.Contains("== Lantedor.ScMobile.Android.Core.MainActivity", WaitFor(host, "      PlaybackJumpBack SlidingButton\n"));
                // The tile takes back the full screen's stream.
                host.Execute("wait 1");
                Assert.Equal(streams, server.Seen("GET", $"streaming/{Camera}").Length);

                host.Execute("tap PlaybackJumpBack");
                Assert.Contains("PlaybackTimestamp TextView", WaitFor(host, "[0] Lobby | Playback"));
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void SavedLayout_SaveClearOpenRenameDelete_PtzAndItsZoom_LogOut_RenameTheSavedConnection()
        {
            using var server = Server();
            var host = LiveTile(server);
            try
            {
                host.Execute("menu Save layout");
                host.Execute("type SaveLayoutInput Desk");
                host.Execute("tap SaveLayoutConfirmButton");
                Assert.DoesNotContain("CameraNameTextView", host.Execute("menu Clear all tiles"));
                host.Execute("back");
                Assert.Contains("[0] Desk | 1 entity", host.Execute("tap SavedLayoutsBrowserButton"));
                host.Execute("tap SavedLayoutsBrowserItemLayout");
                WaitFor(host, "      StartPtzModeButton ImageButton\n");

                var ptz = host.Execute("tap StartPtzModeButton");
                Assert.Contains("== Lantedor.ScMobile.Android.Core.PtzModeActivity", ptz);
                Assert.Contains("PtzPresetSpinner Spinner items:12", ptz);
                // The zoom opened from PTZ mode is the PTZ screen's: Back returns there.
                WaitFor(host, "    DigitalZoomButton ImageButton\n");
                host.Execute("tap DigitalZoomButton");
                WaitFor(host, "== Lantedor.ScMobile.Android.Core.DigitalZoomActivity");
                Assert.Contains("== Lantedor.ScMobile.Android.Core.PtzModeActivity", host.Execute("back"));
                host.Execute("back");
                host.Execute("back");
                Assert.Contains("[0] Desk | 1 entity | Rename | Delete", host.Execute("longtap SavedLayoutsBrowserItemLayout"));
                Assert.Contains("== Lantedor.ScMobile.Android.Core.Dialogs.RenameLayout", host.Execute("tap RenameButton"));
                host.Execute("type RenameLayoutInput Front desk");
                Assert.Contains("[0] Front desk | 1 entity", host.Execute("tap RenameLayoutConfirmButton"));
                host.Execute("longtap SavedLayoutsBrowserItemLayout");
                Assert.Contains("EmptyListTextView TextView \"No saved layout\"", host.Execute("tap DeleteButton"));

                Assert.Contains("dialog AlertDialog \"Log out\"", host.Execute("menu Log out"));
                Assert.Contains("== Lantedor.ScMobile.Android.Core.LoginActivity", host.Execute("tap Yes"));

                // The server history: a long press on the saved connection renames it.
                Assert.Contains("[0] " + server.Address, host.Execute("tap ExpandServerButton"));
                ScMobileAppTests.OnUiThread(() =>
                {
                    var field = host.CurrentActivity.FindViewById(Lantedor.ScMobile.Android.Phone.Resource.Id.ServerEditText);
                    ((global::Android.Widget.ListView)host.CurrentActivity.FindViewById(field.Id + 1)).PerformItemLongClick(0);
                });
                var rename = WaitFor(host, "== Lantedor.ScMobile.Android.Core.ConnectionRename");
                Assert.Contains(server.Address, rename);
                host.Execute("type FriendlyName Office");
                host.Execute("tap ButtonOk");
                Assert.Contains("[0] Office", host.Execute("tap ExpandServerButton"));
            }
            finally
            {
                host.Stop();
            }
        }
    }
}
