/*
 * Runs the signed-in app against a cloud fixture made per test and its fake mobile server. The
 * constructor and the tests stub the server's routes with XML replies. The constructor sets a
 * session reply and a one-camera entity list before any test signs in, and some tests replace them
 * afterwards. SignIn starts the app with its locator pointed at the fixture and fills the login
 * form. Tests then check results on screen, in the cloud (read through a helper that fetches its
 * own bearer token), or in the server's record of requests. Dispose stops the host only when a
 * test started one, then disposes the fixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using AndroidHost;
using Lantedor.Sollarel.Android.Core;
using Lantedor.Tests.ScMobileCore;
using Lantedor.Tests.SollarelMobileCore;
using Xunit;

namespace Lantedor.Tests.SollarelAndroidCore
{
    /// <summary>The signed-in Sollarel app against the cloud stand-in (a new one per test) and a fake mobile server.</summary>
    [Collection("AndroidHost")]
    public class SollarelCloudAppTests : IDisposable
    {
        /// <summary>
        /// Taken from the shared setup, so the entity XML, the stream routes and the notification
        /// all name the same camera.
        /// </summary>
        static readonly Guid Camera = ScMobileCore.ScMobileSetup.CameraGuid;
        readonly SollarelCloudFixture m_cloud = new SollarelCloudFixture();
        Host m_host;

        public SollarelCloudAppTests()
        {
            var server = m_cloud.MobileServer;
            server.Xml("POST users", "<rsp status=\"ok\"><sessionId>S-8</sessionId><apiVersion>5.10</apiVersion></rsp>");
            // One camera in the account's list, which shows as "[0] Dock camera" once signed in.
            server.Xml("GET Root/Entities", $"<rsp status=\"ok\"><entities total=\"1\">{ScMobileCore.ScMobileSetup.CameraXml(Camera, "Dock camera", false)}</entities></rsp>");
        }

        public void Dispose()
        {
            // The host is null when a test failed before signing in.
            if (m_host != null)
                SollarelAppTests.Stop(m_host);
            m_cloud.Dispose();
        }

        void SignIn(string email, string key)
        {
            // Each sign-in starts a new host pointed at this test's cloud. Callers wait for what
            // they expect afterwards.
            m_host = SollarelAppTests.StartSollarel(m_cloud.Url.ToString().TrimEnd('/'));
            SollarelAppTests.WaitFor(m_host, "== Lantedor.Sollarel.Android.Core.LoginActivity");
            m_host.Execute("tap Cancel");
            m_host.Execute("type UsernameEditText " + email);
            m_host.Execute("type MobileKeyEditText " + key);
            m_host.Execute("tap LoginButton");
        }


        /// <summary>Signs Alice in with Lobby as her camera and opens its notification schedules; gives Lobby's id.</summary>
        Guid OpenLobbysSchedules()
        {
            var lobby = new Guid("5f1c0f0e-0000-4000-8000-000000000201"); // a camera with a schedule in the cloud's data
            // Replaces the constructor's entity list, so the account's only camera is the one with
            // a schedule.
            m_cloud.MobileServer.Xml("GET Root/Entities", $"<rsp status=\"ok\"><entities total=\"1\">{ScMobileCore.ScMobileSetup.CameraXml(lobby, "Lobby", false)}</entities></rsp>");
            SignIn(SollarelMobileCore.SollarelSetup.Alice, SollarelMobileCore.SollarelSetup.AliceKey);
            SollarelAppTests.WaitFor(m_host, "[0] Lobby");
            m_host.Execute("menu Notifications");
            // The notifications screen lists the camera as selected, and tapping it opens its
            // schedules. The first schedule row shows they loaded.
            SollarelAppTests.WaitFor(m_host, "[0] Lobby | Selected");
            m_host.Execute("tap Lobby");
            SollarelAppTests.WaitFor(m_host, "[1] 00:00:00 - 23:59:00");
            return lobby;
        }

        /// <summary>What the cloud stand-in holds for Alice: a GET with her STS token.</summary>
        string AliceInTheCloud(string path)
        {
            // Reads the cloud directly, outside the app. It gets a token with the mobile-key
            // grant, takes access_token from the JSON reply, then sends the GET with it as a
            // bearer header.
            using var http = new HttpClient { BaseAddress = m_cloud.Url };
            var form = new Dictionary<string, string> { ["client_id"] = "YOUR_STS_CLIENT_ID", ["client_secret"] = "YOUR_STS_CLIENT_SECRET", ["grant_type"] = "mobilekey",
                ["username"] = SollarelMobileCore.SollarelSetup.Alice, ["mobilekey"] = SollarelMobileCore.SollarelSetup.AliceKey };
            var token = JsonDocument.Parse(http.PostAsync("connect/token", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result).RootElement.GetProperty("access_token").GetString();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return http.GetStringAsync(path).Result;
        }

        [Fact]
        public async System.Threading.Tasks.Task SigningIn_RegistersTheDeviceForPush()
        {
            SignIn(SollarelMobileCore.SollarelSetup.Alice, SollarelMobileCore.SollarelSetup.AliceKey);
            SollarelAppTests.WaitFor(m_host, "[0] Dock camera");

            // Push registration happens after sign-in on its own schedule, so the test polls until
            // the registration list is no longer "[]".
            await ScMobileCore.ScMobileSetup.Until(() => AliceInTheCloud("api/v1/deviceregistration") != "[]");
        }

        [Fact]
        public void ANotificationScheduleChange_IsSaved()
        {
            var lobby = OpenLobbysSchedules();

            m_host.Execute("check SwitchAlwaysEnabled");
            m_host.Execute("tap SaveButton");
            m_host.Execute("tap Yes");

            // The save button turns disabled once the save is done, and only then is the cloud's
            // motion schedule checked for AlwaysEnabled true.
            SollarelAppTests.WaitFor(m_host, "SaveButton Button \"\" disabled");
            Assert.Contains("\"AlwaysEnabled\":true", AliceInTheCloud($"api/v1/schedules/{lobby}/MotionOn"));
        }

        /// <summary>Opens a motion notification on the camera as a tap on it does: the login page with the notification's data.</summary>
        void OpenNotification() => SollarelAppTests.OnUiThread(() =>
        {
            // The bundle holds what a tap on a motion notification hands the app: a playback
            // action whose JSON parameters give the account, the camera and a seek time ten
            // minutes back.
            var data = new global::Android.OS.Bundle();
            data.PutString("Title", "Motion");
            data.PutString("Message", "Motion on Dock camera");
            data.PutString("MobileAppAction", "playback");
            data.PutString("MobileAppActionParameters", JsonSerializer.Serialize(new { AccountId = 1, CameraId = Camera, PlaybackSeekTimestampUtc = DateTime.UtcNow.AddMinutes(-10) }));
            var intent = new global::Android.Content.Intent(m_host.CurrentActivity, typeof(LoginActivity));
            intent.PutExtra("notification", data);
            // SingleTop lets a LoginActivity already at the top of the task receive this intent
            // instead of a new instance.
            intent.AddFlags(global::Android.Content.ActivityFlags.SingleTop);
            m_host.CurrentActivity.StartActivity(intent);
            return 0;
        });

        /// <summary>Taps a button of the dialog that tells the camera could not be fetched (its Retry shows), once it shows.</summary>
        void TapFetchFailure(string button)
        {
            // The long tap probes for the retry button: its reply starts with "error:" while the
            // button is absent. The loop allows up to 60 half-second waits before the requested
            // button is tapped.
            for (int i = 0; i < 60 && m_host.Execute("longtap EntityLoadRetry").StartsWith("error:"); i++)
                m_host.Execute("wait 0.5");
            m_host.Execute("tap " + button);
        }

        [Fact]
        public async System.Threading.Tasks.Task ANotificationWhoseCameraCannotBeFetched_CancelReturnsToLive_RetryUsesTheAccountsConnection()
        {
            SignIn(SollarelMobileCore.SollarelSetup.Alice, SollarelMobileCore.SollarelSetup.AliceKey);
            SollarelAppTests.WaitFor(m_host, "[0] Dock camera");

            // The mobile server has no entity/{guid} route: the camera can't be fetched.
            OpenNotification();
            // The fetcher dialog must show first, since the fetch fails and only then do its
            // buttons appear.
            SollarelAppTests.WaitFor(m_host, "dialog EntityFetcherDialog");
            TapFetchFailure("EntityLoadCancel");
            // Cancel leads back to the live monitoring layout, with neither the dialog nor a
            // playback layout left.
            var live = SollarelAppTests.WaitFor(m_host, "MonitoringLayout LinearLayout");
            Assert.DoesNotContain("EntityFetcherDialog", live);
            Assert.DoesNotContain("PlaybackLayout", live);

            OpenNotification();
            SollarelAppTests.WaitFor(m_host, "dialog EntityFetcherDialog");
            // The same notification again, but this time Retry is tapped.
            TapFetchFailure("EntityLoadRetry");
            // The retry finds the camera in the account's list and plays it back on the account's connection.
            SollarelAppTests.WaitFor(m_host, "PlaybackLayout LinearLayout");
            // Exactly one stream request for the camera proves the playback used a single
            // connection.
            await ScMobileCore.ScMobileSetup.Until(() => m_cloud.MobileServer.Seen("GET", $"Cameras/{Camera}/Stream/mjpeg").Length == 1);
        }

        [Fact]
        public void TheSeekView_OnADayChangedWhileThePreviousDaysQueryRuns_ShowsTheNewDay()
        {
            var server = m_cloud.MobileServer;
            var year = DateTime.UtcNow.Year;
            // This session reply adds an apiLevel, unlike the constructor's.
            server.Xml("POST users", "<rsp status=\"ok\"><sessionId>S-8</sessionId><apiVersion>5.10</apiVersion><apiLevel>4</apiLevel></rsp>");
            // The time zone reply has one span covering the whole year at UTC-300 minutes, from
            // local midnight on 1 January to just before the next one.
            server.Xml($"GET timezone/Eastern+Standard+Time/{year}", $"<rsp status=\"ok\"><timezoneinfo><spans><span><utcstart>{year}-01-01T05:00:00</utcstart><utcend>{year + 1}-01-01T04:59:59</utcend>" +
                $"<utcoffset>-300</utcoffset><abbr>EST</abbr></span></spans><timezoneid>Eastern Standard Time</timezoneid><year>{year}</year></timezoneinfo></rsp>");
            server.RedirectStream(Camera);
            // The camera's stream only sends camera info naming the time zone, which the seek view
            // uses for its days.
            server.Routes[$"GET streaming/{Camera}"] = (c, r) =>
            {
                var stream = new PartStream();
                stream.Video("camerainfo", PartStream.Bin(w => { PartStream.Str(w, "Eastern Standard Time"); w.Write((byte)1); }));
                stream.Serve(c, server.Stopping);
            };
            server.Xml($"GET Cameras/{Camera}/Bookmarks", "<rsp status=\"ok\"><bookmarks/></rsp>");
            server.Xml($"GET Cameras/{Camera}/MotionEvents", "<rsp status=\"ok\"><motionevents/></rsp>");
            // The camera (in EST) has recorded from 1 to 2 a.m. each day; today's answer waits until the day before is asked for.
            var today = DateTime.UtcNow.AddHours(-5).Date.AddHours(5);
            // Today's sequence reply is held until another day's query arrives, and the handle's
            // Wait tells when that happened.
            using var dayBeforeAsked = server.HoldTodaysSequencesUntilAnotherDay(Camera, today);
            SignIn(SollarelMobileCore.SollarelSetup.Alice, SollarelMobileCore.SollarelSetup.AliceKey);
            SollarelAppTests.WaitFor(m_host, "[0] Dock camera");
            m_host.Execute("tap Dock camera");
            SollarelAppTests.WaitFor(m_host, "PlaybackSeek ImageButton");
            // Taps PlaybackSeek until the seek controls show, at most 60 times.
            for (int i = 0; i < 60 && !m_host.Screen().Contains("SeekButton Button"); i++)
                m_host.Execute("tap PlaybackSeek");

            // The day before is picked while today's recordings are still asked for.
            m_host.Execute("tap TextDate");
            m_host.Execute("wait 0.5");
            SollarelAppTests.OnUiThread(() =>
            {
                var picker = m_host.CurrentActivity.FindViewById<global::Android.Widget.DatePicker>(Resource.Id.DatePicker);
                // The picker is moved back one day on the UI thread, while today's query is still
                // held.
                picker.DateTime = picker.DateTime.AddDays(-1);
                return 0;
            });
            m_host.Execute("tap DoneButton");
            // The previous day's query must reach the server, which also releases today's held
            // reply.
            Assert.True(dayBeforeAsked.Wait(TimeSpan.FromSeconds(30)));

            TimelineDataQueryResult State() => SollarelAppTests.OnUiThread(() => ((PlaybackSeek)m_host.CurrentActivity).ViewModel.SequenceQueryState);
            // Polls for data for up to 40 half-second waits. The extra second after that gives a
            // late answer for today time to arrive and overwrite the state.
            for (int i = 0; i < 40 && State().State != TimelineDataQueryState.DataAvailable; i++)
                m_host.Execute("wait 0.5");
            m_host.Execute("wait 1");
            var state = State();
            Assert.Equal(TimelineDataQueryState.DataAvailable, state.State);
            // The state must hold the previous day's range and its single 1 a.m. local recording,
            // e.g. D-1 05:00 UTC plus one hour.
            Assert.Equal(today.AddDays(-1), state.QueryRangeFromUtc);
            Assert.Equal(today.AddDays(-1).AddHours(1), state.RecordingSequences.Single().StartTimeUtc);
        }

        [Fact]
        public void ASite_ThenAnAccount_OpenWithTheirEntities()
        {
            SignIn(SollarelMobileCore.SollarelSetup.Bruno, SollarelMobileCore.SollarelSetup.BrunoKey);
            // This user's accounts list shows a second entry at index 1, which proves the list has
            // loaded.
            SollarelAppTests.WaitFor(m_host, "[1] Keller home");

            // Opening the site shows its own entries. Tapping the account then shows that
            // account's camera.
            m_host.Execute("tap Northwind Integration");
            SollarelAppTests.WaitFor(m_host, "[1] Warehouse West");
            m_host.Execute("tap Keller home");

            SollarelAppTests.WaitFor(m_host, "[0] Dock camera");
        }

        [Fact]
        public void EditingADisabledSchedule_KeepsItDisabled()
        {
            OpenLobbysSchedules();
            // The weekend schedule is off in the cloud's data; editing its days keeps it off.
            m_host.Execute("item ScheduleList 1");
            m_host.Execute("tap FridayButton");
            m_host.Execute("tap Update");
            var edited = SollarelAppTests.WaitFor(m_host, "[1] 00:00:00 - 23:59:00 | Fri Sat Sun |");
            // The edited row must keep its unchecked box "[ ]", which means it is still disabled.
            Assert.Contains("[1] 00:00:00 - 23:59:00 | Fri Sat Sun | [ ]", edited);
        }
    }
}
