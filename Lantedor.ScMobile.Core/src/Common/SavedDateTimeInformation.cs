using System;
using System.Runtime.Serialization;

namespace Lantedor.ScMobile.Core.Common
{
    /// <summary>
    /// Model representing the saved DateTimeInformation
    /// </summary>
    [DataContract]
    public class SavedDateTimeInformation
    {
        /// <summary>
        /// Sets/Gets the DateTime of this saved DateTimeInformation.
        /// </summary>
        [DataMember(Name = "DateTime")]
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Sets/Gets the TimeZoneId of this saved DateTimeInformation.
        /// </summary>
        [DataMember(Name = "TimeZoneId")]
        public string TimeZoneId { get; set; }

        /// <summary>
        /// Create a SavedDateTimeInformation from a DateTimeInformation
        /// </summary>
        /// <param name="dateTimeInformation">The DateTimeInformation to save</param>
        /// <returns>A newly SavedDateTimeInformation from the given DateTimeInformation.</returns>
        public static SavedDateTimeInformation From(DateTimeInformation dateTimeInformation)
        {
            // Null in gives null out, so callers can convert optional time information without
            // checking it first.
            if (dateTimeInformation == null)
                return null;

            return new SavedDateTimeInformation()
            {
                DateTime = dateTimeInformation.DateTime,
                TimeZoneId = dateTimeInformation.TimeZoneId
            };
        }

        /// <summary>
        /// Create a DateTimeInformation from this SavedDateTimeInformation
        /// </summary>
        /// <returns> A newly generated DateTimeInformation by this SavedDateTimeInformation.</returns>
        public DateTimeInformation ToDateTimeInformation()
        {
            // Builds a new DateTimeInformation on each call; DateTime and TimeZoneId are the only
            // state kept across a save.
            return new DateTimeInformation(DateTime, TimeZoneId);
        }
    }
}
