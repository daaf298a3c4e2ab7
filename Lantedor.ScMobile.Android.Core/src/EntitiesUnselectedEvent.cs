namespace Lantedor.ScMobile.Android.Core
{
    using Lantedor.Mobile.Core.Messaging;

    /// <summary>
    /// Posted when the selected entities are no longer selected.
    /// </summary>
    public class EntitiesUnselectedEvent : InternalMessage
    {
        public EntitiesUnselectedEvent(object sender)
            : base(sender)
        {
        }
    }
}
