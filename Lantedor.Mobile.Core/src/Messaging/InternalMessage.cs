namespace Lantedor.Mobile.Core.Messaging
{
    /// <summary>
    /// Base of every message carried by an IMessageBus; Sender is the object that published it.
    /// </summary>
    public abstract class InternalMessage
    {
        public object Sender { get; private set; }

        protected InternalMessage(object sender)
        {
            Sender = sender;
        }
    }
}
