/*
 * JSON-bound notification schedule for one entity, with its schedules held as a nested list whose
 * entries each carry days, a time window and an enabled flag.
 */
using System;
using System.Collections.Generic;
using Lantedor.Sollarel.Mobile.Core.Common.Notifications;
using Newtonsoft.Json;

namespace Lantedor.Sollarel.Mobile.Core
{
    public class NotificationScheduleResult
    {
        [JsonProperty("AlwaysEnabled")]
        public bool AlwaysEnabled
        {
            get;
            set;
        }

        [JsonProperty("DestinationType")]
        public string DestinationType
        {
            get;
            set;
        }

        [JsonProperty("EntityId")]
        public Guid EntityId
        {
            get;
            set;
        }

        /// <summary>
        /// Left null when the JSON omits Schedules or sets it to null.
        /// </summary>
        [JsonProperty("Schedules")]
        public List<ScheduleEntity> Schedules
        {
            get;
            set;
        }

        [JsonProperty("SourceEventType")]
        public string SourceEventType
        {
            get;
            set;
        }
    }

    public class ScheduleEntity
    {
        /// <summary>
        /// Json.NET reads each day from either a number or a day name; 0 is Sunday.
        /// </summary>
        [JsonProperty("Days")]
        public List<DayOfWeek> Days
        {
            get;
            set;
        }

        /// <summary>
        /// Start and end are TimeSpan values, which Json.NET parses from strings such as
        /// "18:30:00".
        /// </summary>
        [JsonProperty("EndTime")]
        public TimeSpan EndTime
        {
            get;
            set;
        }

        [JsonProperty("IsEnabled")]
        public bool IsEnabled
        {
            get;
            set;
        }

        [JsonProperty("StartTime")]
        public TimeSpan StartTime
        {
            get;
            set;
        }
    }
}
