using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// Model representing a saved tile layout
    /// </summary>
    [DataContract]
    public class SavedTileLayout
    {
        #region Properties

        /// <summary>
        /// Returns the number of active tiles
        /// </summary>
        public int ActiveTileCount
        {
            get
            {
                // Read once so that the null check and the count see the same array.
                var tileStates = TileStates;

                if (tileStates == null)
                    return 0;

                // Example: states [null, Content "", Content "x"] give 1.
                return tileStates.Count(state => state != null && !string.IsNullOrEmpty(state.Content));
            }
        }

        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        /// <value>The unique identifier.</value>
        [DataMember]
        public Guid LayoutId { get; set; }

        /// <summary>
        /// Gets or sets the tiles order states.
        /// </summary>
        /// <value>The tiles order states.</value>
        [DataMember]
        public TileState[] TileStates { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        [DataMember]
        public string Title { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public SavedTileLayout Clone()
        {
            // Null entries are dropped, so the clone can be shorter: three states with one null
            // clone to two. Each tile is cloned, so the two layouts share no TileState.
            return new SavedTileLayout { LayoutId = LayoutId, TileStates = TileStates != null ? TileStates.Where(tileState => tileState != null).Select(tileState => tileState.Clone()).ToArray() : null, Title = Title };
        }

        #endregion
    }
}
