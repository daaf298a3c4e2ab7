using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// Door entity set for saved layout
    /// </summary>
    [DataContract(Name = "SavedDoorSelectionProperties")]
    public class SavedDoorSelectionProperties : ISavedEntitySelectionProperties
    {
        /// <summary>
        /// The entity stored
        /// </summary>
        [IgnoreDataMember, XmlIgnore]
        public IEntity Entity { get; set; }

        /// <summary>
        /// Where to open in preview or in live
        /// </summary>
        [DataMember(Name = "IsLive")]
        public bool IsLive { get; set; }

        /// <summary>
        /// Get/Set the door used to open in saved tile
        /// </summary>
        [DataMember(Name = "EntityXml")]
        public string EntityXml
        {
            // Entity is ignored by both serializers and travels as this XML string instead. Each
            // get serializes Entity again, and setting this during deserialization rebuilds
            // Entity.
            get { return EntityModelSerializationHelper.XmlSerialize(Entity); }
            set { Entity = EntityModelSerializationHelper.XmlDeserialize(value); }
        }

        #region ISavedEntitySelectionProperties

        /// <summary>
        /// Convert this saved entity selection properties into a specific IEntitySelectionProperties
        /// </summary>
        /// <returns>The entity selection properties corresponding to this saved entity selection properties.</returns>
        public IEntitySelectionProperties ToEntitySelectionProperties()
        {
            return new DoorSelectionProperties(Entity, IsLive);
        }

        /// <summary>
        /// Serialize this object to string
        /// </summary>
        /// <returns>The serialized string</returns>
        public string Serialize()
        {
            // The root element name comes from the DataContract Name.
            // SavedEntitySelectionProperties.Deserialize dispatches on it, so renaming that
            // contract stops stored door tiles from being recognized.
            return SerializationHelper.ToXml(this, SerializerType.DataContractSerializer).ToString();
        }

        /// <summary>
        /// Deserialize an object from a string
        /// </summary>
        /// <param name="from">The serialized string</param>
        /// <returns>A deserialized SavedDoorSelectionProperties</returns>
        public static SavedDoorSelectionProperties Deserialize(string from)
        {
            return SerializationHelper.ParseXml<SavedDoorSelectionProperties>(from, SerializerType.DataContractSerializer);
        }

        /// <summary>
        /// Create a SavedDoorSelectionProperties from a DoorSelectionProperties
        /// </summary>
        /// <param name="properties">The entity selection properties to save</param>
        /// <returns>A newly created SavedDoorSelectionProperties containing the properties of the given DoorSelectionProperties</returns>
        public static SavedDoorSelectionProperties From(DoorSelectionProperties properties)
        {
            // Null in gives null out.
            if (properties == null)
                return null;

            // The new object shares the same Entity instance as the source properties.
            return new SavedDoorSelectionProperties
            {
                Entity = properties.Entity,
                IsLive = properties.IsLive
            };
        }

        #endregion
    }
}
