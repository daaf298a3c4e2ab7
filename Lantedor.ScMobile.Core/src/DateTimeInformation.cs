using System;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Class to store all information required to defined precisely a timestamp.
    /// </summary>
    public class DateTimeInformation
    {
        /// <summary>
        /// <see cref="DateTime"/>
        /// </summary>
        public DateTime DateTime { get; private set; }
        /// <summary>
        /// <see cref="TimeZoneInfo"/>
        /// The ids can be found on Windows 10 at:
        /// HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Time Zones
        /// </summary>
        public string TimeZoneId { get; private set; }

        public DateTimeInformation(DateTime dateTime) : this(dateTime, null) { }

        /// <summary>
        /// Initializes a new instance of type <see cref="DateTimeInformation"/>
        /// </summary>
        /// <param name="dateTime"></param>
        /// <param name="timeZoneId"></param>
        public DateTimeInformation(DateTime dateTime, string timeZoneId)
        {
            // Neither value is validated, so TimeZoneId may be null.
            DateTime = dateTime;
            TimeZoneId = timeZoneId;
        }
    }
}
