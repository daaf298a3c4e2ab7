using System;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Message indicating that an entity was unselected for contextual actions
    /// </summary>
    public class EntityUnselectedEvent : InternalMessage
    {
        /// <summary>
        /// Gets the entity which was unselected.
        /// </summary>
        /// <value>The entity guid.</value>
        public Guid Entity { get; private set; }

        /// <summary>
        /// The Guid constructor always sets this true; the entity constructor defaults to true
        /// unless the caller, such as UnselectItem, passes false.
        /// </summary>
        public bool IsNeedToTrack { get; private set; }

        /// <summary>
        ///   Initializes a new instance of the <see cref="EntityUnselectedEvent" /> class.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="entity">The entity's guid being unselected.</param>
        public EntityUnselectedEvent(object sender, Guid entity)
            : base(sender)
        {
            Entity = entity;
            IsNeedToTrack = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityUnselectedEvent"/> class.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="entity">The entity.</param>
        /// <exception cref="System.ArgumentNullException">entity</exception>
        public EntityUnselectedEvent(object sender, IEntity entity, bool isNeedToTrack = true)
            : base(sender)
        {
            // Only the Guid is kept, so the message holds no reference to the entity object.
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            Entity = entity.Guid;
            IsNeedToTrack = isNeedToTrack;
        }
    }
}
