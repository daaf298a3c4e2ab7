/*
 * Collects IExternalModuleAction implementations through the AggregatedService base and tells
 * subscribers when actions arrive. On subscribing, a handler first receives the full current set.
 * After that it gets only each newly added batch, through OnServicesAdded. Disposing also disposes
 * every collected action before the base cleanup runs.
 */
using Lantedor.Mobile.Core.Events;
using Lantedor.Mobile.Core.Mvvm;

namespace Lantedor.Mobile.Core.Services
{
    internal sealed class ExternalModuleActionService<TContext> : AggregatedService<IExternalModuleAction<TContext>>, IExternalModuleActionService<TContext>
    {
        public event EventHandler<IEnumerable<IExternalModuleAction<TContext>>>? ExternalModuleActionsInitOrAdded
        {
            add
            {
                // Adding a handler that is already in the invocation list is ignored, so the same
                // handler cannot be registered twice or receive the starting set twice.
                if (_externalModuleActionsInitOrAdded?.GetInvocationList().Contains(value) != true)
                {
                    _externalModuleActionsInitOrAdded += value;
                    value?.Invoke(this, AggregatedServiceItems);
                }
            }
            remove
            {
                if (_externalModuleActionsInitOrAdded?.GetInvocationList().Contains(value) == true)
                {
                    _externalModuleActionsInitOrAdded -= value;
                }
            }
        }

        public ExternalModuleActionService(AggregatedServiceAddedEvent aggregatedServiceAddedEvent, IServiceLocator serviceLocator)
            : base(aggregatedServiceAddedEvent, serviceLocator)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var service in AggregatedServiceItems)
                {
                    service?.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        protected override void OnServicesAdded(IEnumerable<IExternalModuleAction<TContext>> services)
        {
            base.OnServicesAdded(services);
            // This is raised after the base handling and carries only the new batch, not the whole
            // collection.
            _externalModuleActionsInitOrAdded?.Invoke(this, services);
        }

        private event EventHandler<IEnumerable<IExternalModuleAction<TContext>>>? _externalModuleActionsInitOrAdded;
    }
}
