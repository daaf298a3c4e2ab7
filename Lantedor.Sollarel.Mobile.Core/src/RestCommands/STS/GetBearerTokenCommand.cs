/*
 * Requests an access token by POSTing a form-encoded body to connect/token on the connection's
 * URI, with headers from the shared form-encoded header helper. The body pairs the given grant
 * type and client credentials with the connection's login email and mobile key. The JSON reply
 * yields the token, its type and its lifetime.
 */
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.V2.RestApi;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Lantedor.Sollarel.Mobile.Core.RestCommands.STS
{
    public class GetBearerTokenCommand : RestApiPostCommand<GetBearerTokenCommandResult>
    {
        public GetBearerTokenCommand(SollarelConnectionInfo sollarelInfo, string grantType, string clientId, string clientSecret)
            : base(SollarelApiHelper.DefaultCommandTimeoutInSecs, sollarelInfo.ConnectionUri, "connect/token", GetPayload(sollarelInfo, grantType, clientId, clientSecret), SollarelApiHelper.FormEncodedPostHeaders(sollarelInfo))
        {
        }

        private static byte[] GetPayload(SollarelConnectionInfo sollarelInfo, string grant_type, string client_id, string client_secret)
        {
            if (sollarelInfo == null)
            {
                throw new ArgumentNullException(nameof(sollarelInfo));
            }

            // Any null or empty grant type, client id or client secret throws before the body is
            // built.
            if (String.IsNullOrEmpty(grant_type) || String.IsNullOrEmpty(grant_type) || String.IsNullOrEmpty(client_id) || String.IsNullOrEmpty(client_secret))
            {
                throw new ArgumentNullException("STS payload");
            }

            // Names and values are percent-encoded as application/x-www-form-urlencoded and joined
            // with "&"; a value such as "a b&c" becomes "a+b%26c".
            FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("grant_type", grant_type),
                new KeyValuePair<string, string>("client_id", client_id),
                new KeyValuePair<string, string>("client_secret", client_secret),
                new KeyValuePair<string, string>("username", sollarelInfo.LoginEmail),
                new KeyValuePair<string, string>("mobilekey", sollarelInfo.MobileKey)
            });
            return content.ReadAsByteArrayAsync().Result;
        }
    }

    public class GetBearerTokenCommandResult
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// expires_in is the token lifetime in seconds in OAuth 2.0 token responses.
        /// </summary>
        [JsonProperty("expires_in")]
        public int Expiration { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }
    }
}
