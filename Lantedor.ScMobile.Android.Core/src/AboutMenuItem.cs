using Android.Views;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Defines an about item for the navigation bar
    /// </summary>
    public class AboutMenuItem : NavMenuItem
    {
        /// <summary>
        /// Must differ from the other navigation item ids; settings uses 1000.
        /// </summary>
        private const int AboutMenuId = 1001;

        /// <summary>
        /// Gets a value indicating whether this <see cref="AboutMenuItem"/> is visible.
        /// </summary>
        public override bool Visible
        {
            get
            {
                // Always shown and enabled, whichever activity hosts the menu, unlike the settings
                // item.
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="AboutMenuItem"/> is enabled.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutMenuItem"/> class.
        /// </summary>
        /// <param name="navProvider">The navigation provider.</param>
        public AboutMenuItem(INavigationProvider navProvider)
            : base(navProvider, AboutMenuId, Resource.String.MenuAbout, 0, ShowAsAction.Never)
        {
        }

        /// <summary>
        /// Handles the execute event: navigates to the about page
        /// </summary>
        public override void OnExecute()
        {
            NavigationProvider.NavigateToActivity(ViewsProvider.AboutDialogType, false);
        }
    }
}
