/*
 * Drives the Android phone apps end to end through a host process, and each test pairs Start with
 * Stop in a finally block. Start points the app at a new data folder, its resource folder and a
 * host map that sends the locator host names to a given address, then launches the app's assembly.
 * Tests issue text commands (tap, type, menu, back) and read the screen dump, polling with WaitFor
 * until text appears. OnUiThread runs code on the main looper and hands back its result or
 * rethrows its exception. The second class signs in against a cloud fixture made per test
 * instance, then opens activities directly with serialized state extras. Both classes share the
 * "AndroidHost" collection, so xUnit runs them one at a time, which matters because they set
 * process-wide environment variables.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AndroidHost;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Sollarel.Android.Core;
using Xunit;

namespace Lantedor.Tests.SollarelAndroidCore
{
    /// <summary>
    /// The Sollarel (009) and Dralevo (001) phone apps on 008, from their start on the Android stand-in's host; the
    /// signed-in screens against the Sollarel cloud stand-in (stubs/SollarelCloud).
    /// </summary>
    [Collection("AndroidHost")]
    public class SollarelAppTests
    {
        // tests/Lantedor.Tests/bin/CONFIG/net10.0/ -> the repository root and the build configuration.
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        /// <summary>
        /// The configuration is the name of the folder above the base directory, e.g.
        /// ".../bin/Debug/net10.0/" followed by ".." gives the folder "Debug".
        /// </summary>
        static readonly string Configuration = new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "..")).Name;

        /// <summary>
        /// Builds an app's output folder from the repository root, e.g.
        /// Root/Lantedor.Sollarel.Android.Phone/bin/Debug/net10.0 for the Debug configuration.
        /// </summary>
        static string AppDir(string part) => Path.Combine(Root, part, "bin", Configuration, "net10.0");

        /// <summary>Starts an app: its assembly from the test folder, its resources from its own output.</summary>
        static Host Start(string part, string assembly, string locator = "http://127.0.0.1:9")
        {
            // Each start gets a fresh folder named by a new GUID under the temp path, so nothing
            // an earlier start wrote there is seen by this one.
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(Path.GetTempPath(), "p008-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable("ANDROID_APP_DIR", AppDir(part));
            // Both locator host names map to the same address. With the default address the
            // locator can't be reached, and the login test relies on that for its error message.
            Environment.SetEnvironmentVariable("ANDROID_HOST_MAP", "locator.vendor.example=" + locator + ";locatorservice.example=" + locator);
            // The assembly is loaded from the test's own base directory, while ANDROID_APP_DIR,
            // set just above, gives the app's own output folder.
            return Host.Start(Path.Combine(AppContext.BaseDirectory, assembly + ".dll"));
        }

        /// <summary>
        /// Internal so the other test classes can reuse it; signed-in tests pass the cloud
        /// fixture's URL as the locator.
        /// </summary>
        internal static Host StartSollarel(string locator = "http://127.0.0.1:9") => Start("Lantedor.Sollarel.Android.Phone", "Lantedor.Sollarel.Android.Phone", locator);

        /// <summary>
        /// This brand always starts with the default, unreachable locator.
        /// </summary>
        static Host StartDralevo() => Start("Lantedor.Dralevo.Android.Phone", "Lantedor.Dralevo.Android.Phone");

        internal static void Stop(Host host)
        {
            // The host is stopped before the variables are cleared, so the next Start sets them
            // anew. ANDROID_DATA_DIR is left as it is, but every Start overwrites it.
            host.Stop();
            Environment.SetEnvironmentVariable("ANDROID_APP_DIR", null);
            Environment.SetEnvironmentVariable("ANDROID_HOST_MAP", null);
        }

        /// <summary>Runs the app's code on the UI thread and gives its result.</summary>
        internal static T OnUiThread<T>(Func<T> function)
        {
            // The posted callback sets this event in its finally block, so the wait below ends
            // even when the function throws.
            using var done = new ManualResetEventSlim();
            T result = default;
            Exception error = null;
            // A Handler on the main looper queues the lambda on the UI thread, while this thread
            // blocks until the lambda has run.
            new global::Android.OS.Handler(global::Android.OS.Looper.MainLooper).Post(() =>
            {
                try { result = function(); } catch (Exception e) { error = e; } finally { done.Set(); }
            });
            // If the UI thread doesn't run the callback within 20 seconds, the assertion fails
            // instead of the test hanging.
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            // The exception is rethrown on the test thread, so a failure inside the function fails
            // the test.
            if (error != null)
                throw error;
            return result;
        }

        /// <summary>
        /// Polls the screen dump and returns the first one that holds the text, so callers can make
        /// further assertions on it. Each round waits half a second, so the default 30 seconds
        /// allows up to 60 rounds.
        /// </summary>
        internal static string WaitFor(Host host, string text, int seconds = 30)
        {
            var screen = host.Screen();
            for (int i = 0; i < seconds * 2 && !screen.Contains(text); i++)
                screen = host.Execute("wait 0.5");
            // On failure the message carries the last whole screen, for diagnosis.
            Assert.True(screen.Contains(text), "not found: " + text + "\n" + screen);
            return screen;
        }

        /// <summary>The drawable an image view of the front activity shows ("@drawable/NAME").</summary>
        static string ImageOf(Host host, int id) =>
            OnUiThread(() => host.CurrentActivity.FindViewById<global::Android.Widget.ImageView>(id).Drawable.ToString());

        /// <summary>
        /// Starts an activity from the front one on the UI thread. The 0 only gives OnUiThread a
        /// value to return, since it takes a Func.
        /// </summary>
        static void Open(Host host, Type activity) =>
            OnUiThread(() => { host.CurrentActivity.StartActivity(new global::Android.Content.Intent(host.CurrentActivity, activity)); return 0; });

        [Fact]
        public void EachBrand_StartsWithItsSplashAndLogin()
        {
            // The first brand is checked from its first start: the login page and the brand's
            // logo, key hint and prompt.
            var host = StartSollarel();
            try
            {
                // The splash gives way to the login page, so the test waits for the login
                // activity's header before checking it.
                WaitFor(host, "== Lantedor.Sollarel.Android.Core.LoginActivity");
                // The view ids come from the shared core's Resource class and serve both brands,
                // so only the drawable differs.
                Assert.Equal("@drawable/title_stratos_small", ImageOf(host, Resource.Id.LoginTitleLogo));
                Assert.Contains("MobileKeyText TextView \"Create a mobile key in the Sollarel portal\"", host.Screen());
                // Sollarel's package name brings the "new Sollarel app" prompt.
                Assert.Contains("new Sollarel app", host.Screen());
            }
            finally
            {
                // Stopped in finally before the second brand starts, so no two hosts run at once.
                Stop(host);
            }

            // The second brand, started after the first stopped, must show its own splash, logo
            // and key hint and no prompt.
            host = StartDralevo();
            try
            {
                // The splash is checked before waiting for login, since it only shows while the
                // app starts.
                Assert.Contains("SplashScreenLogo ImageView", host.Screen());
                Assert.Equal("@drawable/dralevo_splash", ImageOf(host, Resource.Id.SplashScreenLogo));
                WaitFor(host, "== Lantedor.Sollarel.Android.Core.LoginActivity");
                Assert.Equal("@drawable/logo_login", ImageOf(host, Resource.Id.LoginTitleLogo));
                Assert.Contains("MobileKeyText TextView \"Ask your Dralevo provider for a mobile key\"", host.Screen());
                // Only the first brand's package brings the prompt, so it must be absent here.
                Assert.DoesNotContain("new Sollarel app", host.Screen());
            }
            finally
            {
                Stop(host);
            }
        }

        [Fact]
        public void Login_RefusesAnEmptyField_AndShowsTheBrandsMessageWhenTheLocatorIsUnreachable()
        {
            var host = StartSollarel();
            try
            {
                WaitFor(host, "== Lantedor.Sollarel.Android.Core.LoginActivity");
                host.Execute("tap Cancel");
                host.Execute("type UsernameEditText alice@example.com");
                // With only the username filled, the login button stays disabled, which is how an
                // empty field is refused.
                Assert.Contains("LoginButton Button \"\" disabled", host.Screen());

                // Once both fields are filled the tap goes through, and the locator lookup then
                // fails against the default unreachable address.
                host.Execute("type MobileKeyEditText K7F2-9QXA-4TDM-R8WC");
                host.Execute("tap LoginButton");
                // The error text names the brand's service together with the locator failure.
                WaitFor(host, "LoginErrorText TextView \"Cannot contact the Sollarel service. Could not locate the portal service.\"");
            }
            finally
            {
                Stop(host);
            }
        }

        [Fact]
        public void AboutSettingsAndDebugOptions_Work_AndTheGuardSendsAnActivityWithoutCredentialsToLogin()
        {
            var host = StartSollarel();
            try
            {
                WaitFor(host, "== Lantedor.Sollarel.Android.Core.LoginActivity");
                host.Execute("tap Cancel");

                // The About screen opens from the menu and shows the version; back returns to the
                // login page.
                host.Execute("menu About");
                var about = WaitFor(host, "== Lantedor.Sollarel.Android.Core.About");
                Assert.Contains("Version TextView \"1.0\"", about);
                host.Execute("back");

                host.Execute("menu Settings");
                // The switch starts unchecked; checking it, leaving and reopening Settings must
                // show it checked, proving the setting is kept.
                WaitFor(host, "SwitchDefaultLiveOverview Switch \"\" [ ]");
                host.Execute("check SwitchDefaultLiveOverview");
                host.Execute("back");
                host.Execute("menu Settings");
                WaitFor(host, "SwitchDefaultLiveOverview Switch \"\" [x]");
                host.Execute("back");

                // The debug options screen is opened directly by intent rather than through the
                // app's UI.
                Open(host, typeof(DebugOptionsActivity));
                var debug = WaitFor(host, "== Lantedor.Sollarel.Android.Core.DebugOptionsActivity");
                // The default locator shown is the vendor host name, which the host map sends to
                // the configured address.
                Assert.Contains("LocatorAddressText EditText \"https://locator.vendor.example/\"", debug);
                host.Execute("type LocatorAddressText https://locator-test.example/");
                host.Execute("tap SaveLocatorUriButton");
                // Save, then reset: the field must show the default again after a test value was
                // saved.
                host.Execute("tap ResetToDefaultButton");
                WaitFor(host, "LocatorAddressText EditText \"https://locator.vendor.example/\"");
                host.Execute("back");

                // No credentials: an activity that needs them is replaced by the login page.
                Open(host, typeof(MainActivity));
                // Without stored credentials the guard replaces MainActivity with the login page,
                // and the screen must no longer name it.
                WaitFor(host, "== Lantedor.Sollarel.Android.Core.LoginActivity");
                Assert.DoesNotContain("MainActivity", host.Screen());
            }
            finally
            {
                Stop(host);
            }
        }

        [Fact]
        public void TheMonitoring_BackFromAPlaybackEnteredFromLive_TakesASwitchToLiveWithNoCamera()
        {
            var host = StartSollarel();
            try
            {
                WaitFor(host, "== Lantedor.Sollarel.Android.Core.LoginActivity");
                // Built on the UI thread because the view model uses the front activity as its
                // navigation provider.
                var monitoring = OnUiThread(() =>
                {
                    // As the logical view joins it: a camera live, then in playback, then the live switch its Cancel sends.
                    var selector = new EntitySelector(null, DependencyResolver.Container.Resolve<Lantedor.Mobile.Core.Messaging.IMessageBus>());
                    var model = new MonitoringViewModel((INavigationProvider)host.CurrentActivity, selector);
                    model.Initialize(null, null);
                    var camera = new ScMobile.Core.Entities.Camera(Guid.NewGuid(), "Lobby", "Running", "", true, false, false, true, false, true);
                    // The camera is first selected live, then switched to playback.
                    selector.SelectItem(new CameraSelectionProperties(camera, true, DateTime.MinValue, Guid.NewGuid()));
                    selector.EventsBus.Publish(new SwitchToPlaybackEvent(host, camera, Guid.NewGuid(), DateTime.UtcNow));
                    // The live switch has a null camera and an empty GUID, which is what the
                    // playback's Cancel sends.
                    selector.EventsBus.Publish(new SwitchToLiveEvent(host, null, null, Guid.Empty, false));
                    return model;
                });
                // Even with no camera in the switch, the monitoring fragment's view model must be
                // the live one.
                Assert.IsType<LiveMonitoringViewModel>(monitoring.MonitoringFragmentViewModel);
            }
            finally
            {
                Stop(host);
            }
        }
    }
}

namespace Lantedor.Tests.SollarelAndroidCore
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using AndroidHost;
    using Lantedor.Sollarel.Android.Core;
    using Camera = Lantedor.ScMobile.Core.Entities.Camera;
    using Xunit;

    /// <summary>The signed-in screens, against the Sollarel cloud stand-in.</summary>
    [Collection("AndroidHost")]
    public class SollarelSignedInTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance per test, so each test gets its own cloud, disposed in
        /// Dispose.
        /// </summary>
        readonly SollarelMobileCore.SollarelCloudFixture m_cloud = new SollarelMobileCore.SollarelCloudFixture();

        public void Dispose() => m_cloud.Dispose();

        /// <summary>
        /// Starts the activity with one string extra keyed by the parameter type's extra string,
        /// then waits until that activity is in front and returns the screen.
        /// </summary>
        static string Intent(Host host, Type activity, IntentParameterType type, string value)
        {
            SollarelAppTests.OnUiThread(() =>
            {
                var intent = new global::Android.Content.Intent(host.CurrentActivity, activity);
                intent.PutExtra(type.ToExtraString(), value);
                host.CurrentActivity.StartActivity(intent);
                return 0;
            });
            return SollarelAppTests.WaitFor(host, "== " + activity.FullName);
        }

        [Fact]
        public void SignIn_OpensTheMainScreen_AndEveryScreenOpensWithItsLayout()
        {
            // A trailing '/' is trimmed from the cloud URL before it becomes the locator address
            // in the host map.
            var host = SollarelAppTests.StartSollarel(m_cloud.Url.ToString().TrimEnd('/'));
            try
            {
                SollarelAppTests.WaitFor(host, "== Lantedor.Sollarel.Android.Core.LoginActivity");
                host.Execute("tap Cancel");
                host.Execute("type UsernameEditText alice@example.com");
                host.Execute("type MobileKeyEditText K7F2-9QXA-4TDM-R8WC");
                host.Execute("tap LoginButton");
                var main = SollarelAppTests.WaitFor(host, "== Lantedor.Sollarel.Android.Core.MainActivity");
                // The monitoring layout is awaited separately, since it appears after the activity
                // header. The refresher is checked in the earlier dump.
                SollarelAppTests.WaitFor(host, "MonitoringLayout LinearLayout");
                Assert.Contains("EntityBrowserRefresher SwipeRefreshLayout", main);

                SollarelAppTests.OnUiThread(() => { host.CurrentActivity.StartActivity(new global::Android.Content.Intent(host.CurrentActivity, typeof(CameraNotificationSettingsActivity))); return 0; });
                SollarelAppTests.WaitFor(host, "NotificationSettingsScheduleLayout");
                host.Execute("back");

                var camera = new Camera(Guid.NewGuid(), "Lobby", "Running", "", true, false, false, true, false, true);
                var connection = Guid.NewGuid();
                // A live full-screen state for a made-up camera, serialized into the intent extra.
                // The screen must show the camera's name and the playback jump-back control.
                var live = new FullScreenState { Entity = camera, TileState = FullScreenState.State.Live, ConnectionId = connection, UtcTimestamp = DateTime.UtcNow };
                var screen = Intent(host, typeof(FullScreenActivity), IntentParameterType.FullScreenEntity, live.Serialize());
                SollarelAppTests.WaitFor(host, "CameraNameTextView TextView \"Lobby\"");
                Assert.Contains("PlaybackJumpBack SlidingButton", host.Screen());
                host.Execute("back");

                // The playback state is an hour back, and its screen shows a playback timestamp as
                // well as the camera name.
                var playback = new FullScreenState { Entity = camera, TileState = FullScreenState.State.Playback, ConnectionId = connection, UtcTimestamp = DateTime.UtcNow.AddHours(-1) };
                Intent(host, typeof(FullScreenActivity), IntentParameterType.FullScreenEntity, playback.Serialize());
                SollarelAppTests.WaitFor(host, "PlaybackTimestamp TextView");
                SollarelAppTests.WaitFor(host, "CameraNameTextView TextView \"Lobby\"");
                host.Execute("back");

                // The PTZ and digital zoom screens are opened the same way, each from a serialized
                // state wrapping the same camera selection and connection.
                var ptz = new PtzModeState { CameraSelectionProperties = new CameraSelectionProperties(camera, true, DateTime.MinValue, connection) };
                Intent(host, typeof(PtzModeActivity), IntentParameterType.PtzModeEntity, ptz.Serialize());
                SollarelAppTests.WaitFor(host, "CameraNameTextView TextView \"Lobby\"");
                Assert.Contains("PtzGesturesDrawableSurface ImageView", host.Screen());
                host.Execute("back");

                var zoom = new DigitalZoomState { CameraSelectionProperties = new CameraSelectionProperties(camera, true, DateTime.MinValue, connection), StreamType = DigitalZoomState.TileState.Live };
                Intent(host, typeof(DigitalZoomActivity), IntentParameterType.DigitalZoomEntity, zoom.Serialize());
                SollarelAppTests.WaitFor(host, "CameraNameTextView TextView \"Lobby\"");
                Assert.Contains("DigitalZoomLayout LinearLayout", host.Screen());
                host.Execute("back");

                // Logging out goes through a confirm dialog; Yes returns to the login page.
                host.Execute("menu Log out");
                SollarelAppTests.WaitFor(host, "dialog AlertDialog \"Log out\"");
                host.Execute("tap Yes");
                SollarelAppTests.WaitFor(host, "== Lantedor.Sollarel.Android.Core.LoginActivity");
            }
            finally
            {
                // The host is stopped here, while the cloud fixture is disposed in Dispose.
                SollarelAppTests.Stop(host);
            }
        }
    }
}
