/*
 * Removes a device registration by sending DELETE to api/v1/deviceregistration/{id} with bearer
 * and Channel-Id headers and the shared default timeout. No body is sent, so, unlike create and
 * update, no Content-Type header is set.
 */
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.V2.RestApi;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lantedor.Sollarel.Mobile.Core.RestCommands.PushNotification
{
    public class DeleteDeviceRegistrationCommand : RestApiDeleteCommand<MobilePushFrontEndResult>
    {
        public DeleteDeviceRegistrationCommand(Uri baseUrl, string deviceRegistrationId,
            string bearerToken) : base(SollarelApiHelper.DefaultCommandTimeoutInSecs, baseUrl, GetSubUrl(deviceRegistrationId), GetRequestHeaders(bearerToken))
        {
        }

        private static IDictionary<string, IEnumerable<string>> GetRequestHeaders(string bearerToken)
        {
            // Channel-Id is generated each time these headers are built, so once per command.
            return new Dictionary<string, IEnumerable<string>>
            {
                { "Accept", new Collection<string> { "application/json" } },
                { "Accept-Language", new Collection<string> { "en" } },
                { "Authorization", new Collection<string> { $"Bearer {bearerToken}" } },
                { "Channel-Id", new Collection<string> { IdGenerator.GenerateGuid(10, "N") } }
            };
        }

        private static string GetSubUrl(string deviceRegistrationId)
        {
            // A null or empty id throws before the base constructor runs; otherwise "abc" yields
            // "api/v1/deviceregistration/abc", with the id inserted as given.
            if (string.IsNullOrEmpty(deviceRegistrationId))
            {
                throw new ArgumentNullException(nameof(deviceRegistrationId));
            }
            return $"api/v1/deviceregistration/{deviceRegistrationId}";
        }
    }
}
