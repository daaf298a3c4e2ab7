/*
 * Turns application actions into usage-tracking events and timings, each with a fixed category and
 * action string. Every public method wraps its call in a lambda and hands it to
 * SendActivityIfNecessary, which runs it only when a tracker service manager is registered and
 * enabled. Nothing is sent, and no error is raised, when tracking is unavailable.
 */
using System;

using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Tracking;


namespace Lantedor.ScMobile.Core.Tracking
{
    public class DefaultScMobileTracker : IScMobileTracker
    {
        #region Interface Implementations

        public void SendDigitalZoomActivationEvent()
        {
            // Plain events pass an empty label and 0 as the numeric argument.
            SendActivityIfNecessary(trackerServiceManager =>
                trackerServiceManager.SendEvent("DigitalZoom", "Activated", string.Empty, 0));
        }

        /// <summary>
        /// Durations are reported as timings; most of them share the "Streams" category and differ
        /// only in their second string.
        /// </summary>
        public void SendDoorEventsStreamDuration(TimeSpan duration)
        {
            SendActivityIfNecessary(trackerServiceManager =>
                trackerServiceManager.SendTiming(duration, "Streams", "DoorEventsStreamSession", string.Empty));
        }

        public void SendFavoriteNavigation(int totalFavoriteCount)
        {
            // Here the numeric argument carries the total favorite count instead of 0.
            SendActivityIfNecessary(trackerServiceManager =>
                trackerServiceManager.SendEvent("Favorites", "FavoriteNavigated", string.Empty, totalFavoriteCount));
        }

        /// <summary>
        /// Kept apart from the full session timing below so an abandoned live stream is reported
        /// under its own name.
        /// </summary>
        public void SendLiveStreamAbandonned(TimeSpan duration)
        {
            SendActivityIfNecessary(trackerServiceManager =>
                trackerServiceManager.SendTiming(duration, "Streams", "LiveStreamAbandonned", string.Empty));
        }

        public void SendLiveStreamDuration(TimeSpan duration)
        {
            SendActivityIfNecessary(trackerServiceManager =>
                trackerServiceManager.SendTiming(duration, "Streams", "LiveStreamSession", string.Empty));
        }

        /// <summary>
        /// Kept apart from the full session timing below so an abandoned playback stream is
        /// reported under its own name.
        /// </summary>
        public void SendPlaybackStreamAbandonned(TimeSpan duration)
        {
            SendActivityIfNecessary(trackerServiceManager =>
                trackerServiceManager.SendTiming(duration, "Streams", "PlaybackStreamAbandonned", string.Empty));
        }

        public void SendPlaybackStreamDuration(TimeSpan duration)
        {
            SendActivityIfNecessary(trackerServiceManager =>
                trackerServiceManager.SendTiming(duration, "Streams", "PlaybackStreamSession", string.Empty));
        }

        public void SendPtzSessionDuration(TimeSpan duration)
        {
            // Reported in the "Streams" category together with the stream timings.
            SendActivityIfNecessary(trackerServiceManager =>
                trackerServiceManager.SendTiming(duration, "Streams", "PtzSession", string.Empty));
        }

        public void SendSearchDuration(TimeSpan duration, TaskCompletionType taskCompletionType)
        {
            // Success maps to "success", Failure to "failure", and any other value, including one
            // added later, to "cancelled".
            SendActivityIfNecessary(trackerServiceManager =>
                trackerServiceManager.SendTiming(
                    duration,
                    "Search",
                    "Search",
                    taskCompletionType == TaskCompletionType.Success
                        ? "success"
                        : taskCompletionType == TaskCompletionType.Failure ? "failure" : "cancelled"));
        }

        public void SendSecureCommunicationsUsage(SecureCommunicationLogonType secureCommunicationLogonType)
        {
            // Unsecure and Secure map to their own names; any other value is reported as "Secure
            // Self-Signed".
            SendActivityIfNecessary(trackerServiceManager =>
                trackerServiceManager.SendEvent(
                    "SecureCommunication",
                    secureCommunicationLogonType == SecureCommunicationLogonType.Unsecure
                        ? "Unsecure"
                        : secureCommunicationLogonType == SecureCommunicationLogonType.Secure ? "Secure" : "Secure Self-Signed",
                    string.Empty, 0));
        }

        public void SendSecurityDeskTaskLoadedEvent()
        {
            SendActivityIfNecessary(trackerServiceManager =>
                trackerServiceManager.SendEvent("Layouts", "SecurityDeskTaskLoaded", string.Empty, 0));
        }

        public void SendTileCountDuration(TimeSpan duration, int tileCount)
        {
            // A count of zero or less sends nothing; a count of 4 is reported under the label "4
            // tile".
            if (tileCount > 0)
            {
                SendActivityIfNecessary(trackerServiceManager =>
                    trackerServiceManager.SendTiming(duration, "TileCountDuration", string.Format("{0} tile", tileCount),
                        string.Empty));

            }
        }

        public void SendTileLayoutDeletedEvent()
        {
            SendActivityIfNecessary(trackerServiceManager =>
                trackerServiceManager.SendEvent("Layouts", "DeletedLayout", string.Empty, 0));
        }

        public void SendTileLayoutLoadedEvent()
        {
            SendActivityIfNecessary(trackerServiceManager =>
                trackerServiceManager.SendEvent("Layouts", "LoadedLayout", string.Empty, 0));
        }

        public void SendTileLayoutSavedEvent()
        {
            SendActivityIfNecessary(trackerServiceManager =>
                trackerServiceManager.SendEvent("Layouts", "SavedLayout", string.Empty, 0));
        }

        public void SendToggleAllowAnonymousUsageEvent(bool enabled)
        {
            // The flag becomes the label "Enabled" or "Disabled" under the ConfigurationChanged
            // category.
            SendActivityIfNecessary(trackerServiceManager =>
                trackerServiceManager.SendEvent("ConfigurationChanged", "ToggleAllowAnonymousUsage",
                    enabled ? "Enabled" : "Disabled", 0));
        }

        public void SendToggleDefaultLiveOverview(bool enabled)
        {
            // Same Enabled/Disabled labeling as the other configuration toggle, under its own
            // action name.
            SendActivityIfNecessary(trackerServiceManager =>
                trackerServiceManager.SendEvent("ConfigurationChanged", "ToggleDefaultLiveOverview",
                    enabled ? "Enabled" : "Disabled", 0));
        }

        public void SendToggleShowLiveOverview(bool enabled)
        {
            // Unlike the two toggles above, this one uses the LiveTileOverview category.
            SendActivityIfNecessary(trackerServiceManager =>
                trackerServiceManager.SendEvent("LiveTileOverview", "ToggleLiveOverview",
                    enabled ? "Enabled" : "Disabled", 0));
        }

        #endregion

        #region Instance methods

        /// <summary>
        /// CanResolve is checked first so that a missing registration becomes a silent no-op, not a
        /// resolve failure. The manager is resolved again on every call, so a registration or an
        /// IsEnabled change takes effect on the next event.
        /// </summary>
        private void SendActivityIfNecessary(Action<ITrackerServiceManager> sendAction)
        {
            if (DependencyResolver.Container.CanResolve<ITrackerServiceManager>())
            {
                var trackerServiceManager = DependencyResolver.Container.Resolve<ITrackerServiceManager>();
                if (trackerServiceManager.IsEnabled)
                {
                    sendAction(trackerServiceManager);
                }
            }
        }

        #endregion
    }
}
