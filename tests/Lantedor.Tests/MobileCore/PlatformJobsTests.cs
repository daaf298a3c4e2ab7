/*
 * Tests the mobile core's platform services: feature flags read from a data file, crash reporting,
 * WebRTC offers, VoIP call answers, geolocation, storage permission, enforced settings and
 * broadcast intents. Most tests build a fresh container with MobileCoreHost.Create and resolve one
 * interface from it. Some state lives outside that container and is shared across tests: the flag
 * data variable and the LdClient instance, the static position set through
 * Geolocation.SetPosition, and AppCenterHelper. The tests share the "MobileCore" collection, so
 * xUnit runs them one at a time rather than in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Lantedor.Client;
using Lantedor.Mobile.Core.Attributes;
using Lantedor.Mobile.Core.Biometrics;
using Lantedor.Mobile.Core.Enums;
using Lantedor.Mobile.Core.Geolocation;
using Lantedor.Mobile.Core.Medias;
using Lantedor.Mobile.Core.Permissions;
using Lantedor.Mobile.Core.Platforms.Android.Services;
using Lantedor.Mobile.Core.Services;
using Lantedor.Mobile.Core.Services.Analytics;
using Lantedor.Mobile.Core.Services.FeatureFlags;
using Lantedor.Mobile.Core.Services.WebRtc;
using Lantedor.Mobile.Core.WebRtc;
using Lantedor.Mobile.Geolocation;
using Xunit;

namespace Lantedor.Tests.MobileCore
{
    /// <summary>
    /// A settings class for the enforced-setting test. ServerName reads and writes base storage
    /// under its own property name and falls back to "default". Its [EnforcedSetting] attribute
    /// marks it as a setting the enforcement service can override. ServerNameEnforced is the flag
    /// the test expects to be true after Enforce runs.
    /// </summary>
    public class ServerSettings : PersistentSettingsBase
    {
        public ServerSettings(IPersistentStorageService persistentStorageService) : base(persistentStorageService) { }

        [EnforcedSetting]
        public string ServerName { get => ReadSetting(nameof(ServerName), "default"); set => WriteSetting(nameof(ServerName), value); }

        public bool ServerNameEnforced { get; set; }
    }

    [Collection("MobileCore")]
    public class PlatformJobsTests
    {
        [Fact]
        public void FeatureFlags_ComeFromTheFlagData()
        {
            // The flag data is written to a temp file whose path goes into the client's data file
            // variable; this happens before MobileCoreHost.Create, so the file is in place when
            // the flag service is resolved.
            var dataFile = Path.GetTempFileName();
            File.WriteAllText(dataFile, "{\"live-bookmarks\": true, \"dark-mode\": false}");
            Environment.SetEnvironmentVariable(LaunchDarkly.Sdk.Client.LdClient.DataFileVariable, dataFile);
            try
            {
                var flags = MobileCoreHost.Create().Resolve<IFeatureFlagService>();

                Assert.True(flags.IsFlagEnabled(new FeatureFlag("live-bookmarks")));
                Assert.False(flags.IsFlagEnabled(new FeatureFlag("dark-mode")));
                // A key that is absent from the data reads as disabled; no exception is expected.
                Assert.False(flags.IsFlagEnabled(new FeatureFlag("unknown-flag")));
            }
            finally
            {
                // Clearing the variable and disposing the shared client keeps this flag data from
                // reaching later tests that resolve feature flags.
                Environment.SetEnvironmentVariable(LaunchDarkly.Sdk.Client.LdClient.DataFileVariable, null);
                LaunchDarkly.Sdk.Client.LdClient.Instance?.Dispose();
            }
        }

        [Fact]
        public void CrashReporting_TracksErrorsOnceAppCenterIsStarted()
        {
            // Initialize runs before TrackError because the test expects errors to be tracked only
            // once AppCenter is started; the recorded error is then matched by reference and by
            // its Camera property.
            Lantedor.Mobile.Core.ApplicationCenter.AppCenterHelper.Initialize("ios-id", "android-id");
            var error = new InvalidOperationException("camera stream lost");

            Lantedor.Mobile.Core.ApplicationCenter.AppCenterHelper.TrackError(error, new Dictionary<string, string> { ["Camera"] = "Lobby" });

            Assert.True(Lantedor.Mobile.Core.ApplicationCenter.AppCenterHelper.IsEnabled());
            Assert.Contains(Microsoft.AppCenter.Crashes.Crashes.TrackedErrors, e => e.Exception == error && e.Properties["Camera"] == "Lobby");
        }

        [Fact]
        public async Task WebRtcCall_OfferIsSetLocally_AndAHostCandidateIsGathered()
        {
            var container = MobileCoreHost.Create();
            // The configuration names a single STUN server; candidates are collected through
            // OnIceCandidate from before the offer is created.
            var connection = await container.Resolve<IWebRtcPeerConnectionFactoryService>()
                .CreatePeerConnectionAsync(new RtcConfiguration(new[] { new RtcIceServer(new[] { "stun:127.0.0.1:3478" }) }));
            var candidates = new List<RtcIceCandidate>();
            connection.OnIceCandidate += (_, e) => candidates.Add(e.Candidate);

            var offer = await connection.CreateOffer(null);
            await connection.SetLocalDescription(offer);

            Assert.Equal(RtcSdpType.Offer, offer.Type);
            Assert.StartsWith("v=0", offer.Sdp);
            Assert.Equal(SignalingState.HaveLocalOffer, connection.SignalingState);
            // Setting the local description gathers exactly one candidate, and it must be a host
            // candidate.
            Assert.Contains("typ host", Assert.Single(candidates).Candidate);
            // Once a local offer is set, the connection is in HaveLocalOffer and creating an
            // answer is rejected with ErrorStringException.
            await Assert.ThrowsAsync<ErrorStringException>(() => connection.CreateAnswer());
        }

        /// <summary>The app's native call service: reports are accepted and do nothing.</summary>
        public class NativeCallService : DispatchProxy
        {
            /// <summary>
            /// Every call on the proxied interface lands here. Methods typed exactly Task get a
            /// completed task; anything else, including Task&lt;T&gt;, gets null. As a result, void
            /// and Task methods complete without a native layer behind them.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) => method.ReturnType == typeof(Task) ? Task.CompletedTask : null;
        }

        [Fact]
        public async Task VoIPCall_AnsweredTwiceThenDeclined_StaysAccepted()
        {
            var container = MobileCoreHost.Create();
            // DispatchProxy.Create builds an IAndroidNativeCallService that routes every call to
            // NativeCallService.Invoke; it is registered before the handler is resolved.
            container.RegisterInstance(DispatchProxy.Create<IAndroidNativeCallService, NativeCallService>());
            var handler = container.Resolve<IVoIPPushNotificationHandler>();
            var callId = Guid.NewGuid();

            // The response task is taken before answering and awaited only at the end. The first
            // AnswerCall settles it as Accepted, and neither the repeated answer nor the later
            // decline may change that result.
            var response = handler.RequestIncomingCallAsync(callId, new WebRtcCallDetails(callId, "Reception", 12, false), false);
            handler.AnswerCall();
            handler.AnswerCall();
            handler.DeclineCall();

            Assert.Equal(IncomingCallResponseCode.Accepted, await response);
        }

        [Fact]
        public async Task Geolocation_ListenerReceivesTheNewPosition()
        {
            var geolocation = MobileCoreHost.Create().Resolve<IGeolocationService>();
            var received = new TaskCompletionSource<DeviceGeolocation>();
            // The listener matches only the latitude the test sets, so any earlier position it
            // receives is ignored; TrySetResult tolerates repeated matching updates.
            var listener = new Listener(position => { if (position?.Latitude == 45.5) received.TrySetResult(position); });

            geolocation.AddListener(listener);
            // The short delay lets the listener registration take effect before the position
            // changes.
            await Task.Delay(100);
            Geolocation.SetPosition(new DeviceGeolocation { Latitude = 45.5, Longitude = -73.6, Accuracy = 5, Timestamp = DateTimeOffset.UtcNow });

            // WaitAsync caps the wait at five seconds, so a listener that is never called fails
            // the test instead of hanging it.
            Assert.Equal(-73.6, (await received.Task.WaitAsync(TimeSpan.FromSeconds(5))).Longitude);
            geolocation.RemoveListener(listener);
        }

        [Fact]
        public async Task Geolocation_WithoutAKnownPosition_GivesTheNextFix()
        {
            // With no stored position, GetPositionAsync must wait for the next one; the task is
            // started before SetPosition supplies latitude 46.8.
            Geolocation.SetPosition(null); // no position known yet
            var position = MobileCoreHost.Create().Resolve<IGeolocationService>().GetPositionAsync();
            await Task.Delay(100);
            Geolocation.SetPosition(new DeviceGeolocation { Latitude = 46.8, Longitude = -71.2, Accuracy = 5, Timestamp = DateTimeOffset.UtcNow });

            Assert.Equal(46.8, (await position)?.Latitude);
        }

        /// <summary>
        /// Zero time and distance thresholds and no heading mean the listener asks for every update
        /// without throttling.
        /// </summary>
        private sealed class Listener(Action<DeviceGeolocation> onPositionUpdated) : IGeolocationListener
        {
            public Action<DeviceGeolocation> OnPositionUpdated { get; } = onPositionUpdated;
            public int MinimumTimeBeforeUpdateInMS => 0;
            public int MinimumDistanceBeforeUpdateInMeters => 0;
            public bool NeedHeading => false;
        }

        [Fact]
        public async Task StoragePermission_IsGrantedOnRequest()
        {
            var permission = MobileCoreHost.Create().Resolve<IPermissionsService>().GetPermission(Permission.StorageRead);

            Assert.Equal(PermissionStatus.Granted, await permission.RequestAsync());
            // After a request has been granted, a later status check reports the same Granted
            // status.
            Assert.Equal(PermissionStatus.Granted, await permission.CheckStatusAsync());
        }

        [Fact]
        public void EnforcedSetting_OverridesTheUserValue_AndLocksIt()
        {
            var container = MobileCoreHost.Create();
            // ServerSettings is registered for aggregation under IPersistentSettings; the
            // enforcement service is resolved afterwards.
            container.RegisterForAggregation<IPersistentSettings, ServerSettings>(true);
            var settings = container.Resolve<ServerSettings>();
            settings.ServerName = "user.local";
            var enforced = container.Resolve<IEnforcedSettingsService>();

            // The dictionary key matches the property name that ServerSettings passes to
            // ReadSetting and WriteSetting.
            enforced.Enforce(new Dictionary<string, object> { ["ServerName"] = "mdm.local" });
            // The user value is written again after enforcement; this write must not take effect,
            // so the getter still returns the enforced value.
            settings.ServerName = "user.local";
            Assert.Equal("mdm.local", settings.ServerName);
            Assert.True(settings.ServerNameEnforced);
        }

        [Fact]
        public void BroadcastReceiver_IntentWithoutExtras_IsDropped()
        {
            var receiver = new BroadcastReceiverService();
            var received = new List<TelecomMessage>();
            receiver.OnMessageReceived += (_, message) => received.Add(message);

            // The intent carries the foreground WebRTC action but no extras, and the context is
            // null; OnReceive must raise no OnMessageReceived event.
            receiver.OnReceive(null, new Android.Content.Intent(BroadcastReceiverService.BroadcastWebRtcIntentKeyForeground));

            Assert.Empty(received);
        }
    }
}
