using Android.App;
using Android.Support.V4.Widget;
using Android.Views;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// The drawer toggle of the navigation drawer: raises ActionBarDrawerChangedEventHandler events
    /// when the drawer opens, closes, slides or changes state.
    /// </summary>
    public class NavActionBarDrawerToggle : global::Android.Support.V4.App.ActionBarDrawerToggle
    {
        public NavActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, int drawerImageRes, int openDrawerContentDescRes, int closeDrawerContentDescRes)
            : base(activity, drawerLayout, drawerImageRes, openDrawerContentDescRes, closeDrawerContentDescRes)
        {
        }

        public event ActionBarDrawerChangedEventHandler DrawerClosed;

        public event ActionBarDrawerChangedEventHandler DrawerOpened;

        public event ActionBarDrawerChangedEventHandler DrawerSlide;

        public event ActionBarDrawerChangedEventHandler DrawerStateChanged;

        /// <summary>
        /// Each override raises its event before the base handling runs, so handlers see the drawer
        /// before the toggle reacts.
        /// </summary>
        public override void OnDrawerClosed(View drawerView)
        {
            DrawerClosed?.Invoke(this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
            base.OnDrawerClosed(drawerView);
        }

        public override void OnDrawerOpened(View drawerView)
        {
            DrawerOpened?.Invoke(this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
            base.OnDrawerOpened(drawerView);
        }

        public override void OnDrawerSlide(View drawerView, float slideOffset)
        {
            DrawerSlide?.Invoke(this, new ActionBarDrawerEventArgs { DrawerView = drawerView, SlideOffset = slideOffset });
            base.OnDrawerSlide(drawerView, slideOffset);
        }

        public override void OnDrawerStateChanged(int newState)
        {
            // Only NewState is set. DrawerView and SlideOffset keep their defaults for this event.
            DrawerStateChanged?.Invoke(this, new ActionBarDrawerEventArgs { NewState = newState });
            base.OnDrawerStateChanged(newState);
        }
    }
}
