/*
 * Bus message published when a camera leaves a CameraNotificationSelector's selection. It keeps
 * only the entity's Guid, not the entity, and throws ArgumentNullException for a null entity.
 */
using System;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.Mobile.Core.Messaging;

namespace Lantedor.Sollarel.Android.Core
{
    public class CameraUnselectedEvent : InternalMessage
    {
        #region Properties

        public Guid Entity { get; private set; }

        #endregion Properties

        #region Construction

        public CameraUnselectedEvent(object sender, IEntity entity)
            : base(sender)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            Entity = entity.Guid;
        }

        #endregion Construction
    }
}
