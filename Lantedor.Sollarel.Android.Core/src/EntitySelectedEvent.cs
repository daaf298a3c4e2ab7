/*
 * Bus message that EntitySelector.SelectItem publishes each time a camera selection is added or
 * chosen again. It carries the selection properties and rejects a null payload with
 * ArgumentNullException.
 */
using System;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.Mobile.Core.Messaging;


namespace Lantedor.Sollarel.Android.Core
{
    public class EntitySelectedEvent : InternalMessage
    {
        #region Properties

        public IEntitySelectionProperties EntitySelectionProperty { get; private set; }

        #endregion Properties

        #region Construction

        public EntitySelectedEvent(object sender, IEntitySelectionProperties entity)
            : base(sender)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            EntitySelectionProperty = entity;
        }

        #endregion Construction
    }
}
