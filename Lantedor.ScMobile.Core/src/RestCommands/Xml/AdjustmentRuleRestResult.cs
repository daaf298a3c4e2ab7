/*
 * XmlSerializer mapping for a timezoneadjustmentrule element: a time zone id, a year, and the
 * adjustment spans, read from span items inside a spans wrapper element.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    [XmlRoot("timezoneadjustmentrule", IsNullable = false)]
    public class AdjustmentRuleRestResult
    {
        [XmlArray("spans")]
        [XmlArrayItem("span")]
        public List<AdjustmentSpanRestResult> TimeZoneAdjustmentSpans { get; set; }

        [XmlElement("timezoneid", IsNullable = false)]
        public string TimezoneId { get; set; }

        [XmlElement("year", IsNullable = false)]
        public int Year { get; set; }
    }
}
