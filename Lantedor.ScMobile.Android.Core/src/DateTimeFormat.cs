namespace Lantedor.ScMobile.Android.Core
{
    using global::Android.App;
    using global::Android.Text.Format;
    using System;

    /// <summary>
    /// Provides date and time formatting functions following the device settings.
    /// </summary>
    public static class DateTimeFormat
    {
        /// <summary>
        /// Lazy, so the device settings are read on first use and then cached for the process. A
        /// later change to the 12/24-hour setting is not picked up until the app restarts.
        /// </summary>
        private static Lazy<bool> s_is24H;

        private static Lazy<Java.Text.DateFormat> s_shortDateFormat;

        /// <summary>
        /// Initializes static members of the <see cref="DateTimeFormat"/> class.
        /// </summary>
        static DateTimeFormat()
        {
            s_shortDateFormat = new Lazy<Java.Text.DateFormat>(() => { return DateFormat.GetDateFormat(Application.Context); });

            s_is24H = new Lazy<bool>(() => { return DateFormat.Is24HourFormat(Application.Context); });
        }

        /// <summary>
        /// Convert to general date long time.
        /// </summary>
        /// <param name="dateTime">Date time.</param>
        public static string ToGeneralDateLongTime(DateTime dateTime)
        {
            return ToShortDate(dateTime) + " " + ToLongTime(dateTime);
        }

        /// <summary>
        /// Convert to general date short time.
        /// </summary>
        /// <param name="dateTime">Date time.</param>
        public static string ToGeneralDateShortTime(DateTime dateTime)
        {
            return ToShortDate(dateTime) + " " + ToShortTime(dateTime);
        }

        /// <summary>
        /// Convert to a long time string.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        public static string ToLongTime(DateTime dateTime)
        {
            // Only the 12/24-hour choice follows the device; the AM/PM designator comes from the
            // current culture. 13:05:09 gives "1:05:09 PM" or "13:05:09".
            return (!s_is24H.Value) ? dateTime.ToString("h:mm:ss tt") : dateTime.ToString("H:mm:ss");
        }

        /// <summary>
        /// Convert to a short date string.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        public static string ToShortDate(DateTime dateTime)
        {
            // The date goes through the Java formatter so its field order and separators follow
            // the device settings.
            return s_shortDateFormat.Value.Format(ConvertToJavaDate(dateTime));
        }

        /// <summary>
        /// Convert to a short time string.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        public static string ToShortTime(DateTime dateTime)
        {
            return (!s_is24H.Value) ? dateTime.ToString("h:mm tt") : dateTime.ToString("H:mm");
        }

        /// <summary>
        /// Converts to the java date.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        private static Java.Util.Date ConvertToJavaDate(DateTime dateTime)
        {
            // java.util.Date counts years from 1900 and months from 0: year Y becomes Y - 1900 and
            // March (3) becomes 2. Milliseconds are dropped, and the fields are read in the
            // device's default time zone whatever the DateTime Kind.
            return new Java.Util.Date(dateTime.Year - 1900, dateTime.Month - 1, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
        }
    }
}
