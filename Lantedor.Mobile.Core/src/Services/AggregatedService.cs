/*
 * Keeps a set of every located service of type T and reports services that appear later. The
 * constructor fills the set from the service locator and, when an added-event is given, subscribes
 * with a filter so only additions for type T reach OnAggregatedServiceAdded, on the publisher's
 * thread. That handler locates all instances again, compares them with the previous set, swaps in
 * the new set, then raises AggregatedServiceAdded and the OnServicesAdded hook with only the new
 * items. Dispose ends the subscription and empties the set.
 */
using Lantedor.Mobile.Core.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lantedor.Mobile.Core.Services
{
    public class AggregatedService<T> : IServiceAggregator<T>, IDisposable
    {
        protected internal ISet<T> AggregatedServiceItems { get; private set; }

        private readonly IServiceLocator _serviceLocator;
        private readonly AggregatedServiceAddedEvent _aggregatedServiceAddedEvent;

        public event EventHandler<IEnumerable<T>> AggregatedServiceAdded;

        public AggregatedService(AggregatedServiceAddedEvent aggregatedServiceAddedEvent, IServiceLocator serviceLocator)
        {
            _serviceLocator = serviceLocator;
            AggregatedServiceItems = _serviceLocator.LocateAll<T>(LocateBehavior.FindExistingInstancesWhenPossible).ToHashSet();
            _aggregatedServiceAddedEvent = aggregatedServiceAddedEvent;
            if (_aggregatedServiceAddedEvent != null)
            {
                _aggregatedServiceAddedEvent.Subscribe(OnAggregatedServiceAdded, EventThreadOption.CallOnPublisherThread, serviceType => serviceType == typeof(T));
            }
        }

        private void OnAggregatedServiceAdded(Type serviceType)
        {
            // Existing instances are reused where possible, so services already held compare equal
            // and drop out of the difference: old {A, B} and new {A, B, C} give added [C].
            // Services no longer located simply vanish from the new set and are not reported.
            HashSet<T> newAggregatedServiceItems = _serviceLocator.LocateAll<T>(LocateBehavior.FindExistingInstancesWhenPossible).ToHashSet();
            List<T> addedAggregatedServiceItems = newAggregatedServiceItems.Except(AggregatedServiceItems).ToList();
            AggregatedServiceItems = newAggregatedServiceItems;
            AggregatedServiceAdded?.Invoke(this, addedAggregatedServiceItems);
            OnServicesAdded(addedAggregatedServiceItems);
        }

        protected virtual void OnServicesAdded(IEnumerable<T> services) { }

        public void RunOnServices(Action<T> logicToRun)
        {
            // foreach reads the property once, so a set swapped in by OnAggregatedServiceAdded
            // during the loop does not affect this run.
            foreach (T aggregatedServiceItem in AggregatedServiceItems)
            {
                logicToRun(aggregatedServiceItem);
            }
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_aggregatedServiceAddedEvent != null)
                {
                    _aggregatedServiceAddedEvent.Unsubscribe();
                }

                AggregatedServiceItems.Clear();
            }
        }
        #endregion
    }
}
