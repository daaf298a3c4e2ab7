/*
 * Stores tile layouts per username for one server, serialized as a data contract.
 * AddUpdateTileLayout first removes any layout with the same LayoutId for that user through
 * RemoveSavedTileLayout and then appends. While only these methods change the lists, each user
 * holds at most one layout per id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// Saved server tile layouts
    /// </summary>
    [DataContract]
    public class ServerSavedTileLayouts
    {
        #region Public

        /// <summary>
        /// Keys are usernames as given, compared by the dictionary's default comparer, which is
        /// ordinal and case-sensitive.
        /// </summary>
        [DataMember(Name = "SavedTileLayouts")]
        public Dictionary<string, List<SavedTileLayout>> SavedTileLayouts
        {
            get;
            set;
        }

        [DataMember(Name = "ServerId")]
        public Guid ServerId
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ServerSavedTileLayouts()
        {
            // ServerId is left as Guid.Empty here; only the dictionary is created.
            this.SavedTileLayouts = new Dictionary<string, List<SavedTileLayout>>();
        }

        /// <summary>
        /// Add or update existing saved tiled layout
        /// </summary>
        /// <param name="username"></param>
        /// <param name="savedTileLayout"></param>
        public void AddUpdateTileLayout(string username, SavedTileLayout savedTileLayout)
        {
            // An empty username is rejected as well as null, and both cases throw
            // ArgumentNullException.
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

            // Removing before adding turns an existing layout with this id into a replacement,
            // which moves it to the end of the user's list.
            this.RemoveSavedTileLayout(username, savedTileLayout.LayoutId);

            List<SavedTileLayout> tileLayouts;
            // A user's list is created on first use. A list that becomes empty stays in the
            // dictionary.
            if (!this.SavedTileLayouts.TryGetValue(username, out tileLayouts))
            {
                tileLayouts = new List<SavedTileLayout>();
                this.SavedTileLayouts.Add(username, tileLayouts);
            }

            tileLayouts.Add(savedTileLayout);
        }

        /// <summary>
        /// Remove saved tile layout for the specific user
        /// </summary>
        /// <param name="username"></param>
        /// <param name="layoutId"></param>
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

            List<SavedTileLayout> tileLayouts;
            if (this.SavedTileLayouts.TryGetValue(username, out tileLayouts))
            {
                // Only the first match is removed, which is enough while additions go through
                // AddUpdateTileLayout. An unknown user or id changes nothing.
                SavedTileLayout savedTileLayoutToRemove = tileLayouts.FirstOrDefault(x => x.LayoutId == layoutId);
                if (savedTileLayoutToRemove != null)
                {
                    tileLayouts.Remove(savedTileLayoutToRemove);
                }
            }
        }

        #endregion
    }
}
