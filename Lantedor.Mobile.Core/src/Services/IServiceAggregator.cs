using System;
using System.Collections.Generic;

namespace Lantedor.Mobile.Core.Services
{
    public interface IServiceAggregator<TService> : IDisposable
    {
        /// <summary>
        /// Event raised when a new list of services is added.
        /// </summary>
        event EventHandler<IEnumerable<TService>> AggregatedServiceAdded;

        /// <summary>
        /// Runs the given logic once on each aggregated service.
        /// </summary>
        void RunOnServices(Action<TService> logicToRun);
    }
}
