/*
 * Holds a date-time value together with a time zone id, both set once by the constructor and
 * read-only outside the class.
 */
using System;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile
{
    public class DateTimeInformation
    {
        public DateTime DateTime { get; private set; }
        public string TimeZoneId { get; private set; }

        public DateTimeInformation(DateTime dateTime, string timeZoneId)
        {
            DateTime = dateTime;
            TimeZoneId = timeZoneId;
        }
    }
}
