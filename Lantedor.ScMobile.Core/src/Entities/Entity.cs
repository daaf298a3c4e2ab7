using System;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Entities
{
    /// <summary>
    /// The base class for all entities.
    /// 
    /// Entities can be used to store configuration cameras, areas or could also be used for any other enumeration of items that requires a tree structure.
    /// The intent is that these Entities can be synchronized between the client and the resource server.
    /// </summary>
    [DataContract(Name = "EntityModel", Namespace = "")]
    [KnownType(typeof(Camera))]
    [KnownType(typeof(Area))]
    [KnownType(typeof(Door))]
    public abstract class Entity : IEntity
    {
        /// <summary>
        /// Returns the entity type.
        /// </summary>
        [DataMember(Name = "EntityType")]
        public EntityType EntityType { get; set; }
        /// <summary>
        /// Returns the entity unique identifier.
        /// </summary>
        [DataMember(Name = "Guid")]
        public Guid Guid { get; set; }
        /// <summary>
        /// Indicates whether this entity is shared or not.
        /// </summary>
        [DataMember(Name = "IsShared")]
        public bool IsShared { get; set; }
        /// <summary>
        /// Used when a shared entity is overridden.
        /// </summary>
        [DataMember(Name = "IsSharedOverride")]
        public bool IsSharedOverride { get; set; }
        /// <summary>
        /// Indicates whether this entity is synchronized with server
        /// </summary>
        [DataMember(Name = "IsSynchronized")]
        public bool IsSynchronized { get; set; }
        /// <summary>
        /// Returns the name of this entity.
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }
        /// <summary>
        /// Indicates if an entity instance can have children of any entity type.
        /// </summary>
        [DataMember(Name = "CanHaveChildren")]
        public virtual bool CanHaveChildren
        {
            // The getter ignores any stored value, so a base entity always reports false;
            // subclasses override this to allow children.
            get { return false; }
            // The empty protected setter exists so DataContractSerializer can treat the member as
            // read/write; a deserialized value is discarded.
            protected set { }
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        protected Entity()
        {
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        protected Entity(Guid guid, EntityType eType, bool isSynchronized, bool isShared, bool isSharedOverride)
        {
            // This overload leaves Name null; use the overload below when the name is known at
            // construction.
            Guid = guid;
            IsSynchronized = isSynchronized;
            IsShared = isShared;
            this.IsSharedOverride = isSharedOverride;
            EntityType = eType;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        protected Entity(Guid guid, EntityType eType, string name, bool isSynchronized, bool isShared, bool isSharedOverride)
        {
            // Same assignments as the overload above, plus Name.
            Guid = guid;
            IsSynchronized = isSynchronized;
            IsShared = isShared;
            this.IsSharedOverride = isSharedOverride;
            EntityType = eType;
            Name = name;
        }
    }
}
