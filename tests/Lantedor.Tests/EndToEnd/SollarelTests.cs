using System;
using System.IO;
using AndroidHost;
using Xunit;
using Id = Lantedor.Sollarel.Android.Core.Resource.Id;

namespace Lantedor.Tests.EndToEnd
{
    /// <summary>
    /// Sollarel and Dralevo on the Android host, signed in through the Sollarel cloud stand-in (its data's Security
    /// Center address pointed at the real mobile server, which opens the session behind the licence check).
    /// </summary>
    [Collection("AndroidHost")]
    public class SollarelTests : IClassFixture<MobileServerProcess>, IDisposable
    {
        readonly MobileServerProcess m_server;
        readonly SollarelMobileCore.SollarelCloudFixture m_cloud;

        public SollarelTests(MobileServerProcess server)
        {
            m_server = server;
            m_cloud = new SollarelMobileCore.SollarelCloudFixture(server.Address.Split(':')[1]);
        }

        public void Dispose() => m_cloud.Dispose();

        /// <summary>Starts the brand's app and signs alice in: her account's Security Center is the mobile server.</summary>
        Host SignIn(string part, string assembly)
        {
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(Path.GetTempPath(), "pe2e-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable("ANDROID_APP_DIR", Path.Combine(MobileServerProcess.Root, part, "bin", MobileServerProcess.Configuration, "net10.0"));
            Environment.SetEnvironmentVariable("ANDROID_HOST_MAP", "locator.vendor.example=" + m_cloud.Url.ToString().TrimEnd('/') + ";locatorservice.example=" + m_cloud.Url.ToString().TrimEnd('/'));
            var host = Host.Start(Path.Combine(AppContext.BaseDirectory, assembly + ".dll"));
            var login = m_server.WaitFor(host, "== Lantedor.Sollarel.Android.Core.LoginActivity");
            if (login.Contains("new Sollarel app"))
                host.Execute("tap Cancel");
            host.Execute("type UsernameEditText alice@example.com");
            host.Execute("type MobileKeyEditText K7F2-9QXA-4TDM-R8WC");
            host.Execute("tap LoginButton");
            return host;
        }

        /// <summary>Signs in and puts the account's Lobby camera in the live tile.</summary>
        Host Live(string part, string assembly)
        {
            var host = SignIn(part, assembly);
            m_server.WaitFor(host, "Lobby");
            host.Execute("tap Lobby");
            m_server.WaitFor(host, "CameraNameTextView TextView \"Lobby\"");
            return host;
        }

        static void Stop(Host host)
        {
            host.Stop();
            Environment.SetEnvironmentVariable("ANDROID_APP_DIR", null);
            Environment.SetEnvironmentVariable("ANDROID_HOST_MAP", null);
        }

        [Fact]
        public void Sollarel_SignsInThroughTheCloud_DownToTheServerSession_AndBrowsesItsCameras()
        {
            var host = SignIn("Lantedor.Sollarel.Android.Phone", "Lantedor.Sollarel.Android.Phone");
            try
            {
                Assert.Contains("== Lantedor.Sollarel.Android.Core.MainActivity", m_server.WaitFor(host, "[0] Lobby"));
                // The account's Security Center credential (operator) opened the session.
                m_server.WaitForOutput("Logon of operator: session opened behind the licence check");
            }
            finally
            {
                Stop(host);
            }
        }

        [Fact]
        public void Sollarel_LiveTile_ShowsTheCamerasFrames()
        {
            var host = Live("Lantedor.Sollarel.Android.Phone", "Lantedor.Sollarel.Android.Phone");
            try
            {
                MobileServerProcess.FramesArrive(host, Id.VideoFrameImage);
                // A tile's size reaches its view model once its resize settles (a quarter of a second).
                host.Execute("wait 1");
                Assert.Contains("toast: Snapshot saved in /DCIM/Sollarel/", host.Execute("tap SnapshotButton"));
                Assert.Single(Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("ANDROID_DATA_DIR"), "sdcard", "DCIM", "Sollarel"), "Lobby (*).jpg"));
            }
            finally
            {
                Stop(host);
            }
        }

        [Fact]
        public void Sollarel_Playback_SeeksToTheChosenTime()
        {
            var host = Live("Lantedor.Sollarel.Android.Phone", "Lantedor.Sollarel.Android.Phone");
            try
            {
                m_server.WaitFor(host, "PlaybackSeek ImageButton");
                var chosen = m_server.SeekAnHourBack(host);
                Assert.InRange(m_server.PlaybackTime(host), chosen, chosen + TimeSpan.FromSeconds(10));
            }
            finally
            {
                Stop(host);
            }
        }

        [Fact]
        public void Sollarel_Playback_HeldSlideUpJumpBack_SeeksTheLevelBackFromTheFrameShown()
        {
            var host = Live("Lantedor.Sollarel.Android.Phone", "Lantedor.Sollarel.Android.Phone");
            try
            {
                m_server.WaitFor(host, "PlaybackSeek ImageButton");
                m_server.SeekAnHourBack(host);
                var shown = m_server.PlaybackTime(host);
                // Held a second and a half, the slider shows (at the frame then shown); released above it: its top
                // level, 6 hours (jumplevels.xml), a time of day that may be the day before.
                host.Execute("swipe PlaybackJumpBack 0.5 0.5 0.5 -3 1.5");
                var target = (DateTime.Today + shown - TimeSpan.FromHours(6)).TimeOfDay;
                Assert.InRange(m_server.PlaybackTime(host), target, target + TimeSpan.FromSeconds(10));
            }
            finally
            {
                Stop(host);
            }
        }

        [Fact]
        public void Dralevo_SignsIn_ToItsLiveTile()
        {
            var host = Live("Lantedor.Dralevo.Android.Phone", "Lantedor.Dralevo.Android.Phone");
            try
            {
                MobileServerProcess.FramesArrive(host, Id.VideoFrameImage);
            }
            finally
            {
                Stop(host);
            }
        }

        [Fact]
        public void Sollarel_Seek_ADateEditLeftWithBack_IsNotAppliedByTheTimesDone()
        {
            var host = Live("Lantedor.Sollarel.Android.Phone", "Lantedor.Sollarel.Android.Phone");
            try
            {
                m_server.WaitFor(host, "PlaybackSeek ImageButton");
                host.Execute("tap PlaybackSeek");
                var date = System.Text.RegularExpressions.Regex.Match(m_server.WaitFor(host, "SeekButton Button"), "TextDate Button \"([^\"]+)\"").Groups[1].Value;
                // A day back picked on the date picker, then left with Back; then the time is opened and Done tapped.
                host.Execute("tap TextDate");
                MobileServerProcess.OnUiThread(() =>
                {
                    var picker = host.CurrentActivity.FindViewById<global::Android.Widget.DatePicker>(Id.DatePicker);
                    picker.DateTime = picker.DateTime.AddDays(-1);
                    return 0;
                });
                host.Execute("back");
                host.Execute("tap TextTime");
                host.Execute("tap DoneButton");
                host.Execute("wait 0.5");
                Assert.Contains("TextDate Button \"" + date + "\"", host.Screen());
            }
            finally
            {
                Stop(host);
            }
        }
    }
}
