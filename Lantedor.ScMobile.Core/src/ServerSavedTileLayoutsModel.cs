using System;
using System.Collections.Generic;
using System.Linq;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Model containing the last layout used on every server, for each user.
    /// </summary>
    public class ServerSavedTileLayoutsModel
    {
        /// <summary>
        /// Maps a username to the saved tile layouts for a server.
        /// </summary>
        public IDictionary<string, ICollection<SavedTileLayoutModel>> SavedTileLayouts { get; set; }

        /// <summary>
        /// The id of the server these layouts belong to.
        /// </summary>
        public Guid ServerId { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ServerSavedTileLayoutsModel()
        {
            SavedTileLayouts = new Dictionary<string, ICollection<SavedTileLayoutModel>>();
        }

        /// <summary>
        /// Adds a layout, or replaces the one with the same LayoutId, in the user's list. The
        /// username must not be null or empty and the layout id must not be Guid.Empty.
        /// </summary>
        public void AddUpdateTileLayout(string username, SavedTileLayoutModel savedTileLayout)
        {
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentNullException("username");
            }
            if (savedTileLayout == null)
            {
                throw new ArgumentNullException("savedTileLayout");
            }
            if (savedTileLayout.LayoutId == Guid.Empty)
            {
                throw new ArgumentException("Tile layout's guid cannot be empty", "savedTileLayout");
            }

            // Removing first means a layout id appears at most once per user, and the replaced
            // layout moves to the end of the list.
            RemoveSavedTileLayout(username, savedTileLayout.LayoutId); //Make sure no duplicate

            ICollection<SavedTileLayoutModel> savedLayouts;
            // The first layout saved for a user creates that user's list.
            if (!SavedTileLayouts.TryGetValue(username, out savedLayouts))
            {
                savedLayouts = new List<SavedTileLayoutModel>();
                SavedTileLayouts.Add(username, savedLayouts);
            }
            savedLayouts.Add(savedTileLayout);
        }

        /// <summary>
        /// Removes a saved tile layout for the specified username and layout id.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="layoutId">The layout id to remove.</param>
        public void RemoveSavedTileLayout(string username, Guid layoutId)
        {
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentNullException("username");
            }
            if (layoutId == Guid.Empty) 
            {
                throw new ArgumentException("Tile layout's id cannot be empty", "layoutId");
            }

            ICollection<SavedTileLayoutModel> savedTileLayouts;
            // Does nothing when the user has no list or the id is not in it. An empty list is left
            // in the dictionary.
            if (SavedTileLayouts.TryGetValue(username, out savedTileLayouts))
            {
                var layoutToRemove = savedTileLayouts.FirstOrDefault(x => x.LayoutId == layoutId);
                if (layoutToRemove != null)
                {
                    savedTileLayouts.Remove(layoutToRemove);
                }
            }
        }
    }
}
