/*
 * Switches analytics on or off and records page views and named events; an event's key/value
 * properties are optional and default to null.
 */
using System.Collections.Generic;

namespace Lantedor.Mobile.Core.Services.Analytics
{
    public interface IAnalyticsService
    {
        void SetIsEnabled(bool isEnabled);

        void TrackEvent(string title, IEnumerable<KeyValuePair<string, string>> properties = null);

        void TrackPage(string pageName);
    }
}
