/*
 * Domain form of playback sequences: each sequence holds UTC time ranges tagged with an offset and
 * a time zone abbreviation. Ranges can be tested for overlap and merged into one covering range.
 */
using System;
using System.Collections.Generic;

namespace Lantedor.ScMobile.Core.RestCommands.Xml
{
    public class CameraPlaybackSequencesCommandResult
    {
        public List<VideoSequence> VideoSequences { get; set; }
    }

    public class VideoSequence
    {
        public List<VideoSequenceTimeRange> VideoSequenceTimeRanges { get; set; }
    }

    public class VideoSequenceTimeRange
    {
        public DateTime EndTimeUtc { get; set; }

        public int OffsetInMinutes { get; set; }

        public DateTime StartTimeUtc { get; set; }

        public string TimeZoneAbbreviation { get; set; }

        /// <summary>
        /// Returns the smallest range covering both. For this 10:00–11:00 and that 10:30–12:00 it
        /// builds 10:00–12:00, taking the abbreviation from this. When one range contains the
        /// other, that existing instance is returned rather than a copy. Merge does not check
        /// Overlaps, so two disjoint ranges produce one range spanning their gap.
        /// </summary>
        public VideoSequenceTimeRange Merge(VideoSequenceTimeRange that)
        {
            if (OffsetInMinutes != that.OffsetInMinutes)
            {
                throw new ArgumentException(
                    "VideoSequenceTimeRanges are impossible to merge, they are not using the same UTC offsets");
            }

            if (StartTimeUtc <= that.StartTimeUtc)
            {
                return EndTimeUtc < that.EndTimeUtc
                    ? new VideoSequenceTimeRange
                    {
                        StartTimeUtc = StartTimeUtc,
                        EndTimeUtc = that.EndTimeUtc,
                        OffsetInMinutes = OffsetInMinutes,
                        TimeZoneAbbreviation = TimeZoneAbbreviation
                    }
                    : this;
            }

            return that.EndTimeUtc < EndTimeUtc
                ? new VideoSequenceTimeRange
                {
                    StartTimeUtc = that.StartTimeUtc,
                    EndTimeUtc = EndTimeUtc,
                    OffsetInMinutes = OffsetInMinutes,
                    TimeZoneAbbreviation = TimeZoneAbbreviation
                }
                : that;
        }


        /// <summary>
        /// Endpoints are inclusive, so 10:00–11:00 and 11:00–12:00 overlap. Ranges with different
        /// offsets never overlap, even if their times do.
        /// </summary>
        public bool Overlaps(VideoSequenceTimeRange that)
        {
            return OffsetInMinutes == that.OffsetInMinutes && (StartTimeUtc <= that.StartTimeUtc
                ? EndTimeUtc >= that.StartTimeUtc
                : StartTimeUtc <= that.EndTimeUtc);
        }

    }
}
