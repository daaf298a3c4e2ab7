/*
 * Backs the settings screen with two bindable switches, usage tracking and default live overview,
 * each saved by its own command. The constructor resolves dependencies, rewrites the stored
 * tracking JSON to the current namespace, and loads both stored settings into the properties.
 * Saving the overview writes it to the persistent store and reports the choice to the tracker.
 * Saving tracking changes the tracker service's enabled state in the background and reports the
 * toggle. The property setters raise change notifications on every set, even when the value is
 * unchanged.
 */
using System;
using Android.Util;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Tracking;
using Lantedor.ScMobile.Core.Tracking;
using System.Threading.Tasks;
using Lantedor.Sollarel.Android.Tracking;

namespace Lantedor.Sollarel.Android.Core
{
    public class SettingsViewModel : ViewModelWrapperBase<SettingsViewModel>
    {
        private bool m_allowUsageTracking;
        private bool m_defaultLiveOverview;

        public bool AllowUsageTracking
        {
            get => m_allowUsageTracking;
            set
            {
                m_allowUsageTracking = value;
                RaisePropertyChanged(nameof(AllowUsageTracking));
            }
        }

        public bool DefaultLiveOverview
        {
            get => m_defaultLiveOverview;
            set
            {
                m_defaultLiveOverview = value;
                RaisePropertyChanged(nameof(DefaultLiveOverview));
            }
        }

        public IViewCommand SaveDefaultOverview { get; private set; }
        
        public IViewCommand SaveTrackingCommand { get; private set; }

        /// <summary>
        /// A separate object built in the constructor; SaveDefaultOverviewSettings updates and
        /// saves this instance rather than the one loaded from the store.
        /// </summary>
        private LiveOverviewSetting DefaultSetting { get; set; }

        [Lantedor.Mobile.Core.IoC.Dependency]
        private IPersistentStore PersistentStore { get; set; }

        [Lantedor.Mobile.Core.IoC.Dependency]
        private IScMobileTracker ScMobileTracker { get; set; }

        [Lantedor.Mobile.Core.IoC.Dependency]
        private Lantedor.Mobile.Core.Diagnostics.ILogger Logger { get; set; }

        public SettingsViewModel(INavigationProvider navigationProvider) : base(navigationProvider)
        {
            // Must come first, because the store reads below need PersistentStore.
            DependencyBuilderExtensions.ResolveAllDependencies(this);
            
            SaveTrackingCommand = new ViewCommand(SaveTrackingSettings);
            SaveDefaultOverview = new ViewCommand(SaveDefaultOverviewSettings);

            // Loaded as raw text first, so any text naming the Lantedor.Sollarel.Android.Core
            // namespace is rewritten to Lantedor.Sollarel.Android.Tracking before the typed load.
            // It is saved back only when the text changed. AppCenterTrackerServiceManager repeats
            // this same step.
            var json = PersistentStore.Load<string>(TrackingSetting.StoreKey);
            if (!string.IsNullOrEmpty(json))
            {
                var trackingSetting = json.Replace("Lantedor.Sollarel.Android.Core", "Lantedor.Sollarel.Android.Tracking");
                if (!string.Equals(json, trackingSetting))
                {
                    PersistentStore.Save(TrackingSetting.StoreKey, trackingSetting);
                }
            }
            
            var store = PersistentStore.Load<TrackingSetting>(TrackingSetting.StoreKey);

            AllowUsageTracking = store.IsTrackingEnabled;

            var liveOverview = PersistentStore.Load<LiveOverviewSetting>(LiveOverviewSetting.StoreKey);

            DefaultLiveOverview = liveOverview.IsDefaultOverviewEnabled;

            DefaultSetting = new LiveOverviewSetting() {IsDefaultOverviewEnabled = DefaultLiveOverview};
        }

        public void SaveDefaultOverviewSettings()
        {
            // The two branches differ only in the value written and sent; the store is written
            // after the tracker call in both cases.
            if (DefaultLiveOverview)
            {
                DefaultSetting.IsDefaultOverviewEnabled = true;

                //Send to SC through profile update
                ScMobileTracker.SendToggleDefaultLiveOverview(true);
            }
            else
            {
                DefaultSetting.IsDefaultOverviewEnabled = false;

                //Send to SC through profile update
                ScMobileTracker.SendToggleDefaultLiveOverview(false);
            }

            PersistentStore.Save(LiveOverviewSetting.StoreKey, DefaultSetting);
        }

        public void SaveTrackingSettings()
        {
            // If no tracker service manager is registered, nothing is changed or sent.
            if (DependencyResolver.Container.CanResolve<ITrackerServiceManager>())
            {
                var trackerServiceManager = DependencyResolver.Container.Resolve<ITrackerServiceManager>();
                //Send to SC through profile update
                if(AllowUsageTracking)
                {
                    // When enabling, the tracker is turned on first and the toggle event is sent
                    // only after that completes, so a failure skips the event and the continuation
                    // logs it. The method returns before any of this finishes.
                    Task.Run(async () =>
                        {
                            await trackerServiceManager.SetEnabledAsync(true).ConfigureAwait(false);
                            ScMobileTracker.SendToggleAllowAnonymousUsageEvent(true);
                        })
                        .ContinueWith((t) =>
                        {
                            Logger.TraceError(t.Exception);
                        },
                            TaskContinuationOptions.OnlyOnFaulted);
                }
                else
                {
                    //Send to SC through profile update.
                    ScMobileTracker.SendToggleAllowAnonymousUsageEvent(false);
                    // When disabling, the toggle event is sent synchronously before the tracker is
                    // turned off in the background, which is the reverse of the enabling order.
                    Task.Run(async () => await trackerServiceManager.SetEnabledAsync(false).ConfigureAwait(false))
                        .ContinueWith((t) =>
                            {
                                Logger.TraceError(t.Exception);
                            },
                            TaskContinuationOptions.OnlyOnFaulted);
                }
            }
        }
    }
}
