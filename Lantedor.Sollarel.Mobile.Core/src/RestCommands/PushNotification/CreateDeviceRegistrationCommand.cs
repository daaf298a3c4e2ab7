/*
 * Registers the device for push notifications by POSTing a JSON body with the platform name and
 * push channel to api/v1/deviceregistration, using the shared default timeout. The payload and
 * headers are built while the base constructor arguments are evaluated, so each command instance
 * carries a Channel-Id generated at its construction.
 */
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.V2.RestApi;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace Lantedor.Sollarel.Mobile.Core.RestCommands.PushNotification
{
    public class CreateDeviceRegistrationCommand : RestApiPostCommand<MobilePushFrontEndResult>
    {       
        public CreateDeviceRegistrationCommand(Uri connectionUri, DeviceRegistrationPlatformEnum platform, string pushChannel, string bearerToken) 
            : base(SollarelApiHelper.DefaultCommandTimeoutInSecs, connectionUri, "api/v1/deviceregistration", 
                  GetPayload(platform, pushChannel), 
                  GetRequestHeaders(bearerToken))
        {
        }

        private static byte[] GetPayload(DeviceRegistrationPlatformEnum platform, string pushChannel)
        {
            // The platform enum is turned into its string form before serialization, and the JSON
            // text is sent as UTF-8 bytes.
            CreateDeviceRegistrationParameters parameters = new CreateDeviceRegistrationParameters()
            {
                Platform = DeviceRegistrationPlatformConverter.ConvertPlatformEnumToString(platform),
                PushChannel = pushChannel
            };

            return System.Text.Encoding.UTF8.GetBytes(SerializationHelper.ToJson(parameters));
        }

        private static IDictionary<string, IEnumerable<string>> GetRequestHeaders(string bearerToken)
        {
            // Content-Type marks the JSON body. A null token is interpolated as an empty string,
            // giving the header "Bearer " with nothing after it.
            return new Dictionary<string, IEnumerable<string>>
            {
                { "Accept", new Collection<string> { "application/json" } },
                { "Accept-Language", new Collection<string> { "en" } },
                { "Content-Type", new Collection<string> { "application/json" } },
                { "Authorization", new Collection<string> { $"Bearer {bearerToken}" } },
                { "Channel-Id", new Collection<string> { IdGenerator.GenerateGuid(10, "N") } }
            };
        }
    }

    public class CreateDeviceRegistrationParameters
    {
        public string Platform { get; set; }
        
        public string PushChannel { get; set; }
    }
}
