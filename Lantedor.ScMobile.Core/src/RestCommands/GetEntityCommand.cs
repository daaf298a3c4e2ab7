using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands
{
    /// <summary>
    /// Get entity from the server using their unique identifier.
    /// </summary>
    public class GetEntityCommand : ScMobileAuthenticatedGetCommand<IEntity>
    {
        /// <summary>
        /// Sub url format.
        /// </summary>
        private const string m_subUrlFormat = "entity/{0}";

        /// <summary>
        /// Initializes a new instance of the <see cref="GetEntityCommand"/> class.
        /// </summary>
        /// <param name="connectionInfo">A connection object containing all information related to a specific connection.</param>
        /// <param name="entityId">The entity Id.</param>
        public GetEntityCommand(ConnectionInfo connectionInfo, Guid entityId) : base(connectionInfo, GetSubUrl(entityId))
        {
        }

        /// <summary>
        /// Does the actual execution of the command. Command is already prepared.
        /// </summary>
        /// <param name="restApiRequest">The request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// Rest Api command result.
        /// </returns>
        protected override async System.Threading.Tasks.Task<RestApiCommandResult<IEntity>> OnExecuteAsync(IRestApiRequest restApiRequest, System.Nullable<CancellationToken> cancellationToken)
        {
            var response = await restApiRequest.RetrieveResponseAsync(cancellationToken);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var xElementResult = XElement.Parse(response.Content);
                // A 200 reply may still report failure through a first attribute equal to "fail";
                // the error then sits in the first descendant.
                if (xElementResult.FirstAttribute != null && xElementResult.FirstAttribute.Value.Equals("fail"))
                {
                    var rspError = xElementResult.Descendants().First().ConvertToXmlObject<RspErrorXml>();
                    return new RestApiCommandResult<IEntity>(new RestApiResponseException(rspError.ErrorCode, rspError.Message, false), "");
                }

                // The entity is taken from the first descendant element. A reply with no
                // descendants passes null to the deserializer.
                var firstDescendant = xElementResult.Descendants().FirstOrDefault();
                var result = ScMobileRestApiSerializationHelper.XmlDeserialize(firstDescendant);
                return new RestApiCommandResult<IEntity>(result, "");
            }

            // Any status other than OK becomes a recoverable error holding the raw status code and
            // content.
            return new RestApiCommandResult<IEntity>(new RestApiResponseException((int) response.StatusCode, response.Content, true), "");
        }

        private static string GetSubUrl(Guid entityId)
        {
            // No check for an empty Guid here, unlike the camera commands; the id is formatted
            // into the path as it is.
            return string.Format(m_subUrlFormat, entityId);
        }
    }
}
