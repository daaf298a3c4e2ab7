using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.OS;

namespace Lantedor.ScMobile.Android.Core
{
    public delegate void ActionBarDrawerChangedEventHandler(object s, ActionBarDrawerEventArgs e);

    /// <summary>
    /// Passed to IDrawerNavigationProvider.SetHomeButtonType to choose the home button behavior.
    /// </summary>
    public enum HomeButtonType
    {
        // The menu icon (caratteristic icon for opening the drawer) is shown and the icon is animated when the drawer is moving in or out
        Drawer,
        // The up icon is shown and no animations is used
        Up,
        // None of the icon is shown
        None
    }
}
