namespace Lantedor.Sollarel.Android.Core
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using global::Android.App;
    using global::Android.OS;
    using Lantedor.Mobile.Core.Android.Mvvm;
    using Lantedor.Mobile.Core.Diagnostics;
    using Lantedor.Mobile.Core.IoC;
    using Lantedor.Mobile.Core.Tracking;
    using Lantedor.Sollarel.Android.Core.Dialogs;
    using Lantedor.Sollarel.Android.Core.Notifications;
    using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
    using Lantedor.Sollarel.Mobile.Core.Common;
    using Lantedor.Sollarel.Mobile.Core.ViewModels;

    /// <summary>
    /// The login screen's view model: the e-mail and mobile key fields, the login state machine
    /// (None → Pending → Success or Error) and the screen's commands.
    /// </summary>
    public class LoginViewModelWrapper : ViewModelWrapperBase<LoginViewModelWrapper>, ILoginContext, IDisposable
    {
        /// <summary>
        /// Starts in the shared None state.
        /// </summary>
        private LoginStateBase m_loginState = LoginStateNone.Instance;
        private Bundle m_notificationData;

        public LoginViewModelWrapper(INavigationProvider navigationProvider, LoginActivityState activityState)
            : base(navigationProvider)
        {
            ViewModel = new LoginViewModel();
            ViewModel.DevModeChanged += OnDevModeChanged;
            LoginCommand = new ViewCommand(Login);
            CancelLoginCommand = new ViewCommand(CancelLogin);
            DebugOptionsCommand = new ViewCommand(() => NavigationProvider.NavigateToActivity(
                DependencyResolver.Container.Resolve<ICommonViewsProvider>().DebugOptionsPageType, false));
            NavigateToTestModeDialogCommand = new ViewCommand(() => new TestModeDialog(NavigationProvider.CurrentContext, NavigationProvider).Show());
            DisplayErrorDialogCommand = new ViewCommand(DisplayErrorDialog);

            // Restored screen state wins over the stored credential; it holds the mobile key as
            // typed, since GetStateData serializes it as Password.
            if (activityState != null)
            {
                ViewModel.UsernameEmail = activityState.Username;
                ViewModel.MobileKey = activityState.Password;
            }
            else
            {
                // The credential of the last successful login fills the screen, so the app signs in again at start.
                var credential = PersistentStore.Load<SollarelCredential>(SollarelCredential.StoreKey);
                if (credential != null)
                {
                    ViewModel.UsernameEmail = credential.Username;
                    ViewModel.MobileKey = credential.DecryptedMobileKey;
                }
            }
        }

        public LoginViewModel ViewModel { get; private set; }

        public LoginStateBase LoginState
        {
            get { return m_loginState; }
            private set
            {
                m_loginState = value;
                // CanLogin reads the state, so bindings are told it changed too.
                RaisePropertyChanged(nameof(LoginState));
                RaisePropertyChanged(nameof(CanLogin));
            }
        }

        public string UsernameEmail
        {
            get { return ViewModel.UsernameEmail; }
            set { ViewModel.UsernameEmail = value; RaisePropertyChanged(nameof(UsernameEmail)); RaisePropertyChanged(nameof(CanLogin)); }
        }

        public string MobileKey
        {
            get { return ViewModel.MobileKey; }
            set { ViewModel.MobileKey = value; RaisePropertyChanged(nameof(MobileKey)); RaisePropertyChanged(nameof(CanLogin)); }
        }

        public SollarelUserRole UserRole { get; set; }

        /// <summary>
        /// Both fields must be filled, and no login may be running or done.
        /// </summary>
        public bool CanLogin => !LoginState.LoginInProgress && !LoginState.LoggedIn
            && !string.IsNullOrWhiteSpace(UsernameEmail) && !string.IsNullOrWhiteSpace(MobileKey);

        public bool ErrorMessageIsShortened { get; set; }

        public bool IsDevMode => ViewModel.IsDevMode;

        public IViewCommand LoginCommand { get; private set; }
        public IViewCommand CancelLoginCommand { get; private set; }
        public IViewCommand DebugOptionsCommand { get; private set; }
        public IViewCommand NavigateToTestModeDialogCommand { get; private set; }
        public IViewCommand DisplayErrorDialogCommand { get; private set; }

        public override string GetStateData()
        {
            return new LoginActivityState { Username = UsernameEmail, Password = MobileKey }.Serialize();
        }

        /// <summary>
        /// Reports the crash of the last run, if any, then continues.
        /// </summary>
        public void ProcessCrashData(Action continuation)
        {
            // The report runs on the thread pool without being awaited, and the crash is cleared
            // straight after. With no ICrashReporter registered it is cleared unreported.
            var crashData = Lantedor.Mobile.Core.Android.Diagnostics.HockeyAppUnhandledExceptionsHandler.GetLatestCrash();
            if (crashData != null)
            {
                if (DependencyResolver.Container.TryResolve(out ICrashReporter crashReporter))
                {
                    Task.Run(() => crashReporter.ReportLatestCrash(crashData));
                }
                Lantedor.Mobile.Core.Android.Diagnostics.HockeyAppUnhandledExceptionsHandler.ClearLatestCrash();
            }
            // Continues whether or not a crash was found, without waiting for the report.
            continuation?.Invoke();
        }

        public void Login()
        {
            // Does nothing while a login is running, after success, or with an empty field.
            if (!CanLogin)
            {
                return;
            }
            NavigationProvider.HideSoftKeyboard();
            // Every login restarts from None; RunState runs that state's OnLogin off the UI
            // thread.
            LoginState = LoginStateNone.Instance;
            RunState(LoginState);
        }

        /// <summary>
        /// Logs in, then opens the main page with the notification that was tapped.
        /// </summary>
        public void LoginToActivity(Bundle notificationData)
        {
            // Kept for the Success step, which passes it to the main page.
            m_notificationData = notificationData;
            Login();
        }

        public void CancelLogin()
        {
            ViewModel.Cancel();
            // A cancel is shown as an error with the Cancelled reason.
            LoginState = new LoginStateError(LoginFailureReason.Cancelled);
        }

        public void SetNextState(LoginStateType state)
        {
            // Any other value leaves LoginState unchanged; failures go through SetErrorState.
            switch (state)
            {
                case LoginStateType.None:
                    LoginState = LoginStateNone.Instance;
                    return;
                case LoginStateType.Pending:
                    LoginState = LoginStatePending.Instance;
                    // Pending runs its own OnLogin once set.
                    RunState(LoginState);
                    return;
                case LoginStateType.Success:
                    LoginState = LoginStateSuccess.Instance;
                    // Signed in: the device registers for push notifications (log out deletes the registration).
                    NotificationRegistrationService.EnqueueWork(Application.Context, new global::Android.Content.Intent(Application.Context, typeof(NotificationRegistrationService)));
                    var parameters = new List<IntentParameter>();
                    if (m_notificationData != null)
                    {
                        parameters.Add(new IntentParameter(IntentParameterType.NotificationBundle, m_notificationData));
                    }
                    // Posted to the UI thread, since this can be reached from the pool thread
                    // RunState uses.
                    NavigationProvider.ExecuteOnUIThread(() => NavigationProvider.NavigateToActivity(
                        DependencyResolver.Container.Resolve<ICommonViewsProvider>().LogicalViewPageType, parameters, true));
                    return;
            }
        }

        public void SetErrorState(LoginFailureReason reason, params object[] args)
        {
            LoginState = new LoginStateError(reason, args);
        }

        public void Dispose()
        {
            // Unsubscribes so the LoginViewModel does not keep this wrapper alive through the
            // event.
            ViewModel.DevModeChanged -= OnDevModeChanged;
        }

        private void OnDevModeChanged(object sender, LoginViewModel.DevModeChangedArgs e)
        {
            RaisePropertyChanged(nameof(IsDevMode));
        }

        private void RunState(LoginStateBase state)
        {
            // Fire and forget: an exception is caught here or lost with the task, and the error
            // state is set from the pool thread.
            Task.Run(async () =>
            {
                try
                {
                    await state.OnLogin(this);
                }
                catch (Exception e)
                {
                    Logger.TraceError("LoginViewModelWrapper - unexpected error in login state {0}: {1}", state.StateType, e);
                    SetErrorState(LoginFailureReason.UnexpectedError);
                }
            });
        }

        private void DisplayErrorDialog()
        {
            var errorState = LoginState as LoginStateError;
            // The dialog is only for an error whose message was shortened on screen.
            if (errorState == null || !ErrorMessageIsShortened)
            {
                return;
            }
            new AlertDialog.Builder(NavigationProvider.CurrentContext)
                .SetTitle(Resource.String.LoginStateUnknownException)
                .SetMessage(errorState.ErrorDetails)
                .SetPositiveButton(Resource.String.ButtonOk, (s, e) => { })
                .Show();
        }
    }
}
