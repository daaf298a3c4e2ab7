using System;
using System.IO;
using System.Text.RegularExpressions;
using AndroidHost;
using Xunit;
using Id = Lantedor.ScMobile.Android.Core.Resource.Id;

namespace Lantedor.Tests.EndToEnd
{
    /// <summary>ScMobile on the Android host against the real mobile server, logged on behind the licence check.</summary>
    [Collection("AndroidHost")]
    public class ScMobileTests : IClassFixture<MobileServerProcess>
    {
        readonly MobileServerProcess m_server;

        public ScMobileTests(MobileServerProcess server) => m_server = server;

        static Host Start()
        {
            // Each host gets a fresh data directory, so saved connections, layouts and snapshots
            // of one test never reach another. The snapshot test reads this same variable back.
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(Path.GetTempPath(), "pe2e-" + Guid.NewGuid().ToString("N")));
            return Host.Start(Path.Combine(AppContext.BaseDirectory, "Lantedor.ScMobile.Android.Phone.dll"));
        }

        void LogOn(Host host, string user = "operator", string password = "operator")
        {
            m_server.WaitFor(host, "== Lantedor.ScMobile.Android.Core.LoginActivity");
            host.Execute("type ServerEditText " + m_server.Address);
            host.Execute("type UsernameEditText " + user);
            host.Execute("type PasswordEditText " + password);
            host.Execute("tap LoginButton");
        }

        /// <summary>Puts the camera of the "Head office" area in the live tile, streaming.</summary>
        void ShowLive(Host host, string camera)
        {
            m_server.WaitFor(host, "Head office");
            host.Execute("tap Head office");
            // The "] " prefix matches a list row, written as "[n] name".
            m_server.WaitFor(host, "] Warehouse");
            host.Execute("tap " + camera);
            m_server.WaitFor(host, "CameraNameTextView TextView \"" + camera + "\"");
            // The indentation and the trailing newline pin the button's own line, so a longer name
            // beginning the same way does not match.
            m_server.WaitFor(host, "      AddBookmarkButton ImageButton\n");
        }

        Host Live(string camera)
        {
            var host = Start();
            LogOn(host);
            ShowLive(host, camera);
            return host;
        }

        [Fact]
        public void LogOn_WithAWrongPassword_ShowsInvalidCredentials()
        {
            var host = Start();
            try
            {
                LogOn(host, "admin", "wrong");
                m_server.WaitFor(host, "LoginErrorText TextView \"Invalid user name or password\"");
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void LogOn_OpensTheEntityBrowser_AndLogOut_EndsTheServerSession_KeepingTheServerInTheHistory_WhereItIsRenamed()
        {
            var host = Start();
            try
            {
                LogOn(host);
                Assert.Contains("== Lantedor.ScMobile.Android.Core.MainActivity", m_server.WaitFor(host, "Head office"));
                // The server process is shared by every test of this class, so [^1] takes the
                // session of this log-on, the last one opened.
                var session = Regex.Matches(m_server.Output, "Session (\\w+) opened for operator")[^1].Groups[1].Value;
                host.Execute("menu Log out");
                Assert.Contains("== Lantedor.ScMobile.Android.Core.LoginActivity", host.Execute("tap Yes"));
                // The client returning to the login screen is not enough: the server must also
                // have closed the session.
                m_server.WaitForOutput("Session " + session + " closed");
                Assert.Contains("[0] " + m_server.Address, host.Execute("tap ExpandServerButton"));
                // A long press on the saved connection (its row, not the field) renames it.
                host.Execute("type ServerEditText");
                Assert.Contains(m_server.Address, host.Execute("longtap " + m_server.Address));
                m_server.WaitFor(host, "== Lantedor.ScMobile.Android.Core.ConnectionRename");
                host.Execute("type FriendlyName Office");
                host.Execute("tap ButtonOk");
                Assert.Contains("[0] Office", host.Execute("tap ExpandServerButton"));
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void LogOn_RequiringSecureCommunications_AsksTheUser_AndLogsOnWithoutSsl()
        {
            var host = Start();
            try
            {
                m_server.WaitFor(host, "== Lantedor.ScMobile.Android.Core.LoginActivity");
                host.Execute("menu Require secure communications");
                LogOn(host);
                // This step is given a longer wait than the other steps.
                m_server.WaitFor(host, "dialog AlertDialog \"Confirm the connection\"", 60);
                host.Execute("tap Yes");
                Assert.Contains("== Lantedor.ScMobile.Android.Core.MainActivity", m_server.WaitFor(host, "Head office"));
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void EntityBrowser_OpensAnArea_AndSearchesTheServer()
        {
            var host = Start();
            try
            {
                LogOn(host);
                m_server.WaitFor(host, "Head office");
                host.Execute("tap Head office");
                Assert.Contains("] Lobby", m_server.WaitFor(host, "] Warehouse"));
                host.Execute("type SearchMenuItem Parking");
                var found = m_server.WaitFor(host, "[0] Parking PTZ");
                Assert.DoesNotContain("] Lobby", found);
                Assert.DoesNotContain("] Warehouse", found);
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void LiveTile_ShowsTheCamerasFrames()
        {
            var host = Live("Lobby");
            try
            {
                MobileServerProcess.FramesArrive(host, Id.VideoFrameImage);
                Assert.Contains("CameraTileErrorMessage TextView \"\"", host.Screen());
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void Ptz_MovesTheCameraToAPreset_AndHome_AndItsDigitalZoomReturnsToIt()
        {
            var host = Live("Parking PTZ");
            try
            {
                host.Execute("tap StartPtzModeButton");
                m_server.WaitFor(host, "== Lantedor.ScMobile.Android.Core.PtzModeActivity");
                host.Execute("item PtzPresetSpinner 2");
                // Preset 2 is expected at pan 90, tilt -20, zoom 2; preset 0 is home (pan 0, tilt
                // 0, zoom 1).
                m_server.WaitForCamera("Parking PTZ", "pan 90 tilt -20 zoom 2");
                host.Execute("item PtzPresetSpinner 0");
                m_server.WaitForCamera("Parking PTZ", "pan 0 tilt 0 zoom 1");

                // The digital zoom opened from PTZ mode is the PTZ screen's: Back returns there.
                host.Execute("tap DigitalZoomButton");
                m_server.WaitFor(host, "== Lantedor.ScMobile.Android.Core.DigitalZoomActivity");
                MobileServerProcess.FramesArrive(host, Id.VideoFrameImage);
                Assert.Contains("== Lantedor.ScMobile.Android.Core.PtzModeActivity", host.Execute("back"));
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void Playback_SeeksToTheChosenTime_Pauses_AndGoesBackToLive()
        {
            var host = Live("Lobby");
            try
            {
                var chosen = m_server.SeekAnHourBack(host);
                // The first frame shown may be up to 10 seconds after the chosen time.
                Assert.InRange(m_server.PlaybackTime(host), chosen, chosen + TimeSpan.FromSeconds(10));

                host.Execute("tap PauseButton");
                m_server.WaitFor(host, "      ResumeFromPauseButton ImageButton\n");
                var paused = m_server.PlaybackTime(host);
                // Two seconds paused must neither end the recording nor move the timestamp.
                Assert.DoesNotContain("End of the recording", host.Execute("wait 2"));
                Assert.Equal(paused, m_server.PlaybackTime(host));

                // The seek screen opens at the playback frame's time and zone, not at the device's.
                host.Execute("tap PlaybackTimestamp");
                var seek = m_server.WaitFor(host, "SeekButton Button");
                // TimeSpan custom formats need the colons escaped, and h is not zero-padded; for
                // example, 1 h 5 min 9 s reads "1:05:09".
                Assert.Contains("TextTime Button \"" + paused.ToString(@"h\:mm\:ss") + "\"", seek);
                Assert.Contains("TextTzAbbreviation TextView \"(UTC)\"", seek);
                host.Execute("back");

                host.Execute("tap GoToLiveButton");
                Assert.DoesNotContain("PlaybackTimestamp", m_server.WaitFor(host, "      PlaybackSeek ImageButton\n"));
                MobileServerProcess.FramesArrive(host, Id.VideoFrameImage);
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void LiveTile_AddsABookmark_AndOpensTheDigitalZoom()
        {
            var host = Live("Lobby");
            try
            {
                host.Execute("tap AddBookmarkButton");
                m_server.WaitFor(host, "== Lantedor.ScMobile.Android.Core.AddBookmark");
                host.Execute("type AddBookmarkInput Suspect at the desk");
                host.Execute("tap AddBookmarkConfirmButton");
                m_server.WaitFor(host, "== Lantedor.ScMobile.Android.Core.MainActivity");
                m_server.WaitForCamera("Lobby", "bookmarks: Suspect at the desk");

                host.Execute("tap DigitalZoomButton");
                Assert.Contains("ZoomFactor TextView \"1.0x\"", m_server.WaitFor(host, "== Lantedor.ScMobile.Android.Core.DigitalZoomActivity"));
                MobileServerProcess.FramesArrive(host, Id.VideoFrameImage);
                host.Execute("back");
                m_server.WaitFor(host, "== Lantedor.ScMobile.Android.Core.MainActivity");
            }
            finally
            {
                host.Stop();
            }
        }

        /// <summary>
        /// This counts over the whole shared server output, so only the difference within a single
        /// test means anything.
        /// </summary>
        int StreamsCreated() => Regex.Matches(m_server.Output, "VideoStreamer created").Count;

        [Fact]
        public void AfterLoggingOnAgain_FullScreenTakesTheTilesStream_ItsPtzModeReturnsWithIt_ShrinksBackWithIt_AndJumpBackSwitchesToPlayback()
        {
            var host = Live("Parking PTZ");
            try
            {
                // The logical view of the first log-on is gone: nothing of it may open streams of its own.
                host.Execute("menu Log out");
                host.Execute("tap Yes");
                LogOn(host);
                ShowLive(host, "Parking PTZ");
                // The baseline is taken after the second log-on, so streams from the first one are
                // already counted.
                var streams = StreamsCreated();

                host.Execute("tap ExpandButton");
                Assert.Contains("CameraNameTextView TextView \"Parking PTZ\"", m_server.WaitFor(host, "== Lantedor.ScMobile.Android.Core.FullScreenActivity"));
                MobileServerProcess.FramesArrive(host, Id.VideoFrameImage);
                // The full screen takes the tile's stream; its PTZ mode opens once with it and returns with it.
                Assert.Equal(streams, StreamsCreated());
                m_server.WaitFor(host, "StartPtzModeButton ImageButton\n");
                Assert.Contains("== Lantedor.ScMobile.Android.Core.PtzModeActivity", host.Execute("tap StartPtzModeButton"));
                Assert.Contains("== Lantedor.ScMobile.Android.Core.FullScreenActivity", host.Execute("tap StopPtzModeButton"));
                host.Execute("tap ShrinkButton");
                m_server.WaitFor(host, "== Lantedor.ScMobile.Android.Core.MainActivity");
                MobileServerProcess.FramesArrive(host, Id.VideoFrameImage);
                // The tile takes the full screen's stream back.
                Assert.Equal(streams, StreamsCreated());

                host.Execute("tap PlaybackJumpBack");
                // Called for its wait until playback shows a time; the value is not needed.
                m_server.PlaybackTime(host);
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void LiveTile_AndPlaybackTile_SaveASnapshotOfTheirLastFrame()
        {
            var host = Live("Lobby");
            try
            {
                var snapshots = Path.Combine(Environment.GetEnvironmentVariable("ANDROID_DATA_DIR"), "sdcard", "DCIM", "SecurityCenterMobile");
                // A tile's size reaches its view model once its resize settles (a quarter of a second).
                host.Execute("wait 1");
                Assert.Contains("toast: Snapshot saved: /DCIM/SecurityCenterMobile/", host.Execute("tap SnapshotButton"));
                // Exactly one file, because the data directory is new for this host.
                Assert.Single(Directory.GetFiles(snapshots, "Lobby (*).jpg"));

                host.Execute("tap PlaybackJumpBack");
                m_server.PlaybackTime(host);
                host.Execute("wait 1");
                Assert.Contains("toast: Snapshot saved: /DCIM/SecurityCenterMobile/", host.Execute("tap SnapshotButton"));
                Assert.Equal(2, Directory.GetFiles(snapshots, "Lobby (*).jpg").Length);
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void FullScreen_JumpsBack_GoesToLive_AndShrinks_WithoutAStreamOfTheMainScreen()
        {
            var host = Live("Lobby");
            try
            {
                host.Execute("tap ExpandButton");
                m_server.WaitFor(host, "== Lantedor.ScMobile.Android.Core.FullScreenActivity");
                var streams = StreamsCreated();
                host.Execute("tap PlaybackJumpBack");
                m_server.PlaybackTime(host);
                host.Execute("tap GoToLiveButton");
                m_server.WaitFor(host, " PlaybackSeek ImageButton\n");
                MobileServerProcess.FramesArrive(host, Id.VideoFrameImage);
                host.Execute("tap ShrinkButton");
                m_server.WaitFor(host, "== Lantedor.ScMobile.Android.Core.MainActivity");
                MobileServerProcess.FramesArrive(host, Id.VideoFrameImage);
                // One playback stream and one live stream, the full screen's; the main screen takes the live one back.
                Assert.Equal(streams + 2, StreamsCreated());
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void FullScreen_ClearingTheTile_ReturnsToTheMainScreenWithoutIt()
        {
            var host = Live("Lobby");
            try
            {
                host.Execute("tap ExpandButton");
                m_server.WaitFor(host, "== Lantedor.ScMobile.Android.Core.FullScreenActivity");
                host.Execute("tap ClearTileButton");
                Assert.DoesNotContain("CameraNameTextView", m_server.WaitFor(host, "== Lantedor.ScMobile.Android.Core.MainActivity"));
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void DigitalZoom_JumpsBack_WithoutAStreamOfTheMainScreen()
        {
            var host = Live("Lobby");
            try
            {
                host.Execute("tap DigitalZoomButton");
                m_server.WaitFor(host, "== Lantedor.ScMobile.Android.Core.DigitalZoomActivity");
                var streams = StreamsCreated();
                host.Execute("tap PlaybackJumpBack");
                m_server.PlaybackTime(host);
                // Gives the main screen a second in which any stream of its own would show in the
                // count; only the playback stream may be added.
                host.Execute("wait 1");
                Assert.Equal(streams + 1, StreamsCreated());
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void SavedLayout_SavedCleared_ReopensItsCamera_IsRenamed_AndDeleted()
        {
            var host = Live("Lobby");
            try
            {
                host.Execute("menu Save layout");
                host.Execute("type SaveLayoutInput Desk");
                host.Execute("tap SaveLayoutConfirmButton");
                Assert.DoesNotContain("CameraNameTextView", host.Execute("menu Clear all tiles"));
                host.Execute("back");
                host.Execute("tap SavedLayoutsBrowserButton");
                // The row shows the layout's name and its count of entities.
                m_server.WaitFor(host, "[0] Desk | 1 entity");
                host.Execute("tap Desk");
                m_server.WaitFor(host, "CameraNameTextView TextView \"Lobby\"");
                MobileServerProcess.FramesArrive(host, Id.VideoFrameImage);

                host.Execute("back");
                // A long press on the row adds the Rename and Delete actions.
                Assert.Contains("[0] Desk | 1 entity | Rename | Delete", host.Execute("longtap SavedLayoutsBrowserItemLayout"));
                host.Execute("tap RenameButton");
                host.Execute("type RenameLayoutInput Front desk");
                Assert.Contains("[0] Front desk | 1 entity", host.Execute("tap RenameLayoutConfirmButton"));
                host.Execute("longtap SavedLayoutsBrowserItemLayout");
                Assert.Contains("EmptyListTextView TextView \"No saved layout\"", host.Execute("tap DeleteButton"));
            }
            finally
            {
                host.Stop();
            }
        }
    }
}
