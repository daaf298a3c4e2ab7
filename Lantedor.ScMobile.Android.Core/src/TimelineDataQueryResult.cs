using Lantedor.ScMobile.Core.RestCommands.Xml;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Encapsulates data that was collected by timeline data query
    /// </summary>
    public class TimelineDataQueryResult
    {
        /// <summary>
        /// Gets bookmarks collected within a data query
        /// </summary>
        public IEnumerable<Bookmark> Bookmarks { get; set; }

        /// <summary>
        /// Gets motion blocks collected within a data query
        /// </summary>
        public IEnumerable<MotionEvent> MotionBlocks { get; set; }

        /// <summary>
        /// Gets the time from which this query takes place.
        /// </summary>
        public DateTime QueryRangeFromUtc { get; private set; }

        /// <summary>
        /// Gets the time to which this query takes place.
        /// </summary>
        public DateTime QueryRangeToUtc { get; private set; }

        /// <summary>
        /// Gets recording sequences collected in a data query
        /// </summary>
        public IEnumerable<VideoSequenceTimeRange> RecordingSequences { get; set; }

        /// <summary>
        /// Gets the query state
        /// </summary>
        public TimelineDataQueryState State { get; set; }

        /// <summary>
        /// Initialize a new instance
        /// </summary>
        /// <param name="state">Query state</param>
        /// <param name="queryRangeFromUtc">Query time range from</param>
        /// <param name="queryRangeToUtc">Query time range to</param>
        public TimelineDataQueryResult(TimelineDataQueryState state, DateTime queryRangeFromUtc, DateTime queryRangeToUtc)
        {
            // State is the only value meant to change after construction; the query range is fixed
            // here, and the three collections stay null until the caller assigns them.
            State = state;
            // No check that the start precedes the end, so an inverted or empty range is kept
            // exactly as passed.
            QueryRangeFromUtc = queryRangeFromUtc;
            QueryRangeToUtc = queryRangeToUtc;
        }
    }
}
