/*
 * Builds the authenticated GET request for one camera's information and turns the server's reply
 * into a CameraInfoCommandResult. The constructor validates the camera id and fixes the relative
 * URL before the base command exists. After the request runs, GetResultFromResponse accepts only
 * an XML reply, picks its cameraInfo element and maps it through the shared AutoMapper instance.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Http;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Entities.Automapper;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands
{
    public class CameraInfoCommand : ScMobileAuthenticatedGetCommand<CameraInfoCommandResult>
    {
        #region Constructors

        public CameraInfoCommand(ConnectionInfo connectionInfo, Guid cameraId)
            : base(connectionInfo, GetSubUrl(cameraId))
        {
        }

        #endregion

        #region Instance methods

        protected override CameraInfoCommandResult GetResultFromResponse(HttpResponseInformation response)
        {
            // A missing or empty content type is rejected before any parsing is attempted.
            if (string.IsNullOrEmpty(response.ContentType))
            {
                throw new ArgumentException("Content type not set in response.");
            }

            // The match is exact and case-sensitive, so a value carrying parameters, such as a
            // charset suffix, falls through to the NotSupportedException.
            if (response.ContentType == "application/xml")
            {
                // The element is searched at any depth, and the first one in document order wins.
                var cameraInfoXml = XElement.Parse(response.Content).Descendants("cameraInfo").FirstOrDefault().ConvertToXmlObject<CameraInfoCommandResultXml>();
                return AutoMapperFactory.SharedMapperInstance.Map<CameraInfoCommandResultXml, CameraInfoCommandResult>(cameraInfoXml);
            }

            throw new NotSupportedException("Content type not currently supported.");
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Static because it runs inside the base constructor call, before the instance exists.
        /// </summary>
        private static string GetSubUrl(Guid cameraId)
        {
            if (cameraId == Guid.Empty)
                throw new ArgumentException("CameraId should not be empty", "cameraId");

            // The Guid is written in its default hyphenated 32-digit form between the fixed path
            // segments.
            return string.Format(CultureInfo.InvariantCulture, "Cameras/{0}/Info", cameraId);
        }
        #endregion
    }
}
