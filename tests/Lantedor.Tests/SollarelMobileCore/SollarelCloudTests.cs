/*
 * Integration tests drive the Sollarel mobile core against a shared cloud fixture and a fake
 * mobile server whose routes the tests rewrite. Every test first calls SollarelSetup.Setup or
 * SollarelSetup.SignedIn, then reaches services, the persistent store and view models through the
 * static dependency container. The store is shared state: tests write settings into it to change
 * the locator, and read raw stored values back to check encryption. The tests cover endpoint
 * lookup, sign-in, three-level entity browsing, push registration, notification schedules, and how
 * mobile-server login and re-login behave under cancellation and thrown failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.Common.Notifications;
using Lantedor.Sollarel.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.RestCommands.Notifications;
using Lantedor.Sollarel.Mobile.Core.ViewModels;
using Lantedor.Tests.ScMobileCore;
using Xunit;

namespace Lantedor.Tests.SollarelMobileCore
{
    /// <summary>
    /// xUnit does not run tests in one collection in parallel. These tests overwrite routes on the
    /// one fake mobile server held by the fixture, so they must not overlap.
    /// </summary>
    [Collection("SollarelMobileCore")]
    public class SollarelCloudTests
    {
        /// <summary>
        /// Shared fixture supplying the cloud URL and the fake MobileServer whose Routes and Seen
        /// log the tests use.
        /// </summary>
        private readonly SollarelCloudFixture m_cloud;

        public SollarelCloudTests(SollarelCloudFixture cloud)
        {
            m_cloud = cloud;
        }

        /// <summary>
        /// Resolves from the global container, so what it returns depends on the most recent setup
        /// call.
        /// </summary>
        private static T Get<T>() where T : class => DependencyResolver.Container.Resolve<T>();

        [Fact]
        public async Task Locator_GivesEachServiceItsAddress_ADeadLocatorFailsTheProbeAndTheSignIn()
        {
            SollarelSetup.Setup(m_cloud);
            var endPoints = Get<IEndPointProvider>();

            // All four endpoint lookups are started before any is awaited, and each must resolve
            // to the single fixture URL.
            foreach (var endPoint in new[] { endPoints.GetPortalEndPointAsync(), endPoints.GetStsEndPointAsync(), endPoints.GetMobilePushApiEndPointAsync(), endPoints.GetNotificationFilterEndPointAsync() })
                Assert.Equal(m_cloud.Url, (await endPoint).RestUrl);
            Assert.True(await Get<ILocationServiceProxy>().IsValidUriAsync(m_cloud.Url, CancellationToken.None));
            // The test relies on nothing answering at the port FreePort returns.
            var deadLocator = new Uri($"http://127.0.0.1:{FakeMobileServer.FreePort()}/");
            Assert.False(await Get<ILocationServiceProxy>().IsValidUriAsync(deadLocator, CancellationToken.None));

            // With a locator that does not answer, sign-in reports the missing service instead of throwing.
            Get<IPersistentStore>().Save(SollarelSettings.StoreKey, new SollarelSettings { LocatorServiceUri = deadLocator });
            // The settings saved just above change the locator this sign-in uses.
            var signIn = await new LoginViewModel { UsernameEmail = SollarelSetup.Bruno, MobileKey = SollarelSetup.BrunoKey }.LoginAsync();
            // The failure arrives in the result's Error, typed as an endpoint exception, rather
            // than as a thrown exception.
            Assert.IsType<SollarelEndPointException>(signIn.Error);
        }

        [Fact]
        public async Task SignIn_WithTheMobileKey_GivesRoleAndToken_AndKeepsTheKeyEncrypted_AWrongKeyIsRefused()
        {
            SollarelSetup.Setup(m_cloud);

            var result = await new LoginViewModel { UsernameEmail = SollarelSetup.Bruno, MobileKey = SollarelSetup.BrunoKey }.LoginAsync();

            Assert.True(result.Succeeded, result.Error?.ToString());
            // The tuple comparison checks role, user id and display name in one assertion.
            Assert.Equal((SollarelUserRole.Integrator, 201, "Bruno Keller"), (result.UserRole, result.UserId, result.DisplayName));
            var stored = Get<IPersistentStore>().Load<SollarelCredential>(SollarelCredential.StoreKey);
            Assert.Equal(SollarelSetup.BrunoKey, stored.DecryptedMobileKey);
            // Casting to MemoryPersistentStore exposes the raw serialized value, which must not
            // hold the plaintext key even though the decrypted property above returns it.
            Assert.DoesNotContain(SollarelSetup.BrunoKey, ((MemoryPersistentStore)Get<IPersistentStore>()).Values[SollarelCredential.StoreKey]);
            var token = await Get<IIdentityService>().GetSecurityTokenAsync(new SollarelLoginCredentials(SollarelSetup.Bruno, SollarelSetup.BrunoKey));
            Assert.False(string.IsNullOrEmpty(token.AccessToken));
            // 45 minutes is 2700 s. The lower bound of 2600 tolerates up to 100 s between token
            // issue and this check.
            Assert.InRange(token.ExpirationDateTime, DateTime.Now.AddSeconds(2600), DateTime.Now.AddSeconds(2700)); // 3/4 of an hour

            var refused = await new LoginViewModel { UsernameEmail = SollarelSetup.Bruno, MobileKey = "WRONG-KEY" }.LoginAsync();
            // Assert.IsType returns the typed exception, so its ErrorCode can be checked for 401.
            Assert.Equal(401, Assert.IsType<RestApiResponseException>(refused.Error).ErrorCode);
            // Forgetting the token first prevents the token cached by the successful sign-in from
            // being returned for the wrong key, which would hide the expected null.
            Get<IIdentityService>().ForgetToken();
            Assert.Null(await Get<IIdentityService>().GetSecurityTokenAsync(new SollarelLoginCredentials(SollarelSetup.Bruno, "WRONG-KEY")));
        }

        [Fact]
        public async Task Browse_UserSitesThenClientAccounts_ThenAnAccountLogsInToItsMobileServer()
        {
            await SollarelSetup.SignedIn(m_cloud, SollarelSetup.Bruno, SollarelSetup.BrunoKey);
            var server = m_cloud.MobileServer;
            // Mobile-server login answers with session S-10.
            server.Xml("POST users", "<rsp status=\"ok\"><sessionId>S-10</sessionId><apiVersion>5.10</apiVersion></rsp>");
            // Root/Entities returns exactly one camera, which the third browse level shows as its
            // only entity.
            server.Routes["GET Root/Entities"] = (c, r) => FakeMobileServer.Reply(c, 200, "application/xml",
                $"<rsp status=\"ok\"><entities total=\"1\">{ScMobileCore.ScMobileSetup.CameraXml(ScMobileCore.ScMobileSetup.CameraGuid, "Dock camera")}</entities></rsp>");
            var browser = new SollarelEntityListViewModel(10);

            // Called with no entity, LoadPageAsync starts at the user-sites level.
            Assert.True((await browser.LoadPageAsync()).Succeeded);
            Assert.Equal(SollarelEntityBrowserLevel.UserSites, browser.CurrentLevel);
            Assert.Equal(new[] { "bruno", "bruno.home" }, browser.Entities.Cast<SollarelUserSiteEntity>().Select(s => s.UserName));

            // Passing an entity from the current page descends one level.
            await browser.LoadPageAsync(browser.Entities[0]);
            Assert.Equal(SollarelEntityBrowserLevel.ClientAccounts, browser.CurrentLevel);
            var accounts = browser.Entities.Cast<SollarelClientAccountEntity>().ToList();
            Assert.Equal(new[] { "Head office", "Warehouse West", "Keller home" }, accounts.Select(a => a.AccountName));

            Assert.True((await browser.LoadPageAsync(accounts[0])).Succeeded);
            Assert.Equal(SollarelEntityBrowserLevel.SecurityCenterEntity, browser.CurrentLevel);
            Assert.Equal("Dock camera", ((SollarelSecurityCenterEntity)browser.Entities.Single()).SecurityCenterEntity.Name);
            var login = server.Seen("POST", "users").Last();
            // The login to the account's mobile server uses HTTP Basic auth: the Base64 of UTF-8
            // "operator:operator".
            Assert.Equal("Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("operator:operator")), login.Headers["Authorization"]);
            // The feature flags reach the store after the page has loaded, so the test polls until
            // exactly one flag exists before reading it.
            await ScMobileCore.ScMobileSetup.Until(() => Get<IPersistentStore>().Load<NotificationFeatures>(NotificationFeatures.StoreKey).FeatureFlags.Count == 1);
            Assert.True(Get<IPersistentStore>().Load<NotificationFeatures>(NotificationFeatures.StoreKey).FeatureFlags[NotificationFeatureEnum.PushNotifications_v1]);

            // A suspended account is refused by the portal before any mobile server is contacted.
            var suspended = await browser.LoadPageAsync(accounts[1]);
            // accounts[1] is "Warehouse West". The portal's 403 comes back as the result's Error.
            Assert.Equal(403, Assert.IsType<RestApiResponseException>(suspended.Error).ErrorCode);
        }

        [Fact]
        public async Task PushRegistration_IsCreatedUpdatedAndDeleted_AndKeptEncrypted()
        {
            await SollarelSetup.SignedIn(m_cloud, SollarelSetup.Alice, SollarelSetup.AliceKey);
            var helper = Get<IDeviceRegistrationHelper>();
            // The local function reloads on every call, so each assertion sees the store as it is
            // at that point.
            DeviceRegistrationSetting Stored() => Get<IPersistentStore>().Load<DeviceRegistrationSetting>(DeviceRegistrationSetting.StoreKey);

            Assert.True(await helper.CreateUpdateDeviceRegistrationAsync(DeviceRegistrationPlatformEnum.Android, "channel-1"));
            var id = Stored().DeviceRegistrationId;
            Assert.False(string.IsNullOrEmpty(id));
            // The push channel must not appear in plaintext in the stored value.
            Assert.DoesNotContain("channel-1", ((MemoryPersistentStore)Get<IPersistentStore>()).Values[DeviceRegistrationSetting.StoreKey]);

            Assert.True(await helper.CreateUpdateDeviceRegistrationAsync(DeviceRegistrationPlatformEnum.Android, "channel-2"));
            // Updating with a new channel keeps the same registration id.
            Assert.Equal((id, "channel-2"), (Stored().DeviceRegistrationId, Stored().PushChannel));

            Assert.True(await helper.DeleteDeviceRegistrationAsync(DeviceRegistrationPlatformEnum.Android));
            // After deletion the stored id is an empty string, not null.
            Assert.Equal("", Stored().DeviceRegistrationId);
            // A direct delete of the old id returns null, which the test treats as the server no
            // longer having that registration.
            Assert.Null(await Get<IMobilePushFrontEndProxy>().DeleteDeviceRegistrationAsync(id)); // gone on the server too
        }

        [Fact]
        public async Task PushRegistration_TheServerNoLongerKnows_IsCreatedAfresh()
        {
            await SollarelSetup.SignedIn(m_cloud, SollarelSetup.Alice, SollarelSetup.AliceKey);
            var helper = Get<IDeviceRegistrationHelper>();
            Assert.True(await helper.CreateUpdateDeviceRegistrationAsync(DeviceRegistrationPlatformEnum.Android, "channel-1"));
            var lost = Get<IPersistentStore>().Load<DeviceRegistrationSetting>(DeviceRegistrationSetting.StoreKey).DeviceRegistrationId;
            // Deleting through the proxy, bypassing the helper, leaves the stored id pointing at a
            // registration the server no longer has. A non-null reply shows it existed.
            Assert.NotNull(await Get<IMobilePushFrontEndProxy>().DeleteDeviceRegistrationAsync(lost));

            // The helper must recover from the stale id and still report success.
            Assert.True(await helper.CreateUpdateDeviceRegistrationAsync(DeviceRegistrationPlatformEnum.Android, "channel-2"));

            var renewed = Get<IPersistentStore>().Load<DeviceRegistrationSetting>(DeviceRegistrationSetting.StoreKey);
            Assert.NotEqual(lost, renewed.DeviceRegistrationId);
            Assert.Equal("channel-2", renewed.PushChannel);
        }

        [Fact]
        public async Task NotificationSchedules_AreReadAndSaved_AnOverlapIsAConflict()
        {
            await SollarelSetup.SignedIn(m_cloud, SollarelSetup.Alice, SollarelSetup.AliceKey);
            var service = Get<INotificationService>();
            var camera = Guid.NewGuid();

            Assert.True((await service.GetNotificationFeaturesAsync()).FeatureFlags[NotificationFeatureEnum.PushNotifications_v1]);
            // An entity with no saved schedule yields an empty model for that id, not an error.
            var none = await service.LoadNotificationScheduleAsync(camera, NotificationSourceEventType.MotionOn, CancellationToken.None);
            Assert.Equal((camera, false, 0), (none.EntityId, none.AlwaysEnabled, none.Schedules.Count));

            // Mondays and Fridays, 18:00 to 23:00.
            var night = new ScheduleModel { Days = new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Friday }, StartTime = TimeSpan.FromHours(18), EndTime = TimeSpan.FromHours(23), IsEnabled = true };
            await service.CreateUpdateNotificationScheduleAsync(camera, NotificationSourceEventType.MotionOn,
                new NotificationScheduleModel { EntityId = camera, Schedules = new List<ScheduleModel> { night } });
            var saved = (await service.LoadNotificationScheduleAsync(camera, NotificationSourceEventType.MotionOn, CancellationToken.None)).Schedules.Single();
            Assert.Equal((night.StartTime, night.EndTime, true), (saved.StartTime, saved.EndTime, saved.IsEnabled));
            Assert.Equal(night.Days, saved.Days);

            // Friday 20:00 to 22:00 lies inside night's Friday 18:00 to 23:00. Saving both is
            // refused with Conflict, carried on the thrown exception.
            var overlap = new ScheduleModel { Days = new List<DayOfWeek> { DayOfWeek.Friday }, StartTime = TimeSpan.FromHours(20), EndTime = TimeSpan.FromHours(22), IsEnabled = true };
            var conflict = await Assert.ThrowsAsync<NotificationServiceException>(() => service.CreateUpdateNotificationScheduleAsync(camera, NotificationSourceEventType.MotionOn,
                new NotificationScheduleModel { EntityId = camera, Schedules = new List<ScheduleModel> { night, overlap } }));
            Assert.Equal(NotificationServiceErrorStatus.Conflict, conflict.ErrorStatus);
        }

        [Fact]
        public async Task MobileServerLogin_WithATokenAlreadyCancelled_IsAnsweredCancelled()
        {
            var auth = await SollarelSetup.SignedIn(m_cloud, SollarelSetup.Alice, SollarelSetup.AliceKey);

            // new CancellationToken(true) is already cancelled. The cancellation is reported in
            // the result's Error, not thrown.
            var login = await auth.LoginToMobileServerAsync(101, 1, "Head office", new CancellationToken(true));

            Assert.IsType<OperationCanceledException>(login.Error);
        }

        [Fact]
        public async Task ReLogin_WhoseCredentialRequestThrows_IsAnswered_AndTheNextReLoginForTheIdRenews()
        {
            await SollarelSetup.SignedIn(m_cloud, SollarelSetup.Alice, SollarelSetup.AliceKey);
            m_cloud.MobileServer.Xml("POST users", "<rsp status=\"ok\"><sessionId>S-12</sessionId><apiVersion>5.10</apiVersion></rsp>");
            // A separate provider instance signs in to the portal itself, so its connection state
            // is isolated from the one SignedIn returned.
            var auth = new SollarelAuthenticationProvider();
            Assert.True((await auth.LoginToAdminPortalAsync(new SollarelLoginCredentials(SollarelSetup.Alice, SollarelSetup.AliceKey), default)).Succeeded);
            var id = (await auth.LoginToMobileServerAsync(101, 1, "Head office", default)).Result.ConnectionId;
            // Keep the connection info so both re-login attempts below use the same id and info.
            var failedConnection = auth.GetConnectionInfo(id).ConnectionInfo;

            // The locator stops answering, so the credential request throws.
            Get<IPersistentStore>().Save(SollarelSettings.StoreKey, new SollarelSettings { LocatorServiceUri = new Uri($"http://127.0.0.1:{FakeMobileServer.FreePort()}/") });
            // WaitAsync bounds the wait at 20 s, so a hung re-login fails the test with a timeout
            // rather than stalling it.
            var failed = await auth.ReLoginAsync(id, failedConnection, default).WaitAsync(TimeSpan.FromSeconds(20));
            Assert.IsType<SollarelEndPointException>(failed.Error);

            // With the locator restored, a re-login for the same id must succeed, so the thrown
            // attempt must not have left anything blocking it.
            Get<IPersistentStore>().Save(SollarelSettings.StoreKey, new SollarelSettings { LocatorServiceUri = m_cloud.Url });
            var renewed = await auth.ReLoginAsync(id, failedConnection, default).WaitAsync(TimeSpan.FromSeconds(20));
            Assert.True(renewed.Succeeded, renewed.Error?.ToString());
        }

        [Fact]
        public async Task MobileServerLogin_StartedWhileACancelledOneForTheSameAccountEnds_GetsItsOwnResult()
        {
            var auth = await SollarelSetup.SignedIn(m_cloud, SollarelSetup.Alice, SollarelSetup.AliceKey);
            // The 3 s sleep keeps the first login in flight, so the cancellation lands
            // mid-request.
            m_cloud.MobileServer.Routes["POST users"] = (c, r) =>
            {
                Thread.Sleep(3000);
                FakeMobileServer.Reply(c, 200, "application/xml", "<rsp status=\"ok\"><sessionId>S-23</sessionId><apiVersion>5.10</apiVersion></rsp>");
            };
            // Counting logins already seen lets the wait below detect this test's own request.
            var before = m_cloud.MobileServer.Seen("POST", "users").Length;
            var leaving = new CancellationTokenSource();
            var first = auth.LoginToMobileServerAsync(101, 1, "Head office", leaving.Token);
            await ScMobileCore.ScMobileSetup.Until(() => m_cloud.MobileServer.Seen("POST", "users").Length > before);
            leaving.Cancel();
            // The first caller sees its own cancellation.
            Assert.IsType<OperationCanceledException>((await first).Error);

            // The second login for the same account must get its own fresh result, not the first
            // caller's cancelled one. The 20 s bound covers its own 3 s delayed reply.
            var second = await auth.LoginToMobileServerAsync(101, 1, "Head office", CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(20));

            Assert.True(second.Succeeded, second.Error?.ToString());
        }

        [Fact]
        public async Task EntityFetch_WhoseReLoginThrows_LeavesNothingForCancelToWaitOn()
        {
            var auth = await SollarelSetup.SignedIn(m_cloud, SollarelSetup.Alice, SollarelSetup.AliceKey);
            var server = m_cloud.MobileServer;
            var camera = Guid.NewGuid();
            var before = server.Seen("POST", "users").Length;
            // The first new login replies at once. Once more than one new login has been seen,
            // replies are delayed by 2 s, which opens a window during the re-login.
            server.Routes["POST users"] = (c, r) =>
            {
                if (server.Seen("POST", "users").Length > before + 1)
                    Thread.Sleep(2000);
                FakeMobileServer.Reply(c, 200, "application/xml", "<rsp status=\"ok\"><sessionId>S-13</sessionId><apiVersion>5.10</apiVersion></rsp>");
            };
            // The entity request always answers 401, which sends the fetch into a re-login.
            server.Routes[$"GET entity/{camera}"] = (c, r) => FakeMobileServer.Reply(c, 401, "text/plain", "session expired");
            var helper = new SollarelEntityFetchHelper();

            // The session has expired; the user logs out while the fetch re-logs in.
            var fetch = helper.GetSollarelEntityAsync(camera, 1);
            // Waiting for a second new login means the fetch is inside its delayed re-login when
            // the logout happens.
            await ScMobileCore.ScMobileSetup.Until(() => server.Seen("POST", "users").Length > before + 1);
            auth.ForceLogout(false);
            // ThrowsAnyAsync also accepts subclasses of OperationCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => fetch);

            // CancelAsync must finish within 10 s, so the failed re-login must leave no pending
            // work for it to wait on.
            await helper.CancelAsync().WaitAsync(TimeSpan.FromSeconds(10));
        }
    }
}
