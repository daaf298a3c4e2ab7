/*
 * Declares the analytics events the app reports: durations for searches, live and playback
 * streams, PTZ sessions, door event streams and tile counts, abandoned streams, favorite
 * navigation, secure logon type, settings toggles, and layout and task events.
 */
using System;

namespace Lantedor.ScMobile.Core.Tracking
{
    /// <summary>
    /// Interface that defines the analytics tracker capabilities normally used by WebViewBased apps.
    /// </summary>
    public interface IScMobileTracker
    {
        void SendFavoriteNavigation(int totalFavoriteCount);
        /// <summary>
        /// Pairs the search duration with how the search ended; TaskCompletionType.Error has the
        /// same value as Failure, so the two cannot be told apart here.
        /// </summary>
        void SendSearchDuration(TimeSpan duration, TaskCompletionType taskCompletionType);
        void SendSecureCommunicationsUsage(SecureCommunicationLogonType secureCommunicationLogonType);
        void SendLiveStreamDuration(TimeSpan duration);
        void SendLiveStreamAbandonned(TimeSpan duration);
        void SendPlaybackStreamDuration(TimeSpan duration);
        void SendPlaybackStreamAbandonned(TimeSpan duration);
        void SendPtzSessionDuration(TimeSpan duration);
        void SendTileCountDuration(TimeSpan duration, int tileCount);
        void SendToggleAllowAnonymousUsageEvent(bool enabled);
        void SendToggleDefaultLiveOverview(bool enabled);
        void SendToggleShowLiveOverview(bool enabled);
        void SendDigitalZoomActivationEvent();
        void SendTileLayoutSavedEvent();
        void SendTileLayoutDeletedEvent();
        void SendTileLayoutLoadedEvent();
        void SendSecurityDeskTaskLoadedEvent();
        void SendDoorEventsStreamDuration(TimeSpan duration);
    }
}
