/*
 * Internal disposable playback contract: queues playback actions, may adjust the timeline range
 * from a frame time, and keeps an optional last-seek time that can be reset.
 */
using System;
using Lantedor.Mobile.Common.Messages;

namespace Lantedor.Mobile.Interop.Video
{
    interface IPlaybackManager : IDisposable
    {
        void EnqueuePlaybackAction(PlaybackActionNotification message);
        void AdjustTimeLineRangeIfNecessary(DateTime frameTime);
        DateTime? LastSeek { get; set; }
        void ResetLastSeek();
    }
}
