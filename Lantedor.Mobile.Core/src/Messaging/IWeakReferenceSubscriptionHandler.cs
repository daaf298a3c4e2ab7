/*
 * Supplies the action to deliver; contravariant T lets base-type handlers serve derived messages.
 */
using System;

namespace Lantedor.Mobile.Core.Messaging
{
    public interface IWeakReferenceSubscriptionHandler<in T>
    {
        Action<T> Action { get; }
    }
}
