/*
 * Keeps saved tile layouts grouped first by server id and then, inside each
 * ServerSavedTileLayoutsModel, by username. Adding validates its inputs, creates the server entry
 * on first use and hands the layout to that entry. Lookups and removals walk the same two levels
 * and treat a missing level as empty or as nothing removed.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Lantedor.ScMobile.Core {
    public class SavedTileLayoutsModel {

        /// <summary>
        /// Keyed by server id; each value holds that server's layouts per user.
        /// </summary>
        public IDictionary<Guid, ServerSavedTileLayoutsModel> SavedTileLayoutsCollections { get; set; }

        public SavedTileLayoutsModel() {

            SavedTileLayoutsCollections = new Dictionary<Guid, ServerSavedTileLayoutsModel>();
        }

        /// <summary>
        /// Rejects an empty server or layout id, an empty username and a null layout before
        /// anything is stored, so a call that throws leaves the dictionary unchanged.
        /// </summary>
        public void AddUpdateTileLayout(Guid serverId, string username, SavedTileLayoutModel tileLayout) {
            if(serverId == Guid.Empty) {
                throw new ArgumentException("Guid of server cannot be empty", nameof(serverId));
            }
            if(string.IsNullOrEmpty(username)) {
                throw new ArgumentNullException(nameof(username));
            }
            if( tileLayout == null) {
                throw new ArgumentNullException(nameof(tileLayout));
            }
            if( tileLayout.LayoutId == Guid.Empty) {
                throw new ArgumentException("Guid of saved layout cannot be empty", nameof(tileLayout));
            }

            ServerSavedTileLayoutsModel serverSavedTileLayouts;
            // The first layout saved for a server creates its entry, so the entry exists before
            // the per-user update.
            if(!SavedTileLayoutsCollections.TryGetValue(serverId, out serverSavedTileLayouts)) {
                serverSavedTileLayouts = new ServerSavedTileLayoutsModel {
                    ServerId = serverId
                };

                SavedTileLayoutsCollections.Add(serverId, serverSavedTileLayouts);
            }

            serverSavedTileLayouts.AddUpdateTileLayout(username, tileLayout);
        }

        /// <summary>
        /// Returns the stored collection itself, so changes to it change the saved layouts. When
        /// the server or user is unknown, a new empty list is returned instead, with no link to
        /// storage. An empty serverId is not rejected here; it is looked up like any other key.
        /// </summary>
        public ICollection<SavedTileLayoutModel> GetSavedTileLayouts(Guid serverId, string username) {
            if (string.IsNullOrEmpty(username)) {
                throw new ArgumentNullException(nameof(username));
            }

            ServerSavedTileLayoutsModel serverSavedTileLayouts;
            if (!SavedTileLayoutsCollections.TryGetValue(serverId, out serverSavedTileLayouts)) {
                return new List<SavedTileLayoutModel>();
            }

            ICollection<SavedTileLayoutModel> userSavedLayouts;
            if (!serverSavedTileLayouts.SavedTileLayouts.TryGetValue(username, out userSavedLayouts)) {
                return new List<SavedTileLayoutModel>();
            }

            return userSavedLayouts;
        }

        /// <summary>
        /// Removing an unknown server does nothing.
        /// </summary>
        public void RemoveServerLayouts(Guid serverId) {

            if(serverId == Guid.Empty) {
                throw new ArgumentException("serverId cannot be empty", nameof(serverId));
            }

            SavedTileLayoutsCollections.Remove(serverId);
        }

        /// <summary>
        /// Returns true only when the server, the user and a layout with layoutId all exist and the
        /// removal succeeds; if several layouts share that id, only the first is removed.
        /// </summary>
        public bool RemoveTileLayout(Guid serverId, string username, Guid layoutId) {

            if(serverId == Guid.Empty ) {
                throw new ArgumentException("serverId cannot be empty", nameof(serverId));
            }
            if(string.IsNullOrEmpty(username)) {
                throw new ArgumentNullException(nameof(username));
            }
            if( layoutId == Guid.Empty) {
                throw new ArgumentException("layoutId cannot be empty", nameof(layoutId));
            }

            ServerSavedTileLayoutsModel serverSavedTileLayouts;
            if(!SavedTileLayoutsCollections.TryGetValue(serverId, out serverSavedTileLayouts)) {
                return false;
            }

            ICollection<SavedTileLayoutModel> userSavedTileLayouts;
            if ( !serverSavedTileLayouts.SavedTileLayouts.TryGetValue(username, out userSavedTileLayouts) ) {
                return false;
            }

            var tileLayoutToRemove = userSavedTileLayouts.FirstOrDefault(layout => layout.LayoutId == layoutId);
            return ( tileLayoutToRemove != null ) && userSavedTileLayouts.Remove(tileLayoutToRemove);
        }

    }
}
