/*
 * Fetches the info record of one door at "Doors/{id}/Info". It maps the first "doorInfo" element
 * of the XML reply to DoorInfoCommandResult through the shared AutoMapper instance. A missing
 * content type throws ArgumentException, and any type other than exactly "application/xml" throws
 * NotSupportedException.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Http;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Entities.Automapper;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml.Door;

namespace Lantedor.ScMobile.Core.RestCommands.Door
{
    public class DoorInfoCommand : ScMobileAuthenticatedGetCommand<DoorInfoCommandResult>
    {
        public DoorInfoCommand(ConnectionInfo connectionInfo, Guid doorId) : base(connectionInfo, GetSubUrl(doorId))
        {
        }

        protected override DoorInfoCommandResult GetResultFromResponse(HttpResponseInformation response)
        {
            if (string.IsNullOrEmpty(response.ContentType))
            {
                throw new ArgumentException("Content type not set in response.");
            }

            if (response.ContentType == "application/xml")
            {
                var doc = XElement.Parse(response.Content);
                // Descendants searches the whole tree, so the "doorInfo" element may sit at any
                // depth; the first match in document order is used.
                var resultXml = doc.Descendants("doorInfo").FirstOrDefault().ConvertToXmlObject<DoorInfoCommandResultXml>();
                return AutoMapperFactory.SharedMapperInstance.Map<DoorInfoCommandResultXml, DoorInfoCommandResult>(resultXml);
            }
            throw new NotSupportedException("Content type not currently supported.");
        }

        private static string GetSubUrl(Guid doorId)
        {
            // Runs while the base-constructor arguments are evaluated, so an empty id throws
            // before any request is built.
            if (doorId == Guid.Empty)
            {
                throw new ArgumentException("DoorId should not be empty", nameof(doorId));
            }

            return string.Format(CultureInfo.InvariantCulture, "Doors/{0}/Info", doorId);
        }
    }
}
