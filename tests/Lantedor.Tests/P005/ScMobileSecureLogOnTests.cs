using System;
using System.IO;
using AndroidHost;
using Lantedor.Tests.P007;
using Xunit;

namespace Lantedor.Tests.P005
{
    /// <summary>
    /// ScMobile logs on with "Require secure communications" to a mobile server (P007's FakeMobileServer) that
    /// answers without SSL only.
    /// </summary>
    [Collection("AndroidHost")]
    public class ScMobileSecureLogOnTests
    {
        [Fact]
        public void RequiringSecureCommunications_OnAServerWithoutSsl_AsksTheUser_AndLogsOnWithoutSsl()
        {
            using var server = new FakeMobileServer();
            server.Xml("GET ServerApiVersion", "<rsp status=\"ok\"><apiVersion>5.10</apiVersion></rsp>");
            server.Routes["GET Test"] = (c, r) => FakeMobileServer.Reply(c, 200, "text/html", "<html><body>OK</body></html>");
            server.Xml("POST users", "<rsp status=\"ok\"><sessionId>S-42</sessionId><apiVersion>5.10</apiVersion></rsp>");
            server.Xml("GET Root/Entities", "<rsp status=\"ok\"><entities total=\"0\"/></rsp>");
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(Path.GetTempPath(), "p005-" + Guid.NewGuid().ToString("N")));
            var host = Host.Start(Path.Combine(AppContext.BaseDirectory, "Lantedor.ScMobile.Android.Phone.dll"));
            try
            {
                WaitFor(host, "LoginButton");
                host.Execute("menu Require secure communications");
                host.Execute("type ServerEditText " + server.Address);
                host.Execute("type UsernameEditText admin");
                host.Execute("type PasswordEditText pw");
                host.Execute("tap LoginButton");
                WaitFor(host, "dialog AlertDialog \"Confirm the connection\"", 60);
                host.Execute("tap Yes");
                WaitFor(host, "== Lantedor.ScMobile.Android.Core.MainActivity");
            }
            finally
            {
                host.Stop();
            }
        }

        static void WaitFor(Host host, string text, int seconds = 20)
        {
            var screen = host.Screen();
            for (int i = 0; i < seconds * 4 && !screen.Contains(text); i++)
                screen = host.Execute("wait 0.25");
            Assert.True(screen.Contains(text), "not on screen: " + text + Environment.NewLine + screen);
        }
    }
}
