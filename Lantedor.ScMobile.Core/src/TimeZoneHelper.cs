using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core.Authentication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Utilites class to convert DateTimes between utc and entityLocal time based on a timeZoneId
    /// </summary>
    public class TimeZoneHelper
    {
        /// <summary>
        /// <see cref="ConnectionInfo"/>
        /// </summary>
        private readonly ConnectionInfo m_connectionInfo;
        /// <summary>
        /// TimeZoneId of the entity we would like to use.
        /// If empty/null then the data will be converted assuming the entity has the server timezone.
        /// The format used for timezoneId is Microsoft "Display name" format: for example  "(UTC-05:00) Eastern Time (US & Canada)"
        /// </summary>
        private readonly string m_scEntityTimeZoneId;
        /// <summary>
        /// Imports the object from the dependency injection system
        /// </summary>
        [Dependency]
        protected ITimeZonesAdjustmentRulesProvider TimeZonesAdjustmentRulesProvider { get; set; }

        /// <summary>
        /// Initializes a new instance of type <see cref="TimeZoneHelper"/>
        /// </summary>
        /// <param name="scEntityTimeZoneId"></param>
        /// <param name="connectionInfo"><see cref="ConnectionInfo"/></param>
        public TimeZoneHelper(string scEntityTimeZoneId, ConnectionInfo connectionInfo)
        {
            // Dependencies are resolved before any argument check, so the rules provider is set
            // even when the constructor then throws.
            this.ResolveAllDependencies();

            if (connectionInfo == null)
                throw new ArgumentNullException(nameof(connectionInfo));

            m_connectionInfo = connectionInfo;

            // The id is required here even though the field comment describes an empty id as
            // meaning the server time zone; callers must pass a real id.
            if (string.IsNullOrEmpty(scEntityTimeZoneId))
                throw new ArgumentException($"Cannot be null or empty", nameof(scEntityTimeZoneId));

            m_scEntityTimeZoneId = scEntityTimeZoneId;
        }
        /// <summary>
        /// Converts the given utcTime to its Entity timezone
        /// </summary>
        /// <param name="utcTime"></param>
        /// <returns></returns>
        public async Task<DateTime> ConvertToEntityLocalAsync(DateTime utcTime)
        {
            // Rebuilding the value drops sub-second ticks and the Kind, so it compares against
            // span bounds as a plain wall-clock value. For example 10:15:30.750 becomes 10:15:30.
            utcTime = new DateTime(utcTime.Year, utcTime.Month, utcTime.Day, utcTime.Hour, utcTime.Minute, utcTime.Second, DateTimeKind.Unspecified);
            // find matching adjustmentSpan
            var adjustmentSpan = await FindAdjustmentSpanForConversionToLocalAsync(utcTime);

            if (adjustmentSpan != null)
            {
                // The span offset is added to go from UTC to local. For example 14:00 UTC with an
                // offset of -300 minutes gives 09:00 local.
                return utcTime.AddMinutes(adjustmentSpan.UtcOffsetMinutes);
            }
            else
            {
                // A null span means the provider returned no rule for the year, such as when the
                // server cannot be reached or lacks the time zone query.
                throw new TimezoneException(m_scEntityTimeZoneId, $"Failed to fetch an adjustment rule for \"{m_scEntityTimeZoneId}\"");
            }
        }

        /// <summary>
        /// Converts the given utcTime to its Entity timezone
        /// </summary>
        /// <param name="listUtcTimes"></param>
        /// <exception cref="ArgumentNullException">listUtcTimes is null</exception>
        /// <returns></returns>
        public async Task<IEnumerable<ConversionResult>> ConvertToEntityLocalAsync(IEnumerable<DateTime> listUtcTimes)
        {
            if (listUtcTimes == null)
            {
                throw new ArgumentNullException(nameof(listUtcTimes));
            }

            // An empty input returns an empty array without querying the provider.
            if (!listUtcTimes.Any())
            {
                return new ConversionResult[0];
            }

            // Only the two extremes are looked up. If both fall in the same span, every time
            // between them does too, because spans cover contiguous ranges.
            var minimumTime = listUtcTimes.Min();
            var maximumUtcTime = listUtcTimes.Max();

            var adjSpanForMinimumTime = await FindAdjustmentSpanForConversionToLocalAsync(minimumTime);
            var adjSpanForMaximalTime = await FindAdjustmentSpanForConversionToLocalAsync(maximumUtcTime);
            if (adjSpanForMinimumTime == null || adjSpanForMaximalTime == null)
            {
                throw new TimezoneException(m_scEntityTimeZoneId, $"Failed to fetch an adjustment rule for \"{m_scEntityTimeZoneId}\"");
            }
            // Spans are compared by their UTC start date to decide whether they are the same span.
            if (adjSpanForMinimumTime.UtcStartDate == adjSpanForMaximalTime.UtcStartDate)
            {
                // if all arguments are in the same adjustment span we can do a simple adjust
                var utcOffset = adjSpanForMinimumTime.UtcOffsetMinutes;
                // This path keeps sub-second precision and the original Kind, unlike the
                // single-value overload, and its result is a lazily evaluated sequence.
                return listUtcTimes.Select(utc => new ConversionResult(utc.AddMinutes(utcOffset), utc));
            }
            else
            {
                // general case: some of the arguments are in a different adjustment span, so we need to convert one by one
                var listConverted = new List<ConversionResult>();
                foreach (var utcTime in listUtcTimes)
                {
                    // Each value goes through the single-value overload, which does one provider
                    // lookup per item but is served from the cache after the first fetch for a
                    // year.
                    var converted = await ConvertToEntityLocalAsync(utcTime);
                    listConverted.Add(new ConversionResult(converted, utcTime));
                }
                return listConverted;
            }
        }

        /// <summary>
        /// Converts the given Entity timezone to utc time
        /// </summary>
        /// <param name="scEntityLocalTime"></param>
        /// <returns></returns>
        public async Task<DateTime> ConvertToUtcAsync(DateTime scEntityLocalTime)
        {
            // Local times are matched against LocalStartDate and LocalEndDate, so the Kind and
            // fractional seconds are removed first.
            scEntityLocalTime = new DateTime(scEntityLocalTime.Year, scEntityLocalTime.Month, scEntityLocalTime.Day, scEntityLocalTime.Hour, scEntityLocalTime.Minute, scEntityLocalTime.Second, DateTimeKind.Unspecified);

            // We are querying the adjustements used in the entity time zone on the year the query is referring to.
            var rule = await TimeZonesAdjustmentRulesProvider.GetAdjustmentRuleAsync(m_connectionInfo, m_scEntityTimeZoneId, scEntityLocalTime.Year);

            if (rule != null)
            {
                // Only the local year's rule is searched. A local time near a year boundary whose
                // span belongs to another year will throw.
                var adjustmentSpan = rule.TimeZoneAdjustmentSpans.Where(s => s.LocalStartDate <= scEntityLocalTime && s.LocalEndDate >= scEntityLocalTime).FirstOrDefault();
                if (adjustmentSpan == null)
                {
                    throw new TimezoneException(m_scEntityTimeZoneId, $"Invalid adjustment rule for \"{m_scEntityTimeZoneId}\" on local time {scEntityLocalTime.ToString("s")}");
                }

                // The offset is subtracted to go from local to UTC. For example 09:00 local with
                // an offset of -300 minutes gives 14:00 UTC.
                return scEntityLocalTime.AddMinutes(0 - adjustmentSpan.UtcOffsetMinutes);
            }
            else
            {
                throw new TimezoneException(m_scEntityTimeZoneId, $"Failed to fetch an adjustment rule for \"{m_scEntityTimeZoneId}\"");
            }
        }

        /// <summary>
        /// Gets the timezone abbreviation (es:PST) for the given local time
        /// </summary>
        /// <param name="scEntityLocalTime"></param>
        /// <returns></returns>
        public async Task<string> GetTimezoneAbbreviationAsync(DateTime scEntityLocalTime)
        {
            scEntityLocalTime = new DateTime(scEntityLocalTime.Year, scEntityLocalTime.Month, scEntityLocalTime.Day, scEntityLocalTime.Hour, scEntityLocalTime.Minute, scEntityLocalTime.Second, DateTimeKind.Unspecified);
            var rule = await TimeZonesAdjustmentRulesProvider.GetAdjustmentRuleAsync(m_connectionInfo, m_scEntityTimeZoneId, scEntityLocalTime.Year);

            if (rule != null)
            {
                var adjustmentSpan = rule.TimeZoneAdjustmentSpans.Where(s => s.LocalStartDate <= scEntityLocalTime && s.LocalEndDate >= scEntityLocalTime).FirstOrDefault();
                if (adjustmentSpan == null)
                {
                    throw new TimezoneException(m_scEntityTimeZoneId, $"Invalid adjustment rule for \"{m_scEntityTimeZoneId}\" on local time {scEntityLocalTime.ToString("s")}");
                }

                return adjustmentSpan.TimezoneAbbreviation;
            }
            else
            {
                throw new TimezoneException(m_scEntityTimeZoneId, $"Failed to fetch an adjustment rule for \"{m_scEntityTimeZoneId}\"");
            }
        }

        /// <summary>
        /// Gets the timezone abbreviation (es:PST) for the given utc time
        /// </summary>
        /// <param name="utcTime"></param>
        /// <returns></returns>
        public async Task<string> GetTimezoneAbbreviationFromUtcAsync(DateTime utcTime)
        {
            utcTime = new DateTime(utcTime.Year, utcTime.Month, utcTime.Day, utcTime.Hour, utcTime.Minute, utcTime.Second, DateTimeKind.Unspecified);
            var rule = await TimeZonesAdjustmentRulesProvider.GetAdjustmentRuleAsync(m_connectionInfo, m_scEntityTimeZoneId, utcTime.Year);

            if (rule != null)
            {
                // The UTC year can differ from the year the server used to build the spans, so the
                // previous and next years are tried in turn.
                var adjustmentSpan = rule.TimeZoneAdjustmentSpans.Where(s => s.UtcStartDate <= utcTime && s.UtcEndDate >= utcTime).FirstOrDefault();
                if (adjustmentSpan == null)
                {
                    rule = await TimeZonesAdjustmentRulesProvider.GetAdjustmentRuleAsync(m_connectionInfo, m_scEntityTimeZoneId, utcTime.Year - 1);
                    adjustmentSpan = rule.TimeZoneAdjustmentSpans.Where(s => s.UtcStartDate <= utcTime && s.UtcEndDate >= utcTime).FirstOrDefault();
                    if (adjustmentSpan == null)
                    {
                        rule = await TimeZonesAdjustmentRulesProvider.GetAdjustmentRuleAsync(m_connectionInfo, m_scEntityTimeZoneId, utcTime.Year + 1);
                        adjustmentSpan = rule.TimeZoneAdjustmentSpans.Where(s => s.UtcStartDate <= utcTime && s.UtcEndDate >= utcTime).FirstOrDefault();
                    }

                    if (adjustmentSpan == null)
                    {
                        throw new TimezoneException(m_scEntityTimeZoneId, $"Invalid adjustment rule for \"{m_scEntityTimeZoneId}\" on UTC time {utcTime.ToString("s")}");
                    }
                }

                return adjustmentSpan.TimezoneAbbreviation;
            }
            else
            {
                throw new TimezoneException(m_scEntityTimeZoneId, $"Failed to fetch an adjustment rule for \"{m_scEntityTimeZoneId}\"");
            }
        }

        /// <summary>
        /// Helper method to create the right conversion for for the given dates.
        /// </summary>
        /// <param name="utcTime"></param>
        /// <returns></returns>
        private async Task<AdjustmentSpanModel> FindAdjustmentSpanForConversionToLocalAsync(DateTime utcTime)
        {
            // A null rule is returned as null, and the caller decides whether to throw.
            var rule = await TimeZonesAdjustmentRulesProvider.GetAdjustmentRuleAsync(m_connectionInfo, m_scEntityTimeZoneId, utcTime.Year);
            if (rule != null)
            {
                // bruteforce because the query can concern a range of days
                var adjustmentSpan = rule.TimeZoneAdjustmentSpans.Where(s => s.UtcStartDate <= utcTime && s.UtcEndDate >= utcTime).FirstOrDefault();
                if (adjustmentSpan == null)
                {
                    // A UTC time near midnight on January 1 or December 31 can fall in a span
                    // stored under the neighbouring year. For example 2020-01-01 02:00 UTC may
                    // still be 2019 local time.
                    rule = await TimeZonesAdjustmentRulesProvider.GetAdjustmentRuleAsync(m_connectionInfo, m_scEntityTimeZoneId, utcTime.Year - 1);
                    adjustmentSpan = rule.TimeZoneAdjustmentSpans.Where(s => s.UtcStartDate <= utcTime && s.UtcEndDate >= utcTime).FirstOrDefault();
                    if (adjustmentSpan == null)
                    {
                        rule = await TimeZonesAdjustmentRulesProvider.GetAdjustmentRuleAsync(m_connectionInfo, m_scEntityTimeZoneId, utcTime.Year + 1);
                        adjustmentSpan = rule.TimeZoneAdjustmentSpans.Where(s => s.UtcStartDate <= utcTime && s.UtcEndDate >= utcTime).FirstOrDefault();
                    }

                    // This is reached only after the current, previous and next years have all
                    // been searched without a match.
                    if (adjustmentSpan == null)
                    {
                        throw new TimezoneException(m_scEntityTimeZoneId, $"Invalid adjustment rule for \"{m_scEntityTimeZoneId}\" on UTC time {utcTime.ToString("s")}");
                    }
                }

                return adjustmentSpan;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Wrapper class to hold conversion results
        /// </summary>
        public class ConversionResult
        {
            /// <summary>
            /// Local converted time
            /// </summary>
            public DateTime LocalTime { get; private set; }
            /// <summary>
            /// Converted UTC time
            /// </summary>
            public DateTime UtcTime { get; private set; }
            /// <summary>
            /// Instantiates a conversion result
            /// </summary>
            /// <param name="localTime"></param>
            /// <param name="utcTime"></param>
            public ConversionResult(DateTime localTime, DateTime utcTime)
            {
                LocalTime = localTime;

                UtcTime = utcTime;
            }
        }
    }
}
