/*
 * Disposable source of external module actions for a context type; one event delivers a batch of
 * actions when they are initialized or added.
 */
using System;
using System.Collections.Generic;
using Lantedor.Mobile.Core.Mvvm;

namespace Lantedor.Mobile.Core.Services
{
    public interface IExternalModuleActionService<TContext> : IDisposable
    {
        event EventHandler<IEnumerable<IExternalModuleAction<TContext>>> ExternalModuleActionsInitOrAdded;
    }
}
