using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Biometrics;
using Lantedor.Mobile.Core.Navigation;
using Lantedor.Mobile.Core.Services;
using Lantedor.Mobile.Core.Services.Analytics;
using Microsoft.Maui.Controls;
using Xunit;

namespace Lantedor.Tests.MobileCore
{
    /// <summary>
    /// Distinct page types let IsType tell which page is current.
    /// </summary>
    public class CameraListPage : ContentPage { }

    public class CameraPage : ContentPage { }

    [Collection("MobileCore")]
    public class UiAndSignInTests
    {
        [Fact]
        public async Task Navigation_PushesRegisteredPages_AndGoesBack()
        {
            var container = MobileCoreHost.Create();
            container.Resolve<IPageRegistration>().RegisterPage("Cameras", typeof(CameraListPage));
            container.Resolve<IPageRegistration>().RegisterPage("Camera", typeof(CameraPage));
            var navigation = container.Resolve<IGenNavigation>();
            // The root navigation must be set before navigating, or there is no stack to push
            // onto.
            navigation.InitWithRootNavigation(new NavigationPage(new ContentPage()));
            var navigationService = container.Resolve<INavigationService>();

            Assert.True((await navigationService.NavigateAsync("Cameras")).Success);
            Assert.True((await navigationService.NavigateAsync("Camera")).Success);
            Assert.IsType<CameraPage>(navigation.CurrentPage);

            Assert.True((await navigationService.GoBackAsync()).Success);
            Assert.IsType<CameraListPage>(navigation.CurrentPage);
            // An unregistered name returns an unsuccessful result rather than throwing.
            Assert.False((await navigationService.NavigateAsync("NotRegistered")).Success);
        }

        private sealed class RecordedAnalytics : IAnalyticsService
        {
            public readonly List<(string Title, Dictionary<string, string> Properties)> Events = new();
            public void SetIsEnabled(bool isEnabled) { }
            /// <summary>
            /// ToDictionary throws on duplicate keys, so an event sent with a repeated property
            /// name fails here instead of being recorded.
            /// </summary>
            public void TrackEvent(string title, IEnumerable<KeyValuePair<string, string>> properties = null) => Events.Add((title, properties.ToDictionary(p => p.Key, p => p.Value)));
            public void TrackPage(string pageName) { }
        }

        [Fact]
        public void Analytics_EventsCarryTheDeviceAndSessionInformation()
        {
            var container = MobileCoreHost.Create();
            // The telemetry sink (Application Insights in the apps) records here.
            var sink = new RecordedAnalytics();
            // Once this is registered, the resolved IAnalyticsService adds device and session
            // properties and then hands the event to this sink.
            container.RegisterInstance<IAnalyticsService>(sink);

            container.Resolve<IAnalyticsService>().TrackEvent("Login", new Dictionary<string, string> { ["Result"] = "Success" });

            var (title, properties) = Assert.Single(sink.Events);
            Assert.Equal("Login", title);
            Assert.Equal("Success", properties["Result"]);
            Assert.Equal("Test phone", properties["Phone"]);
            Assert.True(Guid.TryParse(properties["session_id"], out _));
        }

        [Fact]
        public async Task Biometrics_WithoutHardware_AuthenticationFails()
        {
            var biometrics = MobileCoreHost.Create().Resolve<IBiometricsService>();

            Assert.False(biometrics.IsAvailable());
            var result = await biometrics.AuthenticateAsync();
            Assert.False(result.Authenticated);
            Assert.Equal("Biometrics are not available on the device", result.ErrorMessage);
        }

        [Fact]
        public async Task OidcDiscovery_IsAskedOverHttps_AndAnUntrustedServerGivesNoProvider()
        {
            // Port 0 lets the OS pick a free port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var firstByte = Task.Run(async () =>
            {
                using var client = await listener.AcceptTcpClientAsync();
                var buffer = new byte[1];
                // Reading one byte is enough to tell TLS from plain HTTP. A connection closed with
                // no data gives -1.
                return await client.GetStream().ReadAsync(buffer) == 1 ? buffer[0] : -1;
            });

            var providers = await MobileCoreHost.Create().Resolve<IOidcClientSignInService>()
                .GetIdpsProviderFromRest($"127.0.0.1:{port}", CancellationToken.None);

            Assert.Equal(0x16, await firstByte); // a TLS handshake record: the discovery is sent over https
            // The listener never completes a handshake, so the result is null rather than an empty
            // list.
            Assert.Null(providers);
            listener.Stop();
        }

        [Fact]
        public void Analytics_EventPropertyNamedLikeADeviceProperty_IsSentOnceWithTheEventsValue()
        {
            var container = MobileCoreHost.Create();
            var sink = new RecordedAnalytics();
            container.RegisterInstance<IAnalyticsService>(sink);

            container.Resolve<IAnalyticsService>().TrackEvent("Paired", new Dictionary<string, string> { ["Phone"] = "Paired phone" });

            var (_, properties) = Assert.Single(sink.Events);
            // The event's own value wins over the device value, and the sink's ToDictionary would
            // throw if "Phone" appeared twice.
            Assert.Equal("Paired phone", properties["Phone"]);
        }

        [Fact]
        public async Task Navigation_GoesBackFromTheFirstPushedPageToTheRootPage()
        {
            var container = MobileCoreHost.Create();
            container.Resolve<IPageRegistration>().RegisterPage("Cameras", typeof(CameraListPage));
            var navigation = container.Resolve<IGenNavigation>();
            var root = new ContentPage();
            navigation.InitWithRootNavigation(new NavigationPage(root));
            var navigationService = container.Resolve<INavigationService>();

            Assert.True((await navigationService.NavigateAsync("Cameras")).Success);

            Assert.True((await navigationService.GoBackAsync()).Success);
            // Going back from the first pushed page must leave the same root instance current.
            Assert.Same(root, navigation.CurrentPage);
        }
    }
}
