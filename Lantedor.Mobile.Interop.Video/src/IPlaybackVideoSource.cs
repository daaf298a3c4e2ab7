/*
 * Extends IVideoSource for recorded playback: it queues playback actions, exposes an audit report
 * and a read-only list of playback time ranges, and reacts to missing or seek-skipped sequences.
 * It also exposes a lock object and a reset for the current sequence.
 */
using System;
using System.Collections.ObjectModel;
using Lantedor.Mobile.Common.Messages;
using Lantedor.Sdk.Media;
using Lantedor.Sdk.Media.Core;

namespace Lantedor.Mobile.Interop.Video
{
    public interface IPlaybackVideoSource : IVideoSource
    {
        void EnqueuePlaybackAction(PlaybackActionNotification message);
        PlaybackAuditReport PlaybackAuditReport { get; }
        void ForceClose();
        void OnNoVideoSequenceAvailable(DateTime utcTime);
        void OnSkipVideoSequenceDuringSeek();
        object CurrentSequenceLock { get; }
        void ResetCurrentSequence();
        ReadOnlyCollection<DateTimeRange> PlaybackSequences { get; }
    }
}
