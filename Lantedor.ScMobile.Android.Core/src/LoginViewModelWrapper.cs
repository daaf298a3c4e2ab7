namespace Lantedor.ScMobile.Android.Core
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Text;
    using Lantedor.Mobile.Core.Android.Mvvm;
    using Lantedor.Mobile.Core.Data;
    using Lantedor.Mobile.Core.Diagnostics;
    using Lantedor.Mobile.Core.Http;
    using Lantedor.Mobile.Core.IoC;
    using Lantedor.Mobile.Core.Tracking;
    using Lantedor.ScMobile.Core;
    using Lantedor.ScMobile.Core.ViewModels;

    /// <summary>
    /// Android wrapper of the login view model: holds the fields of the login screen and runs the
    /// login state machine (None, Pending, ContactingServer, ValidatingCredentials, Success or
    /// Error) as the <see cref="ILoginContext"/> of the states.
    /// </summary>
    public class LoginViewModelWrapper : ViewModelWrapperBase<LoginViewModelWrapper>, ILoginContext
    {
        /// <summary>
        /// The dialogs of the login screen that the wrapper asks for.
        /// </summary>
        public interface IUserInterfaceCallbacks
        {
            AcceptSelfSignedCertificate ShowSelfSignedCertificateDialog(ICertificate certificate);

            void ShowRejectedCertificateDialog(string requestedHostname, ICertificate rejectedCertificate);

            bool ShowRemoveForceSslDialog();
        }

        private LoginStateBase m_loginState = LoginStateNone.Instance;
        private string m_username;
        private string m_password;
        private string m_visibleServer;
        private bool m_securityRequired;

        /// <summary>
        /// A saved activity state wins, so a recreated screen shows what was typed, password
        /// included. Without it, the last used server fills the fields and the password stays
        /// empty.
        /// </summary>
        public LoginViewModelWrapper(INavigationProvider navigationProvider, LoginActivityState activityState)
            : base(navigationProvider)
        {
            ViewModel = new LoginViewModel();
            ViewModel.DevModeChanged += (s, e) => RaisePropertyChanged(nameof(IsDevMode));

            LoginCommand = new ViewCommand(Login);
            CancelLoginCommand = new ViewCommand(CancelLogin);
            DebugOptionsCommand = new ViewCommand(() => NavigationProvider.NavigateToActivity(
                DependencyResolver.Container.Resolve<ICommonViewsProvider>().DebugOptionsPageType, false));

            if (activityState != null)
            {
                m_visibleServer = activityState.ServerAddress;
                m_username = activityState.Username;
                m_password = activityState.Password;
                m_securityRequired = activityState.SecurityRequired;
            }
            else
            {
                // The last server used, with its last user, fills the screen.
                var last = ServerConfigs.LastConfiguration;
                if (last != null)
                {
                    // The friendly name is shown when set. Login turns it back into an address.
                    m_visibleServer = string.IsNullOrEmpty(last.AddressFriendlyName) ? last.Address : last.AddressFriendlyName;
                    m_username = last.LastUser;
                    m_securityRequired = last.Https;
                }
            }
        }

        public LoginViewModel ViewModel { get; private set; }

        public ServerConfigurationsModel ServerConfigs => ViewModel.ServerConfigs;

        public LoginStateBase LoginState
        {
            get { return m_loginState; }
            private set
            {
                m_loginState = value;
                // CanLogin depends on the state, so it is raised on every state change.
                RaisePropertyChanged(nameof(LoginState));
                RaisePropertyChanged(nameof(CanLogin));
            }
        }

        public string Username
        {
            get { return m_username; }
            set { m_username = value; RaisePropertyChanged(nameof(Username)); }
        }

        public string Password
        {
            get { return m_password; }
            set { m_password = value; RaisePropertyChanged(nameof(Password)); }
        }

        /// <summary>
        /// The server as shown in the server field: its friendly name when it has one.
        /// </summary>
        public string VisibleServer
        {
            get { return m_visibleServer; }
            set { m_visibleServer = value; RaisePropertyChanged(nameof(VisibleServer)); }
        }

        /// <summary>
        /// The address the states work on (the friendly name of the field turned into its address);
        /// it is the server of the login view model.
        /// </summary>
        public string ServerAddress
        {
            // No change notification here. Login writes this just before the states run.
            get { return ViewModel.Server; }
            set { ViewModel.Server = value; }
        }

        public bool ServerIsConfiguredWithSsl { get; set; }

        public bool SecurityRequired
        {
            get { return m_securityRequired; }
            set { m_securityRequired = value; RaisePropertyChanged(nameof(SecurityRequired)); }
        }

        /// <summary>
        /// False while a login runs or after it succeeds. Login then returns at once, so a second
        /// tap starts nothing.
        /// </summary>
        public bool CanLogin => !LoginState.LoginInProgress && !LoginState.LoggedIn;

        public bool IsDevMode => ViewModel.IsDevMode;

        public bool ServerConfigAvailable => ServerConfigs.Configurations.Any();

        public IViewCommand LoginCommand { get; private set; }

        public IViewCommand CancelLoginCommand { get; private set; }

        public IViewCommand DebugOptionsCommand { get; private set; }

        public override string GetStateData()
        {
            // Saves the field text as typed (friendly name or address), not ServerAddress. The
            // constructor puts it back into VisibleServer.
            return new LoginActivityState
            {
                ServerAddress = VisibleServer,
                Username = Username,
                Password = Password,
                SecurityRequired = SecurityRequired
            }.Serialize();
        }

        /// <summary>
        /// Sends the crash saved by the unhandled-exception handler, if any, then forgets it.
        /// </summary>
        public void ProcessCrashData()
        {
            var crashData = Lantedor.Mobile.Core.Android.Diagnostics.HockeyAppUnhandledExceptionsHandler.GetLatestCrash();
            if (crashData == null)
            {
                return;
            }

            if (DependencyResolver.Container.TryResolve(out ICrashReporter crashReporter))
            {
                // The report is sent on a background task that is not awaited. The saved crash is
                // cleared right away, with or without a reporter.
                Task.Run(() => crashReporter.ReportLatestCrash(crashData));
            }
            Lantedor.Mobile.Core.Android.Diagnostics.HockeyAppUnhandledExceptionsHandler.ClearLatestCrash();
        }

        public void OnServerFieldTextChanged(object sender, TextChangedEventArgs e)
        {
            // Writes the field without raising VisibleServer, so typing does not echo back into
            // the view. string.Concat joins the characters of e.Text.
            m_visibleServer = string.Concat(e.Text);
        }

        public void OnActivityResult(Result resultCode, Intent data, ContextualActivityRequestCode requestCode)
        {
            // Only an accepted connection-rename result is handled.
            if (resultCode != Result.Ok || data == null || requestCode != ContextualActivityRequestCode.ConnectionRename)
            {
                return;
            }

            var item = SerializationHelper.ParseXml<ConnectionRenameItem>(data.GetStringActivityResult(), SerializerType.BinarySerializer);
            // An unreadable result or an invalid name leaves both the configuration and the field
            // unchanged.
            if (item != null && IsFriendlyNameValid(item.ServerAddress, item.FriendlyName))
            {
                SetFriendlyNameForServerConfiguration(item.ServerAddress, item.FriendlyName);
                VisibleServer = string.IsNullOrEmpty(item.FriendlyName) ? item.ServerAddress : item.FriendlyName;
            }
        }

        public AcceptSelfSignedCertificate HandleSelfSignedCertificate(ICertificate certificate, IUserInterfaceCallbacks callbacks)
        {
            return callbacks.ShowSelfSignedCertificateDialog(certificate);
        }

        public void HandleRejectedCertificate(string requestedHostname, ICertificate rejectedCertificate, IUserInterfaceCallbacks callbacks)
        {
            callbacks.ShowRejectedCertificateDialog(requestedHostname, rejectedCertificate);
        }

        #region ILoginContext

        public void SelectServerConfiguration(string server, string friendlyName = null)
        {
            // Addresses match exactly and are case-sensitive. An unknown server still fills the
            // field but keeps the user, password and security setting.
            var config = ServerConfigs.Configurations.FirstOrDefault(c => c.Address == server);
            VisibleServer = string.IsNullOrEmpty(friendlyName) ? server : friendlyName;
            if (config != null)
            {
                Username = config.LastUser;
                // A stored credential without a password gives an empty field, not null.
                Password = config.LastCredential?.Password ?? string.Empty;
                SecurityRequired = config.Https;
            }
        }

        public void DeleteServerConfiguration(string server)
        {
            ViewModel.DeleteConfiguration(server);
            RaisePropertyChanged(nameof(ServerConfigAvailable));
        }

        /// <summary>
        /// A friendly name may be empty; otherwise no other server may already use it, nor may it be
        /// another server's address.
        /// </summary>
        public bool IsFriendlyNameValid(string server, string friendlyName)
        {
            if (string.IsNullOrEmpty(friendlyName))
            {
                return true;
            }

            // The server's own entry is skipped, so its current name or its own address stays
            // allowed. Case is ignored: with one server named "Office", "OFFICE" is refused for
            // every other server.
            return !ServerConfigs.Configurations.Any(c => c.Address != server
                && (string.Equals(c.AddressFriendlyName, friendlyName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(c.Address, friendlyName, StringComparison.OrdinalIgnoreCase)));
        }

        public void SetFriendlyNameForServerConfiguration(string server, string friendlyName)
        {
            var config = ServerConfigs.Configurations.FirstOrDefault(c => c.Address == server);
            if (config == null)
            {
                return;
            }

            config.AddressFriendlyName = friendlyName;
            ViewModel.UpdateConfiguration(config);
        }

        public string GetServerAddressFromFriendlyName(string friendlyName)
        {
            // Case is ignored. Text that matches no friendly name is taken as an address as it
            // stands.
            var config = ServerConfigs.Configurations.FirstOrDefault(c => string.Equals(c.AddressFriendlyName, friendlyName, StringComparison.OrdinalIgnoreCase));
            return config != null ? config.Address : friendlyName;
        }

        /// <summary>
        /// None and Success are set without being run: None is started by Login, and Success only
        /// navigates. Every other state runs right after being set, and unknown values are ignored.
        /// </summary>
        public void SetNextState(LoginStateType state)
        {
            switch (state)
            {
                case LoginStateType.None:
                    LoginState = LoginStateNone.Instance;
                    return;
                case LoginStateType.Pending:
                    LoginState = LoginStatePending.Instance;
                    break;
                case LoginStateType.ContactingServer:
                    LoginState = LoginStateContactingServer.Instance;
                    break;
                case LoginStateType.InsecureLoginConfirmation:
                    LoginState = LoginStateInsecureLoginConfirmation.Instance;
                    break;
                case LoginStateType.ValidatingCredentials:
                    // A new instance each time, unlike the shared instances of the other states.
                    LoginState = new LoginStateValidatingCredentials();
                    break;
                case LoginStateType.Success:
                    LoginState = LoginStateSuccess.Instance;
                    NavigationProvider.NavigateToActivity(DependencyResolver.Container.Resolve<ICommonViewsProvider>().MainPageType, true);
                    return;
                default:
                    return;
            }

            RunState(LoginState);
        }

        public void SetErrorState(LoginFailureReason reason, params object[] args)
        {
            // Error states are set but never run.
            LoginState = new LoginStateError(reason, args);
        }

        public void SetErrorState(string message)
        {
            LoginState = new LoginStateError(message);
        }

        /// <summary>
        /// The server answers without SSL only: the user is asked whether to stop requiring secure
        /// communications; if so, the login goes on without SSL.
        /// </summary>
        public bool ContinueWithInsecureLogin()
        {
            // The navigation provider must also implement IUserInterfaceCallbacks, or this cast
            // throws.
            if (!((IUserInterfaceCallbacks)NavigationProvider).ShowRemoveForceSslDialog())
                return false;

            // Both the field and the view model drop SSL, so a later Login stays insecure too.
            SecurityRequired = false;
            ViewModel.ForceSsl = false;
            return true;
        }

        #endregion

        private void RunState(LoginStateBase state)
        {
            // States run off the UI thread. An exception from a state ends as an UnexpectedError
            // state instead of being lost in the task.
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

        private void Login()
        {
            if (!CanLogin)
            {
                return;
            }

            NavigationProvider.HideSoftKeyboard();
            // The trimmed field text is used, and null becomes empty. A friendly name becomes its
            // address, and other text is used as typed.
            ServerAddress = GetServerAddressFromFriendlyName((VisibleServer ?? string.Empty).Trim());
            // ForceSsl is reset from SecurityRequired on every attempt.
            ViewModel.ForceSsl = SecurityRequired;
            // Every attempt starts from None.
            LoginState = LoginStateNone.Instance;
            RunState(LoginState);
        }

        private void CancelLogin()
        {
            ViewModel.Cancel();
            // Cancelled is shown at once, without waiting for the running state to stop.
            LoginState = new LoginStateError(LoginFailureReason.Cancelled);
        }

        /// <summary>
        /// The last step: the credentials are sent with the 007 login command.
        /// </summary>
        private class LoginStateValidatingCredentials : LoginStateBase
        {
            public LoginStateValidatingCredentials()
                : base(LoginStateType.ValidatingCredentials, loginInProgress: true, loggedIn: false)
            {
            }

            public override string ProgressMessage => Application.Context.GetString(Resource.String.LoginStateValidatingCredentials);

            public override async Task OnLogin(ILoginContext context)
            {
                var wrapper = (LoginViewModelWrapper)context;
                // An empty user name is refused before the server is asked.
                if (string.IsNullOrWhiteSpace(wrapper.Username))
                {
                    context.SetErrorState(LoginFailureReason.InvalidCredentials);
                    return;
                }

                context.ViewModel.Username = wrapper.Username;
                // A null password is sent as empty.
                context.ViewModel.Password = wrapper.Password ?? string.Empty;
                // SSL is used when the user required it or the server is configured with it.
                var result = await context.ViewModel.LoginAsync(context.ViewModel.ForceSsl || context.ServerIsConfiguredWithSsl);
                if (result.Succeeded)
                {
                    context.SetNextState(LoginStateType.Success);
                }
                else
                {
                    HandleRestApiError(result, context);
                }
            }
        }
    }
}
