/*
 * Requests the bookmarks of one camera between two times and maps the XML reply to a
 * GetBookmarksCommandResult. The constructor fixes the camera URL and then adds the start and end
 * times as query-string parameters. GetResultFromResponse accepts only an exact application/xml
 * content type and deserializes the whole root element.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Http;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Entities.Automapper;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml;


namespace Lantedor.ScMobile.Core.RestCommands
{
    public class GetBookmarksCommand : ScMobileAuthenticatedGetCommand<GetBookmarksCommandResult>
    {
        #region Constructors

        public GetBookmarksCommand(ConnectionInfo connectionInfo, Guid cameraGuid, DateTime startTimeUtc, DateTime endTimeUtc)
            : base(connectionInfo, GetSubUrl(cameraGuid))
        {
            // The "s" format gives yyyy-MM-ddTHH:mm:ss with no offset and no fractions, so
            // milliseconds are dropped and the DateTime Kind is ignored; the caller must already
            // pass UTC values.
            QueryStringParameters.Add("startTime", startTimeUtc.ToString("s"));
            QueryStringParameters.Add("endTime", endTimeUtc.ToString("s"));
        }

        #endregion

        #region Instance methods

        protected override GetBookmarksCommandResult GetResultFromResponse(
           HttpResponseInformation response)
        {
            // A missing or empty content type is rejected before any parsing is attempted.
            if (string.IsNullOrEmpty(response.ContentType))
            {
                throw new ArgumentException("Content type not set in response.");
            }

            // The match is exact and case-sensitive, so a value carrying parameters such as a
            // charset fails it.
            if (response.ContentType == "application/xml")
            {
                // The root element itself is converted, unlike the camera info reply, where a
                // descendant element is searched.
                var xml = XElement.Parse(response.Content).ConvertToXmlObject<GetBookmarksCommandResultXml>();
                return AutoMapperFactory.SharedMapperInstance.Map<GetBookmarksCommandResultXml, GetBookmarksCommandResult>(xml);
            }

            throw new NotSupportedException("Content type not currently supported.");
        }

        #endregion

        #region Class methods

        private static string GetSubUrl(Guid cameraGuid)
        {
            // An empty camera Guid is refused before the base command is built.
            if (cameraGuid == Guid.Empty)
                throw new ArgumentException("cameraGuid should not be empty", "cameraGuid");

            return string.Format(CultureInfo.InvariantCulture, "Cameras/{0}/Bookmarks", cameraGuid);
        }
        #endregion
    }
}
