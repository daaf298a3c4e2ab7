using System;
using System.IO;
using System.Linq;
using System.Threading;
using AndroidHost;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Android.Core;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Common;
using Xunit;

namespace Lantedor.Tests.ScMobileAndroidCore
{
    /// <summary>
    /// The ScMobile phone app (006 + 005) from its start (App.OnCreate, AppSetup, splash, login) on the
    /// Android stand-in's host. (Logging on to the mobile server ends at its licence refusal: EndToEnd covers it.)
    /// </summary>
    [Collection("AndroidHost")]
    public class ScMobileAppTests
    {
        static string AppPath => Path.Combine(AppContext.BaseDirectory, "Lantedor.ScMobile.Android.Phone.dll");

        static Host Start()
        {
            var data = Path.Combine(Path.GetTempPath(), "p005-" + Guid.NewGuid().ToString("N"));
            // Every start gets its own empty data folder, so settings and logs from earlier tests
            // do not carry over. The variable is process-wide and is set before Host.Start.
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", data);
            var host = Host.Start(AppPath);
            // Three seconds let start-up reach the login screen, which the first test checks
            // without waiting any further.
            host.Execute("wait 3");
            return host;
        }

        /// <summary>Runs the app's code on the UI thread and waits for it.</summary>
        internal static void OnUiThread(Action action)
        {
            using var done = new ManualResetEventSlim();
            Exception error = null;
            // The action runs on the main looper, where the app's UI code runs. Its exception is
            // caught there and rethrown here so that it fails the test.
            new global::Android.OS.Handler(global::Android.OS.Looper.MainLooper).Post(() =>
            {
                try { action(); } catch (Exception e) { error = e; } finally { done.Set(); }
            });
            // The 20-second limit keeps a blocked UI thread from hanging the test run.
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            if (error != null)
                throw error;
        }

        static string WaitFor(Host host, string text, int seconds = 20)
        {
            var screen = host.Screen();
            // The screen is polled every half second, so seconds * 2 tries cover the given time.
            // The last screen is kept for the assertion.
            for (int i = 0; i < seconds * 2 && !screen.Contains(text); i++)
                screen = host.Execute("wait 0.5");
            Assert.Contains(text, screen);
            return screen;
        }

        [Fact]
        public void Start_OpensLogin_WhichRefusesAnEmptyServerAndAnUnreachableOne()
        {
            var host = Start();
            try
            {
                Assert.Contains("== Lantedor.ScMobile.Android.Core.LoginActivity", host.Screen());
                host.Execute("tap LoginButton");
                // With no server typed, the address is refused before any connection is tried.
                WaitFor(host, "LoginErrorText TextView \"Invalid server address\"");

                // Port 1 on the loopback is expected to refuse the connection, which gives the
                // unreachable-server message.
                host.Execute("type ServerEditText 127.0.0.1:1");
                host.Execute("type UsernameEditText admin");
                host.Execute("tap LoginButton");
                WaitFor(host, "LoginErrorText TextView \"Cannot contact the server\"");
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void AboutAndSettings_ShowTheVersion_RefuseAWrongPassword_AndKeepTheSettings()
        {
            var host = Start();
            try
            {
                var about = host.Execute("menu About");
                Assert.Contains("== Lantedor.ScMobile.Android.Core.About", about);
                Assert.Contains("Version TextView \"5.0.0\"", about);
                host.Execute("longtap TitleCopyright");
                host.Execute("type DebugPasswordEditText wrong");
                var refused = host.Execute("tap DebugModeOk");
                // A wrong password leaves the debug layout hidden and shows no toast.
                Assert.DoesNotContain("DebugModeLayout", refused);
                Assert.DoesNotContain("toast:", refused);
                // The app runs in this process, so its container can be read directly and must
                // show debug mode still off.
                Assert.False(DependencyResolver.Container.Resolve<ISecurityCenterPersistentStore>().DebugModeSettings.DebugModeEnabled);

                host.Execute("back");
                host.Execute("menu Settings");
                host.Execute("check SwitchDefaultLiveOverview");
                Assert.True(DependencyResolver.Container.Resolve<ISecurityCenterPersistentStore>().DefaultLiveTileOverview.IsDefaultOverviewEnabled);
                host.Execute("back");
                // Reopening Settings must show the switch still checked, as read back from the
                // store.
                Assert.Contains("SwitchDefaultLiveOverview Switch \"\" [x]", host.Execute("menu Settings"));
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void ErrorPage_ShowsTheMessageItIsOpenedWith()
        {
            var host = Start();
            try
            {
                // The current activity is the navigation provider the app's own pages use.
                var navigation = (INavigationProvider)host.CurrentActivity;
                OnUiThread(() => navigation.NavigateToActivity(DependencyResolver.Container.Resolve<ICommonViewsProvider>().ErrorPageType,
                    new[] { new IntentParameter(IntentParameterType.ErrorMessage, "The camera was removed") }));
                Assert.Contains("ErrorTextView TextView \"The camera was removed\"", WaitFor(host, "== Lantedor.ScMobile.Android.Core.ErrorPageActivity"));
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void ProcessRestoredAfterLowMemory_RelaunchesTheLogin()
        {
            var host = Start();
            try
            {
                host.Execute("menu Settings");
                // A new process whose first activity is recreated from a saved state.
                var app = new Lantedor.ScMobile.Android.Phone.App(IntPtr.Zero, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
                // A non-null Bundle marks the activity as recreated from saved state, and the app
                // is then expected to go back to the login.
                OnUiThread(() => app.OnActivityCreated(host.CurrentActivity, new global::Android.OS.Bundle()));
                WaitFor(host, "== Lantedor.ScMobile.Android.Core.LoginActivity");
            }
            finally
            {
                host.Stop();
            }
        }
        [Fact]
        public void DebugMode_SavesTheEngineeringLogs_AndOpensTheDebugOptions()
        {
            var host = Start();
            // This is read after Start, so it names the folder that this start created.
            var data = Environment.GetEnvironmentVariable("ANDROID_DATA_DIR");
            try
            {
                host.Execute("menu About");
                WaitFor(host, "== Lantedor.ScMobile.Android.Core.About");
                host.Execute("longtap TitleCopyright");
                // The repository's debug-mode password (AboutViewModel.DebugModePassword), as it stands in the code.
                host.Execute("type DebugPasswordEditText <DEBUG_MODE_PASSWORD>");
                var screen = host.Execute("tap DebugModeOk");
                Assert.Contains("toast: Debug mode is on", screen);
                // Turning debug mode on brings the login screen back.
                WaitFor(host, "== Lantedor.ScMobile.Android.Core.LoginActivity");

                screen = host.Execute("menu Save engineering logs");
                Assert.Contains("toast: Engineering logs saved", screen);
                // The saved logs go to the external files folder under this run's data folder.
                Assert.True(File.Exists(Path.Combine(data, "external", "files", "Log.txt")));

                host.Execute("tap DebugModeLayout");
                screen = WaitFor(host, "== Lantedor.ScMobile.Android.Core.DebugOptionsActivity");
                Assert.Contains("SaveEngLogsButton Button", screen);
                Assert.Contains("SwitchShowFrameResolution Switch", screen);
            }
            finally
            {
                host.Stop();
            }
        }
    }
}
