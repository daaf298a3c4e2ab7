using System;
using Microsoft.Maui.Devices;

namespace Lantedor.Mobile.Core.Events
{
    /// <summary>
    /// Base class of an Event, this permits storing and managing events inside of a dedicated collection and contains the base implementation for
    /// publishing and subscribing to Events.
    /// </summary>
    public abstract class BroadcastEventBase
    {
        /// <summary>
        /// One token per event instance, so a new Subscribe on the same instance replaces the
        /// previous handler.
        /// </summary>
        private BroadcastEventSubscriptionToken _subscriptionToken;

        /// <summary>
        /// Instance of the Broadcast Event Bus that is proxying the messages between the internals of this class and the Messenger class. This
        /// object should only be injected once and only by the Broadcast Event Bus normally.
        /// </summary>
        internal IBroadcastEventBus BroadcastEventBus;

        /// <summary>
        /// Sets the Broadcast Event Bus, this should only be called once since this change the Broadcast Event instance.
        /// </summary>
        /// <remarks>
        /// Although this very weird pattern seems to be more of an effort, it is in fact the preferred way of doing things in our architecture. There are a few reasons:
        ///
        /// - The Event needs an injected Broadcast Event Bus, however we can't directly inject the service since all of these Events are normally resolvable with
        /// an empty constructor. As such, we need the Broadcast Event Bus to be injectable afterwards.
        /// - In order to decouple the Events from the IoC instance, we're hijacking the Events generic type in order to resolve a Broadcast Event Bus per type.
        /// - We're trying to avoid having to create generic objects with reflection, which is likely to happen if we attempted to use the generic type
        /// that we were hijacking in order to provide an injected service.
        ///
        /// Overall, this had the benefit of not requiring the public API to have any coupling with the infrastructure under the hood so that we can easily
        /// change this design if needs be without affecting anything on the consuming side. We could obviously store the IoC instance in the Event itself but
        /// this would require the service to depend on itself which is never considered a desired way of doing things.
        /// </remarks>
        internal void SetEventMessagingBus(IBroadcastEventBus broadcastEventBus)
        {
            // Until this is called, BroadcastEventBus stays null and both Publish and Subscribe do
            // nothing.
            BroadcastEventBus = broadcastEventBus;
        }

        /// <summary>
        /// Publish the event that corresponds to this object in a dumb way external subscribers to listen to.
        ///
        /// If the event is slightly more complicated and contains a payload, please make sure to use the appropriate BroadcastEvent type.
        /// </summary>
        /// <param name="ensureDelivery">
        /// Specifies whether the framework should ensure that the subscriptions to this event actually happened by keeping the event in memory and actively retransmitting until someone is registered. Use this
        /// only when this event is critical and would otherwise be missed, however don't abuse this because there might not always be a registered subscriber for this event which means that retransmission
        /// periods could last for a while. For instance, the since application start or until a specific event that may never happen.
        /// </param>
        public void Publish(bool ensureDelivery = false)
        {
            // An event with no bus publishes to nobody and raises no exception.
            BroadcastEventBus?.ForwardPublish(this, ensureDelivery);
        }
        
        /// <summary>
        /// Allows unsubscribing from all subscription which the event is currently registered to.
        /// </summary>
        public void Unsubscribe()
        {
            // This only removes this instance's registration. Ensured events already queued stay
            // in the bus and keep being resent.
            _subscriptionToken?.Dispose();
            _subscriptionToken = null;
            
            // Runs after the registration is gone. For BroadcastEvent<T>, it resets InnerPayload,
            // which a pending resend of this instance would then deliver.
            OnUnsubscribe();
        }

        /// <summary>
        /// Method that must be implemented by sub-types which is called when all delegates are removed from the
        /// invocation list.
        /// This can be used in order to clean up any internal references.
        /// </summary>
        protected virtual void OnUnsubscribe()
        {

        }

        /// <summary>
        /// Helper method that invokes the provided subscription function under the context of this class. If this class already has a subscription, this will
        /// automatically be cleaned up automatically before registering the new one.
        /// Since all subscriptions were being performed under the same logic. This eases the maintenance by sharing code.
        /// </summary>
        /// <param name="subscriptionFunc">Function to extract the subscription token from the message recipient after subscription</param>
        private protected void PerformSubscription(Func<IBroadcastEventBus, BroadcastEventSubscriptionToken> subscriptionFunc)
        {
            // Remove the existing registration of this event, if it exists.
            _subscriptionToken?.Dispose();

            // With a null bus the function returns null, leaving no subscription stored.
            _subscriptionToken = subscriptionFunc(BroadcastEventBus);
        }
    }

    /// <summary>
    /// This event is a simple notifier without a payload. Use this for simple events that don't need to pass data, someone else can get the information
    /// with an out of band method if need be.
    /// </summary>
    public abstract class BroadcastEvent : BroadcastEventBase
    {
        /// <summary>
        /// Registers an Action to be executed once an Event is received and isn't filtered out. The execution of the Action on the proper thread is performed as well.
        /// </summary>
        /// <param name="action">The action to execute when the proper Event has been found</param>
        public void Subscribe(Action action)
        {
            // The default option runs the handler inline on the publisher's thread, inside the
            // publish call.
            PerformSubscription(eventBusProxy => eventBusProxy?.ForwardSubscribe(action, EventThreadOption.CallOnPublisherThread));
        }

        /// <summary>
        /// Registers an Action to be executed once an Event is received and isn't filtered out. The execution of the Action on the proper thread is performed as well.
        /// </summary>
        /// <param name="action">The action to execute when the proper Event has been found</param>
        /// <param name="threadOption">The thread option invoking action to be invoked on</param>
        public void Subscribe(Action action, EventThreadOption threadOption)
        {
            PerformSubscription(eventBusProxy => eventBusProxy?.ForwardSubscribe(action, threadOption));
        }
    }

    /// <summary>
    /// This class regroups multiple types of Events in order to facilitate the moving of operational Events around to common locations.
    /// </summary>
    /// <typeparam name="TPayload">The type of payload inside the generic event</typeparam>
    public abstract class BroadcastEvent<TPayload> : BroadcastEventBase
    {
        /// <summary>
        /// Actual Payload stored in the broadcast Event, this data contains what will be provided to other subscribers of the message.
        /// </summary>
        internal TPayload InnerPayload { get; set; }

        /// <summary>
        /// Publish the event that corresponds to this object in a dumb way external subscribers to listen to.
        /// </summary>
        /// <param name="payload">The payload to be passed down with the published Event</param>
        /// <param name="ensureDelivery">
        /// Specifies whether the framework should ensure that the subscriptions to this event actually happened by keeping the event in memory and actively retransmitting until someone is registered. Use this
        /// only when this event is critical and would otherwise be missed, however don't abuse this because there might not always be a registered subscriber for this event which means that retransmission
        /// periods could last for a while. For instance, the since application start or until a specific event that may never happen.
        /// </param>
        public void Publish(TPayload payload, bool ensureDelivery = false)
        {
            // The payload lives on the event instance, not the message. Publishing a new payload
            // on the same instance before a queued resend is handled changes what that resend
            // carries.
            InnerPayload = payload;
            
            // This binds to the base Publish(bool) even when TPayload is bool, because overload
            // resolution is done against the open generic.
            Publish(ensureDelivery);
        }

        /// <summary>
        /// Registers an Action to be executed once an Event containing a proper Payload is received and the filtering predicate is valid for the Payload. The
        /// execution of the Action on the proper thread is performed as well.
        /// </summary>
        /// <param name="action">The action to execute when the proper Event has been found</param>
        public void Subscribe(Action<TPayload> action)
        {
            // Even without a filter, the bus drops null payloads before calling the action.
            PerformSubscription(eventBusProxy => eventBusProxy?.ForwardSubscribe(action, EventThreadOption.CallOnPublisherThread));
        }

        /// <summary>
        /// Registers an Action to be executed once an Event containing a proper Payload is received and the filtering predicate is valid for the Payload. The
        /// execution of the Action on the proper thread is performed as well.
        /// </summary>
        /// <param name="action">The action to execute when the proper Event has been found</param>
        /// <param name="threadOption">The thread option invoking action to be invoked on</param>
        public void Subscribe(Action<TPayload> action, EventThreadOption threadOption)
        {
            PerformSubscription(eventBusProxy => eventBusProxy?.ForwardSubscribe(action, threadOption));
        }

        /// <summary>
        /// Registers an Action to be executed once an Event containing a proper Payload is received and the filtering predicate is valid for the Payload. The
        /// execution of the Action on the proper thread is performed as well.
        /// </summary>
        /// <param name="action">The action to execute when the proper Event has been found</param>
        /// <param name="filter">This predicate should accept the Payload and return true if the event should be dispatched. If the predicate rejects the message, the registered delegate will not be called for this message.</param>
        public void Subscribe(Action<TPayload> action, Predicate<TPayload> filter)
        {
            // The filter runs on the publishing thread, inside the send, before the action is
            // dispatched.
            PerformSubscription(eventBusProxy => eventBusProxy?.ForwardSubscribe(action, EventThreadOption.CallOnPublisherThread, filter));
        }

        /// <summary>
        /// Registers an Action to be executed once an Event containing a proper Payload is received and the filtering predicate is valid for the Payload. The
        /// execution of the Action on the proper thread is performed as well.
        /// </summary>
        /// <param name="action">The action to execute when the proper Event has been found</param>
        /// <param name="threadOption">The thread option invoking action to be invoked on</param>
        /// <param name="filter">This predicate should accept the Payload and return true if the event should be dispatched. If the predicate rejects the message, the registered delegate will not be called for this message.</param>
        public void Subscribe(Action<TPayload> action, EventThreadOption threadOption, Predicate<TPayload> filter)
        {
            PerformSubscription(eventBusProxy => eventBusProxy?.ForwardSubscribe(action, threadOption, filter));
        }
        
        /// <summary>
        /// Clears the content of the Payload stored, this will be set to null. Overriden for conveniance
        /// </summary>
        protected override void OnUnsubscribe()
        {
            // Reset to default, which is null for reference payloads and zero-like for value
            // types.
            InnerPayload = default;
        }
    }

    /// <summary>
    /// This event is sent when the platform generates a custom URL scheme like GSC callback.
    /// </summary>
    public sealed class CustomUrlSchemeCallbackEvent : BroadcastEvent<string> { }

    /// <summary>
    /// Event fired when the physical dimensions of the screen changes
    /// </summary>
    public sealed class DeviceDisplayInfoChangedEvent : BroadcastEvent<DisplayInfo> { }
}
