using Lantedor.ScMobile.Core.Entities;
using System;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Represents the state of a tile (its id and the content of the tile).
    /// </summary>
    [DataContract]
    public class TileStateModel
    {
        /// <summary>
        /// Backing field shared by the serialized string and the typed property, so both views
        /// always show the same selection.
        /// </summary>
        IEntitySelectionProperties m_selectionProperties;

        #region Public Properties

        /// <summary>
        /// The encoded selection properties for serialization
        /// </summary>
        [DataMember(Name = "Content")]
        public string ContentForSerialization
        {
            // Only this string form is written by the data contract serializer; the typed property
            // is ignored.
            get
            {
                if ( m_selectionProperties != null )
                {
                    return EntitySelectionPropertiesHelper.XmlSerialize ( m_selectionProperties );
                }

                // A null selection is written as an empty string, not omitted.
                return string.Empty;
            }
            set
            {
                // An empty or null string reads back as a null selection, so an empty value
                // survives a round trip.
                if ( !string.IsNullOrEmpty ( value ) )
                {
                    m_selectionProperties = EntitySelectionPropertiesHelper.XmlDeserialize ( value );
                }
                else
                {
                    m_selectionProperties = null;
                }
            }
        }

        /// <summary>
        /// Holds the properties that can be used to convert the selection back into a SelectionResult, bypassing all the
        /// selectors and still bringing the dialog to the state that it was when the selection happened
        /// </summary>
        [IgnoreDataMember]
        public IEntitySelectionProperties EntitySelectionProperties
        {
            get
            {
                return m_selectionProperties;
            }
            set
            {
                m_selectionProperties = value;
            }
        }

        /// <summary>
        /// Tile id.
        /// </summary>
        [DataMember(Name = "id")]
        public int TileId
        {
            get;
            set;
        }

        /// <summary>
        /// Timestamp.
        /// </summary>
        [DataMember(Name = "timestamp")]
        public DateTime Timestamp
        {
            get;
            set;
        }

        #endregion
    }
}
