/*
 * Base fragment that forwards INavigationProvider calls to the hosting BaseActivity and adds
 * subclass-defined menu items to the options menu. NavigationProvider casts the attached Activity
 * once and caches it, so the delegating members require attachment to a BaseActivity. Subclasses
 * override MenuItems and the virtual button hooks. OnResume invalidates the options menu so
 * OnCreateOptionsMenu rebuilds it from MenuItems, and OnOptionsItemSelected runs the matching
 * item's OnExecute.
 */
using Lantedor.Mobile.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Views;

using Lantedor.ScMobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core;
using Lantedor.Sollarel.Mobile.Core.Common;

using NavigationAndroid = Android.Support.V4.App.Fragment;


namespace Lantedor.Sollarel.Android.Core
{
    public class NavigationFragment : NavigationAndroid, INavigationProvider
    {
        public Context CurrentContext
        {
            // Taken from the hosting activity, so this throws through NavigationProvider when the
            // host is not a BaseActivity.
            get { return this.NavigationProvider.CurrentContext; }
        }

        public SollarelEntityBrowserLevel CurrentEntityBrowserLevel { get; set; }

        public ISollarelEntity CurrentParentEntity { get; set; }

        public IDialogsBuilder DialogsBuilder
        {
            // Created on first access with the Activity of that moment, then reused. Reading it
            // before the fragment is attached hands the builder a null activity.
            get { return m_lazyDlgBuilder.Value; }
        }

        public INavigationProvider NavigationProvider
        {
            get
            {
                // The cast result is cached. A host that is not a BaseActivity leaves the field
                // null, so every access throws InvalidOperationException.
                if (m_navigation == null)
                {
                    m_navigation = Activity as BaseActivity;
                    if (m_navigation == null)
                    {
                        throw new InvalidOperationException("A navigation fragment must always be attached to an Activity that implements IDrawerNavigationProvider");
                    }
                }
                return m_navigation;
            }
        }

        protected virtual IList<NavMenuItem> MenuItems
        {
            // Returns a new empty list on each call. Menu creation and item selection each call
            // MenuItems separately, so an override must return the same ids both times for
            // selections to match.
            get { return new List<NavMenuItem>(); }
        }

        private readonly Lazy<IDialogsBuilder> m_lazyDlgBuilder;
        private BaseActivity m_navigation;

        public NavigationFragment()
        {
            m_lazyDlgBuilder = new Lazy<IDialogsBuilder>(() => new DialogsBuilder(this.Activity));
        }

        public virtual void OnBackButtonPressed()
        {
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            foreach (var item in MenuItems)
            {
                var menuItem = menu.Add(global::Android.Views.Menu.None, item.Id, global::Android.Views.Menu.None, item.TextId);
                menuItem.SetShowAsAction(item.ShowAsAction);

                // Icons are set only for positive resource ids; zero or less leaves the item
                // without one.
                if (item.IconId > 0)
                {
                    menuItem.SetIcon(item.IconId);
                }
            }
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override void OnResume()
        {
            // Invalidating here makes the activity rebuild its options menu, so this fragment's
            // MenuItems are added again each time it resumes.
            Activity.InvalidateOptionsMenu();
            base.OnResume();
        }

        public virtual void OnUpButtonPressed()
        {
        }

        /// <summary>
        /// Executes the action on the thread that refreshes the UI framework
        /// </summary>
        public void ExecuteOnUIThread(Action action)
        {
            NavigationProvider.ExecuteOnUIThread(action);
        }

        /// <summary>
        /// Navigates to the home page.
        /// </summary>
        public void GoToHomePage(bool finishCurrentActivity)
        {
            NavigationProvider.GoToHomePage(finishCurrentActivity);
        }

        /// <summary>
        /// Hides the soft keyboard.
        /// </summary>
        public void HideSoftKeyboard()
        {
            NavigationProvider.HideSoftKeyboard();
        }

        public void NavigateBack()
        {
            NavigationProvider.NavigateBack();
        }

        /// <summary>
        /// Navigates to the next target.
        /// </summary>
        public void NavigateToActivity(Type activityType, bool finishCurrentActivity)
        {
            NavigationProvider.NavigateToActivity(activityType, finishCurrentActivity);
        }

        /// <summary>
        /// Navigates to the next target, passing the specified intent parameters.
        /// </summary>
        public void NavigateToActivity(Type activityType, IList<IntentParameter> parameters, bool finishCurrentActivity = false)
        {
            NavigationProvider.NavigateToActivity(activityType, parameters, finishCurrentActivity);
        }

        public virtual bool OnHomeUpButtonPressed()
        {
            // By default, we don't handle the back action
            return false;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The first item with a matching Id runs and the selection is consumed; otherwise the
            // base fragment handles it.
            var menuItemToExecute = MenuItems.Where(i => i.Id == item.ItemId).FirstOrDefault();
            if (menuItemToExecute != null)
            {
                menuItemToExecute.OnExecute();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public void RefreshUI()
        {
            NavigationProvider.RefreshUI();
        }

        public virtual void SelfUpdateSelection()
        {
        }

        public void SetActivityResult(string result)
        {
            // Every call throws NotSupportedException.
            throw new NotSupportedException();
        }

        public void StartActivityForResult(Type activityType, IEnumerable<IntentParameter> parameters, ContextualActivityRequestCode requestCode)
        {
            // A null activity type throws; null parameters become an empty array so no extras are
            // added.
            if (activityType == null)
            {
                throw new ArgumentNullException("activityType");
            }

            if (parameters == null)
            {
                parameters = new IntentParameter[0];
            }

            var intent = new Intent(CurrentContext, activityType);
            // Each parameter type maps to its extra key through ToExtraString, the same mapping
            // MainActivity uses to read the notification bundle. As in NavigateToActivity, a
            // parameter with an empty Value sends its Data instead.
            parameters.ForEach(p => BaseActivity.PutExtra(intent, p));
            // This calls the fragment's own StartActivityForResult(Intent, int), so the result
            // comes back to this fragment's OnActivityResult under the int value of requestCode.
            StartActivityForResult(intent, (int)requestCode);
        }
    }
}
