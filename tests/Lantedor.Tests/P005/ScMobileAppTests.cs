using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using AndroidHost;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Android.Core;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Common;
using Xunit;

namespace Lantedor.Tests.P005
{
    /// <summary>
    /// The ScMobile phone app (006 + 005) from its start (App.OnCreate, AppSetup, splash, login) on the
    /// Android stand-in's host; the logged-in screens against the mobile server (014, under mono).
    /// </summary>
    [Collection("AndroidHost")]
    public class ScMobileAppTests
    {
        static string AppPath => Path.Combine(AppContext.BaseDirectory, "Lantedor.ScMobile.Android.Phone.dll");

        static Host Start()
        {
            var data = Path.Combine(Path.GetTempPath(), "p005-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", data);
            var host = Host.Start(AppPath);
            host.Execute("wait 3");
            return host;
        }

        /// <summary>Runs the app's code on the UI thread and waits for it.</summary>
        static void OnUiThread(Action action)
        {
            using var done = new ManualResetEventSlim();
            Exception error = null;
            new global::Android.OS.Handler(global::Android.OS.Looper.MainLooper).Post(() =>
            {
                try { action(); } catch (Exception e) { error = e; } finally { done.Set(); }
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            if (error != null)
                throw error;
        }

        static string WaitFor(Host host, string text, int seconds = 20)
        {
            var screen = host.Screen();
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
                WaitFor(host, "LoginErrorText TextView \"Invalid server address\"");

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
                Assert.DoesNotContain("DebugModeLayout", refused);
                Assert.DoesNotContain("toast:", refused);
                Assert.False(DependencyResolver.Container.Resolve<ISecurityCenterPersistentStore>().DebugModeSettings.DebugModeEnabled);

                host.Execute("back");
                host.Execute("menu Settings");
                host.Execute("check SwitchDefaultLiveOverview");
                Assert.True(DependencyResolver.Container.Resolve<ISecurityCenterPersistentStore>().DefaultLiveTileOverview.IsDefaultOverviewEnabled);
                host.Execute("back");
                Assert.Contains("SwitchDefaultLiveOverview Switch \"\" [x]", host.Execute("menu Settings"));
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
                OnUiThread(() => app.OnActivityCreated(host.CurrentActivity, new global::Android.OS.Bundle()));
                WaitFor(host, "== Lantedor.ScMobile.Android.Core.LoginActivity");
            }
            finally
            {
                host.Stop();
            }
        }
        /// <summary>The mobile server (014) under mono, on its own ports, with the Security Center stand-in's data.</summary>
        static Process StartServer(int port)
        {
            var root = AppContext.BaseDirectory;
            while (root != null && !Directory.Exists(Path.Combine(root, "014_LantedorMobileServer")))
                root = Path.GetDirectoryName(root);
            var bin = Path.Combine(root, "014_LantedorMobileServer", "bin", "Debug", "net48");
            // Beside the server's own configuration: its paths are relative to the file's folder.
            var config = File.ReadAllText(Path.Combine(bin, "Lantedor.Mobile.Server.config.xml"));
            foreach (var (from, to) in new[] { (8100, port), (8101, port + 1), (8102, port + 2), (8103, port + 3), (8104, port + 4), (8190, port + 5) })
                config = config.Replace("Port=\"" + from + "\"", "Port=\"" + to + "\"").Replace(":" + from + "/", ":" + to + "/");
            var configPath = Path.Combine(bin, "p005-test-" + port + ".config.xml");
            File.WriteAllText(configPath, config);
            var server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "Lantedor.Mobile.Server.exe") + "\" \"" + configPath + "\"")
            {
                WorkingDirectory = bin,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            var output = new System.Text.StringBuilder();
            server.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            server.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            using var http = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { UseProxy = false });
            for (int i = 0; i < 60; i++)
            {
                try
                {
                    if (http.GetStringAsync("http://127.0.0.1:" + port + "/gscmapi/ServerApiVersion").Result.Contains("apiVersion"))
                        return server;
                }
                catch (AggregateException)
                {
                }
                Thread.Sleep(500);
            }
            server.Kill();
            lock (output)
                throw new InvalidOperationException("the mobile server did not start: " + output);
        }

        [Fact]
        public void LoggedIn_BrowseToACameraTile_SaveRenameDeleteTheLayout_AndClearTheTiles()
        {
            const int port = 18410;
            var server = StartServer(port);
            var host = Start();
            try
            {
                host.Execute("type ServerEditText 127.0.0.1:" + port);
                host.Execute("type UsernameEditText admin");
                host.Execute("type PasswordEditText admin");
                host.Execute("tap LoginButton");
                WaitFor(host, "== Lantedor.ScMobile.Android.Core.MainActivity");
                WaitFor(host, "[0] Head office");
                host.Execute("tap EntityBrowserItemLayout");
                WaitFor(host, "[0] Lobby");
                host.Execute("tap EntityBrowserItemLayout");
                WaitFor(host, "CameraNameTextView TextView \"Lobby\"");

                var credentials = DependencyResolver.Container.Resolve<Lantedor.ScMobile.Core.Authentication.IAuthenticationProvider>().CurrentCredentials;
                var layouts = DependencyResolver.Container.Resolve<ISavedTileLayoutsProvider>();
                OnUiThread(() => new SaveLayoutMenuItem((INavigationProvider)host.CurrentActivity).OnExecute());
                WaitFor(host, "== Lantedor.ScMobile.Android.Core.Dialogs.SaveLayout");
                host.Execute("type SaveLayoutInput Entrance");
                host.Execute("tap SaveLayoutConfirmButton");
                WaitFor(host, "== Lantedor.ScMobile.Android.Core.MainActivity");
                var saved = layouts.GetSavedTileLayouts(credentials.ServerConfigId, credentials.Username).Single();
                Assert.Equal("Entrance", saved.Title);
                Assert.Equal(1, saved.ActiveTileCount);

                OnUiThread(() => new ClearAllTilesMenuItem((INavigationProvider)host.CurrentActivity).OnExecute());
                Assert.DoesNotContain("CameraNameTextView", host.Execute("wait 1"));

                host.Execute("tap SavedLayoutsBrowserButton");
                WaitFor(host, "Entrance");
                host.Execute("tap SavedLayoutsBrowserItemLayout");
                WaitFor(host, "CameraNameTextView TextView \"Lobby\"");

                host.Execute("longtap SavedLayoutsBrowserItemLayout");
                host.Execute("tap RenameButton");
                WaitFor(host, "== Lantedor.ScMobile.Android.Core.Dialogs.RenameLayout");
                host.Execute("type RenameLayoutInput Lobby only");
                host.Execute("tap RenameLayoutConfirmButton");
                WaitFor(host, "== Lantedor.ScMobile.Android.Core.MainActivity");
                Assert.Equal("Lobby only", layouts.GetSavedTileLayouts(credentials.ServerConfigId, credentials.Username).Single().Title);

                host.Execute("longtap SavedLayoutsBrowserItemLayout");
                host.Execute("tap DeleteButton");
                host.Execute("wait 1");
                Assert.Empty(layouts.GetSavedTileLayouts(credentials.ServerConfigId, credentials.Username));
            }
            finally
            {
                host.Stop();
                server.StandardInput.WriteLine("quit");
                if (!server.WaitForExit(10000))
                    server.Kill();
            }
        }
    }
}
