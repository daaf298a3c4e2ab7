/*
 * Formats dates, times and lists of weekdays for display using the device's own settings. The
 * short date pattern and the 24-hour choice are read from the Android application context on first
 * use and then cached. Date-time strings join a locale date from Java's formatter with a
 * .NET-pattern time. Weekday lists collapse to a single label for weekends, weekdays or every day,
 * and otherwise fall back to joined abbreviations.
 */
namespace Lantedor.Sollarel.Android.Core
{
    using System;
    using System.Collections.Generic;

    using global::Android.App;
    using global::Android.Text.Format;

    using Java.Text;

    public static class DateTimeFormat
    {
        /// <summary>
        /// Both are created in the static constructor but evaluated only when first read, so a
        /// later change to the device's 24-hour or date setting is not reflected while the process
        /// lives.
        /// </summary>
        private static Lazy<bool> s_is24H;
        private static Lazy<Java.Text.DateFormat> s_shortDateFormat;

        static DateTimeFormat()
        {
            s_shortDateFormat = new Lazy<Java.Text.DateFormat>(() => global::Android.Text.Format.DateFormat.GetDateFormat(global::Android.App.Application.Context));
            s_is24H = new Lazy<bool>(() => global::Android.Text.Format.DateFormat.Is24HourFormat(global::Android.App.Application.Context));
        }

        public static string GetDaysOfWeekFormatted(IList<DayOfWeek> daysOfWeeks)
        {
            string formattedDaysOfWeek = string.Empty;
            // A special label needs an exact count plus membership: Saturday and Sunday alone give
            // the weekend label, Monday to Friday alone give the weekday label, and any seven
            // entries give the everyday label.
            if (daysOfWeeks.Count == 2 &&
                daysOfWeeks.Contains(DayOfWeek.Saturday) &&
                daysOfWeeks.Contains(DayOfWeek.Sunday))
            {
                formattedDaysOfWeek = Application.Context.GetString(Resource.String.LabelEveryWeekend);
            }
            else if (daysOfWeeks.Count == 5 &&
                daysOfWeeks.Contains(DayOfWeek.Monday) &&
                daysOfWeeks.Contains(DayOfWeek.Tuesday) &&
                daysOfWeeks.Contains(DayOfWeek.Wednesday) &&
                daysOfWeeks.Contains(DayOfWeek.Thursday) &&
                daysOfWeeks.Contains(DayOfWeek.Friday))
            {
                formattedDaysOfWeek = Application.Context.GetString(Resource.String.LabelEveryWeekDay);
            }
            else if (daysOfWeeks.Count == 7)
            {
                formattedDaysOfWeek = Application.Context.GetString(Resource.String.LabelEveryday);
            }
            else
            {
                // Otherwise abbreviations are joined with single spaces in the list's own order,
                // so Monday then Wednesday yields the Monday abbreviation, a space, then the
                // Wednesday one; an empty list returns an empty string.
                foreach (DayOfWeek dow in daysOfWeeks)
                {
                    if (string.IsNullOrEmpty(formattedDaysOfWeek))
                    {
                        formattedDaysOfWeek = DayOfWeekEnumToString(dow);
                    }
                    else
                    {
                        formattedDaysOfWeek = string.Format("{0} {1}", formattedDaysOfWeek, DayOfWeekEnumToString(dow));
                    }
                }
            }

            return formattedDaysOfWeek;
        }

        public static string ToGeneralDateLongTime(DateTime dateTime)
        {
            return ToShortDate(dateTime) + " " + ToLongTime(dateTime);
        }

        public static string ToGeneralDateShortTime(DateTime dateTime)
        {
            return ToShortDate(dateTime) + " " + ToShortTime(dateTime);
        }

        public static string ToLongTime(this DateTime dateTime)
        {
            // H drops the hour's leading zero in 24-hour mode, so a quarter past two in the
            // afternoon with nine seconds prints 14:15:09, while 12-hour mode prints 2:15:09
            // followed by the culture's AM/PM designator.
            return s_is24H.Value ? dateTime.ToString("H:mm:ss") : dateTime.ToString("h:mm:ss tt");
        }

        public static string ToShortDate(this DateTime dateTime)
        {
            return s_shortDateFormat.Value.Format(ConvertToJavaDate(dateTime));
        }

        public static string ToShortTime(DateTime dateTime)
        {
            return s_is24H.Value ? dateTime.ToString("H:mm") : dateTime.ToString("h:mm tt");
        }

        /// <summary>
        /// Java's Date constructor takes years counted from 1900 and zero-based months, so a .NET
        /// month of 3 becomes 2; milliseconds are dropped and the fields are read in the device's
        /// default time zone.
        /// </summary>
        private static Java.Util.Date ConvertToJavaDate(DateTime dateTime)
        {
            return new Java.Util.Date(dateTime.Year - 1900, dateTime.Month - 1, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
        }

        private static string DayOfWeekEnumToString(DayOfWeek dayOfWeek)
        {
            string formattedDayOfWeek = string.Empty;

            // Any value outside the seven named days leaves the result as an empty string.
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday:
                    formattedDayOfWeek = Application.Context.GetString(Resource.String.LabelAbrMonday);
                    break;
                case DayOfWeek.Tuesday:
                    formattedDayOfWeek = Application.Context.GetString(Resource.String.LabelAbrTuesday);
                    break;
                case DayOfWeek.Wednesday:
                    formattedDayOfWeek = Application.Context.GetString(Resource.String.LabelAbrWednesday);
                    break;
                case DayOfWeek.Thursday:
                    formattedDayOfWeek = Application.Context.GetString(Resource.String.LabelAbrThursday);
                    break;
                case DayOfWeek.Friday:
                    formattedDayOfWeek = Application.Context.GetString(Resource.String.LabelAbrFriday);
                    break;
                case DayOfWeek.Saturday:
                    formattedDayOfWeek = Application.Context.GetString(Resource.String.LabelAbrSaturday);
                    break;
                case DayOfWeek.Sunday:
                    formattedDayOfWeek = Application.Context.GetString(Resource.String.LabelAbrSunday);
                    break;
            }

            return formattedDayOfWeek;
        }
    }
}
