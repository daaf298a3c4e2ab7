/*
 * Message type with no data of its own beyond the sender passed to its base.
 */
using Lantedor.Mobile.Core.Messaging;

namespace Lantedor.ScMobile.Android.Core.Activities.LogicalView
{
    public class AnyClickEvent : InternalMessage
    {
        public AnyClickEvent(object sender) : base(sender)
        {
        }
    }   
}
