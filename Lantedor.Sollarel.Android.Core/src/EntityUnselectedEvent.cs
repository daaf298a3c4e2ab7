/*
 * Bus message announcing that an entity left an EntitySelector's selection, carrying only its
 * Guid. One constructor takes the entity and rejects null with ArgumentNullException. The other
 * takes a Guid directly and accepts any value.
 */
using System;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.Mobile.Core.Messaging;

namespace Lantedor.Sollarel.Android.Core
{
    public class EntityUnselectedEvent : InternalMessage
    {
        #region Properties

        public Guid Entity { get; private set; }

        #endregion Properties

        #region Construction

        public EntityUnselectedEvent(object sender, IEntity entity)
            : base(sender)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            Entity = entity.Guid;
        }

        /// <summary>
        /// Does no validation, so Guid.Empty is accepted as it is.
        /// </summary>
        public EntityUnselectedEvent(object sender, Guid entity)
        : base(sender)
        {
            Entity = entity;
        }

        #endregion Construction
    }
}
