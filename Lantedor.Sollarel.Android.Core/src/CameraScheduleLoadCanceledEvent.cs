/*
 * An InternalMessage that carries its sender and a single entity Guid, which is fixed once the
 * constructor has set it.
 */
using System;
using Lantedor.Mobile.Core.Messaging;

namespace Lantedor.Sollarel.Android.Core
{
    public class CameraScheduleLoadCanceledEvent : InternalMessage
    {
        public Guid EntityID { get; private set; }

        public CameraScheduleLoadCanceledEvent(object sender, Guid entityID) : base(sender)
        {
            EntityID = entityID;
        }
    }
}
