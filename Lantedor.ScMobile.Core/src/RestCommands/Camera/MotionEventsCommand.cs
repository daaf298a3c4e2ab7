/*
 * Fetches the motion events of one camera over a time range and maps the XML reply to
 * MotionEventsResult through the shared AutoMapper instance. The constructor puts the range and a
 * whole-second precision into the query string. GetResultFromResponse parses the reply only when
 * its content type is exactly "application/xml".
 */
using System;
using System.Globalization;
using static System.Math;
using System.Xml.Linq;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Http;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Entities.Automapper;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.RestCommands.Camera
{
    public class MotionEventsCommand : ScMobileAuthenticatedGetCommand<MotionEventsResult>
    {
        public MotionEventsCommand(ConnectionInfo connectionInfo, Guid cameraGuid, DateTime startTimeUtc, DateTime endTimeUtc, TimeSpan precision)
            : base(connectionInfo, GetSubUrl(cameraGuid))
        {
            // The "s" format gives "yyyy-MM-ddTHH:mm:ss" with no offset and no fractional seconds.
            // The values are sent as given, with no time-zone conversion here.
            QueryStringParameters.Add("startTime", startTimeUtc.ToString("s"));
            QueryStringParameters.Add("endTime", endTimeUtc.ToString("s"));
            if (precision.TotalSeconds < 1)
            {
                precision = TimeSpan.FromSeconds(1);
            }
            // Math.Round uses banker's rounding. So 0.3 s is first raised to 1, 1.4 s gives 1, 2.5
            // s gives 2 and 3.5 s gives 4.
            var roundedSeconds = Convert.ToUInt32(Round(precision.TotalSeconds));
            QueryStringParameters.Add("precision", roundedSeconds.ToString());
        }

        protected override MotionEventsResult GetResultFromResponse(HttpResponseInformation response)
        {
            if (string.IsNullOrEmpty(response.ContentType))
            {
                throw new ArgumentException("Content type not set in response.");
            }

            // The comparison is exact, so a content type carrying extra parameters, such as a
            // charset, falls through to NotSupportedException.
            if (response.ContentType == "application/xml")
            {
                var doc = XElement.Parse(response.Content);
                var resultXml = doc.ConvertToXmlObject<MotionEventsResultXml>();
                return AutoMapperFactory.SharedMapperInstance.Map<MotionEventsResultXml, MotionEventsResult>(resultXml);
            }
            throw new NotSupportedException("Content type not currently supported.");
        }

        private static string GetSubUrl(Guid cameraGuid)
        {
            if (cameraGuid == Guid.Empty)
            {
                throw new ArgumentException("cameraGuid should not be empty", nameof(cameraGuid));
            }

            return string.Format(CultureInfo.InvariantCulture, "Cameras/{0}/MotionEvents", cameraGuid);
        }
    }
}
