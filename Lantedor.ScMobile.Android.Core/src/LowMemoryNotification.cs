/*
 * An InternalMessage that carries nothing beyond the sender handed to its base constructor.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using Lantedor.Mobile.Core.Messaging;

    public class LowMemoryNotification : InternalMessage
    {
        public LowMemoryNotification(object sender)
            : base(sender)
        {
        }
    }
}
