/*
 * Initializes the app when the process starts and watches each activity as it is created. If the
 * first activity created in the process is being restored from saved state and is not the login or
 * splash screen, the process was recreated after Android killed it. In that case it logs the event
 * and restarts at the login activity on a cleared task, so internal state is rebuilt.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using System;

namespace Lantedor.ScMobile.Android.Phone
{
    [Application(Label = "@string/ApplicationName",
        Logo = "@drawable/Logo",
        Theme = "@style/Lantedor.Styles.AppTheme", //For the app use the 'AppTheme' theme that defines the main navigation bar styles and default resources, for other window use the 'Theme.Lantedor.Styles.SelectionDialog'
        HardwareAccelerated = true,
        Icon = "@drawable/Icon",
        Debuggable = false)]

    public class App : Application, Application.IActivityLifecycleCallbacks
    {

        /// <summary>
        /// We can use handle because it will be created when the splash screen is created
        /// </summary>
        public App(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        /// <summary>
        /// Runs for every activity created in the process, but only the first call can redirect,
        /// because the flag is set true at the end in every case.
        /// </summary>
        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            // A non-null bundle with no earlier activity means the activity is being restored into
            // a fresh process. Login and splash are excluded because they already begin the normal
            // startup path.
            if (savedInstanceState != null && !m_firstActivityStarted &&
                (activity.GetType() != typeof(Core.LoginActivity)) &&
                (activity.GetType() != typeof(Core.SplashScreen)))
            {
                DependencyResolver.Container.Resolve<ILogger>().TraceDebug("Forcing the login activity, Android has "
                    + "trimmed the process because of low memory, all internal states need to be rebuilt");

                var intent = new Intent(this, typeof(Core.LoginActivity));
                // NewTask is required when starting an activity from the application context, and
                // ClearTask drops the restored activity stack so the user cannot navigate back
                // into activities whose state was lost.
                intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                StartActivity(intent);
            }

            m_firstActivityStarted = true;
        }

        #region Private members

        private bool m_firstActivityStarted;

        #endregion

        #region Overrides

        public override void OnCreate()
        {
            AppSetup.Initialize(this);
            m_firstActivityStarted = false;
            // Registering here, before any activity exists, ensures the first activity's creation
            // reaches OnActivityCreated.
            RegisterActivityLifecycleCallbacks(this);
            base.OnCreate();
        }

        /// <summary>
        /// The remaining callbacks are required by the interface and do nothing.
        /// </summary>
        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }

        #endregion
    }
}
