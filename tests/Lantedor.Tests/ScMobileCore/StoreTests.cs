using System;
using System.Collections.Generic;
using System.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.ViewModels;
using Xunit;

namespace Lantedor.Tests.ScMobileCore
{
    /// <summary>
    /// Setup replaces DependencyResolver.Container, so these tests must not run alongside others.
    /// </summary>
    [Collection("ScMobileCore")]
    public class StoreTests
    {
        [Fact]
        public void SavedTileLayouts_SurviveARestartOfTheStore()
        {
            ScMobileSetup.Setup();
            var serverId = Guid.NewGuid();
            var camera = new Camera(ScMobileSetup.CameraGuid, "Lobby camera", "online", "mjpeg", false, false, false, true, false, true);
            var door = (Door)EntityModelSerializationHelper.XmlDeserialize(ScMobileSetup.DoorXml(ScMobileSetup.DoorGuid, true));
            var layout = new SavedTileLayoutModel
            {
                LayoutId = Guid.NewGuid(), Title = "Entrance",
                TileStates = new[]
                {
                    new TileStateModel { TileId = 0, EntitySelectionProperties = new CameraSelectionProperties(camera, true, null) },
                    new TileStateModel { TileId = 1, EntitySelectionProperties = new DoorSelectionProperties(door, true) },
                    new TileStateModel { TileId = 2 }
                }
            };
            var changes = new List<SavedTileLayoutChangedMessage>();
            var handler = new MessageBusHandler<SavedTileLayoutChangedMessage>(changes.Add);
            DependencyResolver.Container.Resolve<IMessageBus>().Subscribe(handler);

            // Saved as "Admin", read as "admin" and removed as "ADMIN": the user name must match
            // regardless of case.
            new DefaultSavedTileLayoutsProvider().AddUpdateTileLayout(serverId, "Admin", layout);

            // The app restarts: new store and provider over the same phone storage.
            DependencyResolver.Container.RegisterInstance<ISecurityCenterPersistentStore>(new SecurityCenterPersistentStore());
            var provider = new DefaultSavedTileLayoutsProvider();
            var saved = provider.GetSavedTileLayouts(serverId, "admin").Single();
            Assert.Equal("Entrance", saved.Title);
            // There are three tiles, but tile 2 has no entity, so two are active.
            Assert.Equal(2, saved.ActiveTileCount);
            var tiles = saved.TileStates.OrderBy(t => t.TileId).ToArray();
            Assert.Equal("Lobby camera", tiles[0].EntitySelectionProperties.Entity.Name);
            Assert.True(((Camera)tiles[0].EntitySelectionProperties.Entity).IsPtz);
            Assert.True(((Door)tiles[1].EntitySelectionProperties.Entity).IsLocked);
            // The subscription is made before the save, so exactly one message with one added
            // layout is expected.
            Assert.Single(changes.Single().AddedSavedLayouts);

            Assert.True(provider.RemoveTileLayout(serverId, "ADMIN", layout.LayoutId));
            Assert.Empty(provider.GetSavedTileLayouts(serverId, "admin"));
        }

        [Fact]
        public void Settings_AreStoredUnderTheirKeysAndPublished()
        {
            ScMobileSetup.Setup();
            var store = DependencyResolver.Container.Resolve<ISecurityCenterPersistentStore>();
            var published = new List<DebugSettingNotification>();
            var handler = new MessageBusHandler<DebugSettingNotification>(published.Add);
            store.MessageBus.Subscribe(handler);

            store.DebugModeSettings = new DebugSettingsModel { ShowResolutionOnTiles = true };
            store.TrackingSetting = new TrackingSettingModel { IsTrackingEnabled = false };
            store.DefaultLiveTileOverview = new DefaultLiveTileOverviewSettingModel { IsDefaultOverviewEnabled = true };
            store.SslSetting = new SslSettingModel { IsSslEnabled = false }; // no Android key: dropped

            // A second store over the same MemoryPersistentStore, so each value must have been
            // written there.
            var reopened = new SecurityCenterPersistentStore();
            Assert.True(reopened.DebugModeSettings.ShowResolutionOnTiles);
            Assert.False(reopened.TrackingSetting.IsTrackingEnabled);
            Assert.True(reopened.DefaultLiveTileOverview.IsDefaultOverviewEnabled);
            Assert.True(reopened.SslSetting.IsSslEnabled); // still the default
            var keys = ((MemoryPersistentStore)DependencyResolver.Container.Resolve<IPersistentStore>()).Values.Keys;
            // Superset: the stored keys must include both names, and other keys may be present.
            Assert.Superset(new HashSet<string> { "TrackingSetting", "DefaultOverviewSetting" }, new HashSet<string>(keys));
            // Only the debug settings assignment publishes a DebugSettingNotification.
            Assert.True(published.Single().New.ShowResolutionOnTiles);
        }

        [Fact]
        public void About_DebugModePasswordUnlocksDebugMode()
        {
            ScMobileSetup.Setup();
            var about = new AboutViewModel();
            var login = new LoginViewModel();
            // Stays null if DevModeChanged never fires, which fails the last assert.
            bool? devMode = null;
            login.DevModeChanged += (s, e) => devMode = e.NewDevMode;

            Assert.False(about.ValidateDebugModePassword("guess"));
            Assert.False(about.ValidateDebugModePassword(null));
            Assert.True(about.ValidateDebugModePassword(AboutViewModel.DebugModePassword));
            // The debug mode password must not also pass as the send-logs password.
            Assert.False(about.ValidateSendLogsPassword(AboutViewModel.DebugModePassword));
            about.DebugModeEnabled = true;

            Assert.True(login.IsDevMode);
            Assert.True(devMode);
        }
    }
}
