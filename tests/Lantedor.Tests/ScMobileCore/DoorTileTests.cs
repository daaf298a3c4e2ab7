using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.ViewModels;
using Lantedor.ScMobile.Core.ViewModels.DoorTile;
using Xunit;

namespace Lantedor.Tests.ScMobileCore
{
    [Collection("ScMobileCore")]
    public class DoorTileTests
    {
        /// <summary>
        /// The local door is locked (true). The server's copy below is unlocked and in maintenance,
        /// so the assertions on GetDoor prove it read the server.
        /// </summary>
        private static Door Door() => (Door)Lantedor.ScMobile.Core.Entities.EntityModelSerializationHelper.XmlDeserialize(ScMobileSetup.DoorXml(ScMobileSetup.DoorGuid, true));

        [Fact]
        public async Task DoorActions_PostTheDoorDocumentsTheServerReads()
        {
            ScMobileSetup.Setup();
            using (var server = await ScMobileSetup.LoggedInServer())
            {
                server.Xml($"POST Doors/{ScMobileSetup.DoorGuid}", "<rsp status=\"ok\"/>");
                server.Xml($"GET Doors/{ScMobileSetup.DoorGuid}", $"<rsp status=\"ok\">{ScMobileSetup.DoorXml(ScMobileSetup.DoorGuid, false, maintenance: true)}</rsp>");
                var vm = new DoorTileViewModel(Door(), Guid.Empty);

                var door = await vm.GetDoor();
                Assert.False(door.Result.IsLocked);
                Assert.True(door.Result.MaintenanceMode);
                Assert.True((await vm.Unlock()).Succeeded);
                Assert.True((await vm.SetMaintenanceMode(true)).Succeeded);
                // 30 with true becomes <duration units="minutes">30</duration> together with
                // locked = true.
                Assert.True((await vm.OverrideUnlockSchedule(30, true)).Succeeded);
                // The time-window overload sends startTime and endTime and no duration.
                Assert.True((await vm.OverrideUnlockSchedule(new DateTime(2026, 12, 1, 8, 0, 0), new DateTime(2026, 12, 1, 18, 0, 0), false)).Succeeded);
                Assert.True((await vm.CancelOverride()).Succeeded);

                // 012 reads the first element of <door> (case ignored) and, for an override, locked + duration[@units]
                // or startTime + endTime.
                var sent = server.Seen("POST", $"Doors/{ScMobileSetup.DoorGuid}").Select(r => XElement.Parse(r.Body)).ToArray();
                Assert.All(sent, d => Assert.Equal("door", d.Name.LocalName));
                Assert.Equal(new[] { "unlock", "maintenancemode", "override", "override", "canceloverrides" },
                    sent.Select(d => d.Elements().First().Name.LocalName.ToLowerInvariant()));
                Assert.Equal("true", sent[1].Elements().First().Value.ToLowerInvariant());
                var duration = sent[2].Descendants("duration").Single();
                Assert.Equal(("30", "minutes", "true"), (duration.Value, (string)duration.Attribute("units"), sent[2].Descendants("locked").Single().Value.ToLowerInvariant()));
                Assert.Empty(sent[3].Descendants("duration"));
                // Parsed with the invariant culture so the result does not depend on the test
                // machine's culture.
                Assert.Equal(new DateTime(2026, 12, 1, 18, 0, 0), DateTime.Parse(sent[3].Descendants("endTime").Single().Value, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        [Fact]
        public async Task DoorEventStream_RaisesTheDoorStateUntilTheServerCloses()
        {
            ScMobileSetup.Setup();
            using (var server = await ScMobileSetup.LoggedInServer())
            {
                var side = Guid.NewGuid();
                // This answers the door-side lookup; vm.DoorSides must end up holding this one
                // side.
                server.Xml($"GET Doors/{ScMobileSetup.DoorGuid}/Entities", "<rsp status=\"ok\"><entities total=\"1\">" +
                    $"<doorside guid=\"{side}\"><status>online</status><name>Side A</name><attachedentities total=\"0\"></attachedentities></doorside></entities></rsp>");
                var events = new PartStream();
                server.Routes[$"GET Doors/{ScMobileSetup.DoorGuid}/Eventstream"] = (c, r) => events.Serve(c, server.Stopping);
                var vm = new DoorTileViewModel(Door(), Guid.Empty);
                var received = new TaskCompletionSource<Door>();
                vm.DoorEventReceivedEvent += (s, e) => received.TrySetResult(e.DoorEvent);

                var streaming = vm.Stream();
                await events.Connected.Task.WaitAsync(TimeSpan.FromSeconds(10));
                // The event carries an unlocked door. Both the raised event and vm.Entity must
                // reflect it.
                events.Door($"<rsp status=\"ok\">{ScMobileSetup.DoorXml(ScMobileSetup.DoorGuid, false)}<doorEvent><timestamp>2026-12-01T10:00:00Z</timestamp>" +
                    $"<timezoneabbr>EST</timezoneabbr><timezoneoffset>-300</timezoneoffset><name>Door unlocked</name><details/><doorSide>{side}</doorSide></doorEvent></rsp>");

                var unlocked = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.False(unlocked.IsLocked);
                Assert.Equal(side, vm.DoorSides.Single().Guid);
                await ScMobileSetup.Until(() => vm.StateType == DoorTileStateType.Streaming);
                Assert.False(((Door)vm.Entity).IsLocked);

                events.Finish();
                // The door stream ends when the server closes the response, so Stream() can be
                // awaited here, unlike the live camera tile.
                await streaming.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Equal(DoorTileStateType.Stopped, vm.StateType);
            }
        }
    }
}
