namespace Lantedor.ScMobile.Android.Core
{
    using System;

    using global::Android.App;
    using global::Android.Gms.Analytics;
    using global::Android.Gms.Analytics.HitBuilders;

    using Lantedor.Mobile.Core.IoC;
    using Lantedor.Mobile.Core.Tracking;
    using Lantedor.ScMobile.Core;

    /// <summary>
    /// Sends usage hits to Google Analytics. The enabled flag lives in the SecurityCenter
    /// persistent store, so it survives restarts.
    /// </summary>
    class TrackerServiceManager : ITrackerServiceManager
    {
        #region Constants and Fields

        private readonly GoogleAnalytics m_analytics;

        private readonly Tracker m_tracker;

        private readonly Lazy<TrackingSettingModel> m_trackingSetting;

        /// <summary>
        /// The tracking id as given by Google Analytics.
        /// </summary>
        private const string TrackingId = "UA-XXXXXXXX-X";

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="TrackerServiceManager"/> class.
        /// </summary>
        public TrackerServiceManager()
        {
            // Must run first, because the lazy setting and the IsEnabled setter both read the
            // injected store.
            this.ResolveAllDependencies();

            // The store is read once, on first access to IsEnabled. Later changes made to the
            // stored setting elsewhere are not seen by this instance.
            this.m_trackingSetting = new Lazy<TrackingSettingModel>(() => this.SecurityCenterPersistentStore.TrackingSetting);
            this.m_analytics = GoogleAnalytics.GetInstance(Application.Context);
            // Only error-level messages from the analytics SDK reach the log.
            this.m_analytics.Logger.LogLevel = LogLevel.Error;
            this.m_tracker = this.m_analytics.NewTracker(TrackingId);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether tracking is enabled.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this.m_trackingSetting.Value.IsTrackingEnabled;
            }

            set
            {
                // The cached model is changed and then written back whole, so the next read of
                // IsEnabled and the stored copy agree.
                this.m_trackingSetting.Value.IsTrackingEnabled = value;
                this.SecurityCenterPersistentStore.TrackingSetting = this.m_trackingSetting.Value;
            }
        }

        #endregion

        #region Dependencies

        /// <summary>
        /// Gets or sets the SecurityCenter persistent store.
        /// </summary>
        [Dependency]
        private ISecurityCenterPersistentStore SecurityCenterPersistentStore { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Stores the setting, then applies it to the analytics service.
        /// </summary>
        public System.Threading.Tasks.Task SetEnabledAsync(bool enabled)
        {
            this.IsEnabled = enabled;
            this.StartTracking();
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Hits reach the analytics service only while tracking is enabled.
        /// </summary>
        public void StartTracking()
        {
            this.m_analytics.AppOptOut = !this.IsEnabled;
        }

        /// <summary>
        /// Tells the tracking service to record an event hit.
        /// </summary>
        /// <param name="category">Category for the event.</param>
        /// <param name="action">Action for the event.</param>
        /// <param name="label">Label for the event.</param>
        /// <param name="value">Value for the event in milliseconds.</param>
        public void SendEvent(string category, string action, string label, long value)
        {
            this.m_tracker.Send(
                new EventBuilder(category, action).SetLabel(label).SetValue(value).Build());
        }

        /// <summary>
        /// Tells the tracking service to record an exception hit.
        /// </summary>
        public void SendCrash()
        {
            // Recorded as a fatal exception with an empty description, so no exception details
            // leave the device.
            this.m_tracker.Send(
                new ExceptionBuilder().SetFatal(true).SetDescription(string.Empty).Build());
        }

        /// <summary>
        /// Tells the tracking service to record a timing hit.
        /// </summary>
        /// <param name="duration">Duration to record.</param>
        /// <param name="category">Category for the timing.</param>
        /// <param name="variable">Variable name for the timing.</param>
        /// <param name="label">Label for the timing.</param>
        public void SendTiming(TimeSpan duration, string category, string variable, string label)
        {
            // The duration is truncated to whole milliseconds, e.g. 1.9 ms is sent as 1.
            this.m_tracker.Send(
                new TimingBuilder(
                        category,
                        variable,
                        (long)duration.TotalMilliseconds).SetLabel(label)
                    .Build());
        }

        /// <summary>
        /// Tells the tracking service to record a screen view hit.
        /// </summary>
        /// <param name="screenName">Screen to record.</param>
        public void SendView(string screenName)
        {
            // A screen name set on the tracker stays attached to later hits from this tracker
            // until it is set again.
            this.m_tracker.SetScreenName(screenName);
            this.m_tracker.Send(new ScreenViewBuilder().Build());
        }

        #endregion
    }
}
