using System;
using System.IO;
using AndroidHost;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core;
using Xunit;

namespace Lantedor.Tests.EndToEnd
{
    /// <summary>The mobile server as shipped (014's own start under mono), on free ports.</summary>
    public sealed class ShippedServerProcess : MobileServerProcess
    {
        public ShippedServerProcess() : base(false)
        {
        }
    }

    /// <summary>ScMobile against the server as shipped: its licence stand-in refuses every mobile session.</summary>
    [Collection("AndroidHost")]
    public class ShippedServerTests : IClassFixture<ShippedServerProcess>
    {
        readonly ShippedServerProcess m_server;

        public ShippedServerTests(ShippedServerProcess server) => m_server = server;

        [Fact]
        public void ScMobile_LogOn_ShowsTheLicenceRefusal_AndKeepsNoHistory()
        {
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Path.Combine(Path.GetTempPath(), "pe2e-" + Guid.NewGuid().ToString("N")));
            var host = Host.Start(Path.Combine(AppContext.BaseDirectory, "Lantedor.ScMobile.Android.Phone.dll"));
            try
            {
                m_server.WaitFor(host, "== Lantedor.ScMobile.Android.Core.LoginActivity");
                host.Execute("type ServerEditText " + m_server.Address);
                host.Execute("type UsernameEditText operator");
                host.Execute("type PasswordEditText operator");
                host.Execute("tap LoginButton");
                m_server.WaitFor(host, "LoginErrorText TextView \"No licence allows this connection.\"");
                Assert.Contains("== Lantedor.ScMobile.Android.Core.LoginActivity", host.Screen());
                // The app keeps a server in its history only after a successful login.
                Assert.Empty(DependencyResolver.Container.Resolve<ISecurityCenterPersistentStore>().ServerConfigurations.Configurations);
            }
            finally
            {
                host.Stop();
            }
        }
    }
}
