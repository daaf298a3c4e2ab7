/*
 * Builds the relative API path and the HTTP header sets that command classes pass to their base
 * request types. Each builder returns a new dictionary, so a caller can add entries without
 * affecting other requests. Each call also draws a fresh Channel-Id from IdGenerator. The
 * authenticated variants start from the matching default set and add an Authorization value of the
 * form "SessionId {id}", read from connectionInfo.MobileSession when the headers are built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Http;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestApi;
using System.Net;

namespace Lantedor.ScMobile.Core.RestApi
{
    public static class ScMobileApiHelper
    {
        /// <summary>
        /// Request timeout of 120 seconds, used by DoorEventStreamCommand and the persistent
        /// authenticated post command. Because it is a mutable static field, a new value affects
        /// every command built after the change.
        /// </summary>
        public static TimeSpan DefaultCommandTimeoutInSecs = TimeSpan.FromSeconds(120);

        const string root = "gscmapi";
        /// <summary>
        /// Prefixes a sub-URL with the API root. For example, "Doors/abc/Eventstream" becomes
        /// "gscmapi/Doors/abc/Eventstream". No slash is trimmed, so a leading slash in subUrl gives
        /// a double slash.
        /// </summary>
        public static string ApiRoot(string subUrl)
        {
            return $"{root}/{subUrl}";
        }

        public static IDictionary<string, IEnumerable<string>> AuthenticatedGetHeaders(ConnectionInfo connectionInfo)
        {
            var headers = DefaultGetHeaders();
            // Authorization is added after the defaults, which have no Authorization key, so
            // Dictionary.Add meets no duplicate. Both connectionInfo and its MobileSession are
            // dereferenced here and must be non-null.
            headers.Add("Authorization", new Collection<string> { string.Format("SessionId {0}", connectionInfo.MobileSession.Id) });
            return headers;
        }

        public static IDictionary<string, IEnumerable<string>> AuthenticatedGetStreamHeaders(ConnectionInfo connectionInfo)
        {
            return new Dictionary<string, IEnumerable<string>>
            {
                { "Accept", new Collection<string>{ "*/*" } },
                { "Accept-Language", new Collection<string>{ "en" } },
                { "Authorization", new Collection<string>{ string.Format("SessionId {0}", connectionInfo.MobileSession.Id) } },
                { "Channel-Id", new Collection<string>{ IdGenerator.GenerateGuid(10, "N") } }
            };
        }

        public static IDictionary<string, IEnumerable<string>> AuthenticatedMultipartPostHeaders(ConnectionInfo connectionInfo, string boundary)
        {
            var headers = DefaultMultipartPostHeaders(boundary);
            headers.Add("Authorization", new Collection<string>{ string.Format("SessionId {0}", connectionInfo.MobileSession.Id) });
            return headers;
        }

        public static IDictionary<string, IEnumerable<string>> AuthenticatedPostHeaders(ConnectionInfo connectionInfo)
        {
            var headers = DefaultPostHeaders();
            headers.Add("Authorization", new Collection<string> { string.Format("SessionId {0}", connectionInfo.MobileSession.Id) });
            return headers;
        }

        public static IDictionary<string, IEnumerable<string>> DefaultGetHeaders()
        {
            return new Dictionary<string, IEnumerable<string>>
            {
                { "Accept", new Collection<string>{ "application/xml" } },
                { "Accept-Language", new Collection<string>{ "en" } },
                { "Channel-Id", new Collection<string>{ IdGenerator.GenerateGuid(10, "N") } }
            };
        }

        public static IDictionary<string, IEnumerable<string>> DefaultMultipartPostHeaders(string boundary)
        {
            // The boundary is appended to the content type, so boundary "b1" gives
            // "multipart/x-mixed-replace;boundary=b1". The body is sent chunked, so no
            // Content-Length is set here.
            return new Dictionary<string, IEnumerable<string>>
            {
                { "Accept", new Collection<string>{ "*/*" } },
                { "Accept-Language", new Collection<string>{ "en" } },
                { "Transfer-Encoding", new Collection<string>{ "chunked" } },
                { "Content-Type", new Collection<string>{ string.Format("{0};boundary={1}", "multipart/x-mixed-replace", boundary) } },
                { "Channel-Id", new Collection<string>{ IdGenerator.GenerateGuid(10, "N") } }
            };
        }

        public static IDictionary<string, IEnumerable<string>> DefaultPostHeaders()
        {
            return new Dictionary<string, IEnumerable<string>>
            {
                { "Accept", new Collection<string>{ "application/xml" } },
                { "Accept-Language", new Collection<string>{ "en" } },
                { "Content-Type", new Collection<string>{ "application/xml" } },
                { "Channel-Id", new Collection<string>{ IdGenerator.GenerateGuid(10, "N") } }
            };
        }   
    }
}
