using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// Camera entity set for saved layout
    /// </summary>
    [DataContract(Name = "SavedCameraSelectionProperties")]
    public class SavedCameraSelectionProperties : ISavedEntitySelectionProperties
    {
        /// <summary>
        /// The entity stored
        /// </summary>
        [IgnoreDataMember, XmlIgnore]
        public IEntity Entity { get; set; }

        /// <summary>
        /// Get/Set the camera used to open in saved tile
        /// </summary>
        [DataMember(Name = "EntityXml")]
        public string EntityXml
        {
            // Entity is carried as an XML string, serialized again on every get and rebuilt when
            // the serializer sets this member.
            get { return EntityModelSerializationHelper.XmlSerialize(Entity); }
            set { Entity = EntityModelSerializationHelper.XmlDeserialize(value); }
        }

        /// <summary>
        /// Where to open in preview or in live
        /// </summary>
        [DataMember(Name = "IsLive")]
        public bool IsLive { get; set; }

        /// <summary>
        /// Get/Set the overview state
        /// </summary>
        [DataMember(Name = "IsOverview")]
        public bool IsOverview { get; set; }

        /// <summary>
        /// Get/Set the last time information of the camera
        /// </summary>
        [DataMember(Name = "LastTimeInformation")]
        public SavedDateTimeInformation LastTimeInformation { get; set; }

        /// <summary>
        /// Deserialize an object from a string
        /// </summary>
        /// <param name="from">The serialized string</param>
        /// <returns>A deserialized SavedCameraSelectionProperties</returns>
        public static SavedCameraSelectionProperties Deserialize(string from)
        {
            // Expects a root element named after the DataContract Name, the same name
            // SavedEntitySelectionProperties.Deserialize matches on.
            return SerializationHelper.ParseXml<SavedCameraSelectionProperties>(from, SerializerType.DataContractSerializer);
        }

        /// <summary>
        /// Create a SavedCameraSelectionProperties from a CameraSelectionProperties
        /// </summary>
        /// <param name="properties">The entity selection properties to save</param>
        /// <returns>A newly created SavedCameraSelectionProperties containing the properties of the given CameraSelectionProperties</returns>
        public static SavedCameraSelectionProperties From(CameraSelectionProperties properties)
        {
            if (properties == null)
                return null;

            // A null LastTimeInformation in the source stays null, since
            // SavedDateTimeInformation.From returns null for null. Entity is shared with the
            // source, not copied.
            return new SavedCameraSelectionProperties
            {
                Entity = properties.Entity,
                LastTimeInformation = SavedDateTimeInformation.From(properties.LastTimeInformation),
                IsLive = properties.IsLive,
                IsOverview = properties.IsOverview
            };
        }

        /// <summary>
        /// Serialize this object to string
        /// </summary>
        /// <returns>The serialized string</returns>
        public string Serialize()
        {
            return SerializationHelper.ToXml(this, SerializerType.DataContractSerializer).ToString();
        }

        /// <summary>
        /// Convert this saved entity selection properties into a specific IEntitySelectionProperties
        /// </summary>
        /// <returns>The entity selection properties corresponding to this saved entity selection properties.</returns>
        public IEntitySelectionProperties ToEntitySelectionProperties()
        {
            // The null-conditional passes null time information through when none was saved.
            return new CameraSelectionProperties(Entity, IsLive, LastTimeInformation?.ToDateTimeInformation(), IsOverview);
        }
    }
}
