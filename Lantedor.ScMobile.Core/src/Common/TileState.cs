using System;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// Entry of a tile in a saved tile layout
    /// </summary>
    [DataContract]
    public class TileState
    {
        /// <summary>
        /// Get/Set the id of the tile
        /// </summary>
        [DataMember(Name = "id")]
        public int TileId { get; set; }

        /// <summary>
        /// The content of the tile
        /// This is what is put as string
        /// </summary>
        [DataMember(Name = "Content")]
        public string Content { get; set; }

        /// <summary>
        /// Gets/Sets the ISavedEntitySelectionProperties dealt from this TileState's serialized Content
        /// </summary>
        [IgnoreDataMember]
        public ISavedEntitySelectionProperties EntitySelectionProperties
        {
            get
            {
                // Null or empty Content means an empty tile.
                if (string.IsNullOrEmpty(Content))
                {
                    return null;
                }
                // Deserialized again on every get, so changes to the returned object do not reach
                // Content; assign it back through the setter.
                return SavedEntitySelectionProperties.Deserialize(Content);
            }

            set
            {
                // Null clears the tile.
                Content = value != null ? value.Serialize() : null;
            }
        }


        /// <summary>
        /// Get/Set the time the tile was activated
        /// </summary>
        [DataMember(Name = "timestamp")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Clone the state of the tile
        /// </summary>
        /// <returns></returns>
        public TileState Clone()
        {
            // Copies all three data members. The DataMember names "id" and "timestamp" are the
            // stored names, so changing them stops saved tiles from being read.
            return new TileState
            {
                Content = Content,
                TileId = TileId,
                Timestamp = Timestamp
            };
        }
    }
}
