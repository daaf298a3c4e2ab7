/*
 * Base fragment for pages hosted in a drawer. It reaches its hosting activity through
 * IDrawerNavigationProvider and forwards navigation, UI-thread dispatch, keyboard hiding and
 * activity results to it. Subclasses supply MenuItems, which are added to the options menu when it
 * is built and matched by id when an item is chosen. Most members need the fragment to be attached
 * to a compatible activity, because the provider and the dialogs builder both come from Activity
 * on first use and are then cached.
 */
using Lantedor.ScMobile.Core;
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;

using Lantedor.Mobile.Core.Android;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.Common;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Handles common functionalities of application pages for Android.
    /// Note that every widget fragment has to be linked to an activity responsible for hosting them.
    /// </summary>
    public class NavigationFragment : Fragment, INavigationProvider
    {
        /// <summary>
        /// Lazy, so the DialogsBuilder is built on first use, when Activity is set, rather than in
        /// the constructor, before the fragment is attached.
        /// </summary>
        private readonly Lazy<IDialogsBuilder> m_lazyDlgBuilder;
        private NavDrawerItem m_drawerItem;
        /// <summary>
        /// Cached after the first successful lookup and not looked up again, even if Activity
        /// changes later.
        /// </summary>
        private IDrawerNavigationProvider m_navigation;

        public Context CurrentContext => NavigationProvider.CurrentContext;
        /// <summary>
        /// Looks up the drawer item once by the runtime type of the subclass, then reuses it.
        /// </summary>
        public NavDrawerItem CurrentDrawerItem => m_drawerItem ?? (m_drawerItem = NavigationProvider.GetDrawerItem(GetType()));
        public IDialogsBuilder DialogsBuilder => m_lazyDlgBuilder.Value;

        public IDrawerNavigationProvider NavigationProvider
        {
            get
            {
                if (m_navigation == null)
                {
                    // Throws if there is no Activity or if it does not implement the interface.
                    // Nothing is cached in that case, so a later read tries again.
                    m_navigation = Activity as IDrawerNavigationProvider;

                    if (m_navigation == null)
                    {
                        throw new InvalidOperationException("A navigation fragment must always be attached to an Activity that implements IDrawerNavigationProvider");
                    }
                }

                return m_navigation;
            }
        }

        /// <summary>
        /// The default returns a new empty list on each read, so the menu gets no items. Both menu
        /// creation and selection read this property, and selection compares only ids, so an
        /// override that builds a new list on each read still matches.
        /// </summary>
        protected virtual IList<NavMenuItem> MenuItems => new List<NavMenuItem>();

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationFragment"/> class.
        /// Default constructor
        /// </summary>
        public NavigationFragment()
        {
            m_lazyDlgBuilder = new Lazy<IDialogsBuilder>(() => new DialogsBuilder(Activity));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationFragment"/> class.
        /// For Xamarin initialization
        /// </summary>
        public NavigationFragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            // Same lazy setup as the default constructor, for instances created from an existing
            // Java reference.
            m_lazyDlgBuilder = new Lazy<IDialogsBuilder>(() => new DialogsBuilder(Activity));
        }

        /// <summary>
        /// Called when the back button has been pressed.
        /// </summary>
        public virtual void OnBackButtonPressed()
        {
            //Do nothing special by default
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            foreach (var item in MenuItems)
            {
                // The item id added here is what OnOptionsItemSelected later matches against.
                var menuItem = menu.Add(0, item.Id, 0, item.TextId);
                menuItem.SetShowAsAction(item.ShowAsAction);

                // An IconId of 0 or less means the item is added without an icon.
                if (item.IconId > 0)
                {
                    menuItem.SetIcon(item.IconId);
                }
            }

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override void OnResume()
        {
            // Invalidating on resume makes the activity rebuild its options menu, so
            // OnCreateOptionsMenu runs again for the fragment now showing.
            Activity.InvalidateOptionsMenu();

            base.OnResume();
        }

        /// <summary>
        /// Called when the up button has been pressed.
        /// </summary>
        public virtual void OnUpButtonPressed()
        {
            //Do nothing special by default
        }

        /// <summary>
        /// Let the current widget fragment access the Motion events.
        /// </summary>
        public virtual void OnTouch(MotionEvent e)
        {
            //Do nothing special by default
        }

        /// <summary>
        /// No-op by default, like SaveCurrentLayout. IsLiveTileShowing below reports false unless a
        /// subclass overrides it.
        /// </summary>
        public virtual void ClearAllTiles()
        {
        }

        public virtual void SaveCurrentLayout()
        {
        }

        public void ExecuteOnUIThread(Action action)
        {
            NavigationProvider.ExecuteOnUIThread(action);
        }

        public void HideSoftKeyboard()
        {
            NavigationProvider.HideSoftKeyboard();
        }

        public virtual bool IsLiveTileShowing()
        {
            return false;
        }

        public void SetActivityResult(string result)
        {
            NavigationProvider.SetActivityResult(result);
        }

        public void NavigateBack()
        {
            NavigationProvider.NavigateBack();
        }

        public void NavigateToActivity(Type activityType, bool finishCurrentActivity)
        {
            // activityType.FullName is read for the log before navigating, so a null activityType
            // throws here.
            Logger.TraceInformation("NavigationFragment - NavigateToActivity : {0}, Finish current activity: {1}", activityType.FullName, finishCurrentActivity);
            NavigationProvider.NavigateToActivity(activityType, finishCurrentActivity);
        }

        public void NavigateToActivity(Type activityType, IList<IntentParameter> parameters, bool finishCurrentActivity = false)
        {
            Logger.TraceInformation("NavigationFragment - NavigateToActivity : {0}, Finish current activity: {1}", activityType.FullName, finishCurrentActivity);
            NavigationProvider.NavigateToActivity(activityType, parameters, finishCurrentActivity);
        }

        public virtual bool OnHomeUpButtonPressed()
        {
            // Do nothing special by default. Let the main activity handle the homeUp Button
            return false;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The first item with a matching id runs and the event is reported as handled. Ids not
            // in MenuItems fall back to the base handler.
            var menuItem = MenuItems.Where(i => i.Id == item.ItemId).FirstOrDefault();

            if (menuItem != null)
            {
                menuItem.OnExecute();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Refresh the drawer selection
        /// </summary>
        public virtual void SelfUpdateSelection()
        {
        }

        public void StartActivityForResult(Type activityType, IEnumerable<IntentParameter> parameters, ContextualActivityRequestCode requestCode)
        {
            // Only activityType is required. Null parameters become an empty array, which gives an
            // intent with no extras.
            if (activityType == null)
            {
                throw new ArgumentNullException(nameof(activityType));
            }
            if (parameters == null)
            {
                parameters = new IntentParameter[0];
            }
            var intent = new Intent(CurrentContext, activityType);
            parameters.ForEach(p =>
            {
                intent.PutExtra(ExtensionIntentParameterType.ToExtraString(p.Type), p.Value);
            });
            Logger.TraceInformation("NavigationFragment - StartActivityForResult : {0}", activityType.FullName);
            // The enum request code is cast to its int value, which comes back to the fragment
            // with the activity result.
            StartActivityForResult(intent, (int)requestCode);
        }
    }
}
