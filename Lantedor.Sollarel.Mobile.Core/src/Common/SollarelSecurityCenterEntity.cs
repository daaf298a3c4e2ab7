using System;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.Sollarel.Mobile.Core.Common
{
    /// <summary>
    /// Sollarel Security Center entity wrapper
    /// </summary>
    public class SollarelSecurityCenterEntity : SollarelEntity
    {
        /// <summary>
        /// Gets a value indicating whether this instance can have children.
        /// </summary>
        public override bool CanHaveChildren => SecurityCenterEntity != null && SecurityCenterEntity.CanHaveChildren;

        /// <summary>
        /// Gets the Security Center entity.
        /// </summary>
        public IEntity SecurityCenterEntity { get; set; }

        /// <summary>
        /// Default constructor for XML deserialization
        /// </summary>
        public SollarelSecurityCenterEntity()
            : base(SollarelEntityType.SecurityCenterEntity, false)
        {
        }

        /// <summary>
        /// Main constructor for a Security Center entity.
        /// </summary>
        /// <param name="securityCenterEntity">SecurityCenter Entity</param>
        public SollarelSecurityCenterEntity(IEntity securityCenterEntity)
            : base(SollarelEntityType.SecurityCenterEntity, false)
        {
            // The parameterless constructor leaves the entity null, so CanHaveChildren must cope
            // with null; this one requires an entity.
            if (securityCenterEntity == null)
            {
                throw new ArgumentNullException(nameof(securityCenterEntity));
            }

            SecurityCenterEntity = securityCenterEntity;
        }
    }
}
