/*
 * Supplies key/value pairs to add to tracked events, and raises an event when those pairs change.
 */
using System;
using System.Collections.Generic;

namespace Lantedor.Mobile.Core.Services.Analytics
{
    public interface IAnalyticsEventInformationProvider
    {
        event EventHandler InformationChanged;

        IEnumerable<KeyValuePair<string, string>> GetInformationToAddToTrackedEvent();
    }
}
