/*
 * Holds the callback a subscriber supplies for messages of type T; a null action is stored as
 * given.
 */
using Lantedor.Mobile.Core.Messaging;
using System;

namespace Lantedor.Mobile.Core.Android.Mvvm
{
    public class SubscriptionReferenceHandler<T> : IWeakReferenceSubscriptionHandler<T>
    {
        public SubscriptionReferenceHandler(Action<T> action)
        {
            Action = action;
        }

        public Action<T> Action { get; private set; }
    }
}
