using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.StartupParams;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Drawer item that logs the user out of the Security Center server after a confirmation, then
    /// returns to the login screen.
    /// </summary>
    public class LogOutMenuItem : NavMenuItem
    {
        private const int LogOutMenuItemId = 1009;

        /// <summary>
        /// Shown only while logged in (the server connection exists).
        /// </summary>
        public override bool Visible
        {
            get
            {
                var authProvider = DependencyResolver.Container.Resolve<IAuthenticationProvider>() as IScMobileAuthenticationProvider;
                return authProvider?.ConnectionInfo != null;
            }
        }

        public override bool Enabled => true;

        public LogOutMenuItem(INavigationProvider navProvider)
            : base(navProvider, LogOutMenuItemId, Resource.String.MenuLogOut, 0, ShowAsAction.Never)
        {
        }

        public override void OnExecute()
        {
            new AlertDialog.Builder(NavigationProvider.CurrentContext)
                .SetIcon(Resource.Drawable.warning)
                .SetTitle(Resource.String.LabelLogOutConfirmationTitle)
                .SetMessage(Resource.String.MessageLogOutConfirmation)
                .SetPositiveButton(Resource.String.LabelYesButton, OnLogout)
                .SetNegativeButton(Resource.String.LabelNoButton, (senderX, argsX) => { })
                .Show();
        }

        /// <summary>
        /// Async void because it is a dialog click handler; a failed logout is only logged, and the
        /// login screen opens either way.
        /// </summary>
        private async void OnLogout(object sender, DialogClickEventArgs args)
        {
            ProgressDialog dialog = new ProgressDialog(NavigationProvider.CurrentContext);
            // Not cancelable so the user cannot interact while the server is told.
            dialog.SetCancelable(false);
            dialog.SetTitle(Resource.String.LabelLogOutProgress);
            dialog.SetMessage(NavigationProvider.CurrentContext.GetString(Resource.String.LabelPleaseWait));
            dialog.Show();

            // Startup parameters are reset before anything else, even if logging out fails later.
            DependencyResolver.Container.Resolve<IStartupParamProvider>().Reset();
            try
            {
                var result = await DependencyResolver.Container.Resolve<IAuthenticationProvider>().LogoutAsync();
                if (!result.Succeeded)
                {
                    Logger.TraceWarning("Logout failed: {0}", result.Error);
                }
            }
            catch (Exception ex)
            {
                Logger.TraceError("OnLogout exception caught.{0}", ex);
            }
            finally
            {
                dialog.Dismiss();
                NavigationProvider.NavigateToActivity(DependencyResolver.Container.Resolve<ICommonViewsProvider>().LoginPageType, true);
            }
        }

        /// <summary>
        /// Skips the confirmation; any failure is swallowed so navigation to login always happens.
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
