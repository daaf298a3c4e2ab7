/*
 * Fetches the sides of one door and returns them with the server's total count. It overrides
 * OnExecuteAsync and reads the raw response itself. A non-200 status becomes a failed result
 * carrying the status code and body. A root whose first attribute is "fail" becomes a failed
 * result built from the error element. Otherwise the "entities" element is read.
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
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Lantedor.ScMobile.Core.RestCommands.Xml.Door;
using Lantedor.ScMobile.Core.Authentication;

namespace Lantedor.ScMobile.Core.RestCommands.Door
{
    public class DoorEntitiesCommand : ScMobileAuthenticatedGetCommand<DoorEntitiesResult>
    {
        public DoorEntitiesCommand(ConnectionInfo connectionInfo, Guid doorId) : base(connectionInfo, GetSubUrl(doorId))
        {
        }

        protected override async Task<RestApiCommandResult<DoorEntitiesResult>> OnExecuteAsync(IRestApiRequest restApiRequest, CancellationToken? cancellationToken)
        {
            var result = await restApiRequest.RetrieveResponseAsync(cancellationToken);

            if (result.StatusCode != HttpStatusCode.OK)
            {
                return new RestApiCommandResult<DoorEntitiesResult>(new RestApiResponseException((int)result.StatusCode, result.Content, true), string.Empty);
            }

            var doc = XElement.Parse(result.Content);

            if (doc.FirstAttribute != null && doc.FirstAttribute.Value.Equals("fail")) //Request failed.
            {
                // The first descendant of the root, in document order, is read as the error
                // element.
                var rspError = doc.Descendants().First().ConvertToXmlObject<RspErrorXml>();
                return new RestApiCommandResult<DoorEntitiesResult>(new RestApiResponseException(rspError.ErrorCode, rspError.Message, false), string.Empty);
            }

            var entitiesXml = doc.Descendants("entities").First();
            // The total comes from the "total" attribute, not from the number of child elements. A
            // missing element or attribute makes First throw, and a non-numeric value makes
            // Convert.ToInt32 throw.
            var totalCount = Convert.ToInt32(entitiesXml.Attributes("total").First().Value);

            var entities = new List<DoorSide>();
            foreach (var element in entitiesXml.Elements())
            {
                // Each child element is deserialized as a DoorSide, in document order.
                var entity = element.XmlDeserializeDoorSide();
                entities.Add(entity);
            }

            return new RestApiCommandResult<DoorEntitiesResult>(new DoorEntitiesResult(totalCount, entities), string.Empty);
        }

        private static string GetSubUrl(Guid doorId)
        {
            // Any guid is accepted here, including Guid.Empty.
            return $"Doors/{doorId}/Entities";
        }
    }
}
