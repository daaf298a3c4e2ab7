/*
 * Asks a remote locator service for the base URL of a named resource. The constructor cuts the
 * supplied address down to scheme and host, resolves an HTTP client from the container and sets
 * fixed JSON, language and Channel-Id headers on it. IsValidUriAsync probes a candidate host by
 * requesting the portal resource and reports whether a non-empty list came back.
 * GetSollarelApiEndPointAsync requests a named resource from BaseAddress and turns the first
 * entry's Value into a LocatorServiceApiEndPoint. Both build the request on ApiPath and report
 * request and parsing failures by logging and returning false or an error result.
 */
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.Data;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;

namespace Lantedor.Sollarel.Mobile.Core.RestApi
{
    public class LocationServiceProxy : ILocationServiceProxy
    {
        #region fields
        /// <summary>
        /// Both methods replace the path of their target address with this, so any path already in
        /// that address is dropped.
        /// </summary>
        private const string ApiPath = "api/v1/public/Services/lantedor";

        private Uri m_baseAddress;
        private IHttpClientProxy m_httpClient;
        public Uri BaseAddress
        {
            get
            {
                return m_baseAddress;
            }

            set
            {
                // Assigns only when the string forms differ, so an equal address keeps the
                // existing instance.
                if (value.ToString() != m_baseAddress.ToString())
                {
                    m_baseAddress = value;
                }
            }
        }
        #endregion
        public LocationServiceProxy(string baseAddress)
        {
            var uri = new Uri(baseAddress);
            // Keeps only scheme and host, so any port, path or query in baseAddress is dropped and
            // later requests use the scheme's default port.
            m_baseAddress =new Uri($"{uri.Scheme}://{uri.Host}");
            m_httpClient = DependencyResolver.Container.Resolve<IHttpClientProxy>();
            // These headers are set once on the client for all its later requests. The Channel-Id
            // is generated here, so every request from this proxy instance carries the same value.
            m_httpClient.RequestHeaders = new Dictionary<string, IEnumerable<string>>
            {
                {
                    @"Accept", new Collection<string>
                    {
                        @"application/json"
                    }
                },
                {
                    @"Accept-Language", new Collection<string>
                    {
                        @"en"
                    }
                },
                {
                    @"Content-Type", new Collection<string>
                    {
                        @"application/json"
                    }
                },
                {
                    "Channel-Id", new Collection<string>
                    {
                        IdGenerator.GenerateGuid(10, "N")
                    }
                }
            };
        }
        /// <summary>
        /// Validate the Uri is a valid Lantedor Sollarel Uri
        /// </summary>
        /// <param name="uri">URI to test</param>
        public async Task<bool> IsValidUriAsync(Uri uri, CancellationToken cancellationToken)
        {
            // Rejects a malformed or non-absolute address before any network call.
            if (!Uri.IsWellFormedUriString(uri.AbsoluteUri, UriKind.Absolute))
                return false;
            try
            {
                // Unlike the constructor, this keeps the candidate's scheme, host and port, and
                // swaps only the path and query for the fixed portal lookup.
                var builder = new UriBuilder(uri)
                {
                    Path = ApiPath,
                    Query = @"ProviderName=lantedor&ResourceName=portal&ServiceName=baseurl&Accessibility=public"
                };
                var response = await m_httpClient.GetAsync(builder.Uri, cancellationToken);
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    Logger.TraceWarning(@"channelId: {0} - LocationServiceProxy - TestUriForLocator: error getting endpoint. Http status {1}", response.ChannelId, response.StatusCode);
                    return false;
                }

                var json = response.Content;
                // Only the first entry is used; an empty list gives null and the check below
                // returns false.
                var result = SerializationHelper.ParseJson<List<LocationServiceModel>>(json).FirstOrDefault();
                if (result == null)
                {
                    Logger.TraceWarning(@"channelId: {0} - LocationServiceProxy - IsValidUriAsync: empty result", response.ChannelId);
                    return false;
                }
                // A host counts as valid when it answers OK with at least one entry; the entry's
                // contents are not checked.
                return true;
            }
            catch (Exception e)
            {
                // Any exception, including cancellation through the token, ends as false rather
                // than propagating.
                Logger.TraceWarning(@"LocationServiceProxy - IsValidUriAsync: error getting endpoint. Exception {0}", e);
                return false;
            }
        }

        public async Task<RestApiCommandResult<LocatorServiceApiEndPoint>> GetSollarelApiEndPointAsync(string resourceName)
        {
            try
            {
                // The check sits inside the try, so a null or empty name comes back as an error
                // result instead of a thrown exception.
                if (string.IsNullOrEmpty(resourceName))
                    throw new ArgumentNullException(nameof(resourceName));
                var query = "ProviderName=lantedor&ResourceName=" + resourceName + "&ServiceName=baseurl&Accessibility=public";
                var builder = new UriBuilder(BaseAddress)
                {
                    Path = ApiPath,
                    Query = query
                };

                Logger.TraceInformation($"Accessing locator service: {BaseAddress?.ToString()} for resource: {resourceName}");
                // No cancellation token is passed here, unlike in IsValidUriAsync.
                var response = await m_httpClient.GetAsync(builder.Uri);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    Logger.TraceWarning(@"channelId: {0} - LocationServiceProxy error getting endpoint. Http status {1}", response.ChannelId, response.StatusCode);
                    // The response body becomes the exception message, and the channel id is left
                    // empty.
                    return new RestApiCommandResult<LocatorServiceApiEndPoint>(new Exception(response.Content), "");
                }

                var json = response.Content;
                var model = SerializationHelper.ParseJson<List<LocationServiceModel>>(json).FirstOrDefault();
                if (model == null)
                    return new RestApiCommandResult<LocatorServiceApiEndPoint>(new Exception("Empty result"), response.ChannelId);

                // LastAccessDateTime is stamped with the current UTC time. A missing or relative
                // Value makes the Uri constructor throw, which the catch below turns into an error
                // result.
                var result = new LocatorServiceApiEndPoint
                {
                    ApiId = model.ResourceName,
                    LastAccessDateTime = DateTime.UtcNow,
                    RestUrl = new Uri(model.Value)
                };
                return new RestApiCommandResult<LocatorServiceApiEndPoint>(result, response.ChannelId);
            }
            catch (Exception e)
            {
                Logger.TraceWarning(@"LocationServiceProxy error getting endpoint. Exception {0}", e);
                // Any failure is returned as the exception itself with an empty channel id.
                return new RestApiCommandResult<LocatorServiceApiEndPoint>(e, "");
            }
        }
    }
}
