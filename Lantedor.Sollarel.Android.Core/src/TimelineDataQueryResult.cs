/*
 * Carries a timeline query's outcome: a state and a UTC time window fixed at construction, plus
 * settable collections of bookmarks, motion blocks and recording sequences.
 */
using System;
using System.Collections.Generic;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.Sollarel.Android.Core
{
    public class TimelineDataQueryResult
    {
        public IEnumerable<Bookmark> Bookmarks { get; set; }

        public IEnumerable<MotionEvent> MotionBlocks { get; set; }
        public DateTime QueryRangeFromUtc { get; private set; }

        public DateTime QueryRangeToUtc { get; private set; }

        public IEnumerable<VideoSequenceTimeRange> RecordingSequences { get; set; }


        public TimelineDataQueryState State { get; set; }

        /// <summary>
        /// The range is set only here, so it cannot change afterwards; the three collections stay
        /// null until assigned.
        /// </summary>
        public TimelineDataQueryResult(TimelineDataQueryState state, DateTime queryRangeFromUtc, DateTime queryRangeToUtc)
        {
            State = state;
            QueryRangeFromUtc = queryRangeFromUtc;
            QueryRangeToUtc = queryRangeToUtc;
        }
    }
}
