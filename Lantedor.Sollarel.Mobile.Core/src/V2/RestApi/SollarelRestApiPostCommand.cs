using System;
using System.Text;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;

namespace Lantedor.Sollarel.Mobile.Core.V2.RestApi
{
    /// <summary>
    /// A portal V2 call: POST {portal}/api/MobileAppsV2/Clients/{command}. The request is written in
    /// the connection's content type and the response is read by its own content type.
    /// </summary>
    public abstract class SollarelRestApiPostCommand<TRequest, TResult> : RestApiPostCommand<TResult>
        where TRequest : class
        where TResult : class
    {
        protected SollarelRestApiPostCommand(SollarelConnectionInfo sollarelInfo, string command, byte[] payload)
            : this(SollarelApiHelper.DefaultCommandTimeoutInSecs, sollarelInfo, $"{sollarelInfo.BaseUrlPath}/{command}", payload)
        {
        }

        /// <summary>
        /// For portal calls outside the MobileAppsV2 path; subUrl is taken from the portal root.
        /// </summary>
        protected SollarelRestApiPostCommand(TimeSpan timeout, SollarelConnectionInfo sollarelInfo, string subUrl, byte[] payload)
            : base(timeout, sollarelInfo.ConnectionUri, subUrl, payload, SollarelApiHelper.AuthenticatedPostHeaders(sollarelInfo))
        {
        }

        /// <summary>
        /// XML bodies use the data contract names (the request types carry only DataContract
        /// attributes); JSON bodies use the same names through Json.NET.
        /// </summary>
        protected static byte[] SerializePayload(TRequest request, string contentType)
        {
            switch (contentType)
            {
                case "application/xml":
                    return Encoding.UTF8.GetBytes(SerializationHelper.ToXml(request, SerializerType.DataContract).ToString());
                case "application/json":
                    return Encoding.UTF8.GetBytes(SerializationHelper.ToJson(request));
                default:
                    throw new NotSupportedException("Content type not currently supported.");
            }
        }
    }
}
