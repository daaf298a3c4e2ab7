/*
 * Provides the menu entry that opens the settings page. The entry is hidden when the menu belongs
 * to the settings activity itself.
 */
using Android.Views;
using Lantedor.Mobile.Core.IoC;

namespace Lantedor.Sollarel.Android.Core
{
    public class SettingsMenuItem : NavMenuItem
    {
        private readonly bool m_visible;

        public override bool Enabled => true;
        
        public override bool Visible => m_visible;

        public SettingsMenuItem(INavigationProvider navProvider)
            : base(navProvider, (int)NavMenu.Settings, Resource.String.MenuSettings, 0, ShowAsAction.Never)
        {
            // Decided once, at construction, by comparing the provider's exact runtime type. A
            // subclass of SettingsActivity would therefore still show the entry.
            m_visible = !navProvider.GetType().Equals(typeof(SettingsActivity));
        }

        public override void OnExecute()
        {
            // ViewsProvider was filled by the base constructor's dependency resolution before this
            // can run.
            NavigationProvider.NavigateToActivity(ViewsProvider.SettingsPageType, false);
        }
    }

}
