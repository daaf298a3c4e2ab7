/*
 * Reports stream durations, layout actions and settings toggles as timing or event telemetry
 * through a tracker service manager looked up in the dependency container. Every public method
 * hands a lambda to SendActivityIfNecessary. That method resolves the manager on each call and
 * runs the lambda only if one is registered and enabled. The class keeps no state, so registering
 * or disabling the manager takes effect on the next call.
 */
using System;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Tracking;

namespace Lantedor.Sollarel.Mobile.Core.Tracking
{
    /// <summary>
    /// Default to standard telemetry
    /// </summary>
    public class DefaultSollarelMobileTracker : ISollarelMobileTracker
    {
        /// <summary>
        /// All five duration methods report a timing under "Streams", told apart by the second
        /// string argument, with an empty last string.
        /// </summary>
        public void SendLiveStreamAbandonned(TimeSpan duration)
        {
            SendActivityIfNecessary(trackerServiceManager =>
            {
                trackerServiceManager.SendTiming(duration, "Streams", "LiveStreamAbandonned", "");
            });
        }

        public void SendLiveStreamDuration(TimeSpan duration)
        {
            SendActivityIfNecessary(trackerServiceManager =>
            {
                trackerServiceManager.SendTiming(duration, "Streams", "LiveStreamSession", "");
            });
        }

        public void SendPlaybackStreamAbandonned(TimeSpan duration)
        {
            SendActivityIfNecessary(trackerServiceManager =>
            {
                trackerServiceManager.SendTiming(duration, "Streams", "PlaybackStreamAbandonned", "");
            });
        }

        public void SendPlaybackStreamDuration(TimeSpan duration)
        {
            SendActivityIfNecessary(trackerServiceManager =>
            {
                trackerServiceManager.SendTiming(duration, "Streams", "PlaybackStreamSession", "");
            });
        }

        public void SendPtzSessionDuration(TimeSpan duration)
        {
            SendActivityIfNecessary(trackerServiceManager =>
            {
                trackerServiceManager.SendTiming(duration, "Streams", "PtzSession", "");
            });
        }

        /// <summary>
        /// Tile counts of zero or less are dropped; a count of 4 is sent under "TileCountDuration"
        /// with "4 tile" as the next argument.
        /// </summary>
        public void SendTileCountDuration(TimeSpan duration, int tileCount)
        {
            //the 0 tile count happen when entering the streaming view. we ignore it.
            if (tileCount > 0)
            {
                SendActivityIfNecessary(trackerServiceManager =>
                {
                    trackerServiceManager.SendTiming(duration, "TileCountDuration", $"{tileCount} tile", "");
                });
            }
        }

        /// <summary>
        /// Events here pass an empty third argument and 0L as the last; the three layout events
        /// share the "Layouts" group and differ only by action name.
        /// </summary>
        public void SendTileLayoutDeletedEvent()
        {
            SendActivityIfNecessary(trackerServiceManager =>
            {
                trackerServiceManager.SendEvent("Layouts", "DeletedLayout", "", 0L);
            });
        }

        public void SendDigitalZoomActivationEvent()
        {
            SendActivityIfNecessary(trackerServiceManager =>
            {
                trackerServiceManager.SendEvent("DigitalZoom", "Activated", "", 0L);
            });
        }

        public void SendTileLayoutLoadedEvent()
        {
            SendActivityIfNecessary(trackerServiceManager =>
            {
                trackerServiceManager.SendEvent("Layouts", "LoadedLayout", "", 0L);
            });
        }

        public void SendTileLayoutSavedEvent()
        {
            SendActivityIfNecessary(trackerServiceManager =>
            {
                trackerServiceManager.SendEvent("Layouts", "SavedLayout", "", 0L);
            });
        }

        /// <summary>
        /// The Enabled or Disabled text is computed inside the lambda, so only when the event is
        /// actually sent.
        /// </summary>
        public void SendToggleAllowAnonymousUsageEvent(bool enabled)
        {
            SendActivityIfNecessary(trackerServiceManager =>
            {
                string action = enabled ? "Enabled" : "Disabled";

                trackerServiceManager.SendEvent("ConfigurationChanged", "ToggleAllowAnonymousUsage", action, 0L);
            });
        }

        public void SendToggleDefaultLiveOverview(bool enabled)
        {
            SendActivityIfNecessary(trackerServiceManager =>
            {
                string action = enabled ? "Enabled" : "Disabled";

                trackerServiceManager.SendEvent("ConfigurationChanged", "ToggleDefaultLiveOverview", action, 0L);
            });
        }

        /// <summary>
        /// Unlike the two other toggles, this one is grouped under "LiveTileOverview" rather than
        /// "ConfigurationChanged".
        /// </summary>
        public void SendToggleShowLiveOverview(bool enabled)
        {
            SendActivityIfNecessary(trackerServiceManager =>
            {
                string action = enabled ? "Enabled" : "Disabled";

                trackerServiceManager.SendEvent("LiveTileOverview", "ToggleLiveOverview", action, 0L);
            });
        }

        /// <summary>
        /// CanResolve is checked first, so when no tracker is registered the telemetry is skipped
        /// without resolving; IsEnabled is read on every call, so a switched-off manager stops
        /// sending at once.
        /// </summary>
        private void SendActivityIfNecessary(Action<ITrackerServiceManager> sendAction)
        {
            if (DependencyResolver.Container.CanResolve<ITrackerServiceManager>())
            {
                ITrackerServiceManager trackerServiceManager = DependencyResolver.Container.Resolve<ITrackerServiceManager>();
                if (trackerServiceManager.IsEnabled)
                {
                    sendAction(trackerServiceManager);
                }
            }
        }
    }
}
