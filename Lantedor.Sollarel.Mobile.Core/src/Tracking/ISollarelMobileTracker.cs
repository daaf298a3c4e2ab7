/*
 * Usage tracking calls. They cover durations of live and playback streams, abandoned streams, PTZ
 * sessions, and time spent at a given tile count. They also cover toggles of anonymous usage and
 * live overview settings, and tile layout and digital zoom events.
 */
using System;

namespace Lantedor.Sollarel.Mobile.Core.Tracking
{
    public interface ISollarelMobileTracker
    {
        void SendLiveStreamDuration(TimeSpan duration);

        void SendLiveStreamAbandonned(TimeSpan duration);

        void SendPlaybackStreamDuration(TimeSpan duration);

        void SendPlaybackStreamAbandonned(TimeSpan duration);

        void SendPtzSessionDuration(TimeSpan duration);

        void SendTileCountDuration(TimeSpan duration, Int32 tileCount);

        void SendToggleAllowAnonymousUsageEvent(bool enabled);

        void SendToggleDefaultLiveOverview(bool enabled);

        void SendToggleShowLiveOverview(bool enabled);

        void SendTileLayoutSavedEvent();

        void SendTileLayoutDeletedEvent();

        void SendDigitalZoomActivationEvent();

        void SendTileLayoutLoadedEvent();
    }
}
