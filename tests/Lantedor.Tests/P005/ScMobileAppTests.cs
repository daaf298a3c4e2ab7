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
        /// <summary>
        /// The mobile server (014) under mono, on its own ports, with the Security Center stand-in's data. Its
        /// configuration is written beside the server's own (its paths are relative to the file's folder) and
        /// removed by StopServer. P005_SERVER_BIN may name another build of 014's bin/Debug/net48 folder.
        /// </summary>
        static (Process Server, string Config) StartServer(int port)
        {
            var root = AppContext.BaseDirectory;
            while (root != null && !Directory.Exists(Path.Combine(root, "014_LantedorMobileServer")))
                root = Path.GetDirectoryName(root);
            var bin = Environment.GetEnvironmentVariable("P005_SERVER_BIN") ?? Path.Combine(root, "014_LantedorMobileServer", "bin", "Debug", "net48");
            var config = File.ReadAllText(Path.Combine(bin, "Lantedor.Mobile.Server.config.xml"));
            foreach (var (from, to) in new[] { (8100, port), (8101, port + 1), (8102, port + 2), (8103, port + 3), (8104, port + 4), (8190, port + 5) })
                config = config.Replace("Port=\"" + from + "\"", "Port=\"" + to + "\"").Replace(":" + from + "/", ":" + to + "/");
            var configPath = Path.Combine(bin, "p005-test-" + port + ".config.xml");
            File.WriteAllText(configPath, config);
            var server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "Lantedor.Mobile.Server.exe") + "\" \"" + configPath + "\"")
            {
                WorkingDirectory = bin,
                UseShellExecute = false,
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
            Exception last = null;
            for (int i = 0; i < 60 && !server.HasExited; i++)
            {
                try
                {
                    // Any answer of the REST API will do (this one wants an Accept header the app sends).
                    http.GetAsync("http://127.0.0.1:" + port + "/gscmapi/ServerApiVersion").Result.Dispose();
                    return (server, configPath);
                }
                catch (Exception e)
                {
                    last = e;
                }
                Thread.Sleep(500);
            }
            StopServer((server, configPath));
            lock (output)
                throw new InvalidOperationException("the mobile server did not answer (" + last?.GetBaseException().Message + "): " + output);
        }

        static void StopServer((Process Server, string Config) started)
        {
            var server = started.Server;
            if (!server.HasExited)
            {
                try
                {
                    server.StandardInput.WriteLine("quit");
                }
                catch (IOException)
                {
                }
                if (!server.WaitForExit(10000))
                    server.Kill();
            }
            File.Delete(started.Config);
        }

        static void LogOn(Host host, int port)
        {
            host.Execute("type ServerEditText 127.0.0.1:" + port);
            host.Execute("type UsernameEditText admin");
            host.Execute("type PasswordEditText admin");
            host.Execute("tap LoginButton");
        }

        [Fact]
        public void LogOnToTheMobileServer_ShowsTheServersOwnRefusal()
        {
            // 014's licence stand-in refuses every mobile session: the app shows the server's message.
            const int port = 18420;
            var server = StartServer(port);
            var host = Start();
            try
            {
                LogOn(host, port);
                WaitFor(host, "LoginErrorText TextView \"No licence allows this connection.\"", 40);
                Assert.Contains("== Lantedor.ScMobile.Android.Core.LoginActivity", host.Screen());
            }
            finally
            {
                host.Stop();
                StopServer(server);
            }
        }

        /// <summary>With the pane of the logical view closed (a tile was chosen), back opens it again.</summary>
        static void ShowSavedLayouts(Host host)
        {
            if (!host.Screen().Contains("SavedLayoutsBrowserButton"))
                host.Execute("back");
            host.Execute("tap SavedLayoutsBrowserButton");
        }

        [Fact(Skip = "014's licence stand-in refuses every mobile session (see LogOnToTheMobileServer_ShowsTheServersOwnRefusal); "
            + "this passes against a 014 whose LicenseWorkflow grants (P005_SERVER_BIN=that build's bin/Debug/net48)")]
        public void LoggedIn_BrowseToACameraTile_SaveLoadRenameDeleteTheLayout_AndClearTheTiles()
        {
            const int port = 18410;
            var server = StartServer(port);
            var host = Start();
            try
            {
                LogOn(host, port);
                WaitFor(host, "== Lantedor.ScMobile.Android.Core.MainActivity", 40);
                Assert.Contains("DrawerLayout DrawerLayout", host.Screen());
                WaitFor(host, "[0] Head office");
                host.Execute("tap EntityBrowserItemLayout");
                WaitFor(host, "[0] Lobby");
                host.Execute("tap EntityBrowserItemLayout");
                WaitFor(host, "CameraNameTextView TextView \"Lobby\"");

                host.Execute("menu Save layout");
                WaitFor(host, "== Lantedor.ScMobile.Android.Core.Dialogs.SaveLayout");
                host.Execute("type SaveLayoutInput Entrance");
                host.Execute("tap SaveLayoutConfirmButton");
                WaitFor(host, "== Lantedor.ScMobile.Android.Core.MainActivity");

                host.Execute("menu Clear all tiles");
                Assert.DoesNotContain("CameraNameTextView", host.Execute("wait 1"));

                ShowSavedLayouts(host);
                WaitFor(host, "[0] Entrance | 1 entity");
                host.Execute("tap SavedLayoutsBrowserItemLayout");
                WaitFor(host, "CameraNameTextView TextView \"Lobby\"");

                ShowSavedLayouts(host);
                host.Execute("longtap SavedLayoutsBrowserItemLayout");
                host.Execute("tap RenameButton");
                WaitFor(host, "== Lantedor.ScMobile.Android.Core.Dialogs.RenameLayout");
                host.Execute("type RenameLayoutInput Lobby only");
                host.Execute("tap RenameLayoutConfirmButton");
                WaitFor(host, "== Lantedor.ScMobile.Android.Core.MainActivity");
                ShowSavedLayouts(host);
                WaitFor(host, "[0] Lobby only | 1 entity");

                host.Execute("longtap SavedLayoutsBrowserItemLayout");
                host.Execute("tap DeleteButton");
                WaitFor(host, "EmptyListTextView TextView \"No saved layout\"");
            }
            finally
            {
                host.Stop();
                StopServer(server);
            }
        }
    }
}
