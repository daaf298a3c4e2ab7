using System;
using System.Runtime.Serialization;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// Base class for all entity DAL.
    /// </summary>
    [DataContract(Name = "EntityDal", Namespace = "")]
    [KnownType(typeof(CameraDal))]
    [KnownType(typeof(AreaDal))]
    [KnownType(typeof(DoorDal))]
    public abstract class EntityDal : IEntityDal
    {
        #region public members
        /// <summary>
        /// Gets the can have children state
        /// </summary>
        [DataMember(Name = "CanHaveChildren")]
        public virtual bool CanHaveChildren { get { return false; } protected set { } }

        /// <summary>
        /// Gets/Sets the type of the entity being sent in this DAL.
        /// </summary>
        [DataMember(Name = "EntityType")]
        public EntityTypeDal EntityType { get; set; }


        /// <summary>
        /// Gets/Sets the GUID of the entity.
        /// </summary>
        [DataMember(Name = "Guid")]
        public Guid Guid { get; set; }

        /// <summary>
        /// Gets/Sets the shared state of the item.
        /// </summary>
        [DataMember(Name = "IsShared")]
        public bool IsShared { get; set; }

        /// <summary>
        /// Gets/Sets the shared override state of the item.
        /// </summary>
        [DataMember(Name = "IsSharedOverride")]
        public bool IsSharedOverride { get; set; }

        /// <summary>
        /// Gets/Sets the synchronization state of the item.
        /// </summary>
        [DataMember(Name = "IsSynchronized")]
        public bool IsSynchronized { get; set; }

        /// <summary>
        /// Gets/Sets the name of the item.
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        protected EntityDal()
        {
            
        }

        /// <summary>
        /// Initializes an instance of a Dal without a name
        /// </summary>
        protected EntityDal(Guid guid, EntityTypeDal eType, bool isSynchronized, bool isShared, bool isSharedOverride)
        {
            // This constructor leaves Name null. EntityType is fixed by each subclass constructor,
            // so it matches the class only for instances built in code; deserialization restores
            // whatever EntityType the data holds.
            Guid = guid;
            IsSynchronized = isSynchronized;
            IsShared = isShared;
            IsSharedOverride = isSharedOverride;
            EntityType = eType;
        }

        /// <summary>
        /// Initializes an instance of a Dal
        /// </summary>
        protected EntityDal(Guid guid, EntityTypeDal eType, string name, bool isSynchronized, bool isShared, bool isSharedOverride)
        {
            // The KnownType attributes on this class let DataContractSerializer read a camera,
            // area or door where an EntityDal is declared. CanHaveChildren has an empty setter so
            // the serializer can write to it; the incoming value is discarded and the getter
            // decides.
            Guid = guid;
            IsSynchronized = isSynchronized;
            IsShared = isShared;
            IsSharedOverride = isSharedOverride;
            EntityType = eType;
            Name = name;
        }
        #endregion
    }
}
