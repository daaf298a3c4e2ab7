using System;
using System.IO;
using AndroidHost;
using Xunit;

namespace Lantedor.Tests.PE2E
{
    /// <summary>ScMobile on the Android host against the real mobile server, logged on behind the licence check.</summary>
    [Collection("AndroidHost")]
    public class ScMobileTests : IClassFixture<MobileServerProcess>
    {
        readonly MobileServerProcess m_server;

        public ScMobileTests(MobileServerProcess server) => m_server = server;

        Host LogOn(string user, string password)
        {
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(Path.GetTempPath(), "pe2e-" + Guid.NewGuid().ToString("N")));
            var host = Host.Start(Path.Combine(AppContext.BaseDirectory, "Lantedor.ScMobile.Android.Phone.dll"));
            m_server.WaitFor(host, "== Lantedor.ScMobile.Android.Core.LoginActivity");
            host.Execute("type ServerEditText " + m_server.Address);
            host.Execute("type UsernameEditText " + user);
            host.Execute("type PasswordEditText " + password);
            host.Execute("tap LoginButton");
            return host;
        }

        [Fact]
        public void LogOn_WithAWrongPassword_ShowsInvalidCredentials()
        {
            var host = LogOn("admin", "wrong");
            try
            {
                m_server.WaitFor(host, "LoginErrorText TextView \"Invalid user name or password\"");
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void LogOn_OpensTheEntityBrowser()
        {
            var host = LogOn("operator", "operator");
            try
            {
                Assert.Contains("== Lantedor.ScMobile.Android.Core.MainActivity", m_server.WaitFor(host, "[0] Head office"));
            }
            finally
            {
                host.Stop();
            }
        }
    }
}
