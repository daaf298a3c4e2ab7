using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Lantedor.Mobile.Core.Data;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// Saved tile layouts stored locally, grouped by server and user.
    /// </summary>
    [DataContract]
    public class SavedTileLayouts
    {
        /// <summary>
        /// Key to use to store a SavedTileLayouts within the KeyValueStore.
        /// </summary>
        public const string StoreKey = "SavedTileLayouts";

        /// <summary>
        /// Gets or sets the saved tile layouts per server
        /// </summary>
        [DataMember]
        public Dictionary<Guid, ServerSavedTileLayouts> SavedTileLayoutsCollections { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public SavedTileLayouts()
        {
            // DataContractSerializer skips this constructor, so the dictionary is guaranteed here
            // only for instances built in code.
            SavedTileLayoutsCollections = new Dictionary<Guid, ServerSavedTileLayouts>();
        }

        /// <summary>
        /// Add or update a saved layout
        /// </summary>
        /// <param name="serverId">the guid of server</param>
        /// <param name="username">username of user</param>
        /// <param name="tileLayout">the tile layout to add or update</param>
        /// <exception cref="System.ArgumentException">the guid of server cannot be empty;serverId</exception>
        /// <exception cref="System.ArgumentNullException">username</exception>
        /// <exception cref="System.ArgumentNullException">tileLayout</exception>
        /// <exception cref="System.ArgumentException">the guid of saved layout cannot be empty;tileLayout</exception>
        public void AddUpdateTileLayout(Guid serverId, string username, SavedTileLayout tileLayout)
        {
            if (serverId == Guid.Empty)
                throw new ArgumentException("Guid of server cannot be empty", "serverId");

            if (string.IsNullOrEmpty(username))
                throw new ArgumentNullException("username");

            if (tileLayout == null)
                throw new ArgumentNullException("tileLayout");

            // RemoveTileLayout rejects an empty layoutId, so a layout saved with one could never
            // be removed.
            if (tileLayout.LayoutId == Guid.Empty)
                throw new ArgumentException("Guid of saved layout cannot be empty", "tileLayout");

            ServerSavedTileLayouts serverSavedTileLayouts;
            // The server entry is created when the first layout for that server is saved; the
            // per-user handling is left to ServerSavedTileLayouts.
            if (!SavedTileLayoutsCollections.TryGetValue(serverId, out serverSavedTileLayouts))
            {
                serverSavedTileLayouts = new ServerSavedTileLayouts { ServerId = serverId };
                SavedTileLayoutsCollections.Add(serverId, serverSavedTileLayouts);
            }

            serverSavedTileLayouts.AddUpdateTileLayout(username, tileLayout);
        }

        /// <summary>
        /// Return all saved tile layouts for a server and a username
        /// </summary>
        /// <param name="serverId">the guid of the server</param>
        /// <param name="username">username of user</param>
        /// <returns>A list of tile layout</returns>
        /// <exception cref="System.ArgumentNullException">username</exception>
        public List<SavedTileLayout> GetSavedTileLayouts(Guid serverId, string username)
        {
            // An empty serverId is not rejected here; it simply finds nothing.
            if (string.IsNullOrEmpty(username))
                throw new ArgumentNullException("username");

            ServerSavedTileLayouts serverSavedTileLayouts;
            if (!SavedTileLayoutsCollections.TryGetValue(serverId, out serverSavedTileLayouts))
            {
                // Each miss returns a new empty list that is not attached to the store, so adding
                // to it saves nothing.
                return new List<SavedTileLayout>();
            }

            List<SavedTileLayout> savedTileLayouts;
            if (!serverSavedTileLayouts.SavedTileLayouts.TryGetValue(username, out savedTileLayouts))
            {
                return new List<SavedTileLayout>();
            }

            // This is the stored list itself; any change the caller makes to it changes the saved
            // layouts directly.
            return savedTileLayouts;
        }

        /// <summary>
        /// Remove all saved layouts for a given server id
        /// </summary>
        /// <param name="serverId">the guid of the server</param>
        /// <exception cref="System.ArgumentException">serverId cannot be empty;serverId</exception>
        public void RemoveServerLayouts(Guid serverId)
        {
            if (serverId == Guid.Empty)
                throw new ArgumentException("serverId cannot be empty", "serverId");

            // Removing an unknown server does nothing and raises no error.
            SavedTileLayoutsCollections.Remove(serverId);
        }

        /// <summary>
        /// Remove a saved layout
        /// </summary>
        /// <param name="serverId">the guid of server</param>
        /// <param name="username">username of user</param>
        /// <param name="layoutId">the guid of layout</param>
        /// <returns>returns true if the layout was found and removed else false</returns>
        /// <exception cref="System.ArgumentException">serverId cannot be empty;serverId</exception>
        /// <exception cref="System.ArgumentNullException">username</exception>
        /// <exception cref="System.ArgumentException">layoutId cannot be empty;layoutId</exception>
        public bool RemoveTileLayout(Guid serverId, string username, Guid layoutId)
        {
            if (serverId == Guid.Empty)
                throw new ArgumentException("serverId cannot be empty", "serverId");

            if (string.IsNullOrEmpty(username))
                throw new ArgumentNullException("username");

            if (layoutId == Guid.Empty)
                throw new ArgumentException("layoutId cannot be empty", "layoutId");

            ServerSavedTileLayouts serverSavedTileLayouts;
            if (!SavedTileLayoutsCollections.TryGetValue(serverId, out serverSavedTileLayouts))
            {
                return false;
            }

            List<SavedTileLayout> savedTileLayouts;
            if (!serverSavedTileLayouts.SavedTileLayouts.TryGetValue(username, out savedTileLayouts))
            {
                return false;
            }

            // Only the first layout with this id is found and removed.
            var layout = savedTileLayouts.FirstOrDefault(layout1 => layout1.LayoutId == layoutId);

            // Returns false when the server, the user or the layout is missing.
            return layout != null && savedTileLayouts.Remove(layout);
        }
    }
}
