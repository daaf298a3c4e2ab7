using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// The area DAL
    /// </summary>
    [DataContract(Name="AreaModel", Namespace="")]
    public class AreaDal : EntityDal
    {
        #region public member
        /// <summary>
        /// Get/Set the IsFederated state
        /// </summary>
        [DataMember(Name = "IsFederated")]
        public bool IsFederated { get; set; }

        /// <summary>
        /// Gets the CanHaveChildren state
        /// </summary>
        [DataMember(Name = "CanHaveChildren")]
        public override bool CanHaveChildren { get { return true; } }

        /// <summary>
        /// Should be null as this property does not exist on the server.
        /// </summary>
        [DataMember(Name = "RoleType")]
        public string RoleType { get; set; }
        #endregion

        #region constructor

        /// <summary>
        /// Build an empty area
        /// </summary>
        public AreaDal(Guid guid, bool isSynchronized, bool isShared, bool isSharedOverride)
            : base(guid, EntityTypeDal.Area, isSynchronized, isShared, isSharedOverride)
        {
            // Name and RoleType are left null here. DataContractSerializer does not run
            // constructors, so this default applies only to areas built in code.
            IsFederated = false;
        }

        /// <summary>
        /// Build area with the given parameters
        /// </summary>
        public AreaDal(Guid guid, string name, bool isSynchronized, bool isShared, bool isSharedOverride, bool isFederated, string roleType)
            : base(guid, EntityTypeDal.Area, name, isSynchronized, isShared, isSharedOverride)
        {
            IsFederated = isFederated;
            // Kept as passed, null included; nothing here fills it in.
            RoleType = roleType;
        }
        #endregion
    }
}
