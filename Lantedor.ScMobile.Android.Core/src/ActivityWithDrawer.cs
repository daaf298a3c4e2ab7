/*
 * Hosts navigation fragments in a content frame next to a left drawer list built from DrawerItems.
 * It keeps the action bar title, home button and drawer lock mode in step with the fragment on
 * screen and with whether the drawer is open. OnCreate wires the list adapter and the drawer
 * toggle, restores the drawer's open state, and locks the drawer closed when there are fewer than
 * two items. List clicks, NavigateToFragment and the "drawer" startup parameter all end in
 * SelectDrawerItem, which, under m_navigationLock, either lets the current fragment refuse or
 * self-update, or creates the item's page type by reflection and swaps it into the content frame.
 * m_title carries the closed-drawer title across drawer open and close events and resumes.
 */
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.StartupParams;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Activity containing a navigation drawer.
    /// </summary>
    public class ActivityWithDrawer : BaseActivity, IDrawerNavigationProvider, INavigationProvider
    {
        /// <summary>
        /// Startup parameter specifiying the drawer item to be displayed.
        /// </summary>
        private const string STARTUPPARAM_DRAWER = "drawer";

        /// <summary>
        /// Bundle key under which OnSaveInstanceState stores whether the left drawer is open;
        /// OnCreate reads it back on recreation.
        /// </summary>
        private static readonly string ActivityWithDrawer_StateData_Bundle_Key = "Lantedor.ScMobile.Android.Core.ActivityWithDrawer.State";

        #region Variables
        private DrawerLayout m_drawerLayout;
        private ListView m_drawerListView;
        private NavActionBarDrawerToggle m_drawerToggle;

        /// <summary>
        /// Store the current title without worrying about when
        /// it has been set and about reset to the drawer title.
        /// </summary>
        private string m_title = string.Empty;

        /// <summary>
        /// Store the drawer title in its own var
        /// so we only get it once from the String
        /// resources.
        /// </summary>
        private string m_drawerTitle = string.Empty;

        /// <summary>
        /// Shared by the back-key handler and both SelectDrawerItem overloads. C# locks are
        /// re-entrant, so SelectDrawerItem(int) can call the item overload while it already holds
        /// this lock.
        /// </summary>
        private object m_navigationLock = new object();
        #endregion

        #region INavigationProvider
        protected NavigationFragment CurrentFragment
        {
            // This is null before the first selection, or when the fragment in ContentFrame is not
            // a NavigationFragment. Members that dereference it without a check assume a fragment
            // is already shown.
            get { return SupportFragmentManager.FindFragmentById(Resource.Id.ContentFrame) as NavigationFragment; }
        }

        /// <summary>
        /// List order defines drawer positions. Click positions index into it, and SetItemSelected
        /// walks it to find the row to check. OnCreate checks its count to decide whether the
        /// drawer may be shown.
        /// </summary>
        protected IList<NavDrawerItem> DrawerItems
        {
            get;
            set;
        }
        #endregion

        #region Constructors
        public ActivityWithDrawer()
        {
            this.DrawerItems = new List<NavDrawerItem>();
        }

        /// <summary>
        /// Both constructors start with an empty item list, so lookups and DrawerCanBeDisplayed
        /// never see null. This one also passes the root layout id to the base class.
        /// </summary>
        public ActivityWithDrawer(int rootLayoutId) :
            base(rootLayoutId)
        {
            this.DrawerItems = new List<NavDrawerItem>();
        }
        #endregion

        #region Events
        /// <summary>
        /// The lock keeps a fragment's back handling from interleaving with a drawer selection that
        /// is replacing that fragment.
        /// </summary>
        public override void OnBackPressed()
        {
            // Prevent problems if the back key is pressed multiple times quickly
            lock(m_navigationLock)
            {
                // If the current page has to handle the back key we give him a chance to before doing anything else
                var currentFragment = this.CurrentFragment;
                if (currentFragment != null)
                {
                    // The fragment handles the back key (it returns nothing)
                    currentFragment.OnBackButtonPressed();
                    {
                        return;
                    }
                }
            }            
        }

        public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            // The toggle is told about configuration changes as well, so its indicator matches the
            // new configuration.
            this.m_drawerToggle.OnConfigurationChanged(newConfig);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            this.SetContentView(Resource.Layout.activity_with_drawer);

            this.m_drawerLayout = this.FindViewById<DrawerLayout>(Resource.Id.DrawerLayout);
            this.m_drawerListView = this.FindViewById<ListView>(Resource.Id.LeftDrawer);
            // The adapter is built over DrawerItems, so a row's position is the same index
            // SelectDrawerItem(int) uses.
            this.m_drawerListView.Adapter = new NavDrawerListAdapter(this, this.DrawerItems);
            this.m_drawerListView.ItemClick += this.DrawerListView_ItemClick;
            this.m_drawerTitle = this.ApplicationContext.GetString(Resource.String.DrawerTitle);
            this.m_drawerToggle = new NavActionBarDrawerToggle(this, this.m_drawerLayout, Resource.Drawable.ic_drawer, Resource.String.HintOpenDrawer, Resource.String.HintCloseDrawer);
            this.m_drawerToggle.DrawerClosed += this.DrawerClosed;
            this.m_drawerToggle.DrawerOpened += this.DrawerOpened;
            // Registering the toggle as the drawer listener is what raises DrawerOpened and
            // DrawerClosed, which swap the action bar title.
            this.m_drawerLayout.SetDrawerListener(this.m_drawerToggle);

            this.ActionBar.SetDisplayHomeAsUpEnabled(true);
            this.ActionBar.SetHomeButtonEnabled(true);

            // The bundle is non-null only when the activity is recreated. The open flag saved by
            // OnSaveInstanceState then decides whether the drawer starts open or closed.
            if (bundle != null)
            {
                var drawerOpen = bundle.GetBoolean(ActivityWithDrawer_StateData_Bundle_Key);

                if (drawerOpen)
                {
                    this.m_drawerLayout.OpenDrawer((int)GravityFlags.Left);
                }
                else
                {
                    this.m_drawerLayout.CloseDrawer((int)GravityFlags.Left);
                }
            }            

            // This runs after the restore. With zero or one item the drawer is locked and closed
            // again even if the saved state had it open.
            if (!this.DrawerCanBeDisplayed())
            {
                this.ForceHideDrawer();
            }
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            // Called after the restore so the toggle's indicator reflects the drawer's actual open
            // state.
            this.m_drawerToggle.SyncState();
        }

        protected override void OnResume()
        {
            // The open drawer shows the drawer title; otherwise the last content title is shown.
            this.ActionBar.Title = m_drawerLayout.IsDrawerOpen((int)GravityFlags.Left) ? this.m_drawerTitle : this.m_title;

            base.OnResume();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutBoolean(ActivityWithDrawer_StateData_Bundle_Key, this.m_drawerLayout.IsDrawerOpen((int)GravityFlags.Left));
            base.OnSaveInstanceState(outState);
        }
        #endregion

        #region INavigationProvider
        public void ClearAllTiles()
        {
            this.CurrentFragment.ClearAllTiles();
        }

        public void SaveCurrentLayout()
        {
            this.CurrentFragment.SaveCurrentLayout();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns null when no item uses the type, and throws when two or more do. For example,
        /// items [A, B, A] with type A gives a count of 2, so it throws.
        /// </summary>
        public NavDrawerItem GetDrawerItem(Type fragmentType)
        {
            var result = (from d in this.DrawerItems
                           where d.PageType.Equals(fragmentType)
                           select d);

            if (result.Count() > 1)
            {
                throw new InvalidOperationException("Reusing the same fragment type on multiple drawer items is not allowed");
            }

            return result.FirstOrDefault();
        }

        public override bool IsLiveTileShowing()
        {
            return this.CurrentFragment.IsLiveTileShowing();
        }

        /// <summary>
        /// ClearTop brings an existing instance of the target to the front, dropping the activities
        /// above it. Finish then removes this activity as well.
        /// </summary>
        public void NavigateToActivity(Type activityType)
        {
            Intent intent = new Intent(this.ApplicationContext, activityType);
            intent.SetFlags(ActivityFlags.ClearTop);
            this.StartActivity(intent);

            this.Finish();
        }

        /// <summary>
        /// Types that do not derive from NavigationFragment are ignored. DisplayFragment also
        /// ignores types that no drawer item uses.
        /// </summary>
        public void NavigateToFragment(Type fragmentType)
        {
            // Type check
            if (typeof(NavigationFragment).IsAssignableFrom(fragmentType))
            {
                this.DisplayFragment(fragmentType);
            }
        }

        public void NavigateToFragment(Type fragmentType, IList<FragmentArgument> arguments)
        {
            // Type check
            if (typeof(NavigationFragment).IsAssignableFrom(fragmentType))
            {
                this.DisplayFragment(fragmentType, arguments);
            }
        }

        /// <summary>
        /// The toggle gets the first chance to handle the item. Home then goes to the current
        /// fragment, and only a true result stops the base handling. A fragment must be shown when
        /// Home is pressed.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (m_drawerToggle.OnOptionsItemSelected(item))
                return true;

            if (item.ItemId == global::Android.Resource.Id.Home &&
                this.CurrentFragment.OnHomeUpButtonPressed())
            {
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// While the drawer list is visible, menu items with action views are hidden. For each item
        /// without one, every NavMenuItem in MenuItems goes through OnPrepareMenuItem. When the
        /// list is hidden, the base class prepares the menu.
        /// </summary>
        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            if (this.m_drawerListView.IsShown)
            {
                for (int i = 0; i < menu.Size(); i++)
                {
                    if (menu.GetItem(i).ActionView != null)
                    {
                        menu.GetItem(i).SetVisible(false);
                    }
                    else
                    {
                        MenuItems.ForEach(delegate (NavMenuItem menuItem)
                        {
                            OnPrepareMenuItem(menu, menuItem);
                        });
                    }
                }
            }
            else
            {
                return base.OnPrepareOptionsMenu(menu);
            }
            
            return true;
        }

        /// <summary>
        /// None removes the home button, and the drawer stays usable only if DrawerCanBeDisplayed
        /// holds. Drawer shows the indicator but still locks the drawer closed with fewer than two
        /// items. Any other type hides the indicator, and disableDrawerWhenUpButton true locks the
        /// drawer closed regardless of item count.
        /// </summary>
        public void SetHomeButtonType(HomeButtonType homeButtonType, bool disableDrawerWhenUpButton)
        {
            if (homeButtonType == HomeButtonType.None)
            {
                this.ActionBar.SetDisplayHomeAsUpEnabled(false);
                this.ActionBar.SetHomeButtonEnabled(false);
                this.m_drawerLayout.SetDrawerLockMode(this.DrawerCanBeDisplayed() ? DrawerLayout.LockModeUnlocked : DrawerLayout.LockModeLockedClosed);
                return;
            }

            this.ActionBar.SetDisplayHomeAsUpEnabled(true);
            this.ActionBar.SetHomeButtonEnabled(true);

            if (homeButtonType == HomeButtonType.Drawer)
            {
                this.m_drawerToggle.DrawerIndicatorEnabled = true;
                this.m_drawerLayout.SetDrawerLockMode(this.DrawerCanBeDisplayed() ? DrawerLayout.LockModeUnlocked : DrawerLayout.LockModeLockedClosed);
            }
            else
            {
                this.m_drawerToggle.DrawerIndicatorEnabled = false;
                if (disableDrawerWhenUpButton)
                {
                    this.m_drawerLayout.SetDrawerLockMode(DrawerLayout.LockModeLockedClosed);
                }
                else
                {
                    this.m_drawerLayout.SetDrawerLockMode(this.DrawerCanBeDisplayed() ? DrawerLayout.LockModeUnlocked : DrawerLayout.LockModeLockedClosed);
                }
            }
        }

        /// <summary>
        /// Two or more items are required, since a single entry offers nothing to switch to.
        /// </summary>
        public bool DrawerCanBeDisplayed()
        {
            return (this.DrawerItems.Count > 1);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Matches on exact type equality, so a subclass of an item's PageType matches nothing and
        /// no navigation occurs. The first match wins and sets m_title before the selection runs.
        /// </summary>
        protected void DisplayFragment(Type fragmentType, IList<FragmentArgument> arguments = null)
        {
            int selectedIndex = -1;

            for (int i = 0; i < this.DrawerItems.Count; i++)
            {
                if (this.DrawerItems[i].PageType == fragmentType)
                {
                    selectedIndex = i;
                    this.m_title = this.DrawerItems[i].Title;
                    break;
                }
            }

            if (selectedIndex >= 0)
            {
                this.SelectDrawerItem(selectedIndex, arguments);
            }
        }

        /// <summary>
        /// The parameter's first tuple element says whether it was supplied, and the second is its
        /// value. That value is compared case-insensitively with the NavigationHookAttribute name
        /// on each item's page type; items without the attribute are skipped. The selection is
        /// posted to the main thread because it runs a fragment transaction and updates views.
        /// </summary>
        protected void ProcessStartupParameters()
        {
            var provider = DependencyResolver.Container.Resolve<IStartupParamProvider>();
            var navigationParam = provider.GetParameterAsString(STARTUPPARAM_DRAWER);

            if (navigationParam.Item1)
            {
                var drawerItem = (from d in this.DrawerItems where d.PageType.GetCustomAttribute<NavigationHookAttribute>() !=null && d.PageType.GetCustomAttribute<NavigationHookAttribute>().Name.Equals(navigationParam.Item2, StringComparison.CurrentCultureIgnoreCase)  select d).FirstOrDefault();

                if (drawerItem != null)
                {
                    Mobile.Core.Android.MainThreadHelper.Post(() => {
                        this.SelectDrawerItem(drawerItem);
                    });                    
                }
            }
        }
        #endregion

        #region Event Callbacks
        /// <summary>
        /// Restores the content title saved in DrawerOpened and rebuilds the menu for the closed
        /// state.
        /// </summary>
        private void DrawerClosed(object s, ActionBarDrawerEventArgs e)
        {
            this.ActionBar.Title = this.m_title;
            this.InvalidateOptionsMenu();
        }

        private void DrawerListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The clicked row's position indexes DrawerItems directly.
            this.SelectDrawerItem(e.Position);

            if (this.m_drawerLayout.IsDrawerOpen((int)GravityFlags.Left))
            {
                this.m_drawerLayout.CloseDrawer((int)GravityFlags.Left);
            }
        }

        /// <summary>
        /// Together with DrawerClosed, this keeps the action bar title and the menu matching the
        /// drawer state.
        /// </summary>
        private void DrawerOpened(object s, ActionBarDrawerEventArgs e)
        {
            //Set the title in the closed mode so we can display it when the drawer closes
            this.m_title = this.ActionBar.Title;

            // Set action bar title to drawer title
            this.ActionBar.Title = this.m_drawerTitle;
            // Forces OnPrepareOptionsMenu to run again, now taking the branch for a visible drawer
            // list.
            this.InvalidateOptionsMenu();
        }

        private void SelectDrawerItem(int position, IList<FragmentArgument> arguments = null)
        {
            lock(m_navigationLock)
            {
                var drawerItem = this.DrawerItems[position];
                SelectDrawerItem(drawerItem, arguments);
            }           
        }

        private void SelectDrawerItem(NavDrawerItem item, IList<FragmentArgument> arguments = null)
        {
            lock (m_navigationLock)
            {
                var currentFragment = this.CurrentFragment;

                if (currentFragment != null) //First navigation will be a null fragment
                {
                    // The target item decides from the current fragment's type. IgnoreSelection
                    // leaves everything as is, SelfUpdateSelection lets the current fragment
                    // refresh itself in place, and any other result falls through to a full
                    // replacement.
                    var result = item.AcceptSelection(currentFragment.GetType());

                    switch (result)
                    {
                        case NavDrawerItemSelection.IgnoreSelection:
                            //Simply ignore
                            return;
                        case NavDrawerItemSelection.SelfUpdateSelection:
                            // We don't do anything, we close the drawer.
                            currentFragment.SelfUpdateSelection();
                            this.m_title = item.Title;
                            this.m_drawerLayout.CloseDrawer(this.m_drawerListView);
                            return;
                    }
                }

                // A newly shown fragment always starts with the drawer indicator, whatever home
                // mode the previous fragment set.
                this.SetHomeButtonType(HomeButtonType.Drawer, false);

                // Type the fragment
                var fragment = (NavigationFragment)Activator.CreateInstance(item.PageType);

                // Each argument is stored as a char sequence under its key. When arguments is
                // null, the fragment gets no Arguments bundle.
                if (arguments != null)
                {
                    var arg = new global::Android.OS.Bundle();

                    foreach (var fragArg in arguments)
                    {
                        arg.PutCharSequence(fragArg.Key, fragArg.Value);
                    }

                    fragment.Arguments = arg;
                }

                // Update the main content by replacing fragments
                this.SupportFragmentManager.BeginTransaction()
                    .Replace(Resource.Id.ContentFrame, fragment)
                    .Commit();

                this.m_title = item.Title;
                // While the drawer list is showing, the title is left for DrawerClosed to apply
                // from m_title.
                if (!this.m_drawerListView.IsShown)
                {
                    this.ActionBar.Title = this.m_title;
                }

                this.SetItemSelected(item);
                this.m_drawerLayout.CloseDrawer(this.m_drawerListView);
            }
        }

        private void SetItemSelected(int position) 
        {
            this.m_drawerListView.SetItemChecked(position, true);
            this.m_drawerListView.SetSelection(position);
        }

        /// <summary>
        /// Finds the item by reference and checks and scrolls to its row. If the item is not in
        /// DrawerItems, nothing happens.
        /// </summary>
        private void SetItemSelected(NavDrawerItem item) 
        {
            int i = 0;
            foreach (var drawerItem in this.DrawerItems)
            {
                if (drawerItem == item)
                {
                    this.SetItemSelected(i);
                    return;
                }
                i++;
            }
        }

        /// <summary>
        /// Locking alone would leave an already open drawer visible, so it is also closed, and the
        /// indicator is hidden so no affordance remains.
        /// </summary>
        private void ForceHideDrawer()
        {
            this.m_drawerLayout.SetDrawerLockMode(DrawerLayout.LockModeLockedClosed);
            this.m_drawerLayout.CloseDrawer((int)GravityFlags.Left);
            this.m_drawerToggle.DrawerIndicatorEnabled = false;
        }
        #endregion
    }
}
