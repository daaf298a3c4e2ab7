using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    // Xml fragment that gets embedded in the payload of the SetCommandsCommand and is understood by the server to implement the SetTimeRangeCommand command
    // <action uid="0">
    //     <camera streamer="...." />
    //     <playback>
    //       <range start="...."
    //              end="...."
    //              offsetInMinutes="..."
    //              abbreviation="..."/>
    //     </playback>
    // </action>
    //
    public class VideoSequenceTimeRangeXml
    {
        #region Public Properties

        /// <summary>
        /// End date as DateTime of the video
        /// </summary>
        public DateTime EndTimeUtc
        {
            // Parsed from EndTimeUtcAsString on first read and then cached, so later changes to
            // the string are not seen. A null or badly formatted string throws here, not during
            // deserialization.
            get
            {
                return m_lazyEndTimeUtc.Value;
            }
        }

        /// <summary>
        /// End date as string of the video. Do not use directly, use EndTimeUtc instead.
        /// </summary>
        [XmlElement("end")]
        public string EndTimeUtcAsString { get; set; }

        /// <summary>
        /// The offset between UTC and the timezone in which you're seeing stuff (in this case, it should be the local timezone).
        /// </summary>
        [XmlElement("offsetInMinutes")]
        public int OffsetInMinutes { get; set; }

        /// <summary>
        /// Start date as DateTime of the video
        /// </summary>
        public DateTime StartTimeUtc
        {
            get
            {
                return m_lazyStartTimeUtc.Value;
            }
        }

        /// <summary>
        /// Start date as string of the video. Do not use directly, use StartTimeUtc instead.
        /// </summary>
        [XmlElement("start")]
        public string StartTimeUtcAsString { get; set; }

        /// <summary>
        /// A potential abrreviation of the timezone, used for display only, this is the same as OffsetInMinutes.
        /// </summary>
        [XmlElement("abbreviation")]
        public string TimeZoneAbbreviation { get; set; }

        #endregion

        #region Constructors

        public VideoSequenceTimeRangeXml()
        {
            // The "s" pattern is yyyy-MM-ddTHH:mm:ss with no zone, so ParseExact gives an
            // Unspecified kind. Rebuilding from Ticks marks it Utc without shifting it:
            // "2017-06-07T14:48:43" becomes 14:48:43 UTC.
            m_lazyStartTimeUtc = new Lazy<DateTime>(() => { return new DateTime(DateTime.ParseExact(StartTimeUtcAsString, "s", CultureInfo.InvariantCulture).Ticks, DateTimeKind.Utc); });
            m_lazyEndTimeUtc = new Lazy<DateTime>(() => { return new DateTime(DateTime.ParseExact(EndTimeUtcAsString, "s", CultureInfo.InvariantCulture).Ticks, DateTimeKind.Utc); });
        }

        /// <summary>
        /// Used by Merge so the result reuses values already parsed from the two inputs instead of
        /// reparsing its strings.
        /// </summary>
        private VideoSequenceTimeRangeXml(Lazy<DateTime> lazyStartTimeUtc, Lazy<DateTime> lazyEndTimeUtc)
        {
            m_lazyStartTimeUtc = lazyStartTimeUtc;
            m_lazyEndTimeUtc = lazyEndTimeUtc;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Merges two that overlap or are contiguous into one that contain them.
        /// </summary>
        /// <param name="that"></param>
        /// <exception cref="ArgumentException">If the two VideoSequenceTimeRanges are impossible to merge</exception>
        /// <returns></returns>
        public VideoSequenceTimeRangeXml Merge(VideoSequenceTimeRangeXml that)
        {
            // Merge throws on differing offsets, whereas Overlaps returns false for the same case.
            if (OffsetInMinutes != that.OffsetInMinutes)
            {
                throw new ArgumentException("VideoSequenceTimeRanges are impossible to merge, they are not using the same UTC offsets");
            }

            // Only the offsets are checked, so for disjoint ranges the result also spans the gap
            // between them. When this starts first and ends last it contains that, and the same
            // instance is returned, not a copy.
            if (StartTimeUtc <= that.StartTimeUtc)
            {
                if (EndTimeUtc >= that.EndTimeUtc)
                {
                    return this;
                }
                else
                {
                    // Start comes from this and end from that. The strings are copied so they
                    // match the lazies, which read the two inputs on first access.
                    return new VideoSequenceTimeRangeXml(new Lazy<DateTime>(() => StartTimeUtc),
                                                         new Lazy<DateTime>(() => that.EndTimeUtc))
                    {
                        StartTimeUtcAsString = StartTimeUtcAsString,
                        EndTimeUtcAsString = that.EndTimeUtcAsString,
                        OffsetInMinutes = OffsetInMinutes,
                        TimeZoneAbbreviation = TimeZoneAbbreviation,
                    };
                }
            }
            else
            {
                if (that.EndTimeUtc >= EndTimeUtc)
                {
                    return that;
                }
                else
                {
                    return new VideoSequenceTimeRangeXml(new Lazy<DateTime>(() => that.StartTimeUtc),
                                                         new Lazy<DateTime>(() => EndTimeUtc))
                    {
                        StartTimeUtcAsString = that.StartTimeUtcAsString,
                        EndTimeUtcAsString = EndTimeUtcAsString,
                        OffsetInMinutes = OffsetInMinutes,
                        TimeZoneAbbreviation = TimeZoneAbbreviation,
                    };
                }

            }
        }

        /// <summary>
        /// Tells you if two VideoSequenceTimeRange overlap.
        /// </summary>
        /// <param name="that"></param>
        /// <returns></returns>
        public bool Overlaps(VideoSequenceTimeRangeXml that)
        {
            if (OffsetInMinutes != that.OffsetInMinutes)
            {
                return false;
            }

            // Both comparisons are inclusive, so ranges that only touch count as overlapping: an
            // end at 10:00:00 and a start at 10:00:00 give true.
            if (StartTimeUtc <= that.StartTimeUtc)
            {
                return EndTimeUtc >= that.StartTimeUtc;
            }
            else
            {
                return StartTimeUtc <= that.EndTimeUtc;
            }
        }

        #endregion

        Lazy<DateTime> m_lazyEndTimeUtc;

        Lazy<DateTime> m_lazyStartTimeUtc;
    }
}
