using System;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.Entities
{
    /// <summary>
    /// The base class for all entity xml interchange pbjects.
    /// 
    /// EntityXmlObject can be used to store configuration cameras, areas or could also be used for any other enumeration of items that requires a tree structure.
    /// The intent is that these EntityXmlObject can be synchronized between the client and the resource server.
    /// </summary>
    public abstract class EntityXml
    {
        /// <summary>
        /// This element does not map to anything in the server's Xml Format.
        /// It is used in scenarios where the actual type does not share a common interface in code but stills needs to be serialized/deserialized
        /// as a general Entity type.
        /// </summary>
        [XmlIgnore]
        public virtual bool CanHaveChildren { get { return false; } }
        /// <summary>
        /// Returns the entity type.
        /// </summary>
        [XmlIgnore]
        public EntityType EntityType { get; private set; }
        /// <summary>
        /// Returns the entity unique identifier.
        /// </summary>
        [XmlAttribute("guid")]
        public Guid Guid { get; set; }
        /// <summary>
        /// Indicates whether this entity is shared or not.
        /// </summary>
        [XmlIgnore]
        public bool IsShared
        {
            // Only a case-insensitive "true" yields true; null, empty or any other text yields
            // false.
            get
            {
                // bool.ToString() writes "True", which this comparison accepts because case is
                // ignored.
                return !String.IsNullOrEmpty(IsSharedAsString) && IsSharedAsString.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }
        /// <summary>
        /// Indicates whether this entity is shared or not.
        /// </summary>
        [XmlElement("isShared", typeof(string), IsNullable = false)]
        public string IsSharedAsString { get; set; }
        /// <summary>
        /// Used when a shared entity is overridden.
        /// </summary>
        [XmlIgnore]
        public bool IsSharedOverride
        {
            // Same rule as IsShared: only a case-insensitive "true" is true.
            get
            {
                return !String.IsNullOrEmpty(IsSharedOverrideAsString) && IsSharedOverrideAsString.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }
        /// <summary>
        /// Used when a shared entity is overridden.
        /// </summary>
        [XmlElement("isSharedOverride", typeof(string), IsNullable = false)]
        public string IsSharedOverrideAsString { get; set; }
        /// <summary>
        /// Indicates whether this entity is synchronized with server
        /// </summary>
        [XmlIgnore]
        public bool IsSynchronized
        {
            // Same rule as IsShared: only a case-insensitive "true" is true.
            get
            {
                return !String.IsNullOrEmpty(IsSynchronizedAsString) && IsSynchronizedAsString.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }
        /// <summary>
        /// Indicates whether this entity is synchronized with server
        /// </summary>
        [XmlElement("isSynchronized", typeof(string), IsNullable = false)]
        public string IsSynchronizedAsString { get; set; }
        /// <summary>
        /// Returns the name of this entity.
        /// </summary>
        [XmlElement("name", typeof(string), IsNullable=false)]
        public string Name { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        protected EntityXml(EntityType eType)
        {
            // EntityType is ignored by XmlSerializer and has a private setter, so it comes only
            // from the subclass constructor, never from XML.
            EntityType = eType;
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        protected EntityXml(Guid guid, EntityType eType, bool isSynchronized, bool isShared, bool isSharedOverride)
        {
            Guid = guid;
            // Stored as "True" or "False", which the boolean getters read back the same way.
            IsSynchronizedAsString = isSynchronized.ToString();
            IsSharedAsString = isShared.ToString();
            IsSharedOverrideAsString = isSharedOverride.ToString();
            EntityType = eType;
        }
    }
}
