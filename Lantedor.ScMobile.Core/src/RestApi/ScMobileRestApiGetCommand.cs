/*
 * Base for GET commands against the mobile REST API that turn an XML reply into a T. The
 * constructors route subUrl through ScMobileApiHelper.ApiRoot and fall back to the helper's
 * default headers and timeout. OnExecuteAsync awaits the response and branches on it. A non-OK
 * status becomes an error result. XML goes through ParseXmlResponse, which checks for a fail
 * marker before GetResultFromResponse deserializes the body. HTML is deserialized directly.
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
    public abstract class ScMobileRestApiGetCommand<T> : RestApiGetCommand<T>
        where T : class
    {
        #region Constructors

        protected ScMobileRestApiGetCommand(TimeSpan timeout, Uri baseUri, string subUrl)
            : this(timeout, baseUri, subUrl, ScMobileApiHelper.DefaultGetHeaders())
        {
        }

        protected ScMobileRestApiGetCommand(TimeSpan timeout, Uri baseUri, string subUrl, IDictionary<string, IEnumerable<string>> headers)
            : base(timeout, baseUri, ScMobileApiHelper.ApiRoot(subUrl), headers)
        {
        }

        protected ScMobileRestApiGetCommand(Uri baseUri, string subUrl)
            : this(baseUri, subUrl, ScMobileApiHelper.DefaultGetHeaders())
        {
        }

        /// <summary>
        /// The overloads without a timeout end here and take
        /// ScMobileApiHelper.DefaultCommandTimeoutInSecs.
        /// </summary>
        protected ScMobileRestApiGetCommand(Uri baseUri, string subUrl, IDictionary<string, IEnumerable<string>> headers)
            : this(ScMobileApiHelper.DefaultCommandTimeoutInSecs, baseUri, subUrl, headers)
        {
        }

        #endregion

        #region RestApiCommand<T> Overrides

        protected override T GetResultFromResponse(HttpResponseInformation response)
        {
            if (string.IsNullOrEmpty(response.ContentType))
                throw new ArgumentException("Content type not set in response.");

            // Both XML and HTML bodies are parsed as XML into T. The content type must match
            // exactly, so a value with parameters, such as a charset, falls to the default case.
            switch (response.ContentType)
            {
                case "application/xml":
                case "text/html":
                    return ParseContent(response.Content);
                default:
                    throw new NotSupportedException("Content type not currently supported.");
            }
        }

        protected override async Task<RestApiCommandResult<T>> OnExecuteAsync(IRestApiRequest restApiRequest, CancellationToken? cancellationToken)
        {
            var httpResponse = await restApiRequest.RetrieveResponseAsync(cancellationToken).ConfigureAwait(false);

            // An HTTP failure is returned, not thrown, with the status code and the raw body. The
            // final argument is true here, whereas an API-level error passes false.
            if (httpResponse.StatusCode != HttpStatusCode.OK)
                return new RestApiCommandResult<T>(new RestApiResponseException((int)httpResponse.StatusCode, httpResponse.Content, true), ChannelId);

            switch (httpResponse.ContentType)
            {
                case "application/xml":
                    return ParseXmlResponse(httpResponse);
                case "text/html":
                    return new RestApiCommandResult<T>(GetResultFromResponse(httpResponse), ChannelId);
                // Unknown content types throw instead of producing an error result, so callers see
                // an exception.
                default:
                    throw new NotSupportedException(string.Format("Content type {0} not currently supported.", httpResponse.ContentType));
            }
        }

        #endregion

        #region Private Methods

        private static T ParseContent(string content)
        {
            return XmlExtensions.ConvertToXmlObject<T>(XElement.Parse(content));
        }

        private RestApiCommandResult<T> ParseXmlResponse(HttpResponseInformation response)
        {
            var xml = XElement.Parse(response.Content);
            // A reply whose root's first attribute is "fail" is an error envelope. Its first
            // descendant element is read as RspErrorXml to supply the code and the message.
            if (xml.FirstAttribute != null && xml.FirstAttribute.Value.Equals("fail"))
            {
                var errorXml = xml.Descendants().First().ConvertToXmlObject<RspErrorXml>();
                return new RestApiCommandResult<T>(new RestApiResponseException(errorXml.ErrorCode, errorXml.Message, false), ChannelId);
            }

            return new RestApiCommandResult<T>(GetResultFromResponse(response), ChannelId);
        }

        #endregion
    }
}
