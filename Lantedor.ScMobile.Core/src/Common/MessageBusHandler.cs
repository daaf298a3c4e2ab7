using System;
using Lantedor.Mobile.Core.Messaging;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// MessageBusHandler is a specialization of a Weak Reference handler.
    /// It uses a Action delegate to be used as a callback
    /// </summary>
    /// <typeparam name="T">Message that will be received</typeparam>
    public class MessageBusHandler<T> : IWeakReferenceSubscriptionHandler<T>
    {
        /// <summary>
        /// Callback action
        /// </summary>
        public Action<T> Action { get; private set; }

        /// <summary>
        /// Constructor of MessageBusHandler
        /// </summary>
        /// <param name="action">Callback action</param>
        public MessageBusHandler(Action<T> action)
        {
            // The callback is stored as given, null included; this handler only holds it for the
            // bus to invoke.
            Action = action;
        }
    }
}
