/*
 * Adds a menu entry that clears all tiles on the current drawer activity. It shows only while that
 * activity is displaying live tiles and the resolved authentication provider has connection info,
 * and it recomputes this on every Visible query.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using global::Android.Views;
    using Lantedor.Mobile.Core.IoC;
    using Lantedor.ScMobile.Core.Authentication;

    public class ClearAllTilesMenuItem : NavMenuItem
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
                // Any other kind of current context, or a provider that is not an
                // IScMobileAuthenticationProvider, hides the item.
                var drawer = NavigationProvider.CurrentContext as ActivityWithDrawer;
                var isCurrentView = drawer != null && drawer.IsLiveTileShowing();
                var authProvider = DependencyResolver.Container.Resolve<IAuthenticationProvider>()
                    as IScMobileAuthenticationProvider;

                return isCurrentView && authProvider?.ConnectionInfo != null;
            }
        }

        public ClearAllTilesMenuItem(INavigationProvider navProvider)
            : base(navProvider, (int)MenuItemIdentifiers.ClearAllTiles, Resource.String.MenuClearAllTiles, 0, ShowAsAction.Never)
        {
        }

        public override void OnExecute()
        {
            var activity = NavigationProvider.CurrentContext as ActivityWithDrawer;
            // Does nothing when the current context is not an ActivityWithDrawer.
            if (activity != null)
            {
                activity.ClearAllTiles();
            }
        }
    }
}
