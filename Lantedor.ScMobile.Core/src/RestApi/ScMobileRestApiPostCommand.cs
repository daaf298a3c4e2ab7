/*
 * Base for POST commands against the mobile REST API that send a byte payload and turn the XML
 * reply into a T. The constructors route subUrl through ScMobileApiHelper.ApiRoot and default the
 * timeout, and the overload without a timeout adds the default POST headers. OnExecuteAsync
 * returns HTTP and API errors as results, as the GET variant does, but it checks only the status
 * code before parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestApi
{
    public abstract class ScMobileRestApiPostCommand<T> : RestApiPostCommand<T>
        where T : class
    {
        #region Constructors

        protected ScMobileRestApiPostCommand(TimeSpan timeout, Uri baseUri, string subUrl, byte[] payload)
            : this(timeout, baseUri, subUrl, payload, ScMobileApiHelper.DefaultGetHeaders())
        {
        }

        protected ScMobileRestApiPostCommand(TimeSpan timeout, Uri baseUri, string subUrl, byte[] payload, IDictionary<string, IEnumerable<string>> headers)
            : base(timeout, baseUri, ScMobileApiHelper.ApiRoot(subUrl), payload, headers)
        {
        }

        protected ScMobileRestApiPostCommand(Uri baseUri, string subUrl, byte[] payload)
            : this(baseUri, subUrl, payload, ScMobileApiHelper.DefaultPostHeaders())
        {
        }

        protected ScMobileRestApiPostCommand(Uri baseUri, string subUrl, byte[] payload, IDictionary<string, IEnumerable<string>> headers)
            : this(ScMobileApiHelper.DefaultCommandTimeoutInSecs, baseUri, subUrl, payload, headers)
        {
        }

        #endregion

        #region RestApiPostCommand<T> Overrides

        protected override T GetResultFromResponse(HttpResponseInformation response)
        {
            if (string.IsNullOrEmpty(response.ContentType))
                throw new ArgumentException("Content type not set in response.");

            // Only an exact "application/xml" is accepted; HTML or a type with parameters throws
            // NotSupportedException.
            if (response.ContentType == "application/xml")
            {
                return XmlExtensions.ConvertToXmlObject<T>(XElement.Parse(response.Content));
            }

            throw new NotSupportedException("Content type not currently supported.");
        }

        protected override async Task<RestApiCommandResult<T>> OnExecuteAsync(IRestApiRequest restApiRequest, CancellationToken? cancellationToken)
        {
            var httpResponse = await restApiRequest.RetrieveResponseAsync(cancellationToken).ConfigureAwait(false);

            // A 200 body is parsed as XML before the content type is checked. A non-XML body, such
            // as empty text, therefore throws from XElement.Parse here and never reaches that
            // check.
            if (httpResponse.StatusCode == HttpStatusCode.OK)
            {
                var xml = XElement.Parse(httpResponse.Content);
                // A root whose first attribute is "fail" carries an error. Its first descendant is
                // read as RspErrorXml and returned as an API error flagged false.
                if (xml.FirstAttribute != null && xml.FirstAttribute.Value.Equals("fail"))
                {
                    var errorXml = xml.Descendants().First().ConvertToXmlObject<RspErrorXml>();
                    return new RestApiCommandResult<T>(new RestApiResponseException(errorXml.ErrorCode, errorXml.Message, false), ChannelId);
                }

                return new RestApiCommandResult<T>(GetResultFromResponse(httpResponse), ChannelId);
            }

            // Any other status is returned as an error holding the code and the raw body, flagged
            // true.
            return new RestApiCommandResult<T>(new RestApiResponseException((int)httpResponse.StatusCode, httpResponse.Content, true), ChannelId);
        }

        #endregion
    }
}
