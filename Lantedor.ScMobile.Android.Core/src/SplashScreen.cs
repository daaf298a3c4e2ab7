/*
 * Launcher activity that shows a splash layout while startup work runs, then opens LoginActivity.
 * OnPostResume starts a background task that fills in the version footer when device info
 * resolves, logs the build, applies upgrades, waits DisplayTime and starts the login screen.
 * Errors in that work are logged and do not stop the move to login.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Content.PM;
    using global::Android.OS;
    using global::Android.Widget;
    using Lantedor.Mobile.Core.Android;
    using Lantedor.Mobile.Core.Android.Diagnostics;
    using Lantedor.Mobile.Core.IoC;
    using Lantedor.ScMobile.Core;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Represents the splash screen activity.
    /// </summary>
    [Activity(Label = "@string/ApplicationName", MainLauncher = true, Theme = "@style/Theme.Splash", NoHistory = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden | ConfigChanges.Orientation)]
    public class SplashScreen : global::Android.App.Activity
    {
        /// <summary>
        /// The minimum amount of time the app shows the splash screen.
        /// </summary>
        private const int DisplayTime = 2000; // Two seconds

        /// <summary>
        /// Called when the activity is created.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // When the launch only brought an existing task to the front, the activity finishes at
            // once instead of showing the splash again.
            if (Intent.Flags.HasFlag(ActivityFlags.BroughtToFront))
            {
                Finish();
            }
            else
            {
                SetContentView(Resource.Layout.splashscreen);
            }
        }

        /// <summary>
        /// Called when the resume of the activity is complete.
        /// </summary>
        protected override void OnPostResume()
        {
            base.OnPostResume();

            // Runs off the UI thread, so the blocking delay below does not freeze the screen.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The app may not be done initializing yet;
                    // the version label is only set when the device info is available.
                    var deviceInfo = DependencyResolver.Container.Resolve<IScMobileDeviceInfo>();
                    if (deviceInfo != null)
                    {
                        var version = deviceInfo.VersionName;
                        // View changes must happen on the main thread, so the footer update is
                        // posted there with the version read here.
                        MainThreadHelper.Post(() =>
                        {
                            var versionLabel = FindViewById<TextView>(Resource.Id.SplashScreenFooter);
                            var versionDescription = Resources.GetString(Resource.String.SplashScreenFooter);
                            versionLabel.Text = string.Format(versionDescription, version);
                        });
                    }

                    LogBuildVersion();

                    UpgradeManager.Instance.ApplyUpgrades();
                }
                catch (Exception e)
                {
                    new Logger(this).TraceError("SplashScreenActivity - Exception during startup: {0}", e);
                }

                // The delay starts after the startup work, so the login screen opens after the
                // work plus two seconds, for example 2.5 s when the work takes 0.5 s.
                Task.Delay(DisplayTime).Wait();

                // Called from the background task, not from the UI thread.
                StartActivity(typeof(LoginActivity));
            });
        }

        private void LogBuildVersion()
        {
            Logger logger = new Logger(this);

            try
            {
                var softwareVersion = DependencyResolver.Container.Resolve<IScMobileDeviceInfo>().SoftwareVersion;
                // Placeholders do not follow argument order: {4} takes the Android release, {1}
                // the build display string, {2} and {3} the manufacturer and model.
                logger.TraceInformation("Application startup: currently running Security Center build {0} on Android {4} (build {1}) with {2} {3}",
                                        softwareVersion, global::Android.OS.Build.Display, global::Android.OS.Build.Manufacturer, global::Android.OS.Build.Model, global::Android.OS.Build.VERSION.Release);
            }
            catch (Exception e)
            {
                logger.TraceError("SplashScreenActivity - Exception while retrieving the app version: {0}", e);
            }
        }
    }
}
