/*
 * Tests the entity list view model against a FakeMobileServer. Each test builds a fresh container,
 * logs in, and installs route handlers that answer paged entity documents. It then drives
 * LoadPageAsync and checks both the listed entities and the requests the server recorded. Page
 * slices the given XML fragments by the request's start and count and reports the full array
 * length as the total, so paging can be checked against known counts. Two tests turn on the entity
 * cache and check that later loads are answered without new root requests reaching the server.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.ViewModels;
using Xunit;

namespace Lantedor.Tests.ScMobileCore
{
    [Collection("ScMobileCore")]
    public class EntityListTests
    {
        /// <summary>
        /// Three root entities in a fixed order (area, camera, locked door). With a page size of 2,
        /// the page at 0 holds the area and the camera, and the page at 2 holds only the door.
        /// </summary>
        private static readonly string[] RootEntities =
        {
            ScMobileSetup.AreaXml(ScMobileSetup.AreaGuid, "Lobby area"), ScMobileSetup.CameraXml(ScMobileSetup.CameraGuid, "Lobby camera"), ScMobileSetup.DoorXml(ScMobileSetup.DoorGuid, true)
        };

        /// <summary>Answers a page (start, count) of the given entities as the server's entities document.</summary>
        private static void Page(HttpListenerContext c, SeenRequest r, string[] entities)
        {
            // start and count are read from the client's query. A missing or non-numeric value
            // makes int.Parse throw, and Handle then aborts the response. Example: start=2 and
            // count=2 over three entities yields only the third.
            var page = entities.Skip(int.Parse(r.Query["start"])).Take(int.Parse(r.Query["count"]));
            // total is the full array length, not the page length; TotalEntities is checked
            // against it.
            FakeMobileServer.Reply(c, 200, "application/xml", $"<rsp status=\"ok\"><entities total=\"{entities.Length}\">{string.Concat(page)}</entities></rsp>");
        }

        [Fact]
        public async Task RootPagesAreaAndSearch_AreListedFromTheServer()
        {
            ScMobileSetup.Setup();
            using (var server = await ScMobileSetup.LoggedInServer())
            {
                // Without a name query the whole root list is paged. With any name the server
                // answers only the camera, so the search assertions can tell a sent name from an
                // ignored one.
                server.Routes["GET Root/Entities"] = (c, r) => Page(c, r, r.Query["name"] == null ? RootEntities : new[] { RootEntities[1] });
                server.Routes[$"GET Areas/{ScMobileSetup.AreaGuid}/Entities"] = (c, r) => Page(c, r, new[] { ScMobileSetup.CameraXml(Guid.NewGuid(), "Area camera") });
                // A page size of 2 splits the three root entities into a full page at 0 and a
                // one-entity page at 2.
                var vm = new EntityListViewModel(pageSize: 2);

                Assert.True((await vm.LoadPageAsync(0)).Succeeded);
                Assert.Equal(3, vm.TotalEntities);
                Assert.Equal(new[] { EntityType.Area, EntityType.Camera }, vm.Entities.Select(e => e.EntityType));
                // The test expects this load to replace Entities with the last page rather than
                // append to it, so Single finds the door.
                await vm.LoadPageAsync(2);
                var door = Assert.IsType<Door>(vm.Entities.Single());
                Assert.True(door.IsLocked);

                await vm.LoadPageAsync(0, "Lobby"); // no type filter: the name is still sent
                Assert.Equal("Lobby camera", vm.Entities.Single().Name);

                vm.EntityFilter.Add(EntityType.Camera);
                await vm.LoadPageAsync(0, "Lobby");
                // Seen returns requests in the order Handle queued them, so Last is the search
                // just made.
                var search = server.Seen("GET", "Root/Entities").Last();
                // The filter value expected for the single camera type, trailing comma included.
                Assert.Equal("types:camera,", search.Query["filter"]);
                Assert.Equal("Lobby", search.Query["name"]);
                Assert.Equal("Lobby camera", vm.Entities.Single().Name);
                // The session from LoggedInServer is still sent on every request after login.
                Assert.Equal("SessionId S-42", search.Headers["Authorization"]);

                // Setting Root to the area moves the request to that area's Entities path, which
                // answers the one area camera.
                vm.Root = ScMobileSetup.AreaGuid;
                await vm.LoadPageAsync(0);
                Assert.Equal("Area camera", vm.Entities.Single().Name);
            }
        }

        [Fact]
        public async Task ExpiredSession_LogsInAgainAndRetriesWithTheNewSession()
        {
            ScMobileSetup.Setup();
            using (var server = await ScMobileSetup.LoggedInServer())
            {
                server.Routes["GET Root/Entities"] = (c, r) =>
                {
                    // Only the first session is rejected, so the first root request gets a 401 and
                    // any request carrying another session gets the page.
                    if (r.Headers["Authorization"] == "SessionId S-42")
                        FakeMobileServer.Reply(c, 401, "text/html", "expired");
                    else
                        Page(c, r, RootEntities);
                };
                // Replaces the login answer from LoggedInServer so that a second login yields
                // S-43, which the retried request can be told apart by.
                server.Xml("POST users", "<rsp status=\"ok\"><sessionId>S-43</sessionId><apiVersion>5.10</apiVersion></rsp>");

                var vm = new EntityListViewModel(pageSize: 3);
                Assert.True((await vm.LoadPageAsync(0)).Succeeded);

                Assert.Equal(3, vm.Entities.Count);
                // Exactly two root requests: the first with the rejected session, then the retry
                // with the new one.
                Assert.Equal(new[] { "SessionId S-42", "SessionId S-43" }, server.Seen("GET", "Root/Entities").Select(r => r.Headers["Authorization"]));
                Assert.Equal("S-43", ScMobileSetup.Auth.ConnectionInfo.MobileSession.Id);
            }
        }

        [Fact]
        public async Task Cache_SecondLoadAndANewSessionAreServedWithoutTheServer()
        {
            // withEntityCache registers the cache repository and manager, which Setup leaves out
            // otherwise.
            ScMobileSetup.Setup(withEntityCache: true);
            using (var server = await ScMobileSetup.LoggedInServer())
            {
                server.Routes["GET Root/Entities"] = (c, r) => Page(c, r, RootEntities);

                await new EntityListViewModel(pageSize: 3).LoadPageAsync(0);
                var again = new EntityListViewModel(pageSize: 3);
                await again.LoadPageAsync(0);
                // Still one root request, so the second view model got its page without asking the
                // server.
                Assert.Single(server.Seen("GET", "Root/Entities"));
                Assert.Equal(3, again.Entities.Count);

                // A new cache manager (app restart) reads the list the first one saved to file storage.
                DependencyResolver.Container.RegisterInstance<IEntityListCacheManager>(new EntityListCacheManager());
                var restarted = new EntityListViewModel(pageSize: 3);
                await restarted.LoadPageAsync(0);
                Assert.Single(server.Seen("GET", "Root/Entities"));
                // Names and order come back through file storage unchanged; the door's name is the
                // fixed one DoorXml writes.
                Assert.Equal(new[] { "Lobby area", "Lobby camera", "Front door" }, restarted.Entities.Select(e => e.Name));
            }
        }

        [Fact]
        public async Task Cache_PageBeyondTheCachedItems_IsLoadedInTheBackground()
        {
            ScMobileSetup.Setup(withEntityCache: true);
            using (var server = await ScMobileSetup.LoggedInServer())
            {
                // Nine cameras make three pages of three.
                var cameras = Enumerable.Range(1, 9).Select(i => ScMobileSetup.CameraXml(Guid.NewGuid(), "Camera " + i)).ToArray();
                server.Routes["GET Root/Entities"] = (c, r) => Page(c, r, cameras);
                var vm = new EntityListViewModel(pageSize: 3);
                // Completed by the cache update handler, so the test can wait for the background
                // load instead of sleeping.
                var updated = new TaskCompletionSource<bool>();
                vm.EntityCacheUpdatedHandler = (s, e) => updated.TrySetResult(true);
                Assert.True((await vm.LoadPageAsync(0)).Succeeded);

                // The user scrolls on to the third page while only the first one is cached.
                Assert.True((await vm.LoadPageAsync(6)).Succeeded);
                // The total is known even though the page asked for was not in the cache.
                Assert.Equal(9, vm.TotalEntities);
                // WaitAsync throws a TimeoutException if no cache update arrives within ten
                // seconds.
                await updated.Task.WaitAsync(TimeSpan.FromSeconds(10));
                // After the update, the same page is expected to list cameras 7 to 9.
                await vm.LoadPageAsync(6);
                Assert.Equal(new[] { "Camera 7", "Camera 8", "Camera 9" }, vm.Entities.Select(e => e.Name));
            }
        }
    }
}
