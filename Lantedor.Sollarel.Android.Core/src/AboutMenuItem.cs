/*
 * A navigation menu entry with the NavMenu.About id, MenuAbout text, no icon and never shown as an
 * action. It is always enabled and visible. Executing it navigates to the about dialog type that
 * ViewsProvider supplies.
 */
using Lantedor.Mobile.Core.IoC;
using Lantedor.Sollarel.Mobile.Core.Authentication.V2;
using Android.Views;

namespace Lantedor.Sollarel.Android.Core
{
    public class AboutMenuItem : NavMenuItem
    {
        #region Constructors

        public AboutMenuItem( INavigationProvider navProvider )
            : base( navProvider, (int)NavMenu.About, Resource.String.MenuAbout, 0, ShowAsAction.Never )
        {

        }

        #endregion

        #region Properties

        public override bool Enabled => true;
        public override bool Visible => true;

        #endregion

        #region Methods

        public override void OnExecute()
        {
            NavigationProvider.NavigateToActivity( ViewsProvider.AboutDialogType, false );
        }

        #endregion
    }
}
