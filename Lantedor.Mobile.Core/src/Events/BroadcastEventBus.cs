using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Microsoft.Extensions.Logging;

using Lantedor.Mobile.Core.Extensions;
using Lantedor.Mobile.Core.Services;
using Lantedor.Mobile.Core.Timers;
using Container = Lantedor.Mobile.Core.Container;

namespace Lantedor.Mobile.Core.Events
{
    /// <summary>
    /// Internal data used for for the forwarding of an Event through the EventMessagingBus that gives access to exposed Event information such
    /// as whether the current event message should ensure delivery.
    /// </summary>
    /// <typeparam name="TEventType"></typeparam>
    /// <param name="BroadcastEventPublisher"></param>
    /// <param name="EnsureDelivery"></param>
    internal sealed record EventMessagingBusPayload<TEventType>(TEventType BroadcastEventPublisher, bool EnsureDelivery);

    /// <summary>
    /// Allows forwarding Broadcast Event publications and subscriptions through the CommunityToolkit EventMessenger
    /// </summary>
    /// <typeparam name="TEventType"></typeparam>
    // ReSharper disable once UnusedType.Global
    internal sealed class BroadcastEventBus<TEventType> : IBroadcastEventBus where TEventType : BroadcastEventBase
    {
        /// <summary>
        /// At 250 ms per tick, pending ensured events are resent four times per second until
        /// handled.
        /// </summary>
        internal const int DelayBetweenRepublishingToEnsureDeliveryInMS = 250;

        /// <summary>
        /// One timer per bus instance. It is started when an ensured event is queued and stopped
        /// once the pending set empties.
        /// </summary>
        private readonly ITimer _republishTimer;
        private readonly ILogger _logger;
        private readonly IThreadService _threadService;

        // A type specific dictionary containing published events that are pending delivery so that they can be republished until unicity is acknowledged on-subscription (if unsubscribed before being
        // delivered, a subscriber will never be able to remove them) and as such will be republished until the application is restarted or a subscriber is
        // added for them.
        private readonly ISet<EventMessagingBusPayload<TEventType>> _pendingDeliveries = new HashSet<EventMessagingBusPayload<TEventType>>();

        /// <summary>
        /// Dependencies come from the static container because the bus has only a parameterless
        /// constructor. The logger is typed by the event so its category names the event type.
        /// </summary>
        public BroadcastEventBus()
        {
            _republishTimer = Container.InstanceResolver.Resolve<ITimer>();
            _logger = Container.InstanceResolver.Resolve<ILogger<TEventType>>();
            _threadService = Container.InstanceResolver.Resolve<IThreadService>();
        }

        /// <summary>
        /// Forwards the publication of an event through the EventMessaging system that the Broadcast Event Bus is forwarding Event activity with.
        /// </summary>
        /// <param name="broadcastEventPublisher">The Event to send through the Broadcast Event Bus</param>
        /// <param name="ensureDelivery">Whether this event should be routed in a special ways that ensures delivery right at on-subscription time. Although this method returns immediately, don't publish
        /// excessively otherwise the bus will be flooded with unacknowledged data until the corresponding CPU processing time saturates the application.</param>
        void IBroadcastEventBus.ForwardPublish(BroadcastEventBase broadcastEventPublisher, bool ensureDelivery)
        {
            // The as-cast gives null if the event is not a TEventType. Record equality compares
            // the event by reference plus the flag, so publishing the same instance twice with
            // delivery ensured leaves one pending entry.
            var messageToForward = new EventMessagingBusPayload<TEventType>(broadcastEventPublisher as TEventType, ensureDelivery);

            // Only ensured events are tracked. An ordinary event is sent once and is gone if
            // nobody is registered at that moment.
            if (ensureDelivery)
            {
                _logger.LogDebug("Publishing event of type {EventType} that requires delivery to be ensured.", typeof(TEventType));

                // Adding and starting happen under the same lock the stop check takes. This
                // prevents the timer from stopping between the add and the start, which would
                // strand the new entry.
                lock (_pendingDeliveries)
                {
                    // Notifications that ask for an ensured delivery should be retained for a while and sent repeatedly in case delivery wasn't acknowledged because the destination messenger wasn't
                    // loaded in memory yet. We don't want to just send and forget as we don't know whether the app startup is still in progress.
                    _pendingDeliveries.Add(messageToForward);

                    // Let the retransmission logic proceed because the pending deliveries is filled.
                    StartDeliveryAssuranceLogic();
                }
            }

            // Send the data to all available BroadcastEventBus instances.
            SendEventThroughEventBus(messageToForward);
        }

        /// <summary>
        /// Registers an Action to be executed once an Event is received and isn't filtered out. The execution of the Action on the proper thread is performed as well.
        /// </summary>
        /// <param name="action">The action to execute when the proper Event has been found</param>
        /// <param name="threadOption">The thread option invoking action to be invoked on</param>
        /// <returns></returns>
        BroadcastEventSubscriptionToken IBroadcastEventBus.ForwardSubscribe(Action action, EventThreadOption threadOption)
        {
            // The method name only feeds the debug log line for ensured deliveries.
            return RegisterToEventThroughEventBus(action.Method.Name, _ =>
            {
                InvokeActionOnSpecifiedThread(action, threadOption);
            });
        }

        /// <summary>
        /// Registers an Action to be executed once an Event containing a proper Payload is received and the filtering predicate is valid for the Payload. The
        /// execution of the Action on the proper thread is performed as well.
        /// </summary>
        /// <typeparam name="TPayload">Type of the Payload stored inside this Event</typeparam>
        /// <param name="action">The action to execute when the proper Event has been found</param>
        /// <param name="threadOption">The thread option invoking action to be invoked on</param>
        /// <returns></returns>
        BroadcastEventSubscriptionToken IBroadcastEventBus.ForwardSubscribe<TPayload>(Action<TPayload> action, EventThreadOption threadOption)
        {
            return RegisterToEventThroughEventBus(action.Method.Name, eventReceived =>
            {
                // This throws if the event does not carry TPayload. A null payload skips the
                // action, so publishing null reaches no subscriber. Value-type payloads are never
                // null and always pass.
                TPayload payload = UnwrapPayloadFrom<TPayload>(eventReceived);
                if (payload != null)
                {
                    InvokeActionOnSpecifiedThread(() => action(payload), threadOption);
                }
            });
        }

        /// <summary>
        /// Registers an Action to be executed once an Event containing a proper Payload is received and the filtering predicate is valid for the Payload. The
        /// execution of the Action on the proper thread is performed as well.
        /// </summary>
        /// <typeparam name="TPayload">Type of the Payload stored inside this Event</typeparam>
        /// <param name="action">The action to execute when the proper Event has been found</param>
        /// <param name="threadOption">The thread option invoking action to be invoked on</param>
        /// <param name="predicate">Filter function allowing/rejecting any event</param>
        /// <returns></returns>
        BroadcastEventSubscriptionToken IBroadcastEventBus.ForwardSubscribe<TPayload>(Action<TPayload> action, EventThreadOption threadOption, Predicate<TPayload> predicate)
        {
            return RegisterToEventThroughEventBus(action.Method.Name, eventReceived =>
            {
                TPayload payload = UnwrapPayloadFrom<TPayload>(eventReceived);
                // The predicate runs on the thread that delivered the message, before any hop to
                // another thread, and only for non-null payloads.
                if (payload != null && predicate(payload))
                {
                    InvokeActionOnSpecifiedThread(() => action(payload), threadOption);
                }
            });
        }

        /// <summary>
        /// Invokes the provided action on the specified thread.
        /// </summary>
        /// <param name="action">The action to execute</param>
        /// <param name="threadOption">The thread on which to execute the provided action on</param>
        private void InvokeActionOnSpecifiedThread(Action action, EventThreadOption threadOption)
        {
            // Background and UI options queue the action and return, logging any exception rather
            // than passing it to the publisher. The default branch runs inline, so an exception
            // there propagates out of Send to the publisher.
            switch (threadOption)
            {
                case EventThreadOption.CallOnBackgroundThread:
                    _threadService.InvokeOnBackgroundThreadAsync(action)
                       .OnException(exc => _logger.LogError(exc, "Exception thrown while invoking BroadcastEvent action on Background thread for {EventType}", typeof(TEventType)))
                       .FireAndForget();
                    break;
                case EventThreadOption.CallOnUIThread:
                    _threadService.InvokeOnMainThreadAsync(action)
                       .OnException(exc => _logger.LogError(exc, "Exception thrown while invoking BroadcastEvent action on Main thread for {EventType}", typeof(TEventType)))
                       .FireAndForget();
                    break;
                default:
                    // When CallOnPublishingThread option is specified, no need to invoke on a different thread.
                    action();
                    break;
            }
        }

        private void LogReceptionOfPayload(EventMessagingBusPayload<TEventType> messagePayload, string actionInformation)
        {
            // Only ensured deliveries are logged, since ordinary ones are too frequent to be
            // useful.
            if (messagePayload.EnsureDelivery)
            {
                _logger.LogDebug("Received event of type {EventType} with ensured delivery, performing {ActionInformation}.", typeof(TEventType), actionInformation);
            }
        }

        /// <summary>
        /// Indicates whether the EventMessagingBus should handle the current message or not (to avoid excessive handling if the message was sent multiple times).
        /// </summary>
        /// <param name="messagePayload"></param>
        /// <returns></returns>
        private bool ShouldHandleDelivery(EventMessagingBusPayload<TEventType> messagePayload)
        {
            if (messagePayload.EnsureDelivery)
            {
                // Remove returns true for only one caller, so an ensured event is handled by a
                // single recipient exactly once, however many resends arrive.
                lock (_pendingDeliveries)
                {
                    // If a published event is to be delivered multiple times (because subscribers haven't been initialized yet), then we want to handle only the first event received (because we're counting
                    // on the queue being FIFO).
                    return _pendingDeliveries.Remove(messagePayload);
                }
            }

            // Ordinary messages are handled by every registered recipient each time they are sent.
            return true;
        }

        /// <summary>
        /// Directly sends the provided Event through the internal EventMessagingBus for all existing BroadcastEventBus instances of this type.
        /// Since each instance listens to the EventMessagingBus itself, this will effectively result in the subscriber being called.
        /// </summary>
        /// <param name="eventToSend">Event to send through the EventMessagingBus</param>
        private void SendEventThroughEventBus(EventMessagingBusPayload<TEventType> eventToSend)
        {
            // The message type is closed over this bus's payload record, so each event type gets
            // its own channel on the shared messenger.
            var valueChangedMessage = new ValueChangedMessage<EventMessagingBusPayload<TEventType>>(eventToSend);

            // StrongReferenceMessenger.Default is process-wide and holds recipients strongly, so
            // they stay alive until unregistered through the token. Send runs handlers
            // synchronously on the calling thread.
            IMessengerExtensions.Send(StrongReferenceMessenger.Default, valueChangedMessage);
        }

        /// <summary>
        /// Registers the provided callback action as a handler for EventMessagingBus messages of this type
        /// </summary>
        /// <param name="registeredActionInformation">Callback action to pass in order to be invoked when the EventMessagingBus notifies of a received message</param>
        /// <param name="eventReceivedCallback">Callback action to pass in order to be invoked when the EventMessagingBus notifies of a received message</param>
        /// <returns>Subscription token</returns>
        private BroadcastEventSubscriptionToken RegisterToEventThroughEventBus(string registeredActionInformation, Action<TEventType> eventReceivedCallback)
        {
            // A new recipient per subscription, so subscribing twice yields two independent
            // handlers.
            var eventRecipient = new BroadcastEventRecipient(eventReceived =>
            {
                if (ShouldHandleDelivery(eventReceived))
                {
                    LogReceptionOfPayload(eventReceived, registeredActionInformation);
                    eventReceivedCallback(eventReceived.BroadcastEventPublisher);
                }
            });

            IMessengerExtensions.Register(StrongReferenceMessenger.Default, eventRecipient);

            return new BroadcastEventSubscriptionToken(() =>
            {
                // Unregistering and then clearing the callback makes a message that arrives during
                // unsubscription a no-op.
                IMessengerExtensions.Unregister<ValueChangedMessage<EventMessagingBusPayload<TEventType>>>(StrongReferenceMessenger.Default, eventRecipient);
                eventRecipient.Dispose();
            });
        }

        /// <summary>
        /// Attempt to unwrap the specified Payload from the provided Event. The Event must be able to store this Payload itself for the method
        /// to be successful.
        /// </summary>
        /// <param name="broadcastEvent">Event instance to extract the Payload from if possible</param>
        /// <typeparam name="TPayload">Type of payload expected from the Event</typeparam>
        /// <returns>A Payload of the specified type</returns>
        /// <exception cref="InvalidOperationException">The expected payload doesn't match what the BroadcastEvent received</exception>
        private TPayload UnwrapPayloadFrom<TPayload>(BroadcastEventBase broadcastEvent)
        {
            // The match accepts any subclass of BroadcastEvent<TPayload>. The payload is read at
            // delivery time, so a resend delivers whatever the event instance holds at that
            // moment.
            if (broadcastEvent is BroadcastEvent<TPayload> typedEvent)
            {
                return typedEvent.InnerPayload;
            }

            // Logged before throwing because the throw happens inside the messenger callback and
            // surfaces in whichever code called Send.
            var exception = new InvalidOperationException("BroadcastEvent has received an incompatible Payload type");
            _logger.LogError(exception, "Exception while unwrapping the payload");
            
            throw exception;
        }

        /// <summary>
        /// Starts the automated re-publishing logic in order to help messengers catch messages that should have been delivered without being present yet. This only kicks in when there are pending deliveries at least.
        /// </summary>
        private void StartDeliveryAssuranceLogic()
        {
            // The running check keeps the handler from being attached twice, which would resend
            // every event twice per tick.
            if (_republishTimer.IsRunning)
            {
                return;
            }

            // The handler is attached only here and detached only in StopRepublishingIfNeeded, so
            // at most one subscription exists while the timer runs.
            _republishTimer.OnIntervalElapsed += RepublishPendingDeliveries;
            _republishTimer.Interval = TimeSpan.FromMilliseconds(DelayBetweenRepublishingToEnsureDeliveryInMS);
            _republishTimer.Start();
        }

        /// <summary>
        /// Callback that gets invoked in a timer to republish all pending deliveries until there are no more pending deliveries.
        /// </summary>
        private void RepublishPendingDeliveries(object _, TimerElapsedEventArgs __)
        {
            IList<EventMessagingBusPayload<TEventType>> deliveriesCopy = null;
            
            // A snapshot is taken under the lock and sent outside it, so subscriber code, which
            // may run long or publish again, never holds the lock.
            lock (_pendingDeliveries)
            {
                if (_pendingDeliveries.Any())
                {
                    // If there are deliveries left to retransmit, perform a copy in order to avoid locking the entire process while executing callbacks.
                    deliveriesCopy = _pendingDeliveries.ToList();
                }
            }

            if (deliveriesCopy != null)
            {
                _logger.LogDebug("Republishing {PendingEventCount} event(s) of type {EventType} to try and ensure delivery.", deliveriesCopy.Count, typeof(TEventType));

                // Republish all events. The payload should remain in the pending delivery set until one subscriber received the event and everyone can be notified that the event is occurring at least once.
                foreach (var pendingDelivery in deliveriesCopy)
                {
                    // A handled send removes the entry through ShouldHandleDelivery, so the next
                    // tick no longer resends it.
                    SendEventThroughEventBus(pendingDelivery);
                }
            }

            // Checked after the sends, so the timer stops on the same tick that delivered the last
            // pending event.
            StopRepublishingIfNeeded();
        }
        
        /// <summary>
        /// Callback that gets invoked in a timer to republish all pending deliveries until there are no more pending deliveries.
        /// Ideally, this method is only called after the "republish pending deliveries" timer has fired for its first time
        /// </summary>
        private void StopRepublishingIfNeeded()
        {
            // This is the same lock used when publishing, so an event queued just before this
            // check keeps the timer running.
            lock (_pendingDeliveries)
            {
                if (_pendingDeliveries.Any())
                {
                    return;
                }
                
                // If there are no more pending deliveries to republish, halt the timer that is retransmitting data until further notice (if further attempts to retransmit are needed, the timer will restart in the Publish method).
                _republishTimer.OnIntervalElapsed -= RepublishPendingDeliveries;
                _republishTimer.Stop();
            }
        }

        /// <summary>
        /// This wrapper lets the token cut the callback. After Dispose, any message still delivered
        /// does nothing.
        /// </summary>
        private sealed class BroadcastEventRecipient : IRecipient<ValueChangedMessage<EventMessagingBusPayload<TEventType>>>, IDisposable
        {
            private Action<EventMessagingBusPayload<TEventType>> _eventReceivedCallback;

            public BroadcastEventRecipient(Action<EventMessagingBusPayload<TEventType>> eventReceivedCallback)
            {
                _eventReceivedCallback = eventReceivedCallback;
            }

            public void Receive(ValueChangedMessage<EventMessagingBusPayload<TEventType>> message)
            {
                _eventReceivedCallback?.Invoke(message.Value);
            }

            public void Dispose()
            {
                _eventReceivedCallback = null;
            }
        }
    }
}
