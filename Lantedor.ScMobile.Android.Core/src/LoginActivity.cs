/*
 * Builds the login screen around a LoginViewModelWrapper: OnCreate restores a saved state string
 * and SetBindings creates the wrapper and binds the widgets to it one way, mostly through
 * converters keyed on LoginState. Certificate callbacks from the SDK are passed to the wrapper,
 * which can call back into the three dialog methods here. Each dialog method posts its dialog to
 * the main thread and blocks the calling thread until a button is pressed, so these methods must
 * be called from a thread other than the main one. The wrapper lives from OnCreate to OnDestroy,
 * and OnSaveInstanceState writes its state under the same bundle key that OnCreate reads.
 */
using System;
using System.Threading;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Android;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Http;
using Java.Text;
using Java.Util;
using Application = Android.App.Application;
using Calendar = Java.Util.Calendar;
using String = System.String;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Login activity.
    /// </summary>
    [Activity(Label = "@string/ApplicationName", Theme = "@style/Lantedor.Styles.Login", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class LoginActivity : BaseActivity, LoginViewModelWrapper.IUserInterfaceCallbacks
    {
        /// <summary>
        /// Written in OnSaveInstanceState and read back in OnCreate when the activity is recreated
        /// with a saved bundle.
        /// </summary>
        private static readonly string StateData_Bundle_Key = "Lantedor.ScMobile.Android.Phone.LoginActivity.State";
        /// <summary>
        /// Assigned in SetBindings; OnConfigurationChanged and the dropdown handlers use it
        /// afterwards.
        /// </summary>
        private EditTextWithDropdown m_serverTextView;

        /// <summary>
        /// Null until SetBindings runs in OnCreate and again once OnDestroy has run.
        /// </summary>
        public LoginViewModelWrapper ViewModel
        {
            get;
            private set;
        }

        #region Converters

        /// <summary>
        /// Shared by the Enabled bindings of the server, username and password fields, so all three
        /// follow the same LoginState rule.
        /// </summary>
        private readonly LoginStateInProgressConverter m_loginProgressConverter = new LoginStateInProgressConverter();
        /// <summary>
        /// The login button is visible only in the None and Error states.
        /// </summary>
        private readonly LoginStateVisibilityConverter m_loginButtonVisibility = new LoginStateVisibilityConverter(new[] { LoginStateType.None, LoginStateType.Error });
        /// <summary>
        /// Also used for the progress status, so it and the cancel button are both shown while the
        /// state is Pending, ContactingServer or ValidatingCredentials.
        /// </summary>
        private readonly LoginStateVisibilityConverter m_cancelButtonVisibility = new LoginStateVisibilityConverter(new[] { LoginStateType.Pending, LoginStateType.ContactingServer, LoginStateType.ValidatingCredentials });
        private readonly LoginStateProgressConverter m_progressConverter = new LoginStateProgressConverter();
        private readonly LoginStateErrorConverter m_errorConverter = new LoginStateErrorConverter();
        /// <summary>
        /// The error container is visible only in the Error state.
        /// </summary>
        private readonly LoginStateVisibilityConverter m_errorVisibility = new LoginStateVisibilityConverter(new[] { LoginStateType.Error });

        #endregion

        #region Constructors

        public LoginActivity()
            : base (Resource.Id.RootLayout)
        {
            // Added at construction so MenuItems already holds it when OnPrepareOptionsMenu and
            // OnOptionsItemSelected look it up by id.
            MenuItems.Add(new SecureCommunicationMenuItem(this));
        }

        #endregion

        #region Activity overrides

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // The Android request code is cast back to ContextualActivityRequestCode, and the
            // result is handed to the wrapper without calling the base method.
            ViewModel.OnActivityResult(resultCode, data, (ContextualActivityRequestCode)requestCode);
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            // The activity handles screen size and orientation changes itself and is not
            // recreated, so an open server dropdown is closed here.
            m_serverTextView.CloseDropDown();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // When the flag is set, the activity finishes before any layout or binding, so
            // ViewModel stays null; OnDestroy checks for that.
            if (Intent.Flags.HasFlag(ActivityFlags.BroughtToFront)) // App started from notification.
            {
                Finish();
                return;
            }
            ActionBar.SetLogo(Resource.Drawable.logosecuritycenter);

            SetContentView(Resource.Layout.login);

            // With no bundle, or an empty state string, activityState stays null and the wrapper
            // is built without saved state.
            string serializedStateData = null;
            if (bundle != null)
                serializedStateData = bundle.GetString(StateData_Bundle_Key);

            LoginActivityState activityState = null;
            if (!String.IsNullOrEmpty(serializedStateData))
                activityState = LoginActivityState.Deserialize(serializedStateData);

            SetBindings(activityState);
        }

        protected override void OnDestroy()
        {
            // The property is cleared before disposal so nothing reaches the disposed wrapper
            // through ViewModel.
            LoginViewModelWrapper viewModel = ViewModel;
            ViewModel = null;

            if (viewModel != null)
                viewModel.Dispose();

            base.OnDestroy();
        }

        private void OnExpandServersClick(object sender, EventArgs args)
        {
            m_serverTextView.ShowDropDown();
        }

        private void OnServerDropDownDismissed(object sender, EventArgs e)
        {
            // It turns out that onItemClicked in the contextual activity is called AFTER the dropdown is dismissed.
            // This causes the first item of the list to briefly appear in the server name. 
            // To work around this, after the dropdown is dismissed, reset to the start of the list and then set the UI after a delay in the contextual activity.
            m_serverTextView.SetSelection(0);
        }

        /// <summary>
        /// Called by the SDK when a self-signed certificate was received from the server.
        /// </summary>
        /// <param name="certificate">The certificate</param>
        /// <returns>Whether to accept or not the certificate.</returns>
        public override AcceptSelfSignedCertificate HandleSelfSignedCertificate(ICertificate certificate)
        {
            // When security is off, every self-signed certificate is accepted for this once
            // without asking; otherwise the wrapper decides and may call
            // ShowSelfSignedCertificateDialog.
            if (!ViewModel.SecurityRequired)
                return AcceptSelfSignedCertificate.YesOnce;

            return ViewModel.HandleSelfSignedCertificate(certificate, this);
        }

        /// <summary>
        /// Returns No or YesAlways only: Cancel gives No, Allow Always gives YesAlways.
        /// </summary>
        public AcceptSelfSignedCertificate ShowSelfSignedCertificateDialog(ICertificate certificate)
        {
            AcceptSelfSignedCertificate userSelection = AcceptSelfSignedCertificate.No;
            // The event is released only by a button handler; the dialog is not cancelable, so
            // back or an outside tap cannot end the wait.
            using (var userConfirmationEvent = new ManualResetEvent(false))
            {
                var builder = new AlertDialog.Builder(this);
                builder.SetIcon(Resource.Drawable.warning);
                builder.SetTitle(Application.Context.GetString(Resource.String.TitleSelfSignedCertificate));
                builder.SetMessage(String.Format(Application.Context.GetString(Resource.String.MessageConfirmSelfSignedCertificate), certificate.Subject));
                builder.SetNegativeButton(Application.Context.GetString(Resource.String.ButtonCancel), (b, c) =>
                {
                    userSelection = AcceptSelfSignedCertificate.No;
                    userConfirmationEvent.Set();
                });
                builder.SetPositiveButton(Application.Context.GetString(Resource.String.ButtonAllowAlways), (b, c) =>
                {
                    userSelection = AcceptSelfSignedCertificate.YesAlways;
                    userConfirmationEvent.Set();
                });
                builder.SetCancelable(false);
                // The dialog is shown on the main thread while the calling thread waits here, and
                // userSelection is read only after the event is set.
                MainThreadHelper.Post(() => builder.Show());
                userConfirmationEvent.WaitOne();
            }
            return userSelection;
        }

        /// <summary>
        /// True only when Yes is pressed; No releases the wait with the default false.
        /// </summary>
        public bool ShowRemoveForceSslDialog()
        {
            bool userSelection = false;
            using (var userConfirmationEvent = new ManualResetEvent(false))
            {
                var builder = new AlertDialog.Builder(this);
                builder.SetTitle(Application.Context.GetString(Resource.String.TitleConfirmConnection));
                builder.SetMessage(Application.Context.GetString(Resource.String.MessageRemoveForceSslConnection));
                builder.SetNegativeButton(Application.Context.GetString(Resource.String.LabelNoButton), (b, c) => userConfirmationEvent.Set());
                builder.SetPositiveButton(Application.Context.GetString(Resource.String.LabelYesButton), (b, c) =>
                {
                    userSelection = true;
                    userConfirmationEvent.Set();
                });
                builder.SetCancelable(false);
                MainThreadHelper.Post(() => builder.Show());
                userConfirmationEvent.WaitOne();
            }
            return userSelection;
        }

        /// <summary>
        /// Called by the SDK when we received a certificate that has already been rejected by the user.
        /// </summary>
        /// <param name="requestedHostname">The requested hostname.</param>
        /// <param name="rejectedCertificate">The rejected certificate.</param>
        public override void HandleRejectedCertificate(string requestedHostname, ICertificate rejectedCertificate)
        {
            ViewModel.HandleRejectedCertificate(requestedHostname, rejectedCertificate, this);
        }

        /// <summary>
        /// Nothing is returned: the dialog only informs, and the wait ends when OK is pressed.
        /// </summary>
        public void ShowRejectedCertificateDialog(string requestedHostname, ICertificate rejectedCertificate)
        {
            using (var userConfirmationEvent = new ManualResetEvent(false))
            {
                var builder = new AlertDialog.Builder(CurrentContext);
                builder.SetIcon(Resource.Drawable.error);
                builder.SetTitle(Application.Context.GetString(Resource.String.TitleRejectedCertificate));
                // The current local time is formatted with the pattern yyyy-MM-dd h:mm a for the
                // message.
                Date currentDateTime = Calendar.GetInstance(Java.Util.TimeZone.Default).Time;
                string currentDate = new SimpleDateFormat("yyyy-MM-dd h:mm a").Format(currentDateTime);
                string msg = Application.Context.GetString(Resource.String.MessageRejectedCertificate);
                // The message format receives, in order, the requested hostname, the certificate
                // subject, its ValidTo converted to local time in the short "g" pattern, and the
                // current time.
                builder.SetMessage(String.Format(msg, requestedHostname, rejectedCertificate.Subject, rejectedCertificate.ValidTo.ToLocalTime().ToString("g"), currentDate));
                builder.SetPositiveButton(Application.Context.GetString(Resource.String.ButtonOk), (b, c) => userConfirmationEvent.Set());
                builder.SetCancelable(false);
                MainThreadHelper.Post(() => builder.Show());
                userConfirmationEvent.WaitOne();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Only the secure communication item is handled here; any other item goes to the base
            // method.
            if (item.ItemId == (int)MenuItemIdentifiers.SecureCommunication)
            {
                var secureCommunicationMenuItem = MenuItems.FirstOrDefault(x => x.Id == item.ItemId);
                if (secureCommunicationMenuItem is CheckableNavMenuItem)
                {
                    // After the item runs, its checked state is copied into SecurityRequired, and
                    // a toast reports the new setting.
                    secureCommunicationMenuItem.OnExecute();
                    ViewModel.SecurityRequired = ((CheckableNavMenuItem)secureCommunicationMenuItem).IsChecked;
                    if (ViewModel.SecurityRequired)
                    {
                        Toast.MakeText(this, Application.Context.GetString(Resource.String.LabelLogonSecurityEnabledToastMessage), ToastLength.Short).Show();
                    }
                    else
                    {
                        Toast.MakeText(this, Application.Context.GetString(Resource.String.LabelLogonSecurityDisabledToastMessage), ToastLength.Short).Show();
                    }
                    return true;
                }
            }
            return base.OnOptionsItemSelected(item);
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            // Each time the menu is prepared, the item's checked state and its LoginInProgress
            // flag are synchronized from the wrapper.
            var secureCommunicationMenuItem = MenuItems.FirstOrDefault(x => x.Id == (int)MenuItemIdentifiers.SecureCommunication);
            if (secureCommunicationMenuItem is SecureCommunicationMenuItem)
            {
                ((SecureCommunicationMenuItem)secureCommunicationMenuItem).IsChecked = ViewModel.SecurityRequired;
                ((SecureCommunicationMenuItem)secureCommunicationMenuItem).LoginInProgress = ViewModel.LoginState.LoginInProgress;
            }

            return base.OnPrepareOptionsMenu(menu);
        }

        protected override void OnStart()
        {
            Lantedor.Mobile.Core.Diagnostics.Logger.TraceInformation("LoginActivity - OnStart");
            // Runs on every start, before base.OnStart, so the certificate manager's once-accepted
            // certificates are cleared each time the screen starts.
            ViewModel.ViewModel.SelfSignedCertificateManager.RemoveAllOnceAcceptedCertificates();
            
            base.OnStart();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // The wrapper's state string is stored under StateData_Bundle_Key so OnCreate can
            // deserialize it into a LoginActivityState.
            var stateData = ViewModel.GetStateData();
            outState.PutString(StateData_Bundle_Key, stateData);

            base.OnSaveInstanceState(outState);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Creates the wrapper first, because the binding set, the server list and the text
        /// handlers all need it; each widget is then found and bound one after another.
        /// </summary>
        private void SetBindings(LoginActivityState loginState)
        {
            ViewModel = new LoginViewModelWrapper(this, loginState);

            var bindingSet = ViewModel.CreateDefaultBindingSet();

            var debugModeLayout = FindViewById<View>(Resource.Id.DebugModeLayout);
            debugModeLayout.Visibility = debugModeLayout.Visibility;

            // The debug options layout is shown or hidden from IsDevMode through the boolean
            // converter.
            bindingSet.BindOneWay<View, ViewStates, bool>(debugModeLayout
                , ly => ly.Visibility
                , vm => vm.IsDevMode
                , new BooleanVisibilityConverter());

            bindingSet.BindClickCommand(debugModeLayout, vm => vm.DebugOptionsCommand);

            m_serverTextView = FindViewById<EditTextWithDropdown>(Resource.Id.ServerEditText);
            // The dropdown gets its own ServerListViewModel built on the same wrapper.
            m_serverTextView.Initialize(this, new ServerListViewModel(ViewModel), false);
            m_serverTextView.DropDownDismissed += OnServerDropDownDismissed;
            m_serverTextView.Enabled = m_serverTextView.Enabled;
            m_serverTextView.Text = m_serverTextView.Text;
            // Typing in the server field is reported to the wrapper directly; the one-way binding
            // below pushes VisibleServer back into the field.
            m_serverTextView.TextChanged += ViewModel.OnServerFieldTextChanged;

            bindingSet.BindOneWay<EditTextWithDropdown, string>(m_serverTextView
                , tv => tv.Text
                , vm => vm.VisibleServer);

            // The server field is enabled or disabled from LoginState through the shared progress
            // converter, as are the username and password fields.
            bindingSet.BindOneWay<EditTextWithDropdown, bool, LoginStateBase>(m_serverTextView
                , tv => tv.Enabled
                , vm => vm.LoginState
                , m_loginProgressConverter);

            var expandServerListButton = FindViewById<ImageButton>(Resource.Id.ExpandServerButton);
            expandServerListButton.Click += OnExpandServersClick;
            expandServerListButton.Enabled = expandServerListButton.Enabled;

            // The expand button is enabled only while ServerConfigAvailable is true.
            bindingSet.BindOneWay<ImageButton, bool>(expandServerListButton, 
                bt => bt.Enabled, vm => vm.ServerConfigAvailable);

            var usernameTextView = FindViewById<EditText>(Resource.Id.UsernameEditText);
            // The field is filled from the wrapper first, so a restored username appears before
            // the text binding is set up.
            usernameTextView.Text = ViewModel.Username;
            bindingSet.BindTextField<EditText>(usernameTextView, vm => vm.Username);
            usernameTextView.Enabled = usernameTextView.Enabled;

            bindingSet.BindOneWay<EditText, bool, LoginStateBase>(usernameTextView
                , tv => tv.Enabled
                , vm => vm.LoginState
                , m_loginProgressConverter);

            var passwordTextView = FindViewById<EditText>(Resource.Id.PasswordEditText);
            // As with the username, a restored password is put in the field before it is bound.
            passwordTextView.Text = ViewModel.Password;
            bindingSet.BindTextField<EditText>(passwordTextView, vm => vm.Password);
            passwordTextView.Enabled = passwordTextView.Enabled;

            bindingSet.BindOneWay<EditText, bool, LoginStateBase>(passwordTextView
                , tv => tv.Enabled
                , vm => vm.LoginState
                , m_loginProgressConverter);

            var loginButton = FindViewById<Button>(Resource.Id.LoginButton);
            
               // Pressing the button runs LoginCommand; below, its Enabled follows CanLogin and
               // its visibility follows LoginState.
               bindingSet.BindClickCommand(loginButton, vm => vm.LoginCommand);
            loginButton.Enabled = loginButton.Enabled;
            loginButton.Visibility = loginButton.Visibility;

            bindingSet.BindOneWay<Button, bool>(loginButton, 
                bt => bt.Enabled, vm => vm.CanLogin);

            bindingSet.BindOneWay<Button, ViewStates, LoginStateBase>(loginButton
                , bt => bt.Visibility
                , vm => vm.LoginState
                , m_loginButtonVisibility);

            var cancelLoginButton = FindViewById<LinearLayout>(Resource.Id.CancelButton);
            // Pressing the cancel layout runs CancelLoginCommand.
            bindingSet.BindClickCommand(cancelLoginButton, vm => vm.CancelLoginCommand);

            bindingSet.BindOneWay<LinearLayout, ViewStates, LoginStateBase>(cancelLoginButton
                , bt => bt.Visibility
                , vm => vm.LoginState
                , m_cancelButtonVisibility);

            // The cancel layout starts hidden; its visibility binding shows it for the in-progress
            // states.
            cancelLoginButton.Visibility = ViewStates.Gone;

            var progressStatus = FindViewById<LinearLayout>(Resource.Id.LoginProgressStatus);
            progressStatus.Visibility = progressStatus.Visibility;  // see http://stackoverflow.com/questions/5720265/android-some-properties-cant-resolve-with-known-methods

            bindingSet.BindOneWay<LinearLayout, ViewStates, LoginStateBase>(progressStatus
                , tv => tv.Visibility
                , vm => vm.LoginState
                , m_cancelButtonVisibility);

            var loginProgressText = FindViewById<TextView>(Resource.Id.LoginProgressText);
            loginProgressText.Text = loginProgressText.Text;

            // The progress text is derived from LoginState by the progress converter.
            bindingSet.BindOneWay<TextView, string, LoginStateBase>(loginProgressText
                , tv => tv.Text
                , vm => vm.LoginState
                , m_progressConverter);

            var errorContainer = FindViewById<LinearLayout>(Resource.Id.LoginError);
            errorContainer.Visibility = errorContainer.Visibility;

            bindingSet.BindOneWay<LinearLayout, ViewStates, LoginStateBase>(errorContainer
                , tv => tv.Visibility
                , vm => vm.LoginState
                , m_errorVisibility);

            var errorText = FindViewById<TextView>(Resource.Id.LoginErrorText);
            errorText.Text = errorText.Text;

            // The error text is derived from LoginState by the error converter, and the container
            // above shows it only in the Error state.
            bindingSet.BindOneWay<TextView, string, LoginStateBase>(errorText
                , tv => tv.Text
                , vm => vm.LoginState
                , m_errorConverter);

            // Called last, once every binding has been declared.
            ViewModel.ProcessCrashData();
        }

        #endregion
    }
}
