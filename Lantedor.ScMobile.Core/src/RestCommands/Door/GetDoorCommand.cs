/*
 * Fetches one door from "Doors/{id}" and returns it as an Entities.Door, overriding OnExecuteAsync
 * like DoorEntitiesCommand. A non-200 status becomes a failed result with the status code and
 * body. A root whose first attribute is "fail" becomes a failed result built from RspErrorXml.
 * Otherwise the first descendant element is deserialized.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestApi;

namespace Lantedor.ScMobile.Core.RestCommands.Door
{
    public class GetDoorCommand : ScMobileAuthenticatedGetCommand<Entities.Door>
    {
        public GetDoorCommand(ConnectionInfo connectionInfo, Guid doorId) : base(connectionInfo,  GetSubUrl(doorId))
        {
        }

        protected override async Task<RestApiCommandResult<Entities.Door>> OnExecuteAsync(IRestApiRequest restApiRequest, CancellationToken? cancellationToken)
        {
            var result = await restApiRequest.RetrieveResponseAsync(cancellationToken);

            if (result.StatusCode != HttpStatusCode.OK)
            {
                return new RestApiCommandResult<Entities.Door>(new RestApiResponseException((int)result.StatusCode, result.Content, true), string.Empty);
            }

            var doc = XElement.Parse(result.Content);

            if (doc.FirstAttribute != null && doc.FirstAttribute.Value.Equals("fail")) //Request failed.
            {
                // The first descendant of the root, in document order, is read as the error
                // element.
                var rspError = doc.Descendants().First().ConvertToXmlObject<RspErrorXml>();
                return new RestApiCommandResult<Entities.Door>(new RestApiResponseException(rspError.ErrorCode, rspError.Message, false), string.Empty);
            }
          
            // The cast uses "as", so a deserialized object that is not an Entities.Door leaves
            // null in the result instead of throwing.
            return new RestApiCommandResult<Entities.Door>(doc.Descendants().FirstOrDefault().XmlDeserialize() as Entities.Door, string.Empty);
        }

        private static string GetSubUrl(Guid doorId)
        {
            return $"Doors/{doorId}";
        }
    }
}
