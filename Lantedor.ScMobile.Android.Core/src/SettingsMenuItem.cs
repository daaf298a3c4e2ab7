using Android.Views;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Defines a settings item for the navigation bar
    /// </summary>
    public class SettingsMenuItem : NavMenuItem
    {
        /// <summary>
        /// Must differ from the about item's id, 1001.
        /// </summary>
        private const int SettingsMenuId = 1000;

        private readonly bool m_visible;

        /// <summary>
        /// Gets a value indicating whether this <see cref="SettingsMenuItem"/> is enabled.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="SettingsMenuItem"/> is visible.
        /// </summary>
        public override bool Visible
        {
            get
            {
                return m_visible;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsMenuItem"/> class.
        /// </summary>
        /// <param name="navProvider">The navigation provider.</param>
        public SettingsMenuItem(INavigationProvider navProvider)
            : base(navProvider, SettingsMenuId, Resource.String.MenuSettings, 0, ShowAsAction.Never)
        {
            // Hidden when the provider is the settings activity itself, so that page does not
            // offer to open itself. The exact type is compared, so a subclass still shows the
            // item.
            m_visible = !navProvider.GetType().Equals(typeof(SettingsActivity));
        }

        /// <summary>
        /// Handles the execute event: navigates to the setting page
        /// </summary>
        public override void OnExecute()
        {
            NavigationProvider.NavigateToActivity(ViewsProvider.SettingsPageType, false);
        }
    }
}
