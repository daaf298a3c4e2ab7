using System;

namespace Lantedor.Mobile.Core.Events
{
    /// <summary>
    /// Many different attempts were made at normalizing the Broadcast Events on .NET MAUI, all of them with their own set of issues.
    /// At first, a design with WeakEventManager and manual pubsub management was the most primitive one and couldn't fit on specific
    /// platforms.
    ///
    /// The WeakEventManager solution was then found to be broken on WinUI on anything that used an event wrapper.
    /// A design using the CommunityToolkit MessageCenter was implemented as a remediation, this was quite efficient but failed on
    /// IoC level due to Events not bound to any particular scope (like WeakEventManager).
    ///
    /// As per the CommunityToolkit documentation (https://learn.microsoft.com/en-us/dotnet/communitytoolkit/mvvm/messenger), it is preferred
    /// to bind to an instance of Messenger created specifically and injected separately from the instances where you actually need it. We were already
    /// performing this on several classes but not it was immensely desired that all mapping classes could be working with injected Messengers as well.
    ///
    /// Using Messengers in an ecosystem that is purely driven by an IoC container poses a challenge because we can't inject the instance specifically
    /// and give each event its own different messenger without adding more parameters to the constructor of all the events (which would be a lot). The Messenger
    /// instance returned by the IoC container always returns the default instance since the rest of this class relies on IoC in order to instantiate events while
    /// resolving dependencies between the dependency "injected" and the dependency that uses it (and a Messenger instance must be bound to a dependency that uses it).
    ///
    /// This implementation of the Broadcast Events system used types in order to yield one messenger per Event type. As such, we aren't relying on
    /// IoC as much as we would in this situation, while keeping the virtually same public interface as before therefore limiting the impact of the
    /// change in the code base.
    ///
    /// Now that the CommunityToolkit Messenger controls the messaging, the Events type simply act as pretty interfaces used to hide away this change and wrap the existing
    /// Event messages into types that can possibly easily evolve in the future.
    /// </summary>
    internal interface IBroadcastEventBus
    {
        /// <summary>
        /// Forwards the publication of an event through the EventMessaging system that the Broadcast Event Bus is forwarding Event activity with.
        /// </summary>
        /// <param name="broadcastEventPublisher">The Event to send through the Broadcast Event Bus</param>
        /// <param name="ensureDelivery">Whether this event should be routed in a special ways that ensures delivery right at on-subscription time. Although this method returns immediately, don't publish
        /// excessively otherwise the bus will be flooded with unacknowledged data until the corresponding CPU processing time saturates the application.</param>
        void ForwardPublish(BroadcastEventBase broadcastEventPublisher, bool ensureDelivery);

        /// <summary>
        /// Registers an Action to be executed once an Event is received and isn't filtered out. The execution of the Action on the proper thread is performed as well.
        /// </summary>
        /// <param name="action">The action to execute when the proper Event has been found</param>
        /// <param name="threadOption">The thread option invoking action to be invoked on</param>
        /// <returns>An object that can be disposed to remove a subscription performed on the current Event</returns>
        BroadcastEventSubscriptionToken ForwardSubscribe(Action action, EventThreadOption threadOption);

        /// <summary>
        /// Registers an Action to be executed once an Event containing a proper Payload is received and the filtering predicate is valid for the Payload. The
        /// execution of the Action on the proper thread is performed as well.
        /// </summary>
        /// <typeparam name="TPayload">Type of the Payload stored inside this Event</typeparam>
        /// <param name="action">The action to execute when the proper Event has been found</param>
        /// <param name="threadOption">The thread option invoking action to be invoked on</param>
        /// <returns>An object that can be disposed to remove a subscription performed on the current Event</returns>
        BroadcastEventSubscriptionToken ForwardSubscribe<TPayload>(Action<TPayload> action, EventThreadOption threadOption);
        
        /// <summary>
        /// Registers an Action to be executed once an Event containing a proper Payload is received and the filtering predicate is valid for the Payload. The
        /// execution of the Action on the proper thread is performed as well.
        /// </summary>
        /// <typeparam name="TPayload">Type of the Payload stored inside this Event</typeparam>
        /// <param name="action">The action to execute when the proper Event has been found</param>
        /// <param name="threadOption">The thread option invoking action to be invoked on</param>
        /// <param name="predicate">Filter function allowing/rejecting any event</param>
        /// <returns>An object that can be disposed to remove a subscription performed on the current Event</returns>
        BroadcastEventSubscriptionToken ForwardSubscribe<TPayload>(Action<TPayload> action, EventThreadOption threadOption, Predicate<TPayload> predicate);
    }
}
