/*
 * Typed publish/subscribe bus for InternalMessage subclasses. Handlers subscribe per message type
 * and receive a token, which they later pass to Unsubscribe.
 */
namespace Lantedor.Mobile.Core.Messaging
{
    public interface IMessageBus
    {
        SubscriptionToken Subscribe<TMessage>( IWeakReferenceSubscriptionHandler<TMessage> deliveryHandler ) where TMessage : InternalMessage;

        /// <summary>
        /// Variant of Subscribe for thread-pool delivery; it is removed with the same Unsubscribe
        /// and token.
        /// </summary>
        SubscriptionToken SubscribeOnThreadPool<TMessage>( IWeakReferenceSubscriptionHandler<TMessage> deliveryHandler ) where TMessage : InternalMessage;

        void Unsubscribe<TMessage>( SubscriptionToken subscriptionToken ) where TMessage : InternalMessage;

        bool HasSubscriptionsFor<TMessage>() where TMessage : InternalMessage;

        int CountSubscriptionsFor<TMessage>() where TMessage : InternalMessage;

        void Publish<TMessage>( TMessage message ) where TMessage : InternalMessage;
    }
}
