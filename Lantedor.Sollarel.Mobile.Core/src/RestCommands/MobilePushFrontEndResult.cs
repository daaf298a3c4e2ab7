/*
 * Response body shared by the create, update and delete device registration commands, bound by the
 * JsonProperty names.
 */
using Newtonsoft.Json;

namespace Lantedor.Sollarel.Mobile.Core.RestCommands
{
    public class MobilePushFrontEndResult
    {
        [JsonProperty("DeviceRegistrationId")]
        public string DeviceRegistrationId { get; set; }

        [JsonProperty("Platform")]
        public string Platform { get; set; }

        [JsonProperty("PushChannel")]
        public string PushChannel { get; set; }
    }
}
