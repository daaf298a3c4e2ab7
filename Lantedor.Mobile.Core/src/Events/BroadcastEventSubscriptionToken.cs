using System;

namespace Lantedor.Mobile.Core.Events
{
    /// <summary>
    /// Token used to unregister a callback from an Event
    /// </summary>
    internal sealed class BroadcastEventSubscriptionToken : IDisposable
    {
        /// <summary>
        /// Cleared after the first Dispose, so repeated Dispose calls unregister only once.
        /// </summary>
        private Action _unregisterAction;

        internal BroadcastEventSubscriptionToken(Action unregisterAction)
        {
            _unregisterAction = unregisterAction;
        }

        /// <summary>
        /// Implements Dispose
        /// </summary>
        public void Dispose()
        {
            // Not expecting a re-entrance
            _unregisterAction?.Invoke();
            _unregisterAction = null;
        }
    }
}
