/*
 * Hosts a navigation-drawer activity whose drawer holds a logical-view entry and which shows one
 * fragment at a time. On creation it picks the fragment to show: first from the type name saved in
 * the state bundle, then from the intent extra, and otherwise from the view model's initial
 * fragment. It saves the current fragment's type name so the same fragment can be restored later,
 * passes every touch to the current fragment, and disposes the view model on destroy.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Lantedor.ScMobile.Android.Core.ViewModels.Main;

namespace Lantedor.ScMobile.Android.Core
{
    [Activity(Label = "@string/ApplicationName"
          , ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation
        , WindowSoftInputMode = SoftInput.AdjustPan)]
    public class MainActivity : ActivityWithDrawer
    {
        private static readonly string StateData_Bundle_Key = "Lantedor.ScMobile.Android.Phone.MainActivity.State";
        private MainViewModelWrapper m_viewModel;

        public MainActivity()
            : base (Resource.Id.MainRootLayout)
        {
            // The drawer entry is registered in the constructor, before OnCreate runs.
            var logicalViewItem = new NavDrawerItem(typeof(LogicalViewFragment)
                , Application.Context.GetString(Resource.String.LabelLogicalViewTitle)
                , Resource.Drawable.logicalview);

            DrawerItems.Add(logicalViewItem);
            ProcessStartupParameters();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            m_viewModel = new MainViewModelWrapper(this);

            string serializedStateData = null;
            if (bundle != null)
                serializedStateData = bundle.GetString(StateData_Bundle_Key);

            // The saved bundle takes priority, and the launching intent's extra is used only when
            // no saved value exists.
            if (String.IsNullOrEmpty(serializedStateData))
                serializedStateData = Intent.GetStringExtra(IntentParameterType.FragmentToDisplay);

            if (String.IsNullOrEmpty(serializedStateData))  // App started from launcher icon
                DisplayFragment(m_viewModel.InitialFragment);
            else
            {
                // The string is a type's full name, as OnSaveInstanceState writes it.
                Type state = Type.GetType(serializedStateData);
                DisplayFragment(state);
            }
        }

        #region Activity overrides

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            bool eventHandled = base.DispatchTouchEvent(e);

            // The fragment sees the touch after normal dispatch, and its handling does not change
            // the returned result.
            CurrentFragment.OnTouch(e);
            return eventHandled;
        }

        protected override void OnDestroy()
        {
            // The field is cleared before Dispose, so no later call reaches a view model that is
            // already disposed.
            var viewModel = m_viewModel;
            m_viewModel = null;

            if (viewModel != null)
                viewModel.Dispose();

            base.OnDestroy();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString(StateData_Bundle_Key, CurrentFragment.GetType().FullName);

            base.OnSaveInstanceState(outState);
        }

        #endregion
    }
}
