using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lantedor.Mobile.Core.Messaging
{
    /// <summary>
    /// In-process bus. Subscriptions hold their handler through a weak reference and are dropped
    /// once the handler is collected or the token disposed. Publish delivers to the subscriptions
    /// of the message's exact type. The apps register the bus with RegisterType, which creates an
    /// instance per resolve, so every instance shares one subscription table.
    /// </summary>
    public class DefaultMessageBus : IMessageBus
    {
        private static readonly object m_lock = new object();
        /// <summary>
        /// Lists are keyed by the type the subscriber named. Publish looks up the runtime type of
        /// the message, so a derived message never reaches subscribers of its base type.
        /// </summary>
        private static readonly Dictionary<Type, List<ISubscription>> m_subscriptions = new Dictionary<Type, List<ISubscription>>();

        public SubscriptionToken Subscribe<TMessage>(IWeakReferenceSubscriptionHandler<TMessage> deliveryHandler) where TMessage : InternalMessage
        {
            return AddSubscription(new WeakSubscription<TMessage>(deliveryHandler, false));
        }

        public SubscriptionToken SubscribeOnThreadPool<TMessage>(IWeakReferenceSubscriptionHandler<TMessage> deliveryHandler) where TMessage : InternalMessage
        {
            return AddSubscription(new WeakSubscription<TMessage>(deliveryHandler, true));
        }

        public void Unsubscribe<TMessage>(SubscriptionToken subscriptionToken) where TMessage : InternalMessage
        {
            if (subscriptionToken == null)
                throw new ArgumentNullException(nameof(subscriptionToken));
            Remove(typeof(TMessage), subscriptionToken.Id);
        }

        public bool HasSubscriptionsFor<TMessage>() where TMessage : InternalMessage
        {
            return CountSubscriptionsFor<TMessage>() > 0;
        }

        public int CountSubscriptionsFor<TMessage>() where TMessage : InternalMessage
        {
            lock (m_lock)
            {
                // Only subscriptions whose handler is still alive are counted. Dead ones stay in
                // the list until a publish or removal drops them.
                return m_subscriptions.TryGetValue(typeof(TMessage), out var list) ? list.Count(s => s.IsAlive) : 0;
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : InternalMessage
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            ISubscription[] subscriptions;
            lock (m_lock)
            {
                if (!m_subscriptions.TryGetValue(message.GetType(), out var list))
                    return;
                // The list is copied under the lock and invoked outside it. A handler can then
                // subscribe or unsubscribe without changing the list being walked, and other
                // threads are not held while handlers run.
                subscriptions = list.ToArray();
            }

            foreach (var subscription in subscriptions)
            {
                // False means the handler was collected, so its subscription is removed here.
                if (!subscription.Invoke(message))
                    Remove(message.GetType(), subscription.Id);
            }
        }

        private SubscriptionToken AddSubscription<TMessage>(WeakSubscription<TMessage> subscription)
        {
            lock (m_lock)
            {
                if (!m_subscriptions.TryGetValue(typeof(TMessage), out var list))
                    m_subscriptions[typeof(TMessage)] = list = new List<ISubscription>();
                list.Add(subscription);
            }
            // Disposing the token and Unsubscribe both remove by id. A second removal finds
            // nothing and does nothing.
            return new SubscriptionToken(subscription.Id, () => Remove(typeof(TMessage), subscription.Id));
        }

        private void Remove(Type messageType, Guid id)
        {
            lock (m_lock)
            {
                if (m_subscriptions.TryGetValue(messageType, out var list))
                    list.RemoveAll(s => s.Id == id);
            }
        }

        private sealed class WeakSubscription<TMessage> : ISubscription
        {
            private readonly WeakReference<IWeakReferenceSubscriptionHandler<TMessage>> m_handler;
            private readonly bool m_onThreadPool;

            public WeakSubscription(IWeakReferenceSubscriptionHandler<TMessage> handler, bool onThreadPool)
            {
                if (handler == null)
                    throw new ArgumentNullException(nameof(handler));
                // The bus holds only a weak reference, so the subscriber must keep the handler
                // alive itself or deliveries stop.
                m_handler = new WeakReference<IWeakReferenceSubscriptionHandler<TMessage>>(handler);
                m_onThreadPool = onThreadPool;
                Id = Guid.NewGuid();
            }

            public Guid Id { get; }

            public bool IsAlive => m_handler.TryGetTarget(out _);

            public bool Invoke(object message)
            {
                if (!m_handler.TryGetTarget(out var handler))
                    return false;
                // The action is read once per delivery. A null action skips this message but keeps
                // the subscription.
                var action = handler.Action;
                if (action != null)
                {
                    if (m_onThreadPool)
                        Task.Run(() => action((TMessage)message));
                    else
                        action((TMessage)message);
                }
                return true;
            }
        }
    }
}
