using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Lantedor.Mobile.Core.Data;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;

namespace Lantedor.Sollarel.Mobile.Core.V2.RestApi
{
    /// <summary>
    /// Timeout and request headers shared by the Sollarel cloud commands (portal, STS, push).
    /// </summary>
    public static class SollarelApiHelper
    {
        /// <summary>
        /// Despite the name, this is a TimeSpan, as the REST command constructors expect.
        /// </summary>
        public static TimeSpan DefaultCommandTimeoutInSecs = TimeSpan.FromSeconds(120);

        /// <summary>
        /// Portal requests are sent and answered in the connection's content type and language. The
        /// portal knows the user by the login e-mail and mobile key, sent as basic credentials.
        /// </summary>
        public static IDictionary<string, IEnumerable<string>> AuthenticatedPostHeaders(SollarelConnectionInfo sollarelInfo)
        {
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{sollarelInfo.LoginEmail}:{sollarelInfo.MobileKey}"));
            return new Dictionary<string, IEnumerable<string>>
            {
                { "Accept", new Collection<string> { sollarelInfo.ContentType } },
                { "Accept-Language", new Collection<string> { sollarelInfo.Language } },
                { "Content-Type", new Collection<string> { sollarelInfo.ContentType } },
                { "Authorization", new Collection<string> { $"Basic {credentials}" } },
                { "Channel-Id", new Collection<string> { IdGenerator.GenerateGuid(10, "N") } }
            };
        }

        /// <summary>
        /// The notification-filter service takes and answers JSON and knows the user by the STS
        /// bearer token. Only requests with a body carry a Content-Type.
        /// </summary>
        public static IDictionary<string, IEnumerable<string>> BearerJsonHeaders(string bearerToken, bool hasBody)
        {
            var headers = new Dictionary<string, IEnumerable<string>>
            {
                { "Accept", new Collection<string> { "application/json" } },
                { "Accept-Language", new Collection<string> { "en" } },
                { "Authorization", new Collection<string> { $"Bearer {bearerToken}" } },
                { "Channel-Id", new Collection<string> { IdGenerator.GenerateGuid(10, "N") } }
            };
            if (hasBody)
            {
                headers.Add("Content-Type", new Collection<string> { "application/json" });
            }
            return headers;
        }

        /// <summary>
        /// The token service takes a form-encoded body and answers in JSON.
        /// </summary>
        public static IDictionary<string, IEnumerable<string>> FormEncodedPostHeaders(SollarelConnectionInfo sollarelInfo)
        {
            return new Dictionary<string, IEnumerable<string>>
            {
                { "Accept", new Collection<string> { "application/json" } },
                { "Accept-Language", new Collection<string> { sollarelInfo.Language } },
                { "Content-Type", new Collection<string> { "application/x-www-form-urlencoded" } },
                { "Channel-Id", new Collection<string> { IdGenerator.GenerateGuid(10, "N") } }
            };
        }
    }
}
