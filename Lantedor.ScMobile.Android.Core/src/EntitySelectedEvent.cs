using System;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Message indicating that an entity was selected for contextual actions
    /// </summary>
    public class EntitySelectedEvent : InternalMessage
    {
        /// <summary>
        ///   Gets the entity which was selected.
        /// </summary>
        /// <value>The entity.</value>
        public IEntity Entity { get; private set; }

        /// <summary>
        ///   Initializes a new instance of the <see cref="EntitySelectedEvent" /> class.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="entity">entity being selected.</param>
        /// <exception cref="System.ArgumentNullException">If <paramref name="entity" /> is null.</exception>
        public EntitySelectedEvent(object sender, IEntity entity)
            : base(sender)
        {
            // A selection message always carries an entity; null is rejected here rather than
            // being published on the bus.
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            Entity = entity;
        }
    }
}
