/*
 * Creates REST requests per HTTP verb from a URI, timeout and headers. POST and PUT also take a
 * byte payload, and the streaming GET adds a read/write timeout. The persistent POST returns a
 * request that yields a multipart request for sending parts, not a finished response.
 */
using System;
using System.Collections.Generic;
using Lantedor.Mobile.Core.RestApi.Requests;

namespace Lantedor.Mobile.Core.RestApi
{
    public interface IRestApiRequestFactory
    {
        IRestApiRequest CreateRestApiGetRequest(Uri uri, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders);
        IRestApiRequest CreateRestApiStreamGetRequest(Uri uri, TimeSpan timeout, TimeSpan readWriteTimeout, IDictionary<string, IEnumerable<string>> requestHeaders);
        IRestApiRequest CreateRestApiDeleteRequest(Uri uri, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders);
        IRestApiRequest CreateRestApiPostRequest(Uri uri, byte[] payload, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders);
        IRestApiRequest CreateRestApiPutRequest(Uri uri, byte[] payload, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders);
        /// <summary>
        /// Unlike the other POST it takes no payload; data goes later through the multipart request
        /// it yields.
        /// </summary>
        IPersistentRestApiRequest CreatePersistentRestApiPostRequest(Uri uri, TimeSpan timeout, IDictionary<string, IEnumerable<string>> requestHeaders);
    }
}
