namespace Lantedor.Sollarel.Android.Core
{
  using System;
  using System.Collections.Generic;
  using Lantedor.ScMobile.Core.RestCommands.Xml;

  /// <summary>
  /// Outcome of a recording-availability query for a time range.
  /// </summary>
  public class AvailableRecordingQueryResult
  {
    #region Ctors

    /// <summary>
    /// For results with no data: the sequences are null and both range bounds are
    /// DateTime.MinValue, so callers should check State before reading them.
    /// </summary>
    public AvailableRecordingQueryResult(TimelineDataQueryState state)
      : this(state, null, DateTime.MinValue, DateTime.MinValue)
    {
    }

    public AvailableRecordingQueryResult(TimelineDataQueryState state, IEnumerable<VideoSequenceTimeRange> recordingSequences, DateTime queryRangeFromUtc, DateTime queryRangeToUtc)
    {
      State = state;
      // Stored as given without copying or null checks; a lazy sequence is enumerated each time it
      // is read.
      RecordingSequences = recordingSequences;
      QueryRangeFromUtc = queryRangeFromUtc;
      QueryRangeToUtc = queryRangeToUtc;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Start of the query's range.
    /// </summary>
    public DateTime QueryRangeFromUtc { get; private set; }

    /// <summary>
    /// End of the query's range.
    /// </summary>
    public DateTime QueryRangeToUtc { get; private set; }

    /// <summary>
    /// Collection of available recording sequence resulting from the query.
    /// </summary>
    public IEnumerable<VideoSequenceTimeRange> RecordingSequences { get; private set; }

    /// <summary>
    /// State of the query.
    /// </summary>
    public TimelineDataQueryState State { get; private set; }

    #endregion
  }
}
