namespace Lantedor.Sollarel.Android.Core
{
    using System;
    using System.Threading.Tasks;

    using global::Android.App;
    using global::Android.Content;
    using global::Android.Content.PM;
    using global::Android.OS;
    using global::Android.Widget;

    using Lantedor.Mobile.Core.Diagnostics;
    using Lantedor.Mobile.Core.IoC;
    using Lantedor.ScMobile.Core;

    /// <summary>
    /// The Splash screen Activity.
    /// </summary>
    [Activity(MainLauncher = true, NoHistory = true, Exported = true, Label = "@string/ApplicationName", Theme = "@style/Theme.Splash", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, Name = "com.lantedor.mobile.android.stratos.activity.SollarelMobileApp2")]
    public class SplashScreen : Activity
    {
        // Simulates a long splash screen.
        private const Int32 DisplayTime = 2000;

        /// <summary>
        /// Called when [create].
        /// </summary>
        /// <param name="bundle">The bundle.</param>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // When the launcher re-delivers the intent to an existing task, the splash is not
            // shown again. Finishing here reveals whatever activity was last on top of the task.
            if (this.Intent.Flags.HasFlag(ActivityFlags.BroughtToFront))
            {
                // Activity was brought to front and not created,
                // Thus finishing this will get us to the last viewed activity
                Finish();
                return;
            }

            // The logo comes from the white-label provider rather than the layout, so each brand
            // shows its own splash image.
            this.SetContentView(Resource.Layout.splashscreen);
            var whiteLabelProvider = DependencyResolver.Container.Resolve<IWhiteLabelProvider>();
            this.FindViewById<ImageView>(Resource.Id.SplashScreenLogo).SetImageDrawable(whiteLabelProvider.Drawables.SplashScreenLogo);
            
            // Missing Play Services only produces a warning; startup continues and push
            // notifications will not be delivered.
            if (!NotificationsHelper.IsPlayServicesAvailable(this))
            {
                Logger.TraceInformation("GooglePlayServices are not available");
                Toast.MakeText(this, this.Resources.GetString(Resource.String.NotificationsUnavailable), ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Defines what happens on post resume.
        /// </summary>
        protected override void OnPostResume()
        {
            // The startup work runs here rather than in OnCreate, so it also runs after a resume.
            // The early return in OnCreate keeps it from running for a brought-to-front launch.
            base.OnPostResume();

            // Task used to offload the startup work from the UI thread.
            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // This runs on a pool thread. Any view access must go through RunOnUiThread,
                        // as the footer update below does.
                        IScMobileDeviceInfo deviceInfo = DependencyResolver.Container.Resolve<IScMobileDeviceInfo>();

                        // If the device info is missing, the footer keeps its layout text and startup
                        // still proceeds.
                        if (deviceInfo != null)
                        {
                            var version = deviceInfo.VersionName;
                            this.RunOnUiThread(() =>
                            {
                                var text = this.FindViewById<TextView>(Resource.Id.SplashScreenFooter);

                                //retrieve a localized string from the values/string xml file
                                var footerString = this.Resources.GetString(Resource.String.SplashScreenFooter);
                            
                                //pass in the number
                                text.Text = string.Format(footerString, version);
                            });
                        }

                        // A failure here is logged below and skips the upgrades, but not the navigation.
                        this.LogBuildVersion();

                        //Migration script or any repairing code should be placed in the ApplyUpgrades call
                        UpgradeManager.Instance.ApplyUpgrades();
                    }
                    catch (Exception ex)
                    {
                        Logger.TraceError(ex);
                    }

                    // Simulates a visual download time of tasks
                    Task.Delay(DisplayTime).Wait();

                    // With NoHistory set, the splash leaves the back stack once LoginActivity
                    // covers it.
                    this.StartActivity(typeof(LoginActivity));
                }).ContinueWith(
                    t =>
                    {
                        // Only faults reach this handler. After a fault the user stays on the
                        // splash screen with no navigation.
                        Logger.TraceError(t.Exception);
                    },
                    TaskContinuationOptions.OnlyOnFaulted);
        }

        private void LogBuildVersion()
        {
            try
            {
                string version = DependencyResolver.Container.Resolve<IScMobileDeviceInfo>().SoftwareVersion;
                // Argument order differs from placeholder order: {4} is the OS release and {1} is
                // the build display string.
                Logger.TraceInformation(
                    "Application startup: currently running Sollarel build {0} on Android {4} (build {1}) with {2} {3}",
                    version,
                    global::Android.OS.Build.Display,
                    global::Android.OS.Build.Manufacturer,
                    global::Android.OS.Build.Model,
                    global::Android.OS.Build.VERSION.Release);

                // The smaller of height and width is taken so the logged value does not depend on
                // the current orientation.
                int smallestDimension = Math.Min(this.Resources.DisplayMetrics.HeightPixels, this.Resources.DisplayMetrics.WidthPixels);
                Logger.TraceInformation("Device's smallest dimension is {0}dp", ScreenUtils.ConvertToDensityPixels(smallestDimension));
                Logger.TraceInformation("Device's screen pixel density is {0}dpi", (int)this.Resources.DisplayMetrics.DensityDpi);
            }
            catch (Exception ex)
            {
                Logger.TraceError("SplashScreenActivity - Exception while retrieving the app version: {0}", ex);

                // The exception is rethrown so the startup task faults instead of going on as if
                // it had succeeded.
                throw;
            }
        }
    }
}
