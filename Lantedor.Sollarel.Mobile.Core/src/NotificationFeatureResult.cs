/*
 * Server feature flags read from JSON by name; the mapper keeps only the push notifications entry.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lantedor.Sollarel.Mobile.Core
{
    public class NotificationFeatureResult
    {
        [JsonProperty("FeatureFlags")]
        public Dictionary<string, bool> FeatureFlags
        {
            get;
            set;
        }
    }
}
