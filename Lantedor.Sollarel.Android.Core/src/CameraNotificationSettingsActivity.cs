/*
 * Hosts the notification settings fragment and tracks whether it has unsaved changes. It creates
 * the fragment once, passing along the parent entity from the launch intent, then subscribes to
 * `NotificationDirtyStateChanged` on the fragment's `RequestsBus`. The back key and the up button
 * are both handed to the fragment. When a notification interrupts the screen, the latest dirty
 * flag decides whether a warning is shown before the app jumps to the logical view page.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Common;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Declaring orientation and screen-size changes lets Android keep this activity alive on
    /// rotation instead of recreating it.
    /// </summary>
    [Activity(Label = "@string/MenuNotifications", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, Exported = false)]
    public class CameraNotificationSettingsActivity : BaseActivity
    {
        #region Protected members

        /// <summary>
        /// The handler is built in the constructor so that it already exists when `OnCreate`
        /// subscribes it to the fragment's bus.
        /// </summary>
        protected MessageBusHandler<NotificationDirtyStateChanged> m_handlerNotificationDirtyStateChangedEvent;
        #endregion
        #region Private members
        /// <summary>
        /// This holds the last value the fragment reported. It starts as false, so a notification
        /// that arrives before any report navigates without a warning.
        /// </summary>
        private bool m_isInDirtyState;
        private NotificationSettingsViewFragment m_lazyNotificationSettingsViewFragment;
        private SubscriptionToken m_tokenNotificationDirtyStateChanged;
        #endregion

        #region Properties

        /// <summary>
        /// The fragment is found once and then cached. If none is attached yet, the result is null
        /// and nothing is cached, so the next access searches again.
        /// </summary>
        private NotificationSettingsViewFragment NotificationSettingsViewFragment => m_lazyNotificationSettingsViewFragment ?? (m_lazyNotificationSettingsViewFragment = SupportFragmentManager.FindFragmentById(Resource.Id.NotificationRootLayout) as NotificationSettingsViewFragment);

        #endregion

        #region Constructor
        public CameraNotificationSettingsActivity()
            : base(Resource.Id.RootLayout)
        {
            m_handlerNotificationDirtyStateChangedEvent = new MessageBusHandler<NotificationDirtyStateChanged>(OnDirtyStateChanged);
       
        }
        #endregion
        #region Activity life cycle
        public override void OnBackPressed()
        {
            // `base.OnBackPressed` is not called, so the activity closes only when the fragment
            // itself navigates back.
            NotificationSettingsViewFragment.OnBackButtonPressed();
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.notificationssettings);
            SetBindings();
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            ActionBar.SetDisplayShowHomeEnabled(false);
            // This extra may be null; the fragment then skips deserialization and leaves its
            // parent entity unset.
            var serializedParentEntity = Intent.GetStringExtra(IntentParameterType.CurrentBrowsingParentEntity.ToExtraString());
            // A fragment restored with the activity is kept; only a missing one is added.
            if (NotificationSettingsViewFragment == null)
            {
                var transaction = SupportFragmentManager.BeginTransaction();
                m_lazyNotificationSettingsViewFragment = new NotificationSettingsViewFragment(serializedParentEntity);
                transaction.Add(Resource.Id.NotificationRootLayout, m_lazyNotificationSettingsViewFragment);
                transaction.Commit();
            }

            // The block above guarantees the fragment exists at this point. The returned token is
            // kept for unsubscribing in `OnDestroy`.
            m_tokenNotificationDirtyStateChanged = NotificationSettingsViewFragment.RequestsBus.Subscribe(m_handlerNotificationDirtyStateChangedEvent);
        }
        
        protected override void OnDestroy()
        {
            // The subscription is removed before `base.OnDestroy` so the bus no longer calls this
            // handler after teardown.
            NotificationSettingsViewFragment.RequestsBus.Unsubscribe<NotificationDirtyStateChanged>(m_tokenNotificationDirtyStateChanged);
            m_tokenNotificationDirtyStateChanged.Dispose();
            base.OnDestroy();
        }

        private void OnDirtyStateChanged(NotificationDirtyStateChanged dirtyStateChanged)
        {
            m_isInDirtyState = dirtyStateChanged.IsInDirtyState;
        }

        public override void HandleNotificationInterruption(Bundle notificationData)
        {
            if (m_isInDirtyState)
            {
                // With unsaved changes the dialog only offers OK, and navigation waits in its
                // callback. The edits are dropped once the user confirms.
                MessageBox.Create(this, Resource.String.ChangesDiscarded, Resource.Drawable.warning, Resource.String.LabelOkButton, (sender, args) => NavigateToPlayback(notificationData)).Show();
            }
            else
            {
                NavigateToPlayback(notificationData);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The action bar's home/up item goes through `OnBackPressed`, so both paths share the
            // fragment's back logic.
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
        #endregion

        #region Methods
        private void NavigateToPlayback(Bundle notificationData)
        {
            var viewProvider = DependencyResolver.Container.Resolve<ICommonViewsProvider>();
            var intent = new Intent(this, viewProvider.LogicalViewPageType);
            // `ClearTop` with `NewTask` brings the target page to the front of its task and clears
            // any activities stacked above an existing instance.
            intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
            intent.PutExtra(IntentParameterType.NotificationBundle.ToExtraString(), notificationData);

            StartActivity(intent);
            // This screen finishes so it is not left on the back stack behind the playback page.
            Finish();
        }

        private void SetBindings()
        {
                      
        }

        #endregion
    }
}
