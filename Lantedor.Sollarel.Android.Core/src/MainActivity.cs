/*
 * Hosts the monitoring screen in a single LogicalViewFragment inside MainRootLayout and forwards
 * back and home-up presses to it. On first creation, OnCreate adds the fragment and passes any
 * notification bundle from the intent as its Arguments. After recreation, the fragment manager
 * restores the fragment and the LogicalViewFragment property finds it by container id.
 */
using System.Linq;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Orientation and screen size changes are handled by the activity, so rotation does not
    /// recreate it.
    /// </summary>
    [Activity(Label = "@string/LabelMonitoring", Exported = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : BaseActivity
    {
        private static readonly string StateData_Bundle_Key = "Lantedor.Sollarel.Android.Phone.MainActivity.State";
        private static readonly long RepeatInterval = 300000;

        private LogicalViewFragment m_lazyLogicalViewFragment;
        private View m_rootView;

        public MainActivity()
        {
        }
        public override void OnBackPressed()
        {
            // base.OnBackPressed is never called, so leaving this screen with back depends
            // entirely on the fragment.
            LogicalViewFragment.OnBackButtonPressed();
        }

        /// <summary>
        /// Create initial state for Activity
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //Set the layout from AXML resource file
            SetContentView(Resource.Layout.main);

            //Keep a reference to the root layout
            m_rootView = FindViewById<View>(Resource.Id.MainRootLayout);

            // The extra key comes from ToExtraString for NotificationBundle, the same mapping
            // senders use for that parameter. The bundle is null when the intent carries none.
            Bundle notificationData = (Bundle)Intent.GetBundleExtra(ExtensionIntentParameterType.ToExtraString(IntentParameterType.NotificationBundle));

            //If the savedInstanceState is null then it's the first time the app is being created
            //Otherwise it's a restore (from a device rotation for example) and we don't want to recreate the fragment
            if (savedInstanceState == null)
            {
                var transaction = SupportFragmentManager.BeginTransaction();
                m_lazyLogicalViewFragment = new LogicalViewFragment();
                if (notificationData != null)
                {
                    m_lazyLogicalViewFragment.Arguments = notificationData;
                }
                // The fragment goes into MainRootLayout, the same id the LogicalViewFragment
                // property later searches.
                transaction.Add(Resource.Id.MainRootLayout, m_lazyLogicalViewFragment);
                transaction.Commit();
            }
        }

        protected override void OnDestroy()
        {
            if (m_rootView != null)
            {
                // Disposes the managed wrapper of the root view and drops the fragment reference,
                // so neither is held after destruction.
                m_rootView.Dispose();
                m_rootView = null;
            }

            m_lazyLogicalViewFragment = null;

            base.OnDestroy();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                // For the Home id, the fragment's return value is the result and the base handler
                // is not consulted.
                return LogicalViewFragment.OnHomeUpButtonPressed();
            }
            return base.OnOptionsItemSelected(item);
        }

        #region Private and protected methods

        private LogicalViewFragment LogicalViewFragment
        {
            // The field is assigned in OnCreate only on first creation. After a restore it is
            // null, so the fragment is looked up by container id once and cached.
            get { return m_lazyLogicalViewFragment ?? (m_lazyLogicalViewFragment = (SupportFragmentManager.FindFragmentById(Resource.Id.MainRootLayout) as LogicalViewFragment)); }
        }
        #endregion

    }
}
