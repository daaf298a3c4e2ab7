/*
 * Enum-keyed feature flags filled by the mapper; the key constant must stay lowercase to match
 * lowercased server keys.
 */
using System.Collections.Generic;

namespace Lantedor.Sollarel.Mobile.Core
{
    public class NotificationFeatureModel
    {
        public const string PushNotificationsKey = "pushnotifications";

        public Dictionary<NotificationFeatureEnum, bool> FeatureFlags { get; set; }
    }
}
