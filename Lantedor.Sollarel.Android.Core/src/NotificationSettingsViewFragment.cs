/*
 * Presents a sliding pane: a camera browser sits in the pane and the notification schedule sits
 * underneath it. The constructor resolves dependencies and deserializes the parent entity.
 * `OnCreateView` inflates the root view and adds both child fragments. `OnActivityCreated` builds
 * the selector, the view models and the panel, and subscribes to `CameraSelectedEvent`. `OnStart`
 * hands the view models to the child fragments. Selecting a camera closes the pane. Back and up
 * either reopen the pane or leave the screen, with a discard prompt when edits are unsaved. The
 * action bar title follows the pane state and the browsed entity.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Android.Core;
using Lantedor.Sollarel.Android.Phone;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Implementing the slide listener lets the panel call `OnPanelOpened`, `OnPanelClosed` and
    /// `OnPanelSlide` on this fragment once it is registered in `OnActivityCreated`.
    /// </summary>
    public class NotificationSettingsViewFragment : NavigationFragment, SlidingPaneLayout.IPanelSlideListener
    {
        /// <summary>
        /// This is lazy because `Activity` is unavailable in the constructor. The value is computed
        /// on the first read of `Value` and then reused.
        /// </summary>
        private readonly Lazy<int> DefaultEntityBrowserWidth;
        #region Protected members
        protected MessageBusHandler<CameraSelectedEvent> m_handlerCameraSelected;
        protected SubscriptionToken m_tokenCameraSelected;
        #endregion

        #region Private members
        /// <summary>
        /// This page size is given to the browser view model.
        /// </summary>
        private const int PageSize = 50;
        private CameraNotificationSelector m_cameraSelector;
        /// <summary>
        /// The parent entity comes from the constructor's serialized string and stays null when
        /// that string is null or empty.
        /// </summary>
        private ISollarelEntity m_currentParentEntity;
        /// <summary>
        /// This is the entity the browser last navigated into. It controls the action bar title
        /// while the pane is open.
        /// </summary>
        private ISollarelEntity m_currentRootEntity;
        private EntityBrowserFragment m_lazyEntityBrowserFragment;
        private LinearLayout m_lazyEntityBrowserLayout;
        private NotificationsLayoutFragment m_lazyLayoutFragment;
        /// <summary>
        /// Set in `OnResume` and cleared by the first global layout afterwards, so the title update
        /// runs once the layout exists.
        /// </summary>
        private bool m_navigationButtonUpdateNeededAfterResume;
        private View m_rootView;
        private LinearLayout m_settingsLayout;
        private SlidingPaneLayoutEx m_slidingPanel;
        private CameraBrowserViewModel m_viewModelEntityBrowser;
        private NotificationsSettingsViewModel m_viewModelNotificationsSettings;
        #endregion

        #region Properties

        /// <summary>
        /// Filled by `ResolveAllDependencies` in the constructor. The same bus is given to the
        /// selector and is used by the hosting activity for dirty-state messages.
        /// </summary>
        [Dependency]
        public IMessageBus RequestsBus { get; set; }

        public IEntitySelector Selector { get; set; }

        /// <summary>
        /// Cached after lookup. `OnDestroyView` resets the cache so a new view finds its own child
        /// fragment.
        /// </summary>
        private EntityBrowserFragment EntityBrowser => m_lazyEntityBrowserFragment ?? (m_lazyEntityBrowserFragment = ChildFragmentManager.FindFragmentById(Resource.Id.EntityBrowserLayout) as EntityBrowserFragment);
        /// <summary>
        /// This reads from `m_rootView`, so it is valid only between `OnCreateView` and
        /// `OnDestroyView`.
        /// </summary>
        private LinearLayout EntityBrowserLayout => m_lazyEntityBrowserLayout ?? (m_lazyEntityBrowserLayout = m_rootView.FindViewById<LinearLayout>(Resource.Id.EntityBrowserLayout));

        private NotificationsLayoutFragment NotificationsLayout => m_lazyLayoutFragment ?? (m_lazyLayoutFragment = ChildFragmentManager.FindFragmentById(Resource.Id.NotificationSettingsScheduleLayout) as NotificationsLayoutFragment);

        #endregion

        #region Fragment interface

        public NotificationSettingsViewFragment(string serializedEntity)
        {
            // Dependencies are resolved first so that `RequestsBus` is set before any later
            // lifecycle method uses it.
            this.ResolveAllDependencies();
            if (!string.IsNullOrEmpty(serializedEntity))
            {
                m_currentParentEntity = CameraBrowserViewModel.XmlDeserialize(serializedEntity);
            }
            DefaultEntityBrowserWidth = new Lazy<int>(() =>
            {
                // This runs only on the first read of `Value` and needs the fragment to be
                // attached to an activity.
                var typedArray = Activity.ApplicationContext.Resources.ObtainTypedArray(Resource.Style.Lantedor_Styles_EntityBrowser_Slider);
                try
                {
                    var styleCount = typedArray.Length();
                    for (var i = 0; i < styleCount; i++)
                    {
                        var value = new TypedValue();
                        typedArray.GetValue(i, value);

                        if (value.Type == DataType.Dimension)
                        {
                            // The first dimension item found is converted to pixels using the
                            // display metrics and rounded to an int; for example, 240dp at density
                            // 1.5 gives 360.
                            return Convert.ToInt32(value.GetDimension(Activity.ApplicationContext.Resources.DisplayMetrics));
                        }
                    }
                }
                finally
                {
                    // The array is recycled in `finally`, so this also happens on the early return
                    // inside the loop.
                    typedArray.Recycle();
                }

                // If all fails, return the hardcoded value
                return 240;
            });
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            string serializedEntity = null;
            // Each object is created only once per fragment instance, and later calls to this
            // method reuse it.
            if (m_cameraSelector == null)
            {
                m_cameraSelector = new CameraNotificationSelector(serializedEntity, RequestsBus);
            }
            Selector = m_cameraSelector;
            if (m_viewModelEntityBrowser == null)
            {
                m_viewModelEntityBrowser = new CameraBrowserViewModel(m_cameraSelector, PageSize, m_currentParentEntity);
                          
            }

            if (m_slidingPanel == null)
            {
                m_slidingPanel = m_rootView.FindViewById<SlidingPaneLayoutEx>(Resource.Id.SlidingPanel);
                // A fade colour of 0 is fully transparent ARGB, so the content under the pane is
                // not dimmed.
                m_slidingPanel.SliderFadeColor = 0;
                m_slidingPanel.SetPanelSlideListener(this);
                // The pane opens at start so the camera browser is what the user sees first.
                m_slidingPanel.OpenPane();
            }

            if (m_viewModelNotificationsSettings == null)
            {
                // The settings view model receives the selector's `EventsBus` and the navigation
                // provider.
                m_viewModelNotificationsSettings = new NotificationsSettingsViewModel(NavigationProvider, m_cameraSelector.EventsBus);                
            }

            // Any earlier subscription is removed before a new one is made, so the handler is
            // never registered twice.
            if (m_tokenCameraSelected != null)
            {
                RequestsBus.Unsubscribe<CameraSelectedEvent>(m_tokenCameraSelected);
                m_tokenCameraSelected.Dispose();
            }

            m_handlerCameraSelected = new MessageBusHandler<CameraSelectedEvent>(
                (e) =>
                {
                    // The pane closes only when at least one item is selected; an event with an
                    // empty selection leaves it open.
                    if (Selector.SelectedItems.Any())
                    {
                        m_slidingPanel.ClosePane();
                    } 
                }
             );
                        

            m_tokenCameraSelected = RequestsBus.Subscribe(m_handlerCameraSelected);



        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        public override void OnBackButtonPressed()
        {
            // With the pane open, back leaves the screen. With it closed, back only reopens the
            // pane.
            if (m_slidingPanel.IsOpen)
            {
                // The prompt appears only when a selector exists, it has a selection, and the
                // settings have unsaved changes. Yes navigates back, and No closes the dialog and
                // stays.
                if (m_cameraSelector != null && m_cameraSelector.SelectedItems.Any() && m_viewModelNotificationsSettings.IsInDirtyState)
                {
                    MessageBox.Create(NavigationProvider.CurrentContext, Resource.String.QuestionDiscardChanges, Resource.Drawable.warning, Resource.String.LabelYesButton, (sender, args) =>
                    {
                        NavigationProvider.NavigateBack();
                    }, Resource.String.LabelNoButton, (sender, args) => { }).Show();
                }
                else
                {
                    NavigationProvider.NavigateBack();
                }
            }
            else
            {
                m_slidingPanel.OpenPane();
            }
        }

        public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }

        public override void OnDestroy()
        {
            // This needs `OnActivityCreated` to have run, since it uses the token and the selector
            // without null checks.
            RequestsBus.Unsubscribe<CameraSelectedEvent>(m_tokenCameraSelected);
            m_tokenCameraSelected.Dispose();
            m_cameraSelector.Dispose();
            base.OnDestroy();
        }

        public override void OnDestroyView()
        {
            if (m_lazyEntityBrowserFragment != null)
            {
                // The handler is detached so the browser fragment no longer calls into this view
                // after it is torn down.
                m_lazyEntityBrowserFragment.NavigationStarted -= OnEntityNavigationStarted;
            }
            if (m_lazyEntityBrowserLayout != null)
            {
                m_lazyEntityBrowserLayout.Dispose();
                m_lazyEntityBrowserLayout = null;
            }
            if (m_settingsLayout != null)
            {
                m_settingsLayout.Dispose();
                m_settingsLayout = null;
            }
            if (m_rootView != null)
            {
                m_rootView.ViewTreeObserver.GlobalLayout -= OnGlobalLayout;
                m_rootView.Dispose();
                m_rootView = null;
            }
            if (m_slidingPanel != null)
            {
                m_slidingPanel.Dispose();
                m_slidingPanel = null;
            }
            // Clearing the cached child fragments makes the lazy properties look them up again for
            // the next view.
            m_lazyEntityBrowserFragment = null;
            m_lazyLayoutFragment = null;
            base.OnDestroyView();
        }

        public void OnEntityNavigationStarted(ISollarelEntity entity)
        {
            // Recording the entity here lets `UpdateNavigationButton` show its title while the
            // pane is open.
            m_currentRootEntity = entity;
            UpdateNavigationButton();
        }

        public void OnPanelClosed(View panel)
        {
            // The browser is hidden while closed. `OnPanelSlide` makes it visible again as soon as
            // dragging starts.
            EntityBrowserLayout.Visibility = ViewStates.Invisible;
            UpdateNavigationButton();
        }

        public void OnPanelOpened(View panel)
        {
            EntityBrowserLayout.Visibility = ViewStates.Visible;
            UpdateNavigationButton();
        }

        public void OnPanelSlide(View panel, float slideOffset)
        {
            // Show layout
            EntityBrowserLayout.Visibility = ViewStates.Visible;
        }

        public override void OnResume()
        {
            // Tag for update because we need to perform this after layout
            m_navigationButtonUpdateNeededAfterResume = true;
            // The flag must be set before `base.OnResume` so that a layout pass triggered by
            // resuming still sees it.
            base.OnResume();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
        }

        public override void OnStart()
        {
            // Child fragments are initialised here, after `OnActivityCreated` has built the view
            // models. The schedule gets the first selected key, or `Guid.Empty` when nothing is
            // selected.
            base.OnStart();
            // Entity Bowser setup
            EntityBrowser.Initialize(m_viewModelEntityBrowser, new CameraBrowserAdapterPhone(Activity, m_viewModelEntityBrowser, EntityBrowser));
            // Notification list setup
            NotificationsLayout.Initialize(m_viewModelNotificationsSettings, m_cameraSelector.SelectedItems.Any()? m_cameraSelector.SelectedItems.FirstOrDefault().Key : Guid.Empty); 

            if (m_settingsLayout == null)
            {
                // Looked up once per view and released in `OnDestroyView`.
                m_settingsLayout = m_rootView.FindViewById<LinearLayout>(Resource.Id.NotificationSettingsScheduleLayout);
            }
        }

        #endregion

        #region EventHandlers

        private void OnGlobalLayout(object sender, EventArgs e)
        {
            // Only the first layout pass after a resume posts the update; later passes do nothing
            // until the next resume.
            if (m_navigationButtonUpdateNeededAfterResume)
            {
                ExecuteOnUIThread(UpdateNavigationButton);
                m_navigationButtonUpdateNeededAfterResume = false;
            }
        }

        private void OnSetTouchInterceptionExemption(SetTouchInterceptionExemptionEvent e)
        {
            // The view named by the event is handed to the sliding panel as its touch-interception
            // exemption.
            m_slidingPanel.SetTouchInterceptionExemption(e.ExemptedView);
        }

        #endregion

        #region Methods / Functions

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Without a container no view is created, and `m_rootView` stays null.
            if (container == null)
            {
                // Currently in a layout without a container, return null
                return null;
            }
            m_rootView = inflater.Inflate(Resource.Layout.notificationsettingsview, container, false);
            // When state is saved, the child fragment manager restores both children and the lazy
            // properties find them. Otherwise new children are added here.
            if (savedInstanceState == null)
            {
                //EntityBrowser Fragment
                var transaction = ChildFragmentManager.BeginTransaction();
                m_lazyEntityBrowserFragment = new EntityBrowserFragment();
                transaction.Add(Resource.Id.EntityBrowserLayout, m_lazyEntityBrowserFragment);
                //Layout Fragment
                m_lazyLayoutFragment = new NotificationsLayoutFragment();
                transaction.Add(Resource.Id.NotificationSettingsScheduleLayout, m_lazyLayoutFragment);
                transaction.Commit();
            }
                        
            // For new children, the cached field is already set, so no lookup depends on the
            // transaction having run yet.
            EntityBrowser.NavigationStarted += OnEntityNavigationStarted;
           m_rootView.ViewTreeObserver.GlobalLayout += OnGlobalLayout;
            return m_rootView;
        }

        public override bool OnHomeUpButtonPressed()
        {
            // With the pane open, up moves the browser one level back. With it closed, up reopens
            // the pane. Both cases report the item as handled.
            if (m_slidingPanel.IsOpen)
            {
                EntityBrowserNavigateUp();
            }
            else
            {
                m_slidingPanel.OpenPane();
            }
            return true;
        }
        

        private void EntityBrowserNavigateUp()
        {
            EntityBrowser.NavigateBack();
        }

        private void UpdateNavigationButton()
        {
            // Up home as an arrow
            Activity.ActionBar.SetDisplayHomeAsUpEnabled(true);

            // A closed pane or a missing root entity shows the activity title. Otherwise the
            // entity's title, truncated to 25, is shown.
            if (!m_slidingPanel.IsOpen)
            {
                Activity.ActionBar.Title = Activity.Title;
                return;
            }

            if (m_currentRootEntity == null)
            {
                Activity.ActionBar.Title = Activity.Title;
                return;
            }



            Activity.ActionBar.Title = m_currentRootEntity.GetTruncatedTitle(25);
        }
        #endregion
    }
}
