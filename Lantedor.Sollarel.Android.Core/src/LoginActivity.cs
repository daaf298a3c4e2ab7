/*
 * Drives the login screen. OnCreate restores any saved login state, and SetBindings builds a
 * LoginViewModelWrapper and binds the fields, buttons, progress and error views to its LoginState,
 * CanLogin and commands. OnStart then either handles a notification stored by OnCreate, or
 * processes crash data and logs in automatically when CanLogin allows. For a notification with no
 * stored credentials, login runs through LoginToActivity; with credentials, login is skipped and
 * the logical view page opens with the bundle. OnSaveInstanceState and OnCreate share
 * StateData_Bundle_Key, and OnDestroy clears ViewModel before disposing it so the bound
 * CheckErrorLength action stops running.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lantedor.Mobile.Core.Android.Mvvm;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Util;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Orientation and screen size changes are handled by the activity itself, so rotating the
    /// device does not recreate it or go through the saved-state path.
    /// </summary>
    [Activity(Label = "@string/ApplicationName", Exported = false, Theme = "@style/Lantedor.Styles.Login", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class LoginActivity : BaseActivity
    {
        #region Constructor

        /// <summary>
        /// Passes RootLayout to the base class, then removes every MenuItems entry whose Id is in
        /// m_menuItemsToRemove, so the login screen offers no log-out item. Field initializers have
        /// already run when this body executes, so m_menuItemsToRemove is set. ToList snapshots the
        /// matches so MenuItems is not changed while the Where query is still enumerating it.
        /// </summary>
        public LoginActivity()
            : base(Resource.Id.RootLayout)
        {
            // Remove the menu items that don't apply to the login screen
            foreach (var menuItem in MenuItems.Where(m => m_menuItemsToRemove.Contains(m.Id)).ToList())
            {
                MenuItems.Remove(menuItem);
            }
        }

        #endregion

        #region Implementation

        public override void OnBackPressed()
        {
            // m_lock is used only here. It makes the in-progress check and the choice between
            // cancelling and leaving happen as one step.
            lock (m_lock)
            {
                // While a login is running, back cancels it and keeps the user on this screen;
                // only when no login is in progress does back leave the activity.
                if (ViewModel.LoginState.LoginInProgress)
                {
                    // if a user is using the back button and we're currently logging in, change LoginState
                    ViewModel.CancelLogin();
                }
                else
                {
                    base.OnBackPressed();
                }
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Check if there was a notification
            var hasNotification = Intent.HasExtra("notification");

            // The bundle is kept rather than handled here because ViewModel does not exist yet;
            // OnStart consumes it once the bindings are set.
            if (hasNotification)
            {
                global::Android.Util.Log.Info("NotificationHandler", "LoginActivity OnCreate");
                // Store the notification data to handle it in OnStart()
                m_notificationData = (Bundle)Intent.GetBundleExtra("notification");
            }

            // The activity was only brought to front, there is nothing to show
            if (Intent.Flags.HasFlag(ActivityFlags.BroughtToFront) && (!hasNotification))
            {
                // When Finish is called in OnCreate, Android skips OnStart and goes straight to
                // OnDestroy. SetBindings never runs on this path, so ViewModel is still null in
                // OnDestroy.
                Finish();
                return;
            }

            var whiteLabelProvider = DependencyResolver.Container.Resolve<IWhiteLabelProvider>();

            // Disable actionbar icon
            var actionBar = ActionBar;
            // Hiding the logo and swapping in a transparent drawable leaves the action bar with no
            // visible icon.
            actionBar.SetDisplayUseLogoEnabled(false);
            actionBar.SetIcon(new ColorDrawable(Color.Transparent));

            SetContentView(Resource.Layout.login);

            // White label
            FindViewById<ImageView>(Resource.Id.LoginTitleLogo).SetImageDrawable(whiteLabelProvider.Drawables.LoginTitleLogo);

            // Get any previous state from the initial bundle that was passed in
            string stateData = null;
            // bundle is null on a first launch; on recreation it holds the string
            // OnSaveInstanceState wrote under the same key.
            if (bundle != null)
            {
                stateData = bundle.GetString(StateData_Bundle_Key);
            }

            // Deserialize it using the custom serialization task
            LoginActivityState loginState = null;
            // Null or empty state leaves loginState null, and SetBindings then builds the view
            // model without restored state.
            if (!String.IsNullOrEmpty(stateData))
            {
                loginState = LoginActivityState.Deserialize(stateData);
            }

            FindViewById<TextView>(Resource.Id.MobileKeyText).Text = whiteLabelProvider.Strings.LabelCreateMobileKey;

            // Bind everything
            SetBindings(loginState);
        }

        protected override void OnDestroy()
        {
            // ViewModel is cleared before Dispose, so the guard on the CheckErrorLength binding
            // (ViewModel != null) is already false while the wrapper tears down. The
            // null-conditional covers the Finish path in OnCreate, which never created a view
            // model.
            var viewModel = ViewModel;
            ViewModel = null;
            viewModel?.Dispose();

            base.OnDestroy();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Save off any serialized state
            var state = ViewModel.GetStateData();
            // Saved under the key OnCreate reads, so after recreation the string goes back through
            // LoginActivityState.Deserialize.
            outState.PutString(StateData_Bundle_Key, state);
            base.OnSaveInstanceState(outState);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // The stored bundle is cleared before handling, so a later OnStart, such as one after
            // returning from another activity, does not replay the same notification.
            if (m_notificationData != null)
            {
                // Handle the notification received when the activity was created
                var notification = m_notificationData;
                m_notificationData = null;
                HandleNotification(notification);
            }
            else
            {
                // Without a notification, each start processes crash data first. The automatic
                // login attempt runs only inside the callback, after that processing.
                ViewModel.ProcessCrashData(() =>
                {
                    // ProcessCrashData() allows for ViewModel.CanLogin == false in certain circumstances
                    // let's check before logging in
                    if (ViewModel.CanLogin)
                    {
                        ViewModel.Login();
                    }
                });
            }
        }

        public override void HandleNotificationInterruption(Bundle notificationData)
        {
            // Do not interrupt ourself
        }

        private void CheckErrorLength(LoginStateBase state)
        {
            // Only error states are inspected; any other LoginState leaves the error text's
            // underline as it is.
            var errorState = state as LoginStateError;
            if (errorState == null)
            {
                // Nothing to do if not LoginStateError
                return;
            }
            var loginErrorText = FindViewById<TextView>(Resource.Id.LoginErrorText);

            // We need to use Post because that's the only way to find the LayoutLine
            //https://bugzilla.xamarin.com/show_bug.cgi?id=16307
            loginErrorText.Post(() =>
            {
                // Layout is null until the text view has been laid out; in that case nothing
                // changes.
                if (loginErrorText.Layout != null)
                {
                    // Non-empty ErrorDetails underlines the error text, whose click runs
                    // DisplayErrorDialogCommand, and sets ErrorMessageIsShortened to true. Empty
                    // details remove the underline.
                    if (!String.IsNullOrEmpty(errorState.ErrorDetails))
                    {
                        loginErrorText.PaintFlags |= PaintFlags.UnderlineText;
                        ViewModel.ErrorMessageIsShortened = true;
                    }
                    else
                    {
                        loginErrorText.PaintFlags &= ~PaintFlags.UnderlineText;
                    }
                }
            });
        }

        private void HandleNotification(Bundle notificationData)
        {
            // A null bundle is ignored.
            if (notificationData != null)
            {
                var cameraGuid = Guid.Empty;
                // The camera GUID and account id are read only for logging; neither value affects
                // what happens next.
                if (NotificationsHelper.GetCameraMotionCameraGuid(notificationData, out cameraGuid))
                {
                    Logger.TraceInformation("Handle Notification click cameraGuid:{0}", cameraGuid.ToString());
                }

                var accountId = 0;
                if (NotificationsHelper.GetCameraMotionAccountId(notificationData, out accountId))
                {
                    Logger.TraceInformation("Handle Notification click accountId:{0}", accountId.ToString());
                }

                var sollarelProvider = DependencyResolver.Container.Resolve<ISollarelAuthenticationProvider>();
                // No stored credentials, so a new view model with no restored state replaces the
                // current one, and login runs with the notification bundle passed to
                // LoginToActivity.
                if (sollarelProvider.CurrentSollarelCredentials == null)
                {
                    ViewModel = new LoginViewModelWrapper(this, null);

                    Button loginButton = FindViewById<Button>(Resource.Id.LoginButton);
                    LinearLayout loginProgress = FindViewById<LinearLayout>(Resource.Id.LoginProgressStatus);
                    ViewModel.ProcessCrashData(() =>
                    {
                        global::Android.Util.Log.Info("NotificationHandler", "CanLoginTest");
                        if (ViewModel.CanLogin)
                        {
                            // When login can proceed, the login button is hidden and the progress
                            // layout is shown by setting the views directly rather than through
                            // LoginState.
                            loginButton.Visibility = ViewStates.Invisible;
                            loginProgress.Visibility = ViewStates.Visible;

                            global::Android.Util.Log.Info("NotificationHandler", "ViewModel.CanLogin");
                            ViewModel.LoginToActivity(notificationData);
                        }
                    });
                }
                else
                {
                    // Credentials already exist, so login is skipped. The logical view page opens
                    // with the bundle as a NotificationBundle intent parameter, the same parameter
                    // type MainActivity reads back from its intent.
                    var commonViewsProvider = DependencyResolver.Container.Resolve<ICommonViewsProvider>();
                    var launchMainActivity = new List<IntentParameter> {
                            new IntentParameter(IntentParameterType.NotificationBundle, notificationData)
                        };
                    NavigateToActivity(commonViewsProvider.LogicalViewPageType, launchMainActivity);
                }
            }
        }

        /// <summary>
        /// Sets the bindings.
        /// </summary>
        private void SetBindings(LoginActivityState loginState)
        {
            // The wrapper starts from the restored loginState, or from none when it is null; every
            // binding below goes through its default binding set.
            ViewModel = new LoginViewModelWrapper(this, loginState);
            IBindingSet<LoginViewModelWrapper> bindingSet = ViewModel.CreateDefaultBindingSet();

            // Debug options button
            View debugView = FindViewById<View>(Resource.Id.DebugModeLayout);
            debugView.Visibility = debugView.Visibility;
            // The debug layout's visibility follows IsDevMode, and tapping it runs
            // DebugOptionsCommand.
            bindingSet.BindOneWay(debugView, ly => ly.Visibility, vm => vm.IsDevMode, new BooleanVisibilityConverter());
            bindingSet.BindClickCommand(debugView, vm => vm.DebugOptionsCommand);

            // Test mode long click
            ImageView logoView = FindViewById<ImageView>(Resource.Id.LoginTitleLogo);
            bindingSet.BindLongClickCommand(logoView, vm => vm.NavigateToTestModeDialogCommand);

            // Username edit text
            var userEditText = FindViewById<EditText>(Resource.Id.UsernameEditText);
            bindingSet.BindTextField(userEditText, vm => vm.UsernameEmail);
            userEditText.Enabled = userEditText.Enabled;
            // Both edit texts take Enabled from LoginState through the same
            // m_loginProgressConverter instance, so one mapping decides whether credentials can be
            // edited during a login.
            bindingSet.BindOneWay(userEditText, tv => tv.Enabled, vm => vm.LoginState, m_loginProgressConverter);

            // Mobile key edit text
            var mobileKeyEditText = FindViewById<EditText>(Resource.Id.MobileKeyEditText);
            bindingSet.BindTextField(mobileKeyEditText, vm => vm.MobileKey);
            mobileKeyEditText.Enabled = mobileKeyEditText.Enabled;
            bindingSet.BindOneWay(mobileKeyEditText, tv => tv.Enabled, vm => vm.LoginState, m_loginProgressConverter);

            // Login button
            var loginButton = FindViewById<Button>(Resource.Id.LoginButton);
            bindingSet.BindClickCommand(loginButton, vm => vm.LoginCommand);
            loginButton.Enabled = loginButton.Enabled;
            loginButton.Visibility = loginButton.Visibility;
            // Enabled follows CanLogin while visibility follows LoginState through
            // m_loginButtonVisibility, built with None and Error. The button can therefore be
            // visible yet disabled.
            bindingSet.BindOneWay(loginButton, bt => bt.Enabled, vm => vm.CanLogin);
            bindingSet.BindOneWay(loginButton, bt => bt.Visibility, vm => vm.LoginState, m_loginButtonVisibility);

            // Cancel button
            var cancelButton = FindViewById<LinearLayout>(Resource.Id.CancelButton);
            bindingSet.BindClickCommand(cancelButton, vm => vm.CancelLoginCommand);
            // The cancel button and the progress layout below share m_cancelButtonVisibility,
            // built with Pending, so both switch together.
            bindingSet.BindOneWay(cancelButton, bt => bt.Visibility, vm => vm.LoginState, m_cancelButtonVisibility);
            cancelButton.Visibility = ViewStates.Gone;

            // Progress layout
            var progressLayout = FindViewById<LinearLayout>(Resource.Id.LoginProgressStatus);
            progressLayout.Visibility = progressLayout.Visibility;
            bindingSet.BindOneWay(progressLayout, tv => tv.Visibility, vm => vm.LoginState, m_cancelButtonVisibility);

            // Progress text
            var progressText = FindViewById<TextView>(Resource.Id.LoginProgressText);
            progressText.Text = progressText.Text;
            bindingSet.BindOneWay(progressText, tv => tv.Text, vm => vm.LoginState, m_progressConverter);

            // Error layout
            var errorLayout = FindViewById<LinearLayout>(Resource.Id.LoginError);
            errorLayout.Visibility = errorLayout.Visibility;
            // The error layout uses m_errorVisibility, built with Error, and its text comes from
            // m_errorConverter.
            bindingSet.BindOneWay(errorLayout, tv => tv.Visibility, vm => vm.LoginState, m_errorVisibility);

            // Error text
            var errorText = FindViewById<TextView>(Resource.Id.LoginErrorText);
            errorText.Text = errorText.Text;
            bindingSet.BindOneWay(errorText, tv => tv.Text, vm => vm.LoginState, m_errorConverter);
            bindingSet.BindClickCommand(errorText, vm => vm.DisplayErrorDialogCommand);
            // Runs CheckErrorLength when LoginState changes, but only while ViewModel is set and
            // this activity's Java handle is non-zero. OnDestroy makes the first condition false
            // by clearing ViewModel before disposing it.
            bindingSet.BindAction(CheckErrorLength, vm => vm.LoginState, () => this.ViewModel != null && this.Handle != IntPtr.Zero);
        }

        #endregion

        #region Properties

        /// <summary>
        /// SetBindings sets this, HandleNotification replaces it when no credentials exist, and
        /// OnDestroy clears it.
        /// </summary>
        public LoginViewModelWrapper ViewModel { get; private set; }

        #endregion

        #region Variables

        /// <summary>
        /// Converters are created once per activity and reused across bindings. The visibility
        /// converters get Pending (cancel and progress), Error (error layout), or None and Error
        /// (login button).
        /// </summary>
        private readonly LoginStateVisibilityConverter m_cancelButtonVisibility = new LoginStateVisibilityConverter(LoginStateType.Pending);
        private readonly LoginStateErrorConverter m_errorConverter = new LoginStateErrorConverter();
        private readonly LoginStateVisibilityConverter m_errorVisibility = new LoginStateVisibilityConverter(LoginStateType.Error);
        private readonly LoginStateVisibilityConverter m_loginButtonVisibility = new LoginStateVisibilityConverter(LoginStateType.None, LoginStateType.Error);
        private readonly LoginStateInProgressConverter m_loginProgressConverter = new LoginStateInProgressConverter();
        /// <summary>
        /// Menu item ids the constructor strips from MenuItems.
        /// </summary>
        private readonly int[] m_menuItemsToRemove = new[] { (int)NavMenu.LogOut };
        private readonly LoginStateProgressConverter m_progressConverter = new LoginStateProgressConverter();
        private object m_lock = new object();
        private Bundle m_notificationData;


        #endregion

        #region Constants

        /// <summary>
        /// Key shared by OnSaveInstanceState and OnCreate; changing it means state saved under the
        /// old key is not found on restore.
        /// </summary>
        private static readonly string StateData_Bundle_Key = "Lantedor.Sollarel.Android.Phone.LoginActivity.State";

        #endregion
    }
}
