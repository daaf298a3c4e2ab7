/*
 * Provides the menu entry that logs the user out. It is visible while Sollarel credentials exist
 * and asks for confirmation first. After a yes, under a progress dialog, it resets startup
 * parameters, deletes the device's push registration when one is stored, and starts sign-out. The
 * outcome is judged afterwards by loading the stored device registration again: an empty id clears
 * notifications and opens the login page, and any other value shows an error dialog.
 * LogoutForcefully skips the dialogs, ignores any failure and always ends on the login page.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.StartupParams;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Mobile.Core.Data;
using Lantedor.Sollarel.Android.Core.Notifications;

namespace Lantedor.Sollarel.Android.Core
{
    public class LogOutMenuItem : NavMenuItem
    {
        public override bool Enabled => true;

        /// <summary>
        /// Shown only while Sollarel credentials exist; re-evaluated on every read, so it follows
        /// the current login state.
        /// </summary>
        public override bool Visible
        {
            get
            {
                ISollarelLoginCredentials sollarelCredentials =
                    DependencyResolver.Container.Resolve<ISollarelAuthenticationProvider>()?.CurrentSollarelCredentials;
                return sollarelCredentials != null;
            }
        }

        /// <summary>
        /// Registers the entry under the NavMenu.LogOut id with the log-out label, icon id 0 and
        /// ShowAsAction.Never, so Android keeps it in the overflow menu and never puts it on the
        /// action bar.
        /// </summary>
        public LogOutMenuItem(INavigationProvider navProvider)
            : base(navProvider, (int)NavMenu.LogOut, Resource.String.MenuLogOut, 0, ShowAsAction.Never)
        {
        }

        public override void OnExecute()
        {
            // The No button's handler is empty, so declining only closes the dialog. Only Yes
            // reaches OnLogout.
            MessageBox.Create(
                NavigationProvider.CurrentContext,
                Resource.String.MessageLogOutConfirmation,
                Resource.String.LabelLogOutConfirmationTitle,
                Resource.Drawable.warning,
                Resource.String.LabelYesButton,
                OnLogout,
                Resource.String.LabelNoButton,
                (senderX, argsX) => { })
                .Show();
        }

        /// <summary>
        /// Async void because it serves as a dialog click handler. Exceptions inside the try are
        /// logged, and the finally block alone decides whether the user ends up logged out.
        /// </summary>
        private async void OnLogout(object sender, DialogClickEventArgs args)
        {
            ProgressDialog dialog = new ProgressDialog(NavigationProvider.CurrentContext);
            // The dialog cannot be cancelled, so the user cannot dismiss it while the calls below
            // run. The finally block dismisses it on every path through the try.
            dialog.SetCancelable(false);
            dialog.SetTitle(Resource.String.LabelLogOutProgress);
            dialog.SetMessage(NavigationProvider.CurrentContext.GetString(Resource.String.LabelPleaseWait));
            dialog.Show();

            // Startup parameters are reset before any server call, so they are cleared even when
            // the registration delete fails.
            DependencyResolver.Container.Resolve<IStartupParamProvider>().Reset();
            var authProvider = DependencyResolver.Container.Resolve<ISollarelAuthenticationProvider>();
            var deviceRegistrationHelper = DependencyResolver.Container.Resolve<IDeviceRegistrationHelper>();
            var persistentStore = DependencyResolver.Container.Resolve<IPersistentStore>();
            // Loaded here only to choose a branch. The finally block loads it again to see whether
            // the attempt removed it.
            DeviceRegistrationSetting registrationIdSetting =
                persistentStore.Load<DeviceRegistrationSetting>(DeviceRegistrationSetting.StoreKey);

            try
            {
                // A stored registration id means the server has to drop this device's registration
                // before sign-out starts.
                if (!string.IsNullOrEmpty(registrationIdSetting?.DeviceRegistrationId))
                {
                    bool deleteRegTokenResult =
                        await deviceRegistrationHelper.DeleteDeviceRegistrationAsync(
                            DeviceRegistrationPlatformEnum.Android);

                    if (deleteRegTokenResult)
                    {
                        // LogoutAsync is not awaited. The continuation runs only when the task
                        // faults, because it is neither run to completion nor cancelled, and it
                        // logs the exception while the finally block goes on without waiting.
                        authProvider.LogoutAsync().ContinueWith(
                            t => { Logger.TraceDebug(t.Exception.ToString()); },
                            TaskContinuationOptions.NotOnRanToCompletion |
                            TaskContinuationOptions.NotOnCanceled);
                    }
                    else
                    {
                        // Sign-out is not started on this path. If the stored id is still present,
                        // the finally block reports that log out failed.
                        Logger.TraceWarning(
                            "Could not complete device registration delete.");
                    }
                }
                else
                {
                    // With no stored registration there is nothing to delete on the server, so
                    // sign-out starts directly.
                    Logger.TraceWarning(
                        "Could not find a device registration to delete in persistence.");
                    
                    authProvider.LogoutAsync().ContinueWith(
                        t => { Logger.TraceDebug(t.Exception.ToString()); },
                        TaskContinuationOptions.NotOnRanToCompletion |
                        TaskContinuationOptions.NotOnCanceled);
                }
            }
            catch (Exception ex)
            {
                Logger.TraceError("OnLogout exception caught.{0}",ex);
            }
            finally
            {
                dialog.Dismiss();
                // Success is read from the store rather than from the branch taken: an id that is
                // empty or absent after the attempt counts as logged out.
                registrationIdSetting = persistentStore.Load<DeviceRegistrationSetting>(DeviceRegistrationSetting.StoreKey);
                if (string.IsNullOrEmpty(registrationIdSetting?.DeviceRegistrationId))
                {
                    // Removes the app's posted notifications before the login page opens.
                    NotificationsHelper.ClearAllNotifications(NavigationProvider.CurrentContext);
                    var viewsProvider = DependencyResolver.Container.Resolve<ICommonViewsProvider>();
                    NavigationProvider.NavigateToActivity(viewsProvider.LoginPageType, true);
                }
                else
                {
                    Logger.TraceError(
                        "Could not complete log out. User remains logged in");
                    
                    // The OK handler is empty, so the user stays on the current screen, still
                    // logged in.
                    MessageBox.Create(
                            NavigationProvider.CurrentContext,
                            Resource.String.LabelErrorLoggingOut,
                            Resource.String.MessageError,
                            Resource.Drawable.warning,
                            Resource.String.ButtonOk,
                            (senderX, argsX) => { })
                        .Show();
                }
            }
        }

        /// <summary>
        /// Resets startup parameters and calls ForceLogout on the resolved provider cast to
        /// AuthenticationProvider. Any exception is swallowed, including the one raised when the
        /// cast yields null. The finally block navigates to the login page whether or not those
        /// steps succeed.
        /// </summary>
        public void LogoutForcefully()
        {
            try
            {
                DependencyResolver.Container.Resolve<IStartupParamProvider>().Reset();
                (DependencyResolver.Container.Resolve<IAuthenticationProvider>() as AuthenticationProvider)
                    .ForceLogout();
            }
            catch
            {
            }
            finally
            {
                ICommonViewsProvider viewsProvider = DependencyResolver.Container.Resolve<ICommonViewsProvider>();
                NavigationProvider.NavigateToActivity(viewsProvider.LoginPageType, true);
            }
        }
    }
}
