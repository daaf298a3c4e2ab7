/*
 * Migrates stored favorites into saved tile layouts as one upgrade step. Execute loads the
 * "Favorites" record and walks it by server and then by per-user list. Each favorite becomes a
 * one-tile layout named after it, saved under that server and user. Favorites are removed per
 * server only after every layout has been written. Any exception is logged and ends the step, so a
 * failure while saving skips the removal: the favorites stay in place and the layouts saved before
 * the failure remain.
 */
using System;
using System.Collections.Generic;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Common;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Android.Core.Upgrade
{
    internal class UpgradeFromFavoritesToSavedLayouts : IUpgradeStep
    {
        /// <summary>
        /// IUpgradeStep
        /// </summary>
        public int FromVersion { get; set; }

        [Dependency]
        public ILogger Logger { get; set; }

        [Dependency]
        public IPersistentStore PersistentStore { get; set; }

        /// <summary>
        /// IUpgradeStep
        /// </summary>
        public int ToVersion { get; set; }

        [Dependency]
        private IFavoritesProvider FavoritesProvider { get; set; }

        [Dependency]
        private ISavedTileLayoutsProvider SavedTileLayoutsProvider { get; set; }

        public UpgradeFromFavoritesToSavedLayouts()
        {
            // This fills the [Dependency] properties, including the private providers that Execute
            // relies on.
            this.ResolveAllDependencies();
        }

        public void Execute()
        {
            try
            {
                // Load favorites file
                var favorites = PersistentStore.Load<Favorites>("Favorites");

                // Create list of server ids in which we have favorites
                var serverIds = new List<Guid>();

                foreach (var serverFavoritesCollection in favorites.FavoriteCollections)
                {
                    foreach (var serverFavorites in serverFavoritesCollection.Value.Favorites)
                    {
                        // Foreach favorite in server favorites create a layout and save it
                        foreach (var fav in serverFavorites.Value)
                        {
                            var tileState = GetTileStateFromFavorite(fav);
                            // The inner dictionary key is passed as the username and the outer key
                            // as the server id.
                            SaveLiveTileLayoutState(serverFavorites.Key, serverFavoritesCollection.Key, fav.Name, tileState);
                        }

                        serverIds.Add(serverFavoritesCollection.Key);
                    }
                }

                foreach (var serverId in serverIds)
                {
                    // Remove the favorite file
                    FavoritesProvider.RemoveAllFavoritesForServer(serverId);
                }
            }
            catch (Exception exception)
            {
                Logger.TraceError(exception);
            }
        }
        private TileStateModel GetTileStateFromFavorite(Favorite favorite)
        {
            // Each favorite becomes a camera selection that carries its synchronization and
            // sharing flags and is positioned at the favorite's timestamp.
            var selectionProperties = new CameraSelectionProperties(new Camera(favorite.Guid, favorite.IsSynchronized, favorite.IsShared, favorite.IsSharedOverride), true, new DateTimeInformation(favorite.Timestamp, null), false);
            return new TileStateModel { TileId = 1, EntitySelectionProperties = selectionProperties, Timestamp = favorite.Timestamp };
        }
        private void SaveLiveTileLayoutState(string username, Guid serverId, string layoutName, TileStateModel tileState)
        {
            // Every migrated layout gets a fresh LayoutId, so two favorites with the same name
            // become two separate layouts rather than one overwriting the other.
            SavedTileLayoutModel savedLayout = new SavedTileLayoutModel
            {
                LayoutId = Guid.NewGuid(),
                Title = layoutName,
                TileStates = new TileStateModel[1] { tileState }
            };

            SavedTileLayoutsProvider.AddUpdateTileLayout(serverId, username, savedLayout);
        }
    }
}
