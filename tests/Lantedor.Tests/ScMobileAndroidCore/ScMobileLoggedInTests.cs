/*
 * Drives the Android phone app inside an AndroidHost Host against a FakeMobileServer. It reads the
 * rendered screen as text and acts through the commands type, tap, wait and back. Server builds
 * routes for logon, the area and camera tree, camera info and a live multipart stream.
 * AnswerAsANewerServerInEst then replaces the logon answer and adds the yearly time zone query.
 * Each test starts the app with LiveTile, opens the playback seek screen and checks requests
 * through server.Seen, stopping the host in finally. Times are compared with a fixed five-hour
 * offset because the time zone answer gives EST for the whole year.
 */
using System;
using System.IO;
using System.Linq;
using AndroidHost;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;
using Lantedor.Tests.ScMobileCore;
using Xunit;
using static Lantedor.Tests.ScMobileCore.PartStream;

namespace Lantedor.Tests.ScMobileAndroidCore
{
    /// <summary>
    /// The app logged on to the test's mobile server (ScMobileCore's FakeMobileServer), for what the real server can't give:
    /// a server with time zone queries (apiLevel 4). The other logged-on jobs are tested against the real server (EndToEnd).
    /// </summary>
    [Collection("AndroidHost")]
    public class ScMobileLoggedInTests
    {
        /// <summary>
        /// The phone app's assembly, expected next to the test binaries.
        /// </summary>
        static string AppPath => Path.Combine(AppContext.BaseDirectory, "Lantedor.ScMobile.Android.Phone.dll");
        static readonly Guid Camera = ScMobileCore.ScMobileSetup.CameraGuid;
        /// <summary>
        /// A fresh id for each run, which the fake stream announces as its instance id.
        /// </summary>
        static readonly Guid Instance = Guid.NewGuid();

        // An 8x8 grey baseline JPEG: one block, DC and AC tables of a single one-bit code (DC 0, end of block).
        static readonly byte[] Jpeg = Convert.FromHexString("FFD8FFDB004300" + string.Concat(Enumerable.Repeat("01", 64)) + "FFC0000B080008000801011100" +
            "FFC400140001" + new string('0', 32) + "FFC400141001" + new string('0', 32) + "FFDA0008010100003F003FFFD9");

        /// <summary>Root holds the "Head office" area, which holds the "Lobby" camera; each stream request gets a new live stream.</summary>
        static FakeMobileServer Server()
        {
            var server = new FakeMobileServer();
            server.Xml("GET ServerApiVersion", "<rsp status=\"ok\"><apiVersion>5.10</apiVersion></rsp>");
            // This logon answer has no apiLevel; AnswerAsANewerServerInEst registers the same key
            // again with apiLevel 4.
            server.Xml("POST users", "<rsp status=\"ok\"><sessionId>S-42</sessionId><apiVersion>5.10</apiVersion></rsp>");
            server.Xml("GET Root/Entities", $"<rsp status=\"ok\"><entities total=\"1\">{ScMobileCore.ScMobileSetup.AreaXml(ScMobileCore.ScMobileSetup.AreaGuid, "Head office")}</entities></rsp>");
            server.Xml($"GET Areas/{ScMobileCore.ScMobileSetup.AreaGuid}/Entities", $"<rsp status=\"ok\"><entities total=\"1\">{ScMobileCore.ScMobileSetup.CameraXml(Camera, "Lobby")}</entities></rsp>");
            server.Xml($"GET Cameras/{Camera}/Info", ScMobileCore.ScMobileSetup.CameraInfoXml);
            server.RedirectStream(Camera);
            // Each GET on the streaming route builds its own PartStream. It announces the instance
            // id, the camera's time zone and a Buffering player state before any frame.
            server.Routes[$"GET streaming/{Camera}"] = (c, r) =>
            {
                var stream = new PartStream();
                stream.Video("instanceid", Bin(w => Str(w, Instance.ToString())));
                stream.Video("camerainfo", Bin(w => { Str(w, "Eastern Standard Time"); w.Write((byte)1); }));
                stream.Video("playerstate", Bin(w => { w.Write((byte)PlayerState.Buffering); Str(w, ""); }));
                // A frame every half second while the app reads the stream.
                var served = new System.Threading.CancellationTokenSource();
                // Frames are pushed from a separate task because stream.Serve blocks this handler
                // until the response ends. The loop stops once served is cancelled after Serve
                // returns, or when the server is stopping.
                System.Threading.Tasks.Task.Run(async () =>
                {
                    // The delay is awaited after each frame, so frames are 500 ms apart.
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
            // Polls at quarter-second steps, up to seconds * 4 times; the default of 10 gives 40
            // polls, about ten seconds. On failure the message carries the last screen, so the
            // assertion shows what was actually displayed.
            for (int i = 0; i < seconds * 4 && !screen.Contains(text); i++)
                screen = host.Execute("wait 0.25");
            Assert.True(screen.Contains(text), "not on screen: " + text + Environment.NewLine + screen);
            return screen;
        }

        /// <summary>Starts the app and puts the camera in a live tile (LogOn).</summary>
        static Host LiveTile(FakeMobileServer server)
        {
            // Each start points ANDROID_DATA_DIR at a new folder named with a fresh Guid, so
            // nothing written by an earlier test's run is found there.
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
            // "[0] Head office" is the first entry of the entity browser after logon; the menu
            // entries confirm that MainActivity is the current screen.
            var main = WaitFor(host, "[0] Head office");
            Assert.Contains("== Lantedor.ScMobile.Android.Core.MainActivity", main);
            Assert.Contains("- \"Clear all tiles\"", main);
            Assert.Contains("- \"Log out\"", main);
            // The first tap opens the area and the second, on the same layout id, puts the Lobby
            // camera in tile 0.
            host.Execute("tap EntityBrowserItemLayout");
            WaitFor(host, "[0] Lobby");
            host.Execute("tap EntityBrowserItemLayout");
            var live = WaitFor(host, "[0] Lobby | Live");
            // Waiting for AddBookmarkButton waits until the live tile's controls are laid out; the
            // empty ProgressMessageTextView means the tile shows no progress or error text.
            live = WaitFor(host, "      AddBookmarkButton ImageButton\n");
            Assert.Contains("CameraNameTextView TextView \"Lobby\"", live);
            Assert.Contains("ProgressMessageTextView TextView \"\"", live);
            Assert.Contains("StartPtzModeButton ImageButton\n", live);
        }

        /// <summary>Taps Seek on a seek screen: the tile plays back from the time the screen showed (in EST).</summary>
        static string SeekToTheShownTime(Host host, FakeMobileServer server, string seek)
        {
            // The shown time is taken from the TextTime button label. The last mjpeg request's
            // start query is in UTC, so five hours earlier must equal it. For example, a label of
            // 14:30 needs a start of 19:30 UTC.
            var shown = TimeSpan.Parse(System.Text.RegularExpressions.Regex.Match(seek, "TextTime Button \"([^\"]+)\"").Groups[1].Value);
            host.Execute("tap SeekButton");
            var playback = WaitFor(host, "[0] Lobby | Playback");
            var start = DateTime.Parse(server.Seen("GET", $"Cameras/{Camera}/Stream/mjpeg").Last().Query["start"]);
            Assert.Equal(shown, start.AddHours(-5).TimeOfDay);
            return playback;
        }

        /// <summary>The server answers with API level 4 (time zone queries) and knows Eastern Standard Time as EST all year.</summary>
        static void AnswerAsANewerServerInEst(FakeMobileServer server)
        {
            // The time zone is queried per year, so the route key and its single span use the
            // current UTC year. The span runs from the year's EST start to the next year's, at
            // -300 minutes, which puts every instant this year in EST.
            var year = DateTime.UtcNow.Year;
            server.Xml("POST users", "<rsp status=\"ok\"><sessionId>S-42</sessionId><apiVersion>5.10</apiVersion><apiLevel>4</apiLevel></rsp>");
            server.Xml($"GET timezone/Eastern+Standard+Time/{year}", $"<rsp status=\"ok\"><timezoneinfo><spans><span><utcstart>{year}-01-01T05:00:00</utcstart><utcend>{year + 1}-01-01T04:59:59</utcend>" +
                $"<utcoffset>-300</utcoffset><abbr>EST</abbr></span></spans><timezoneid>Eastern Standard Time</timezoneid><year>{year}</year></timezoneinfo></rsp>");
        }

        [Fact]
        public void LiveTile_OnAServerWithTimeZoneQueries_SeeksFromTheNewerScreen_IntoThePlaybackTimeline()
        {
            using var server = Server();
            // The sequence runs from an hour ago to an hour ahead, so the present lies inside
            // recorded video; the bookmark sits at the sequence's start.
            var hourAgo = DateTime.UtcNow.AddHours(-1).ToString("s");
            AnswerAsANewerServerInEst(server);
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
                // UTC now minus five hours gives the EST time; its date at midnight plus five
                // hours is that local midnight in UTC. For example, 03:00 UTC is 22:00 EST on the
                // day before, so the queries must start at 05:00 UTC of that earlier day.
                var localMidnight = DateTime.UtcNow.AddHours(-5).Date.AddHours(5).ToString("s");
                // Each of the three timeline queries must have started its last request at that
                // midnight.
                foreach (var query in new[] { "Playback/Sequences", "Bookmarks", "MotionEvents" })
                    Assert.Equal(localMidnight, server.Seen("GET", $"Cameras/{Camera}/{query}").Last().Query["startTime"]);

                // Seeking from this screen must land in a playback tile whose screen shows a
                // PlaybackTimeline.
                Assert.Contains("PlaybackTimeline Timeline", SeekToTheShownTime(host, server, seek));
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void PlaybackSeek_OnADayChangedWhileThePreviousDaysQueryRuns_ShowsTheNewDay()
        {
            using var server = Server();
            AnswerAsANewerServerInEst(server);
            server.Xml($"GET Cameras/{Camera}/Bookmarks", "<rsp status=\"ok\"><bookmarks/></rsp>");
            server.Xml($"GET Cameras/{Camera}/MotionEvents", "<rsp status=\"ok\"><motionevents/></rsp>");
            // The camera (in EST) has recorded from 1 to 2 a.m. each day; today's answer waits until the day before is asked for.
            var today = DateTime.UtcNow.AddHours(-5).Date.AddHours(5);
            // The test expects Wait on dayBeforeAsked to succeed once the earlier day's sequences
            // are requested; the handle is disposed when the test ends.
            using var dayBeforeAsked = server.HoldTodaysSequencesUntilAnotherDay(Camera, today);
            var host = LiveTile(server);
            try
            {
                WaitFor(host, "      PlaybackSeek ImageButton\n");
                host.Execute("tap PlaybackSeek");
                WaitFor(host, "    SeekButton Button");

                // The day before is picked while today's recordings are still asked for.
                host.Execute("tap TextDate");
                host.Execute("wait 0.5");
                // The DatePicker is moved back one day on the UI thread through
                // ScMobileAppTests.OnUiThread, since Android views are changed from that thread.
                ScMobileAppTests.OnUiThread(() =>
                {
                    var picker = host.CurrentActivity.FindViewById<global::Android.Widget.DatePicker>(Lantedor.ScMobile.Android.Phone.Resource.Id.DatePicker);
                    picker.DateTime = picker.DateTime.AddDays(-1);
                });
                host.Execute("tap DoneButton");
                // Allows up to 30 seconds for the earlier day's query to reach the server while
                // today's answer is still held.
                Assert.True(dayBeforeAsked.Wait(TimeSpan.FromSeconds(30)));

                Lantedor.ScMobile.Android.Core.TimelineDataQueryResult state = null;
                // Read copies the view model's SequenceQueryState into state on the UI thread.
                void Read() => ScMobileAppTests.OnUiThread(() => state = ((Lantedor.ScMobile.Android.Core.PlaybackSeek)host.CurrentActivity).ViewModel.SequenceQueryState);
                Read();
                // Polls up to 40 times, half a second apart, until data is available. The extra
                // second after the loop gives the held answer for today time to arrive. The final
                // read then checks that this late answer did not replace the picked day.
                for (int i = 0; i < 40 && state.State != Lantedor.ScMobile.Android.Core.TimelineDataQueryState.DataAvailable; i++, Read())
                    host.Execute("wait 0.5");
                host.Execute("wait 1");
                Read();
                Assert.Equal(Lantedor.ScMobile.Android.Core.TimelineDataQueryState.DataAvailable, state.State);
                // The range must start at the earlier day's local midnight in UTC, and its single
                // sequence must begin an hour later, at 1 a.m. EST.
                Assert.Equal(today.AddDays(-1), state.QueryRangeFromUtc);
                Assert.Equal(today.AddDays(-1).AddHours(1), state.RecordingSequences.Single().StartTimeUtc);
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void PlaybackSeek_BackFromTheTimePicker_DropsTheEdit_SoDoneOnTheDateKeepsTheShownTime()
        {
            using var server = Server();
            AnswerAsANewerServerInEst(server);
            server.Xml($"GET Cameras/{Camera}/Playback/Sequences", "<rsp status=\"ok\"><videoSequences/></rsp>");
            server.Xml($"GET Cameras/{Camera}/Bookmarks", "<rsp status=\"ok\"><bookmarks/></rsp>");
            server.Xml($"GET Cameras/{Camera}/MotionEvents", "<rsp status=\"ok\"><motionevents/></rsp>");
            var host = LiveTile(server);
            try
            {
                WaitFor(host, "      PlaybackSeek ImageButton\n");
                host.Execute("tap PlaybackSeek");
                var seek = WaitFor(host, "    SeekButton Button \"Seek\"\n");
                // The shown time is read before any edit, so it is the value Done must keep.
                var shown = System.Text.RegularExpressions.Regex.Match(seek, "TextTime Button \"([^\"]+)\"").Groups[1].Value;
                var hour = TimeSpan.Parse(shown).Hours;

                // An hour is picked, then dropped with Back; Done on the date picker then keeps the shown time.
                host.Execute("tap TextTime");
                WaitFor(host, "HourPicker");
                // Types an hour other than the shown one: one less, or 1 when the shown hour is 0.
                // For example, 09:15 types 8 and 00:15 types 1.
                host.Execute("type HourPicker " + (hour > 0 ? hour - 1 : 1));
                // Back leaves the time picker without confirming, so the typed hour must be
                // dropped.
                host.Execute("back");
                WaitFor(host, "SeekButton Button");
                host.Execute("tap TextDate");
                host.Execute("wait 0.5");
                // Done is tapped without changing the date; the dropped hour must not come back
                // with it.
                host.Execute("tap DoneButton");
                WaitFor(host, "SeekButton Button");
                // The screen returned by the one-second wait is checked, which gives any late
                // update time to appear.
                var after = host.Execute("wait 1");
                Assert.Contains("TextTime Button \"" + shown + "\"", after);
            }
            finally
            {
                host.Stop();
            }
        }
    }
}
