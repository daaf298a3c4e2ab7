/*
 * Base for menu items with an on/off state: each execution flips IsChecked, and subclasses that do
 * not override OnExecute inherit that toggle.
 */
namespace Lantedor.ScMobile.Android.Core
{
    using global::Android.Views;

    public abstract class CheckableNavMenuItem : NavMenuItem
    {
        public bool IsChecked { get; set; }

        protected CheckableNavMenuItem(INavigationProvider navProvider, int id, int textId, int iconId, ShowAsAction showAsAction)
            : base(navProvider, id, textId, iconId, showAsAction)
        {
        }

        public override void OnExecute()
        {
            IsChecked = !IsChecked;
        }
    }
}
