using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Mobile.Core.Security;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.RestApi.V2;
using Lantedor.Tests.ScMobileCore;
using Xunit;

namespace Lantedor.Tests.SollarelMobileCore
{
    /// <summary>The 010 tests share DependencyResolver.Container (as the 007 tests do), so they run alone.</summary>
    [CollectionDefinition("SollarelMobileCore", DisableParallelization = true)]
    public class SollarelMobileCoreCollection : ICollectionFixture<SollarelCloudFixture> { }

    /// <summary>
    /// The cloud stand-in (stubs/SollarelCloud, built with the tests) started as a process on a free 127.0.0.1
    /// port, with its data file's Security Center credentials pointed at a fake mobile server.
    /// </summary>
    public sealed class SollarelCloudFixture : IDisposable
    {
        private readonly Process m_process;
        public readonly FakeMobileServer MobileServer;
        public Uri Url { get; }

        public SollarelCloudFixture()
            : this(null)
        {
        }

        /// <param name="mobileServerPort">The mobile server that the data names (null: a fake one of the fixture's).</param>
        internal SollarelCloudFixture(string mobileServerPort)
        {
            if (mobileServerPort == null)
                MobileServer = new FakeMobileServer();
            var root = AppContext.BaseDirectory;
            // Walks up from the test output folder until the stubs tree appears; if it never does,
            // GetDirectoryName returns null at the root and Path.Combine then throws.
            while (!Directory.Exists(Path.Combine(root, "stubs", "SollarelCloud")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            var cloud = Path.Combine(root, "stubs", "SollarelCloud");
            var data = Path.GetTempFileName();
            File.WriteAllText(data, File.ReadAllText(Path.Combine(cloud, "data", "cloud.json")).Replace("\"port\": 8100", $"\"port\": {mobileServerPort ?? MobileServer.Port.ToString()}"));
            // The newest build across all configurations wins; First throws if the stub was never
            // built.
            var dll = Directory.GetFiles(Path.Combine(cloud, "bin"), "SollarelCloud.dll", SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).First();
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (var arg in new[] { dll, "--port", "0", "--data", data })
                start.ArgumentList.Add(arg);
            m_process = Process.Start(start);
            string line;
            // Discards startup output up to the listening line; if the process exits first, line
            // is null and the assert fails.
            while ((line = m_process.StandardOutput.ReadLine()) != null && !line.StartsWith("Listening on "))
            {
            }
            Assert.NotNull(line);
            Url = new Uri(line.Substring("Listening on ".Length));
            // Keeps draining standard output so the child never blocks on a full pipe.
            Task.Run(() => m_process.StandardOutput.ReadToEnd());
        }

        public void Dispose()
        {
            m_process.Kill();
            m_process.Dispose();
            // MobileServer is null when a port was passed in, since that server is not the
            // fixture's.
            MobileServer?.Dispose();
        }
    }

    /// <summary>The registrations the Sollarel app makes at start (008 AppSetup), the locator set to the stand-in.</summary>
    public static class SollarelSetup
    {
        public const string Bruno = "bruno@integrator.example", BrunoKey = "B3HN-6VZP-2LQE-J5KS";
        public const string Alice = "alice@example.com", AliceKey = "K7F2-9QXA-4TDM-R8WC";

        public static SollarelAuthenticationProviderNexGen Setup(SollarelCloudFixture cloud)
        {
            var c = new DependencyContainer();
            // Replaces the process-wide container, which is why this collection runs without
            // parallelization.
            DependencyResolver.Container = c;
            c.RegisterInstance<IMessageBus>(new DefaultMessageBus());
            c.RegisterInstance<IScMobileDeviceInfo>(new TestDeviceInfo());
            c.RegisterInstance<IRestApiRequestFactory>(new DefaultRestApiRequestFactory());
            c.RegisterType<IHttpClientProxy, TestHttpClientProxy>();
            c.RegisterType<IHttpStreamingClientProxy, TestStreamingClientProxy>();
            c.RegisterInstance<IAesProvider>(new TestAesProvider());
            c.RegisterInstance<IThumbnailProvider>(new TestThumbnails());
            var store = new MemoryPersistentStore();
            c.RegisterInstance<IPersistentStore>(store);
            store.Save(SollarelSettings.StoreKey, new SollarelSettings { LocatorServiceUri = cloud.Url });

            c.RegisterInstance<ILocationServiceProxy>(new LocationServiceProxy("https://locator.vendor.example/"));
            c.RegisterInstance<IEndPointProvider>(new EndPointProvider());
            c.RegisterInstance<IIdentityService>(new IdentityService("YOUR_STS_CLIENT_ID", "YOUR_STS_CLIENT_SECRET"));
            c.RegisterInstance<IPortalApiProvider>(new PortalApiProvider());
            var auth = new SollarelAuthenticationProviderNexGen();
            c.RegisterInstance<IAuthenticationProvider>(auth);
            // One instance under both interfaces, so the handler hooked up below fires whichever
            // one a caller resolves.
            c.RegisterInstance<ISollarelAuthenticationProvider>(auth);
            c.RegisterInstance<INotificationFilterFrontEndProxy>(new NotificationFilterFrontEndProxy());
            c.RegisterInstance<INotificationService>(new NotificationService());
            var featureFlags = new NotificationFeatureFlagUpdateHelper();
            c.RegisterInstance<INotificationFeatureFlagUpdateHelper>(featureFlags);
            auth.LoginSuccessfulHandler += featureFlags.LoginSuccessfulEventHandler;
            c.RegisterInstance<IMobilePushFrontEndProxy>(new MobilePushFrontEndProxy());
            c.RegisterInstance<IRetryHelper>(new DefaultRetryHelper());
            c.RegisterInstance<IDeviceRegistrationHelper>(new DefaultDeviceRegistrationHelper());
            return auth;
        }

        public static async Task<SollarelAuthenticationProviderNexGen> SignedIn(SollarelCloudFixture cloud, string email, string key)
        {
            var auth = Setup(cloud);
            // Tests that use this start signed in, or fail here.
            Assert.True((await auth.LoginToAdminPortalAsync(new SollarelLoginCredentials(email, key), default)).Succeeded);
            return auth;
        }
    }
}
