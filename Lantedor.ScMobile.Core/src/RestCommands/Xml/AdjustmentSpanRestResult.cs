/*
 * XmlSerializer mapping for one time zone adjustment span whose start and end travel as "s"-format
 * strings. Typed UTC dates are parsed lazily from those strings on first read, and local dates add
 * the UTC offset in minutes. Setting a typed date rewrites its string, so both sides stay in step.
 */
using System;
using Lantedor.Mobile.Core.Data;
using System.Xml.Serialization;
using System.Globalization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    [XmlRoot("adjustmentspan", IsNullable = false)]
    public class AdjustmentSpanRestResult
    {
        /// <summary>
        /// Lazy holders for the parsed dates. The constructor seeds them with parsers, and the
        /// DateTime setters replace them with fixed values.
        /// </summary>
        private Lazy<DateTime> m_lazyUtcEnd;
        private Lazy<DateTime> m_lazyUtcStart;

        [XmlIgnore]
        public DateTime LocalEndDate
        {
            get
            {
                // For example, a UTC end of 10:00 with UtcOffsetMinutes of -300 gives a local end
                // of 05:00.
                return UtcEndDate.AddMinutes(UtcOffsetMinutes);
            }
        }

        [XmlIgnore]
        public DateTime LocalStartDate
        {
            get
            {
                return UtcStartDate.AddMinutes(UtcOffsetMinutes);
            }
        }

        [XmlElement("abbr")]
        public string TimezoneAbbreviation { get; set; }

        [XmlIgnore]
        public DateTime UtcEndDate
        {
            get
            {
                return m_lazyUtcEnd != null ? m_lazyUtcEnd.Value : default(DateTime);
            }
            set
            {
                // The new Lazy returns the given value directly, and the string is rewritten in
                // the sortable yyyy-MM-ddTHH:mm:ss form.
                m_lazyUtcEnd = new Lazy<DateTime>(() => value);
                UtcEndDateAsString = value.ToString("s", CultureInfo.InvariantCulture);
            }
        }

        [XmlElement("utcend")]
        public string UtcEndDateAsString { get; set; }

        [XmlElement("utcoffset", IsNullable = false)]
        public int UtcOffsetMinutes { get; set; }

        [XmlIgnore]
        public DateTime UtcStartDate
        {
            get
            {
                return m_lazyUtcStart != null ? m_lazyUtcStart.Value : default(DateTime);
            }
            set
            {
                m_lazyUtcStart = new Lazy<DateTime>(() => value);
                UtcStartDateAsString = value.ToString("s", CultureInfo.InvariantCulture);
            }
        }

        [XmlElement("utcstart")]
        public string UtcStartDateAsString { get; set; }

        public AdjustmentSpanRestResult()
        {
            // Parsing waits until first read because the serializer fills the string properties
            // after construction. The result is then cached, so later changes to the string alone
            // are not seen. A null or empty string yields DateTime.MinValue, and any form other
            // than "s" makes ParseExact throw FormatException.
            m_lazyUtcStart = new Lazy<DateTime>(
              () =>
              {
                  var dateAsString = UtcStartDateAsString;
                  return string.IsNullOrEmpty(dateAsString) ? default(DateTime) : DateTime.ParseExact(dateAsString, "s", CultureInfo.InvariantCulture);
              });
            m_lazyUtcEnd = new Lazy<DateTime>(
              () =>
              {
                  var dateAsString = UtcEndDateAsString;
                  return string.IsNullOrEmpty(dateAsString) ? default(DateTime) : DateTime.ParseExact(dateAsString, "s", CultureInfo.InvariantCulture);
              });
        }
        public override string ToString()
        {
            return string.Format("from {0} (UTC {1}) to {2} (UTC {3}) offset = {4} mins", LocalStartDate.ToString("s", CultureInfo.InvariantCulture), UtcStartDate.ToString("s", CultureInfo.InvariantCulture), LocalEndDate.ToString("s", CultureInfo.InvariantCulture), UtcEndDate.ToString("s", CultureInfo.InvariantCulture), UtcOffsetMinutes);
        }
    }
}
