/*
 * Provides a navigation menu entry that leaves test mode, shown only while the stored
 * SollarelSettings has test mode on. On execute it checks for current credentials. Without them it
 * just clears the test mode settings. With them it runs a logout that shows a blocking progress
 * dialog, deletes the device registration when one is stored, and starts the auth provider's
 * logout. It then decides from the stored registration id whether logout worked. Only that path
 * clears notifications, returns to the login page and clears test mode; otherwise an error box is
 * shown and test mode stays on.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;

using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.StartupParams;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Mobile.Core.Data;
using Lantedor.Sollarel.Mobile.Core.Common;

namespace Lantedor.Sollarel.Android.Core.Menu
{
    public class ExitTestModeMenuItem : NavMenuItem
    {
        /// <summary>
        /// Filled by ResolveAllDependencies in the constructor; both the Visible getter and
        /// CleanupTestMode read it.
        /// </summary>
        [Lantedor.Mobile.Core.IoC.Dependency]
        private IPersistentStore PersistentStore { get; set; }

        public override bool Enabled => true;

        public override bool Visible
        {
            get
            {
                // This is an exact type match, so a subclass of LoginActivity takes the plain
                // branch below. On the login screen the item is also hidden while a login is in
                // progress.
                if (NavigationProvider.GetType().Equals(typeof(LoginActivity)))
                {
                    var act = NavigationProvider as LoginActivity;
                    return PersistentStore.Load<SollarelSettings>(SollarelSettings.StoreKey).TestModeEnabled && !act.ViewModel.LoginState.LoginInProgress;
                }

                return PersistentStore.Load<SollarelSettings>(SollarelSettings.StoreKey).TestModeEnabled;
            }
        }

        public ExitTestModeMenuItem(INavigationProvider navProvider) : base(navProvider, 1007, Resource.String.ExitMenuTestMode, 0, global::Android.Views.ShowAsAction.Never)
        {
            // Must run before anything reads PersistentStore, including the Visible getter.
            DependencyBuilderExtensions.ResolveAllDependencies(this);
        }

        public override void OnExecute()
        {
            ISollarelAuthenticationProvider authProvider = DependencyResolver.Container.Resolve<ISollarelAuthenticationProvider>();

            // If the provider resolves to null, the null-conditional treats it like a logged-out
            // user and goes straight to clearing test mode.
            if (authProvider?.CurrentSollarelCredentials != null)
            {
                Logout();
            }
            else
            {
                //deactivate test mode
                CleanupTestMode();
            }
        }

        private async void Logout()
        {
            // The dialog cannot be cancelled while logout runs; the finally block dismisses it
            // whichever path is taken.
            var logoutProgressDialog = new ProgressDialog(NavigationProvider.CurrentContext);
            logoutProgressDialog.SetCancelable(false);
            logoutProgressDialog.SetTitle(Resource.String.LabelLogOutProgress);
            logoutProgressDialog.SetMessage(NavigationProvider.CurrentContext.GetString(Resource.String.LabelPleaseWait));
            logoutProgressDialog.Show();

            // Let's reset the startup paramater provider to ignore any future request to deep-link
            DependencyResolver.Container.Resolve<IStartupParamProvider>().Reset();

            var authProvider = DependencyResolver.Container.Resolve<ISollarelAuthenticationProvider>();
            var deviceRegistrationHelper = DependencyResolver.Container.Resolve<IDeviceRegistrationHelper>();
            var persistentStore = DependencyResolver.Container.Resolve<IPersistentStore>();

            // The stored registration id picks the path: with one, the device registration is
            // deleted first, and logout only starts if that delete reports success.
            var setting = persistentStore.Load<DeviceRegistrationSetting>(DeviceRegistrationSetting.StoreKey);


            try
            {
                if (!String.IsNullOrEmpty(setting?.DeviceRegistrationId))
                {

                    if (await deviceRegistrationHelper.DeleteDeviceRegistrationAsync(DeviceRegistrationPlatformEnum.Android))
                    {
                        // LogoutAsync is not awaited, and the continuation runs only on fault and
                        // only logs it, so the finally block below can run before logout finishes.
                        authProvider.LogoutAsync().ContinueWith((t) =>
                       {
                           Logger.TraceDebug(t.Exception.ToString());
                       }, TaskContinuationOptions.OnlyOnFaulted);
                    }
                    else
                    {
                        // Device registration delete failed
                        Logger.TraceWarning($"Could not complete device registration delete.");
                    }

                }
                else
                {
                    // With no stored registration, logout starts directly without a delete.
                    Logger.TraceWarning($"Could not find a device registration to delete in persistence.");

                    authProvider.LogoutAsync().ContinueWith((t) =>
                   {
                       Logger.TraceDebug(t.Exception.ToString());
                   }, TaskContinuationOptions.OnlyOnFaulted);
                }
            }
            catch (Exception ex)
            {
                // Catches failures thrown by the registration delete; faults inside the unawaited
                // LogoutAsync are handled by their continuations instead.
                Logger.TraceError("OnLogout exception caught.{0}", ex);
            }
            finally
            {
                logoutProgressDialog.Dismiss();

                // Reloaded rather than reusing the earlier value, since the delete may have
                // changed the store; an empty id here counts as logged out. For example, if no id
                // was stored at the start, it is still empty, so this path goes to login whatever
                // LogoutAsync later does.
                setting = persistentStore.Load<DeviceRegistrationSetting>(DeviceRegistrationSetting.StoreKey);
                if (string.IsNullOrEmpty(setting?.DeviceRegistrationId))
                {
                    // Unregister from all current notification channel.
                    NotificationsHelper.ClearAllNotifications(NavigationProvider.CurrentContext);

                    ICommonViewsProvider viewProvider = DependencyResolver.Container.Resolve<ICommonViewsProvider>();
                    NavigationProvider.NavigateToActivity(viewProvider.LoginPageType, true);

                    //deactivate test mode
                    CleanupTestMode();
                }
                else
                {
                    Logger.TraceError($"Could not complete log out. User remains logged in");

                    // The OK button handler does nothing further.
                    var errorDialog = MessageBox.Create(NavigationProvider.CurrentContext,
                    Resource.String.LabelErrorLoggingOut,
                    Resource.String.MessageError,
                    Resource.Drawable.warning,
                    Resource.String.ButtonOk,
                    delegate (object o, DialogClickEventArgs eva) { });

                    errorDialog.Show();
                }

            }
        }

        private void CleanupTestMode()
        {
            // Clears both the flag and the locator service URI and saves the whole settings
            // object, then asks the navigation provider to refresh its UI.
            SollarelSettings sollarelSettings = PersistentStore.Load<SollarelSettings>(SollarelSettings.StoreKey);
            sollarelSettings.TestModeEnabled = false;
            sollarelSettings.LocatorServiceUri = null;
            PersistentStore.Save(SollarelSettings.StoreKey, sollarelSettings);

            NavigationProvider.RefreshUI();
        }
    }
}
