/*
 * Holds a selected entity together with live and overview flags, a timestamp and a connection id,
 * in a form that XmlSerializer can round-trip. The serializer skips Entity itself. Instead,
 * EntityXml turns it into a string and back through EntityModelSerializationHelper on every get
 * and set, so deserializing rebuilds Entity from the stored XML. The parameterless constructor is
 * there so XmlSerializer can create instances.
 */
namespace Lantedor.Sollarel.Android.Core
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;
    using ScMobile.Core.Entities;
    
    [XmlRoot("CameraSelectionProperties", IsNullable = false)]
    public class CameraSelectionProperties : IEntitySelectionProperties
    {
        [XmlIgnore]
        public IEntity Entity { get; private set; }

        [XmlElement("EntityXml", IsNullable = false)]
        public string EntityXml
        {
            get
            {
                return EntityModelSerializationHelper.XmlSerialize(Entity);
            }
            set
            {
                // Each assignment replaces Entity with a newly deserialized object rather than
                // updating the existing one.
                Entity = EntityModelSerializationHelper.XmlDeserialize(value);
            }
        }

        [XmlElement("IsLive", IsNullable = false)]
        public bool IsLive { get; set; }
        
        [XmlElement("IsOverview", IsNullable = false)]
        public bool IsOverview { get; set; }

        [XmlElement("LastTimestamp", IsNullable = false)]
        public DateTime LastTimestamp { get; set; }

        [XmlElement("ConnectionId", IsNullable = false)]
        public Guid ConnectionId { get; set; }
        
        [XmlElement("HasOverview", IsNullable = false)]
        public bool HasOverview { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CameraSelectionProperties(IEntity camera, bool isLive, DateTime timestamp, Guid connectionId, bool isOverview = false, bool hasOverview = false)
        {
            // Both overview flags default to false, so callers that omit them get a selection that
            // is neither an overview nor marked as having one.
            Entity = camera;
            IsLive = isLive;
            LastTimestamp = timestamp;
            ConnectionId = connectionId;
            IsOverview = isOverview;
            HasOverview = hasOverview;
        }

        public CameraSelectionProperties()
        {
            //required for XML Serialization
        }
    }
}
