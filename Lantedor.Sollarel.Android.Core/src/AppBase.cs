namespace Lantedor.Sollarel.Android.Core
{
    using System;
    using System.Linq;

    using global::Android.App;
    using global::Android.Content;
    using global::Android.OS;
    using global::Android.Runtime;

    using Lantedor.Mobile.Core.Diagnostics;
    using Lantedor.Mobile.Core.IoC;
    using Lantedor.Mobile.Core.RestApi;
    using Lantedor.Sollarel.Mobile.Core.Authentication.V2;

    /// <summary>
    /// Common base class for all applications.
    /// </summary>
    public abstract class AppBase : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// These activities are allowed to be created without credentials; any other type triggers
        /// a forced login.
        /// </summary>
        private readonly Type[] m_activitiesNotRequiringLogin;

        /// <summary>
        /// Initializes a new instance of the <see cref="AppBase"/> class.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <param name="transfer">The transfer.</param>
        protected AppBase(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
            // List of activities that are safe to resume when coming back from a low memory state.
            this.m_activitiesNotRequiringLogin = new[]
            {
                typeof(SplashScreen),
                typeof(LoginActivity),
                typeof(About),
                typeof(SettingsActivity),
                typeof(DebugOptionsActivity)
            };
        }

        /// <summary>
        /// Invoked when an Activity is created.
        /// </summary>
        /// <param name="activity">Activity that has been created</param>
        /// <param name="savedInstanceState">Parameters used during the creation of the Activity. Will be null if the Activity was not previously created.</param>
        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            // This callback fires for every activity in the process, because OnCreate registers
            // this instance.
            var logger = DependencyResolver.Container.Resolve<ILogger>();

            logger.TraceInformation(
                "OnActivityCreated, savedInstance: {0}= null, activity: {1}",
                savedInstanceState == null ? "=" : "!",
                activity.GetType().ToString());

            // Credentials are held only in memory, so after the OS kills and recreates the process
            // they are null even though an activity is being restored.
            var credentialsAreEmpty = DependencyResolver.Container.Resolve<ISollarelAuthenticationProvider>().CurrentSollarelCredentials == null;

            // Low memory condition might trigger process trimming, all internal app stack will be rebuilt, which is pretty bad
            // To avoid this issue: If the activity is not in the white list, force the login activity to show: this will terminate
            // the current activity.
            if (credentialsAreEmpty && !this.m_activitiesNotRequiringLogin.Contains(activity.GetType()))
            {
                // ClearTask discards the restored stack, including the activity being created, so
                // no screen runs with half-rebuilt state.
                logger.TraceInformation("Forcing the login activity, Android has trimmed the process because of low memory, all internal states need to be rebuilt");
                var intent = new Intent(this, typeof(LoginActivity));

                // Clear the stack and start a new activity
                intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                this.StartActivity(intent);
            }
        }

        /// <summary>
        /// Invoked when an Activity has been destroyed.
        /// </summary>
        /// <param name="activity">Activity that has been destroyed.</param>
        public void OnActivityDestroyed(Activity activity)
        {
        }

        /// <summary>
        /// Invoked when an Activity has been paused.
        /// </summary>
        /// <param name="activity">Activity that has been paused.</param>
        public void OnActivityPaused(Activity activity)
        {
        }

        /// <summary>
        /// Invoked when an Activity has been resumed.
        /// </summary>
        /// <param name="activity">Activity that has been resumed.</param>
        public void OnActivityResumed(Activity activity)
        {
        }

        /// <summary>
        /// Invoked when an Activity requests its instance state to be saved.
        /// </summary>
        /// <param name="activity">Activity that is saving its state.</param>
        /// <param name="outState">Bundle that will receive the Activity's state.</param>
        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        /// <summary>
        /// Invoked when an Activity has been started.
        /// </summary>
        /// <param name="activity">Activity that has been started.</param>
        public void OnActivityStarted(Activity activity)
        {
        }

        /// <summary>
        /// Invoked when an Activity has been stopped.
        /// </summary>
        /// <param name="activity">Activity that has been stopped.</param>
        public void OnActivityStopped(Activity activity)
        {
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void OnCreate()
        {
            // AppSetup must populate the container before anything below resolves from it.
            AppSetup.Initialize(this, this.BuildWhiteLabelProvider(this));
            // Registration happens before base.OnCreate, so lifecycle events from the first
            // activity are already seen.
            this.RegisterActivityLifecycleCallbacks(this);

            // Subscribe to event
            DependencyResolver.Container.Resolve<ISollarelAuthenticationProvider>().ReloginFailed += this.OnSollarelReloginFailed;

            base.OnCreate();
        }

        /// <summary>
        /// Builds the display fields provider.
        /// </summary>
        /// <param name="ctx">The context.</param>
        /// <returns>An instance of a white label provider.</returns>
        protected abstract IWhiteLabelProvider BuildWhiteLabelProvider(Context ctx);

        /// <summary>
        /// Callback when the sollarel relogin failed.
        /// </summary>
        /// <param name="isPortalFailure">if set to <c>true</c> [is portal failure].</param>
        /// <param name="error">The error.</param>
        private void OnSollarelReloginFailed(bool isPortalFailure, Exception error)
        {
            // This handler is wired to ReloginFailed in OnCreate. Every failure is logged, but
            // only rejected credentials lead to navigation.
            Logger.TraceWarning("Received Relogin Failed event. PortalFailure:{0}, Error: {1}", isPortalFailure, error);

            // Bring up login if portal was reachable but error relating to authentication
            if (isPortalFailure && error is RestApiResponseException)
            {
                var responseException = (RestApiResponseException)error;

                // Only 401 and 403 force a logout. Other portal errors and network failures leave
                // the user signed in so a later relogin can succeed.
                if (responseException.ErrorCode == 401 || responseException.ErrorCode == 403)
                {
                    Logger.TraceInformation("Go to logon page, Portal Error: {0}, Message:{1}", responseException.ErrorCode, responseException.Message);

                    ICommonViewsProvider viewsProvider = DependencyResolver.Container.Resolve<ICommonViewsProvider>();
                    // The session is cleared before the login page starts, so the new page never
                    // sees the stale credentials.
                    DependencyResolver.Container.Resolve<ISollarelAuthenticationProvider>().ForceLogout(false);

                    // The application context has no task of its own, so NewTask is needed when
                    // starting an activity from it.
                    var intent = new Intent(this.ApplicationContext, viewsProvider.LoginPageType);

                    // Clear the stack and start a new activity
                    intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);

                    this.StartActivity(intent);
                }
            }
        }
    }
}
