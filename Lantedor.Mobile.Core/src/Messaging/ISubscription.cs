/*
 * One subscription: an identity, a liveness flag, and a delivery call that reports success.
 */
using System;

namespace Lantedor.Mobile.Core.Messaging
{
    internal interface ISubscription
    {
        Guid Id { get; }

        bool IsAlive { get; }

        bool Invoke( object message );
    }
}
