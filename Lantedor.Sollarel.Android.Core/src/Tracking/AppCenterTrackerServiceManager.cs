/*
 * Implements the tracker service on App Center, sending events and timings through Analytics and
 * switching crash reporting through Crashes. The enabled flag lives in a TrackingSetting loaded
 * lazily from the persistent store, after the same namespace rewrite of the stored JSON that
 * SettingsViewModel does. SetEnabledAsync changes crash reporting first and only then updates and
 * saves the flag. StartTracking starts the SDK with both services and the user id given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Tracking;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Lantedor.Mobile.Core.Data;
using Lantedor.Sollarel.Android.Tracking;

namespace Lantedor.Sollarel.Android.Core.Tracking
{
    /// <summary>
    /// Quick implementation of a tracking system using AppCenter to log data on the server.
    /// </summary>
    internal class AppCenterTrackerServiceManager : ITrackerServiceManager
    {
        /// <summary>
        /// Loaded on first access, not in the constructor; the same Lazy object is also the lock
        /// when the flag changes.
        /// </summary>
        private readonly Lazy<TrackingSetting> m_trackingSetting;

        public string UserId { get; }

        public bool IsEnabled
        {
            get => m_trackingSetting.Value.IsTrackingEnabled;
            set
            {
                // The setter returns at once, so a read right after it can still see the old
                // value.
                Task.Run(async () => await SetEnabledAsync(value).ConfigureAwait(false));
            }
        }

        [Lantedor.Mobile.Core.IoC.Dependency]
        private IPersistentStore PersistentStore { get; set; }

        [Lantedor.Mobile.Core.IoC.Dependency]
        private ILogger Logger { get; set; }

        public AppCenterTrackerServiceManager(string userId)
        {
            // Resolves PersistentStore and Logger, which the lazy loader and SetEnabledAsync need.
            DependencyBuilderExtensions.ResolveAllDependencies(this);
            UserId = userId;

            m_trackingSetting = new Lazy<TrackingSetting>(()=>
            {
                var jsonString = PersistentStore.Load<string>(TrackingSetting.StoreKey);
                if (!string.IsNullOrEmpty(jsonString))
                {
                    var trackingSetting = jsonString.Replace("Lantedor.Sollarel.Android.Core", "Lantedor.Sollarel.Android.Tracking");
                    if (!string.Equals(jsonString, trackingSetting))
                    {
                        PersistentStore.Save(TrackingSetting.StoreKey, trackingSetting);
                    }
                }
                
                return PersistentStore.Load<TrackingSetting>(TrackingSetting.StoreKey);
            });
        }

        public void SendCrash()
        {
            
        }

        public void SendEvent(string category, string action, string label, long value)
        {
            Analytics.TrackEvent(
                category,
                new Dictionary<string, string>
                {
                    { "Action", action },
                    { "Label", label },
                    { "Value", value.ToString() }
                });
        }

        public void SendTiming(TimeSpan duration, string category, string variable, string label)
        {
            // The duration is sent in whole seconds, truncated: 2.9 s is sent as "2".
            Analytics.TrackEvent(
                category,
                new Dictionary<string, string>
                {
                    { "Variable", variable },
                    { "Label", label },
                    { "Duration", ((long)duration.TotalSeconds).ToString() }
                });
        }

        public void SendView(string screenName)
        {
        }

        public async Task SetEnabledAsync(bool enabled)
        {
            // Does nothing when the stored flag already matches, so repeated calls touch neither
            // the SDK nor the store.
            if (m_trackingSetting.Value.IsTrackingEnabled != enabled)
            {
                try
                {
                    // If this throws, the flag is left unchanged and only an error is logged.
                    await Crashes.SetEnabledAsync(enabled);

                    // The lock serialises the flag change and save across concurrent calls of this
                    // method.
                    lock (m_trackingSetting)
                    {
                        m_trackingSetting.Value.IsTrackingEnabled = enabled;
                        PersistentStore.Save(TrackingSetting.StoreKey, m_trackingSetting.Value);
                    }
                }
                catch (Exception ex)
                {
                    Logger.TraceError("Error when setting crash enable to {0} with App Center SDK: {1}", enabled, ex);
                }
            }
        }

        public void StartTracking()
        {
            // The app id comes from the white-label constants, and the user id is set after the
            // start.
            AppCenter.Start(DependencyResolver.Container.Resolve<IWhiteLabelProvider>().Constants.AppCenterAppId, 
                typeof(Analytics), typeof(Crashes));
            AppCenter.SetUserId(UserId);
            AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Info;
        }
    }
}
