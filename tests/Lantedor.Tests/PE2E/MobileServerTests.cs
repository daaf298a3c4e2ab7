using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using AndroidHost;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core;
using Xunit;

namespace Lantedor.Tests.PE2E
{
    /// <summary>
    /// The mobile server (014) as shipped: its exe under mono with the config beside it (REST API on 8100), started
    /// once for the class and stopped after it (the solution's build puts it in 014's bin/CONFIG/net48).
    /// </summary>
    public sealed class MobileServerProcess : IDisposable
    {
        public const string Url = "http://127.0.0.1:8100/gscmapi/ServerApiVersion";

        // tests/Lantedor.Tests/bin/CONFIG/net10.0/ -> the repository root and the build configuration.
        internal static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        internal static readonly string Configuration = new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "..")).Name;
        readonly Process m_server;
        readonly StringBuilder m_output = new StringBuilder();

        public MobileServerProcess()
        {
            var bin = Path.Combine(Root, "014_LantedorMobileServer", "bin", Configuration, "net48");
            using var http = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(5) };
            Assert.False(Answers(http), "another program already answers on " + Url);
            m_server = Process.Start(new ProcessStartInfo("mono", "Lantedor.Mobile.Server.exe")
            {
                WorkingDirectory = bin,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            m_server.OutputDataReceived += (s, e) => { lock (m_output) m_output.AppendLine(e.Data); };
            m_server.ErrorDataReceived += (s, e) => { lock (m_output) m_output.AppendLine(e.Data); };
            m_server.BeginOutputReadLine();
            m_server.BeginErrorReadLine();
            var until = DateTime.UtcNow.AddSeconds(30);
            while (!Answers(http))
            {
                if (m_server.HasExited || DateTime.UtcNow > until)
                {
                    Dispose();
                    throw new InvalidOperationException("the mobile server did not answer on " + Url + ":\n" + Output);
                }
                Thread.Sleep(200);
            }
        }

        public string Output { get { lock (m_output) return m_output.ToString(); } }

        static bool Answers(HttpClient http)
        {
            try
            {
                http.GetAsync(Url).Result.Dispose();
                return true;
            }
            catch (AggregateException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (!m_server.HasExited)
            {
                try
                {
                    m_server.StandardInput.WriteLine("quit");
                }
                catch (IOException)
                {
                }
                if (!m_server.WaitForExit(10000))
                    m_server.Kill(true);
            }
            m_server.Dispose();
        }
    }

    /// <summary>
    /// The phone apps on the Android host against the real mobile server: the login jobs that cross the two
    /// processes. The server's licence stand-in refuses every mobile session (LicenseError 5000).
    /// </summary>
    [Collection("AndroidHost")]
    public class MobileServerTests : IClassFixture<MobileServerProcess>
    {
        readonly MobileServerProcess m_server;

        public MobileServerTests(MobileServerProcess server) => m_server = server;

        static Host StartScMobile()
        {
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(Path.GetTempPath(), "pe2e-" + Guid.NewGuid().ToString("N")));
            return Host.Start(Path.Combine(AppContext.BaseDirectory, "Lantedor.ScMobile.Android.Phone.dll"));
        }

        string WaitFor(Host host, string text, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            var screen = host.Screen();
            while (!screen.Contains(text) && DateTime.UtcNow < until)
                screen = host.Execute("wait 0.2");
            Assert.True(screen.Contains(text), "not found: " + text + "\n" + screen + "\nserver:\n" + m_server.Output);
            return screen;
        }

        void LogOn(Host host, string server, string user, string password)
        {
            WaitFor(host, "== Lantedor.ScMobile.Android.Core.LoginActivity");
            host.Execute("type ServerEditText " + server);
            host.Execute("type UsernameEditText " + user);
            host.Execute("type PasswordEditText " + password);
            host.Execute("tap LoginButton");
        }

        [Fact]
        public void ScMobile_LogOnWithoutPortAndAWrongPassword_ShowsInvalidCredentials()
        {
            var host = StartScMobile();
            try
            {
                // No port typed: the app asks the server on 8100.
                LogOn(host, "127.0.0.1", "admin", "wrong");
                WaitFor(host, "LoginErrorText TextView \"Invalid user name or password\"");
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void ScMobile_LogOnWithTheRightPassword_ShowsTheLicenceRefusal_AndKeepsNoHistory()
        {
            var host = StartScMobile();
            try
            {
                LogOn(host, "127.0.0.1", "operator", "operator");
                WaitFor(host, "LoginErrorText TextView \"No licence allows this connection.\"");
                Assert.Contains("== Lantedor.ScMobile.Android.Core.LoginActivity", host.Screen());
                // The app keeps a server in its history only after a successful login.
                Assert.Empty(DependencyResolver.Container.Resolve<ISecurityCenterPersistentStore>().ServerConfigurations.Configurations);
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void Sollarel_SignedInThroughTheCloud_ShowsTheServersLicenceRefusalInTheEntityBrowser()
        {
            var cloudDll = Path.Combine(MobileServerProcess.Root, "stubs", "SollarelCloud", "bin", MobileServerProcess.Configuration, "net10.0", "SollarelCloud.dll");
            using var cloud = Process.Start(new ProcessStartInfo("dotnet", "\"" + cloudDll + "\" --port 0") { RedirectStandardOutput = true, UseShellExecute = false });
            Host host = null;
            try
            {
                string line;
                while ((line = cloud.StandardOutput.ReadLine()) != null && !line.StartsWith("Listening on "))
                {
                }
                Assert.NotNull(line);
                var locator = line.Substring("Listening on ".Length).TrimEnd('/');
                Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(Path.GetTempPath(), "pe2e-" + Guid.NewGuid().ToString("N")));
                Environment.SetEnvironmentVariable("ANDROID_APP_DIR", Path.Combine(MobileServerProcess.Root, "009_LantedorSollarelAndroidPhone", "bin", MobileServerProcess.Configuration, "net10.0"));
                Environment.SetEnvironmentVariable("ANDROID_HOST_MAP", "locator.vendor.example=" + locator);
                host = Host.Start(Path.Combine(AppContext.BaseDirectory, "Lantedor.Sollarel.Android.Phone.dll"));
                WaitFor(host, "== Lantedor.Sollarel.Android.Core.LoginActivity");
                host.Execute("tap Cancel");
                host.Execute("type UsernameEditText alice@example.com");
                host.Execute("type MobileKeyEditText K7F2-9QXA-4TDM-R8WC");
                host.Execute("tap LoginButton");
                // The account's Security Center credential (operator on 127.0.0.1:8100) is refused by the server's
                // licence check: the entity browser shows the server's message; the app stays signed in.
                WaitFor(host, "ErrorText TextView \"No licence allows this connection.");
                Assert.Contains("== Lantedor.Sollarel.Android.Core.MainActivity", host.Screen());
            }
            finally
            {
                host?.Stop();
                Environment.SetEnvironmentVariable("ANDROID_APP_DIR", null);
                Environment.SetEnvironmentVariable("ANDROID_HOST_MAP", null);
                cloud.Kill();
            }
        }
    }
}
