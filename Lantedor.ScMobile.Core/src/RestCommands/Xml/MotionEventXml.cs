using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    /// <summary>
    /// Plain model with the timestamp and duration already parsed. Merge and Overlaps treat events
    /// with different offsets or levels as separate.
    /// </summary>
    public class MotionEvent
    {
        #region Public Properties

        public TimeSpan Duration { get; set; }

        public uint Level { get; set; }

        public int OffsetInMinutes { get; set; }

        public DateTime TimestampUtc { get; set; }

        public string TimeZoneAbbreviation { get; set; }

        #endregion
        #region Constructors

        public MotionEvent()
        {
        }

        public MotionEvent(DateTime timestampUtc, TimeSpan duration, uint level, int offsetInMinutes, string timeZoneAbbreviation)
        {
            TimestampUtc = timestampUtc;
            Duration = duration;
            Level = level;
            OffsetInMinutes = offsetInMinutes;
            TimeZoneAbbreviation = timeZoneAbbreviation;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Merges two MotionEvent that overlap or are contiguous into one that contain them.
        /// </summary>
        /// <param name="that"></param>
        /// <exception cref="ArgumentException">If the two MotionEvents are impossible to merge</exception>
        /// <returns></returns>
        public MotionEvent Merge(MotionEvent that)
        {
            if (OffsetInMinutes != that.OffsetInMinutes)
            {
                throw new ArgumentException("MotionEvents are impossible to merge, they are not using the same UTC offsets");
            }

            if (Level != that.Level)
            {
                throw new ArgumentException("MotionEvents are impossible to merge, they do not have the same levels");
            }

            // End is start plus duration, so 10:00:10 with 30 s ends at 10:00:40.
            DateTime thisEnd = TimestampUtc + Duration;
            DateTime thatEnd = that.TimestampUtc + that.Duration;

            // Only offset and level are checked, so for disjoint events the result also covers the
            // gap between them. When this starts first and ends last, the same instance is
            // returned.
            if (TimestampUtc <= that.TimestampUtc)
            {
                if (thisEnd >= thatEnd)
                {
                    return this;
                }
                else
                {
                    // Runs from this start to that end: 10:00:00 + 20 s merged with 10:00:10 + 30
                    // s gives 10:00:00 + 40 s.
                    var newDuration = thatEnd - TimestampUtc;

                    return new MotionEvent
                    {
                        OffsetInMinutes = OffsetInMinutes,
                        TimeZoneAbbreviation = TimeZoneAbbreviation,
                        Duration = newDuration,
                        TimestampUtc = TimestampUtc,
                        Level = Level,
                    };
                }
            }
            else
            {
                if (thatEnd >= thisEnd)
                {
                    return that;
                }
                else
                {
                    var newDuration = thisEnd - that.TimestampUtc;

                    return new MotionEvent
                    {
                        OffsetInMinutes = OffsetInMinutes,
                        TimeZoneAbbreviation = TimeZoneAbbreviation,
                        Duration = newDuration,
                        TimestampUtc = that.TimestampUtc,
                        Level = Level,
                    };
                }

            }
        }

        /// <summary>
        /// Tells you if two motion eventes overlap.
        /// </summary>
        /// <param name="that"></param>
        /// <returns></returns>
        public bool Overlaps(MotionEvent that)
        {
            if (OffsetInMinutes != that.OffsetInMinutes)
            {
                return false;
            }

            if (Level != that.Level)
            {
                return false;
            }

            // Inclusive on both ends, so an event ending exactly when the other starts counts as
            // overlapping.
            if (TimestampUtc <= that.TimestampUtc)
            {
                DateTime thisEnd = TimestampUtc + Duration;
                return thisEnd >= that.TimestampUtc;
            }
            else
            {
                DateTime thatEnd = that.TimestampUtc + that.Duration;
                return TimestampUtc <= thatEnd;
            }

        }
        #endregion
    }
    /// <summary>
    /// Holds parsed motion events; MotionEvents may be null, which the grouping treats as empty.
    /// </summary>
    public class MotionEventsResult
    {
        #region Public Properties

        public List<MotionEvent> MotionEvents { get; set; }

        #endregion
        #region Public Methods

        /// <summary>
        /// Returns a new list. Events are kept only if their TimestampUtc lies in [startTimeUtc,
        /// endTimeUtc], so one starting before startTimeUtc is dropped even if it runs into the
        /// range. Steps are aligned to startTimeUtc, not to clock boundaries. Expects MotionEvents
        /// in ascending TimestampUtc order, because Step 2 averages an out-of-order piece into
        /// whichever step is open.
        /// </summary>
        public IList<MotionEvent> GroupMotionEventsBasedOnPrecision(DateTime startTimeUtc, DateTime endTimeUtc, TimeSpan precision)
        {
            List<MotionEvent> aggregatedEvents = new List<MotionEvent>();
            if (MotionEvents == null 
                || MotionEvents.Count == 0)
            {
                return aggregatedEvents;
            }

            // get a deep copy of what we have
            MotionEvent[] motionEventsArray = new MotionEvent[MotionEvents.Count];
            // CopyTo copies references only. The MotionEvent objects stay shared, and nothing
            // below mutates them, since splits and merges create new instances.
            MotionEvents.CopyTo(motionEventsArray);

            // keep motion events that are in requested time range
            List<MotionEvent> remainingEvents = motionEventsArray.Where(m => m.TimestampUtc >= startTimeUtc && m.TimestampUtc <= endTimeUtc).ToList();
            if (!remainingEvents.Any())
            {
                return aggregatedEvents;
            }

            // if specified precision is less than 1 second return current array.
            double precisionInSeconds = precision.TotalSeconds;
            // A precision of exactly 1 second also skips grouping. The filtered events are then
            // returned as they came, with their original durations.
            if (precisionInSeconds > 1)
            {
                // Step 1: split all motion events that are longer than the given precision into
                // motion events with fixed duration. Keep doing this until all motion events have
                // duration that is less than or equal to the precision time.
                Queue<MotionEvent> fixedDurationEvents = new Queue<MotionEvent>();
                while (remainingEvents.Any())
                {
                    MotionEvent motionEvent = remainingEvents[0];
                    DateTime currentTime = motionEvent.TimestampUtc;

                    // Step index is floor(elapsed / precision). With startTimeUtc 10:00:00 and 60
                    // s precision, an event at 10:02:30 gives floor(150 / 60) = 2, so its step
                    // runs from 10:02:00 to 10:03:00.
                    var remainder = currentTime - startTimeUtc;
                    DateTime stepStartTimeUtc = startTimeUtc.AddSeconds(Math.Floor(remainder.TotalSeconds / precisionInSeconds) * precisionInSeconds);
                    DateTime stepStopTimeUtc = stepStartTimeUtc.AddSeconds(precisionInSeconds);

                    // The start side always holds, because the floor puts stepStartTimeUtc at or
                    // before the timestamp. The event fits if it ends by stepStopTimeUtc; for
                    // example, 10:02:30 + 20 s ends at 10:02:50.
                    if (motionEvent.TimestampUtc >= stepStartTimeUtc &&
                        motionEvent.TimestampUtc + motionEvent.Duration <= stepStopTimeUtc)
                    {
                        // This motion event has duration that is less than the precision time and can fit in the current step
                        fixedDurationEvents.Enqueue(motionEvent);
                        remainingEvents.RemoveAt(0);
                    }
                    else
                    {
                        // This motion event has duration that is longer than the precision time. Split it so it fits in current step
                        MotionEvent motionEventWithinStepStop = new MotionEvent(motionEvent.TimestampUtc, stepStopTimeUtc - motionEvent.TimestampUtc, motionEvent.Level, motionEvent.OffsetInMinutes, motionEvent.TimeZoneAbbreviation);
                        MotionEvent motionEventAfterStepStop = new MotionEvent(stepStopTimeUtc, motionEvent.Duration - motionEventWithinStepStop.Duration, motionEvent.Level, motionEvent.OffsetInMinutes, motionEvent.TimeZoneAbbreviation);

                        fixedDurationEvents.Enqueue(motionEventWithinStepStop);
                        remainingEvents.RemoveAt(0);
                        remainingEvents.Insert(0, motionEventAfterStepStop); // Push this event to the top of the list we're processing
                    }
                }

                // Step 2: group all motion events that belong to the same time interval (duration) into one.
                while (fixedDurationEvents.Any())
                {
                    MotionEvent currentEvent = fixedDurationEvents.Peek();
                    // Same step formula as in Step 1. Every queued piece lies inside one step, so
                    // with sorted input, stopping at the first piece at or past currentStopTimeUtc
                    // gathers exactly one step.
                    var remainder = currentEvent.TimestampUtc - startTimeUtc;
                    DateTime currentStartTimeUtc = startTimeUtc.AddSeconds(Math.Floor(remainder.TotalSeconds / precisionInSeconds) * precisionInSeconds);
                    DateTime currentStopTimeUtc = currentStartTimeUtc.AddSeconds(precisionInSeconds);

                    double sumForAverage = 0.0;
                    double numberOfElements = 0.0;
                    while (fixedDurationEvents.Any())
                    {
                        MotionEvent motionEvent = fixedDurationEvents.Peek();
                        if (motionEvent.TimestampUtc >= currentStopTimeUtc)
                            break;

                        // Duration-weighted average: 20 s at level 300 and 40 s at level 600 give
                        // (6000 + 24000) / 60 = 500.
                        sumForAverage += (motionEvent.Duration.TotalSeconds * motionEvent.Level);
                        numberOfElements += motionEvent.Duration.TotalSeconds;

                        fixedDurationEvents.Dequeue();
                    }

                    // The cast truncates any fraction. If every piece in a step has zero duration,
                    // the divisor is 0 and the division gives NaN before the cast.
                    uint averageMotionLevel = (uint)(sumForAverage / numberOfElements);
                    // The result starts on the step boundary and lasts the full precision even if
                    // motion filled only part of it. Offset and abbreviation come from the step's
                    // first piece.
                    MotionEvent aggregatedEvent = new MotionEvent(currentStartTimeUtc, precision, averageMotionLevel, currentEvent.OffsetInMinutes, currentEvent.TimeZoneAbbreviation);

                    aggregatedEvents.Add(aggregatedEvent);
                }

                // Step 3: look for opportunities for merging motions
                // After merging and converting to larger intervals, we have motion samples that can be joined
                if (aggregatedEvents.Count() >= 2)
                {
                    int index = 0;
                    do
                    {
                        MotionEvent currentMotionEvent = aggregatedEvents[index];
                        MotionEvent nextMotionEvent = aggregatedEvents[index + 1];

                        // Steps that touch and share the same averaged level are joined. The
                        // merged event replaces the next slot and the current one is removed, so
                        // index stays put and chains collapse: three touching 60 s steps at level
                        // 300 become one 180 s event.
                        if (currentMotionEvent.TimestampUtc + currentMotionEvent.Duration == nextMotionEvent.TimestampUtc &&
                            currentMotionEvent.Level == nextMotionEvent.Level)
                        {
                            MotionEvent mergedEvent = new MotionEvent(currentMotionEvent.TimestampUtc, currentMotionEvent.Duration + nextMotionEvent.Duration, currentMotionEvent.Level, currentMotionEvent.OffsetInMinutes, currentMotionEvent.TimeZoneAbbreviation);
                            aggregatedEvents[index + 1] = mergedEvent;
                            aggregatedEvents.RemoveAt(index);
                        }
                        else
                        {
                            ++index;
                        }
                    }
                    while (index < aggregatedEvents.Count() - 1);
                }

                return aggregatedEvents;
            }

            // With a precision of 1 second or less, this returns the in-range events, the same
            // instances as in MotionEvents, neither split nor averaged.
            return remainingEvents;
        }
        #endregion
    }
//
//    The server side expect a result that looks like this
//
//    Request:  /rest/command?slug=getmotionevents&start=2016-03-10T19:17:46Z&end=2016-03-10T20:18:26Z
//
//    Response:
//
//    <?xml version="1.0" encoding="utf-8" standalone="yes" ?>
//    <rsp stat="ok">
//      <motionevents>
//        <motion>
//          <abbreviation>EDT</abbreviation>
//          <durationInSeconds>1</durationInSeconds>
//          <level>300</level>
//          <offsetInMinutes>-240</offsetInMinutes>
//          <timestamp>2016-03-10T21:17:46</timestamp>
//          <view></view>
//        </motion>
//        <motion>
//          <abbreviation>EDT</abbreviation>
//          <durationInSeconds>35</durationInSeconds>
//          <level>300</level>
//          <offsetInMinutes>-240</offsetInMinutes>
//          <timestamp>2016-03-10T21:17:57</timestamp>
//          <view></view>
//        </motion>
//      </motionevents>
//    </rsp>
//
    public class MotionEventXml
    {
        #region Public Properties
        /// <summary>
        /// The duration of the motion event.
        /// </summary>
        [XmlIgnore]
        public TimeSpan Duration
        {
            // Parsed from DurationInSecondsAsString on first read and cached; later changes to the
            // string are not seen.
            get
            {
                return m_lazyDuration.Value;
            }
        }

        /// <summary>
        /// The duration of the motion event in seconds as a string. Don't use directly. Use Duration
        /// instead
        /// </summary>
        [XmlElement("durationInSeconds")]
        public string DurationInSecondsAsString { get; set; }

        /// <summary>
        /// How 'strong' the motion was
        /// </summary>
        [XmlIgnore]
        public uint Level
        {
            get
            {
                return m_lazyLevel.Value;
            }
        }

        /// <summary>
        /// Same as Level, but as string. Do not use directly. Use Level instead
        /// </summary>
        [XmlElement("level")]
        public string LevelAsString { get; set; }

        /// <summary>
        /// The offset between UTC and the timezone in which you're seeing stuff (in this case, it should be the local timezone).
        /// </summary>
        [XmlElement("offsetInMinutes")]
        public int OffsetInMinutes { get; set; }

        /// <summary>
        /// When the motion event happened
        /// </summary>
        [XmlIgnore]
        public DateTime TimestampUtc
        {
            get
            {
                return m_lazyTimestampUtc.Value;
            }
        }

        /// <summary>
        /// When the motion event started as a string. Do not use directly, use TimestampUtc instead.
        /// </summary>
        [XmlElement("timestamp")]
        public string TimestampUtcAsString { get; set; }

        /// <summary>
        /// A potential abrreviation of the timezone, used for display only, this is the same as OffsetInMinutes.
        /// </summary>
        [XmlElement("abbreviation")]
        public string TimeZoneAbbreviation { get; set; }
        #endregion
        #region Constructors
        public MotionEventXml()
        {
            // Duration must be a whole number of seconds, so "1.5" makes int.Parse throw
            // FormatException. uint.Parse rejects negative levels with OverflowException. The
            // timestamp gets the same Utc handling as in VideoSequenceTimeRangeXml. All three
            // throw on first access, not during deserialization.
            m_lazyDuration = new Lazy<TimeSpan>(() => { return TimeSpan.FromSeconds(int.Parse(DurationInSecondsAsString)); });
            m_lazyTimestampUtc = new Lazy<DateTime>(() => { return new DateTime(DateTime.ParseExact(TimestampUtcAsString, "s", CultureInfo.InvariantCulture).Ticks, DateTimeKind.Utc); });
            m_lazyLevel = new Lazy<uint>(() => { return uint.Parse(LevelAsString); });
        }

        /// <summary>
        /// Lets Merge hand over values it has already computed, so the merged event does not
        /// reparse its strings.
        /// </summary>
        private MotionEventXml(Lazy<TimeSpan> lazyDuration, Lazy<DateTime> lazyTimestampUtc, Lazy<uint> lazyLevel)
        {
            m_lazyDuration = lazyDuration;
            m_lazyTimestampUtc = lazyTimestampUtc;
            m_lazyLevel = lazyLevel;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Merges two MotionEvent that overlap or are contiguous into one that contain them.
        /// </summary>
        /// <param name="that"></param>
        /// <exception cref="ArgumentException">If the two MotionEvents are impossible to merge</exception>
        /// <returns></returns>
        public MotionEventXml Merge(MotionEventXml that)
        {
            // Throws on a differing offset or level, where Overlaps returns false for the same
            // cases.
            if (OffsetInMinutes != that.OffsetInMinutes)
            {
                throw new ArgumentException("MotionEvents are impossible to merge, they are not using the same UTC offsets");
            }

            if (Level != that.Level)
            {
                throw new ArgumentException("MotionEvents are impossible to merge, they do not have the same levels");
            }

            DateTime thisEnd = TimestampUtc + Duration;
            DateTime thatEnd = that.TimestampUtc + that.Duration;

            // Only offset and level are checked, so disjoint events merge into one that spans the
            // gap. When one event contains the other, the existing instance is returned.
            if (TimestampUtc <= that.TimestampUtc)
            {
                if (thisEnd >= thatEnd)
                {
                    return this;
                }
                else
                {
                    var newDuration = thatEnd - TimestampUtc;

                    return new MotionEventXml(new Lazy<TimeSpan>(() => newDuration),
                                              new Lazy<DateTime>(() => TimestampUtc),
                                              new Lazy<uint>(() => Level))
                    {
                        // "F0" writes whole seconds, which keeps the string in step with the
                        // cached TimeSpan: a 40 s result serializes as "40".
                        DurationInSecondsAsString = newDuration.TotalSeconds.ToString("F0"),
                        LevelAsString = LevelAsString,
                        OffsetInMinutes = OffsetInMinutes,
                        TimestampUtcAsString = TimestampUtcAsString,
                        TimeZoneAbbreviation = TimeZoneAbbreviation,
                    };
                }
            }
            else
            {
                if (thatEnd >= thisEnd)
                {
                    return that;
                }
                else
                {
                    var newDuration = thisEnd - that.TimestampUtc;
                    return new MotionEventXml(new Lazy<TimeSpan>(() => newDuration),
                                              new Lazy<DateTime>(() => that.TimestampUtc),
                                              new Lazy<uint>(() => Level))
                    {
                        DurationInSecondsAsString = newDuration.TotalSeconds.ToString("F0"),
                        LevelAsString = LevelAsString,
                        OffsetInMinutes = OffsetInMinutes,
                        TimestampUtcAsString = that.TimestampUtcAsString,
                        TimeZoneAbbreviation = TimeZoneAbbreviation,
                    };
                }

            }
        }

        /// <summary>
        /// Tells you if two motion eventes overlap.
        /// </summary>
        /// <param name="that"></param>
        /// <returns></returns>
        public bool Overlaps(MotionEventXml that)
        {
            if (OffsetInMinutes != that.OffsetInMinutes)
            {
                return false;
            }

            if (Level != that.Level)
            {
                return false;
            }

            // Inclusive on both ends, so an event ending exactly when the other starts counts as
            // overlapping.
            if (TimestampUtc <= that.TimestampUtc)
            {
                DateTime thisEnd = TimestampUtc + Duration;
                return thisEnd >= that.TimestampUtc;
            }
            else
            {
                DateTime thatEnd = that.TimestampUtc + that.Duration;
                return TimestampUtc <= thatEnd;
            }

        }

        #endregion

        Lazy<TimeSpan> m_lazyDuration;
        Lazy<uint> m_lazyLevel;
        Lazy<DateTime> m_lazyTimestampUtc;
    }

    // <?xml version="1.0" encoding="utf-8" standalone="yes" ?>
    // <rsp stat="ok">
    // <motionevents>
    // <motion>
    // <abbreviation>PDT</abbreviation>
    // <durationInSeconds>1</durationInSeconds>
    // <level>300</level>
    // <offsetInMinutes>-420</offsetInMinutes>
    // <timestamp>2015-09-24T18:57:32</timestamp>
    // <view></view>
    // </motion>
    // <motion>
    // <abbreviation>PDT</abbreviation>
    // <durationInSeconds>15</durationInSeconds>
    // <level>300</level>
    // <offsetInMinutes>-420</offsetInMinutes>
    // <timestamp>2015-09-24T18:57:35</timestamp>
    // <view></view>
    // </motion>
    // </motionevents>
    // </rsp>
    [XmlRoot("rsp", IsNullable = false)]
    public class MotionEventsResultXml
    {
        #region Public Properties

        /// <summary>
        /// XmlSerializer skips unmapped content by default, so the stat attribute and each view
        /// element in the sample reply are ignored.
        /// </summary>
        [XmlArray("motionevents")]
        [XmlArrayItem("motion")]
        public List<MotionEventXml> MotionEvents { get; set; }

        #endregion
    }

}
