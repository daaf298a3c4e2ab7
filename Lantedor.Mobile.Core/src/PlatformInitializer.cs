/*
 * Lets a platform register its own types through RegisterTypes, then runs the extra registration
 * actions queued through AddRegistrations. Queued actions always run after RegisterTypes.
 */
namespace Lantedor.Mobile.Core;

using System;
using System.Collections.Generic;
using System.Linq;
using Container;

public abstract class PlatformInitializer : IPlatformInitializer
{
    private List<Action<IContainerRegistry>> _additionalRegistrations = new();

    public void AddRegistrations(params Action<IContainerRegistry>[] additionalRegistrations)
    {
        _additionalRegistrations?.AddRange(additionalRegistrations);
    }

    public void InitPlatform(IContainerRegistry containerRegistry)
    {
        RegisterTypes(containerRegistry);

        if (_additionalRegistrations?.Any() ?? false)
        {
            foreach (var registration in _additionalRegistrations)
            {
                // Execute any additional registrations that were queued.
                registration.Invoke(containerRegistry);
            }

            _additionalRegistrations?.Clear();
            // Once queued actions have run, the list is dropped, so later AddRegistrations calls
            // do nothing and another InitPlatform call runs only RegisterTypes.
            _additionalRegistrations = null;
        }
    }

    protected abstract void RegisterTypes(IContainerRegistry containerRegistry);
}
