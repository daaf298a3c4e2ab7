/*
 * Adds a menu entry that asks the current drawer activity to save its layout. It is always
 * enabled, and it is visible only when that activity is showing live tiles and the authentication
 * provider has connection info, the same test the clear-tiles item uses.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using global::Android.Views;
    using Lantedor.Mobile.Core.IoC;
    using Lantedor.ScMobile.Core.Authentication;

    public class SaveLayoutMenuItem : NavMenuItem
    {
        public override bool Enabled
        {
            get
            {
                return true;
            }
        }

        public override bool Visible
        {
            get
            {
                var activity = NavigationProvider.CurrentContext as ActivityWithDrawer;
                var isCurrentView = activity != null && activity.IsLiveTileShowing();
                // The provider is resolved on each query; one that is not an
                // IScMobileAuthenticationProvider hides the item.
                var authProvider = DependencyResolver.Container.Resolve<IAuthenticationProvider>() as IScMobileAuthenticationProvider;

                return isCurrentView && authProvider?.ConnectionInfo != null;
            }
        }

        public SaveLayoutMenuItem(INavigationProvider navProvider)
            : base(navProvider, (int)MenuItemIdentifiers.SaveLayout, Resource.String.MenuSaveLayout, 0, ShowAsAction.Never)
        {
        }

        public override void OnExecute()
        {
            var activity = NavigationProvider.CurrentContext as ActivityWithDrawer;
            // The null-conditional call skips the save when the current context is not an
            // ActivityWithDrawer.
            activity?.SaveCurrentLayout();
        }
    }
}
