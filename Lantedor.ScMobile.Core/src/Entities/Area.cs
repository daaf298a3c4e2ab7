/*
 * Data-contract model of an area entity, which the serializer writes as AreaModel with no
 * namespace. It adds a federated flag and a role type to the shared Entity base, and it always
 * reports that it can have children.
 */
using System;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Entities
{
    [DataContract(Name = "AreaModel", Namespace = "")]
    public class Area : Entity
    {
        #region Properties

        [DataMember(Name = "IsFederated")]
        public bool IsFederated { get; set; }

        [DataMember(Name = "RoleType")]
        public String RoleType { get; set; }

        [DataMember(Name = "CanHaveChildren")]
        public override bool CanHaveChildren => true;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves RoleType null and IsFederated false; only the full constructor sets them.
        /// </summary>
        public Area(Guid guid, bool isSynchronized, bool isShared, bool isSharedOverride) : base(guid, EntityType.Area, isSynchronized, isShared, isSharedOverride)
        {
            IsFederated = false;
        }

        public Area(Guid guid, string name, bool isSynchronized, bool isShared, bool isSharedOverride, bool isFederated, string roleType)
            : base(guid, EntityType.Area, name, isSynchronized, isShared, isSharedOverride)
        {
            IsFederated = isFederated;
            RoleType = roleType;
        }

        #endregion
    }
}
