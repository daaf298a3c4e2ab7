/*
 * Changes an existing device registration by sending PUT to api/v1/deviceregistration/{id} with
 * the shared default timeout and the same JSON body and headers as the create command. Arguments
 * are evaluated left to right, so GetSubUrl runs before GetPayload and GetRequestHeaders, and an
 * empty id throws before either is built.
 */
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.V2.RestApi;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace Lantedor.Sollarel.Mobile.Core.RestCommands.PushNotification
{
    public class UpdateDeviceRegistrationCommand : RestApiPutCommand<MobilePushFrontEndResult>
    {
        public UpdateDeviceRegistrationCommand(Uri baseUrl, string deviceRegistrationId, DeviceRegistrationPlatformEnum platform, string pushChannel,
            string bearerToken) : base(SollarelApiHelper.DefaultCommandTimeoutInSecs, baseUrl, GetSubUrl(deviceRegistrationId),
                GetPayload(platform,pushChannel),
                GetRequestHeaders(bearerToken))
        {
        }

        private static byte[] GetPayload(DeviceRegistrationPlatformEnum platform, string pushChannel)
        {
            // The platform enum is converted to its string form, and the serialized JSON goes out
            // as UTF-8 bytes.
            UpdateDeviceRegistrationParameters parameters = new UpdateDeviceRegistrationParameters()
            {
                Platform = DeviceRegistrationPlatformConverter.ConvertPlatformEnumToString(platform),
                PushChannel = pushChannel
            };

            return System.Text.Encoding.UTF8.GetBytes(SerializationHelper.ToJson(parameters));
        }

        private static IDictionary<string, IEnumerable<string>> GetRequestHeaders(string bearerToken)
        {
            // Built per command, so each one sends its own Channel-Id; a null token still produces
            // a "Bearer " header with nothing after it.
            return new Dictionary<string, IEnumerable<string>>
            {
                { "Accept", new Collection<string> { "application/json" } },
                { "Accept-Language", new Collection<string> { "en" } },
                { "Content-Type", new Collection<string> { "application/json" } },
                { "Authorization", new Collection<string> { $"Bearer {bearerToken}" } },
                { "Channel-Id", new Collection<string> { IdGenerator.GenerateGuid(10, "N") } }
            };
        }

        private static string GetSubUrl(string deviceRegistrationId)
        {
            // Null and empty ids both raise ArgumentNullException; an id such as "abc" yields
            // "api/v1/deviceregistration/abc".
            if (string.IsNullOrEmpty(deviceRegistrationId))
            {
                throw new ArgumentNullException(nameof(deviceRegistrationId));
            }
            return $"api/v1/deviceregistration/{deviceRegistrationId}";
        }
    }

    public class UpdateDeviceRegistrationParameters
    {
        public string Platform { get; set; }

        public string PushChannel { get; set; }
    }
}
