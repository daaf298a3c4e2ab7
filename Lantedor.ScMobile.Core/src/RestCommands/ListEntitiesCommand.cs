/*
 * Builds and runs a paged, authenticated GET that lists entities and turns the XML reply into a
 * ListEntitiesCommandResult. The constructor resolves the path and fills QueryStringParameters
 * with paging, an optional type filter and an optional name filter. OnExecuteAsync then sends the
 * request, separates server-reported failures from data, and deserializes each child of the
 * entities element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Http;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Data;
using Lantedor.ScMobile.Core.Authentication;

namespace Lantedor.ScMobile.Core.RestCommands
{
    public abstract class ListEntitiesCommand : ScMobileAuthenticatedGetCommand<ListEntitiesCommandResult>
    {
        protected ListEntitiesCommand(int count, int start, Guid guid, string subUrl, ICollection<EntityType> typeFilter, string searchFilter, ConnectionInfo connectionInfo) :
            base(connectionInfo, GetSubUrl(subUrl, guid))
        {
            // Invariant culture keeps the paging numbers as plain digits whatever the device
            // locale is.
            QueryStringParameters.Add(new KeyValuePair<string, string>("count", count.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            QueryStringParameters.Add(new KeyValuePair<string, string>("start", start.ToString(System.Globalization.CultureInfo.InvariantCulture)));

            if (typeFilter != null && typeFilter.Count > 0)
            {
                var filter = new StringBuilder();
                filter.Append("types:");
                foreach (var entityType in typeFilter)
                {
                    // Only Camera, Door and Area map to tokens, and other EntityType values are
                    // skipped. For example, {Camera, Area} gives "types:camera,area," with the
                    // trailing comma kept.
                    switch (entityType)
                    {
                        case EntityType.Camera:
                            filter.Append("camera,");
                            break;

                        case EntityType.Door:
                            filter.AppendFormat("door,");
                            break;

                        case EntityType.Area:
                            filter.AppendFormat("area,");
                            break;
                    }
                }
                // A collection holding only unmapped types leaves just the prefix, so no filter
                // parameter is sent.
                if (filter.Length > "types:".Length)
                {
                    QueryStringParameters.Add(new KeyValuePair<string, string>("filter", filter.ToString()));
                }
            }

            // Add the name filter, if specified
            if (!string.IsNullOrEmpty(searchFilter))
            {
                QueryStringParameters.Add(new KeyValuePair<string, string>("name", searchFilter));
            }
        }

        protected override async Task<RestApiCommandResult<ListEntitiesCommandResult>> OnExecuteAsync(IRestApiRequest restApiRequest, CancellationToken? cancellationToken)
        {
            var response = await restApiRequest.RetrieveResponseAsync(cancellationToken);

            // 200 OK
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var xmlResult = XElement.Parse(response.Content);

                // Error
                if (xmlResult.FirstAttribute != null && xmlResult.FirstAttribute.Value.Equals("fail"))
                {
                    // When the root's first attribute is exactly "fail", its first descendant
                    // holds the error. That error becomes a RestApiResponseException with the flag
                    // set to false.
                    var error = xmlResult.Descendants().First().ConvertToXmlObject<RspErrorXml>();

                    return new RestApiCommandResult<ListEntitiesCommandResult>(new RestApiResponseException(error.ErrorCode, error.Message, false), "");
                }

                // Success

                // Get the Entities element
                var entitiesElement = xmlResult.Descendants("entities").First();

                // Total items available
                var totalItems = Convert.ToInt32(entitiesElement.Attributes("total").First().Value);

                // List of entities
                var entities = new List<IEntity>();

                // Each direct child of entities is one entity, kept in document order. A missing
                // entities element or total attribute would already have thrown from First.
                foreach (var entityElement in entitiesElement.Elements())
                {
                    // Deserialize the current entity
                    var entity = ScMobileRestApiSerializationHelper.XmlDeserialize(entityElement);
                    entities.Add(entity);
                }

                // totalItems is the server's overall count and can be larger than the number of
                // entities in this page.
                return new RestApiCommandResult<ListEntitiesCommandResult>(new ListEntitiesCommandResult(totalItems, entities), "");
            }

            // Any status other than 200 becomes an exception carrying the numeric status code and
            // the raw body, with the flag set to true.
            return new RestApiCommandResult<ListEntitiesCommandResult>(new RestApiResponseException((int)response.StatusCode, response.Content, true), "");
        }


        /// <summary>
        /// With a non-empty Guid, string.Format fills the {0} placeholder of subUrl with the
        /// hyphenated Guid. Guid.Empty returns the template untouched.
        /// </summary>
        private static string GetSubUrl(string subUrl, Guid guid)
        {
            return guid != Guid.Empty ? string.Format(subUrl, guid) : subUrl;
        }
    }
}
