/*
 * XML-serializable shapes for persisted timezone data: a PersistedTimezones root holds a list of
 * AdjustmentRule entries, each tagged with a timezone id and a year and holding a list of
 * AdjustmentSpan records. Each span stores its UTC start and end as strings in the sortable "s"
 * format, which is what XmlSerializer reads and writes. Those strings are exposed as DateTime
 * through lazily parsed backing fields. Local times are derived by adding the span's offset in
 * minutes to the UTC values.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using System.Globalization;

namespace Lantedor.ScMobile.Core {
    [XmlRoot("timezoneadjustmentrule", IsNullable = false)]
    public class AdjustmentRule {
        [XmlArray("spans")]
        [XmlArrayItem("span")]
        public List<AdjustmentSpan> TimeZoneAdjustmentSpans { get; set; }

        [XmlElement("timezoneid", IsNullable = false)]
        public string TimezoneId { get; set; }

        [XmlElement("year", IsNullable = false)]
        public int Year { get; set; }
    }

    [XmlRoot("adjustmentspan", IsNullable = false)]
    public class AdjustmentSpan {
        /// <summary>
        /// These parse the string forms on first read and then cache the result, so the string must
        /// be set before the date is first read; a later change to the string alone is not seen by
        /// the date.
        /// </summary>
        private Lazy<DateTime> m_lazyUtcEnd;
        private Lazy<DateTime> m_lazyUtcStart;

        public AdjustmentSpan() {
            m_lazyUtcStart = new Lazy<DateTime>(() => {
                var value = UtcStartDateAsString;
                // A missing or empty string gives default(DateTime) rather than throwing.
                if (string.IsNullOrEmpty(value)) {
                    return default(DateTime);
                }
                // The "s" format is the sortable pattern, e.g. "2021-03-28T01:00:00"; any other
                // layout makes ParseExact throw when the date is first read.
                return DateTime.ParseExact(value, format: "s", provider: CultureInfo.InvariantCulture);
            });
            m_lazyUtcEnd = new Lazy<DateTime>(() => {
                var value = UtcEndDateAsString;
                if (string.IsNullOrEmpty(value)) {
                    return default(DateTime);
                }
                return DateTime.ParseExact(value, format: "s", provider: CultureInfo.InvariantCulture);
            });
        }

        [XmlIgnore]
        public DateTime LocalEndDate {
            get {
                // E.g. a UtcEndDate of 2021-10-31T01:00:00 with UtcOffsetMinutes 60 gives a local
                // end of 2021-10-31T02:00:00; a negative offset moves it earlier.
                return UtcEndDate.AddMinutes(UtcOffsetMinutes);
            }
        }

        [XmlIgnore]
        public DateTime LocalStartDate {
            get {
                return UtcStartDate.AddMinutes(UtcOffsetMinutes);
            }
        }

        [XmlIgnore]
        public DateTime UtcEndDate {
            get {
                return m_lazyUtcEnd.Value;
            }
            set {
                // Setting the date replaces the cached value and rewrites the string, which keeps
                // both forms in step for serialization.
                m_lazyUtcEnd = new Lazy<DateTime>(() => value);
                UtcEndDateAsString = value.ToString("s", CultureInfo.InvariantCulture);
            }
        }

        [XmlElement("utcend")]
        public string UtcEndDateAsString { get; set; }

        [XmlElement("utcoffset", IsNullable = false)]
        public int UtcOffsetMinutes { get; set; }

        [XmlIgnore]
        public DateTime UtcStartDate {
            get {
                return m_lazyUtcStart.Value;
            }
            set {
                m_lazyUtcStart = new Lazy<DateTime>(() => value);
                UtcStartDateAsString = value.ToString("s", CultureInfo.InvariantCulture);
            }
        }
        [XmlElement("utcstart")]
        public string UtcStartDateAsString { get; set; }

        [XmlElement("abbr")]
        public string TimezoneAbbreviation { get; set; }

        public override string ToString() {
            return $"from {LocalStartDate.ToString("s", CultureInfo.InvariantCulture)} (UTC {UtcStartDate.ToString("s", CultureInfo.InvariantCulture)}) to {LocalEndDate.ToString("s", CultureInfo.InvariantCulture)} (UTC {UtcEndDate.ToString("s", CultureInfo.InvariantCulture)}) offset = {UtcOffsetMinutes} mins";
        }
    }

    [XmlRoot("timezones")]
    public class PersistedTimezones {
        [XmlArray("timezoneinfos")]
        [XmlArrayItem("timezoneinfo")]
        public List<AdjustmentRule> TimezoneInfos { get; set; }

        public PersistedTimezones() {
            TimezoneInfos = new List<AdjustmentRule>();
        }
    }
}
