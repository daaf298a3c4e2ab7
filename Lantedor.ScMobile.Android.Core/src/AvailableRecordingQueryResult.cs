/*
 * Holds the result of a playback sequence query: its state, the recording sequences found, and the
 * queried range as UTC times plus a minute offset. Only the UTC values and the offset are stored.
 * The local range properties are worked out on each read by adding that offset.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using System;
    using System.Collections.Generic;

    using Lantedor.ScMobile.Core.RestCommands.Xml;

    /// <remarks>
    /// The DTO class that holds the result of a playback sequence query.
    /// </remarks>
    public class AvailableRecordingQueryResult
    {
        public DateTime QueryRangeFromLocal
        {
            get
            {
                // The offset is in minutes, so +90 turns 10:00 UTC into 11:30 local, and a
                // negative offset moves the time earlier.
                return this.QueryRangeFromUtc.AddMinutes(this.QueryRangeUtcOffsetInMinutes);
            }
        }

        public DateTime QueryRangeFromUtc { get; private set; }

        public DateTime QueryRangeToLocal
        {
            get
            {
                return this.QueryRangeToUtc.AddMinutes(this.QueryRangeUtcOffsetInMinutes);
            }
        }

        public DateTime QueryRangeToUtc { get; private set; }

        public int QueryRangeUtcOffsetInMinutes { get; private set; }

        public IEnumerable<VideoSequenceTimeRange> RecordingSequences { get; private set; }

        public PlaybackSequenceQueryState State { get; private set; }

        /// <summary>
        /// A state-only result has null sequences, DateTime.MinValue for both range ends and a zero
        /// offset, so both local ends also equal MinValue.
        /// </summary>
        public AvailableRecordingQueryResult(PlaybackSequenceQueryState state) : this(state, null, DateTime.MinValue, DateTime.MinValue, 0)
        {
        }

        public AvailableRecordingQueryResult(PlaybackSequenceQueryState state, IEnumerable<VideoSequenceTimeRange> recordingSequences, DateTime queryRangeFromUtc, DateTime queryRangeToUtc, int queryRangeUtcOffsetInMinutes)
        {
            this.State = state;
            this.RecordingSequences = recordingSequences;
            this.QueryRangeFromUtc = queryRangeFromUtc;
            this.QueryRangeToUtc = queryRangeToUtc;
            this.QueryRangeUtcOffsetInMinutes = queryRangeUtcOffsetInMinutes;
        }
    }
}
