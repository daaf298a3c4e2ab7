/*
 * Hosts a sliding pane that holds an entity and saved-layouts browser child fragment next to a
 * monitoring layout child fragment, and keeps the two in step through shared selector objects and
 * a request message bus. The lifecycle sets things up in a fixed order. OnCreateView inflates the
 * root view and adds the child fragments. OnActivityCreated builds the selectors and the
 * monitoring view model, and finds the pane. OnStart initializes the children and applies the
 * fragment arguments. Every pane open, close or slide, configuration change and global layout pass
 * re-runs Resize, which sets the monitoring layout's width. Pane events, browser changes and
 * layout selection also refresh the action bar title and home button. Selector, monitoring and
 * pane state go into the instance-state bundle as strings and a flag.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Android.Core.Activities;
using Lantedor.ScMobile.Android.Core.Activities.LogicalView;
using Lantedor.ScMobile.Android.Core.Controls.SavedLayoutsBrowser;
using Lantedor.ScMobile.Android.Core.Controls.SaveLayout;
using Lantedor.ScMobile.Android.Core.ViewModels;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using System;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Implementing IPanelSlideListener makes the sliding pane call OnPanelOpened, OnPanelClosed
    /// and OnPanelSlide, and each of these re-runs Resize so the monitoring area follows the pane.
    /// </summary>
    [NavigationHook(Name = "LogicalView")]
    public class LogicalViewFragment : NavigationFragment, SlidingPaneLayout.IPanelSlideListener
    {
        /// <summary>
        /// Bundle keys written in OnSaveInstanceState and read in OnActivityCreated. Save and
        /// restore must use the same key, or the restored value comes back as null and the object
        /// starts as on a first launch.
        /// </summary>
        private static readonly String EntitySelector_StateData_Bundle_Key = "Lantedor.ScMobile.Android.Phone.LogicalViewFragment.EntitySelector.State";
        private static readonly String MonitoringLayout_StateData_Bundle_Key = "Lantedor.ScMobile.Android.Phone.LogicalViewFragment.MonitoringLayout.State";
        private static readonly String SavedLayoutsSelector_StateData_Bundle_Key = "Lantedor.ScMobile.Android.Phone.LogicalViewFragment.SavedLayoutsSelector.State";
        private static readonly String SlidingPane_StateData_Bundle_Key = "Lantedor.ScMobile.Android.Phone.LogicalViewFragment.SlidingPane.State";

        /// <summary>
        /// Fallback browser width for Resize when the browser layout has not been measured yet
        /// (Width is 0). Resize subtracts this number from a pixel width as it stands.
        /// </summary>
        private readonly Int32 DefaultEntityBrowserWidthDp = 240;

        /// <summary>
        /// Handlers and tokens are kept as fields so that OnDestroy can unsubscribe each token from
        /// the same RequestsBus it was subscribed to.
        /// </summary>
        private readonly MessageBusHandler<EntityDragEnteredEvent> m_handlerDragEnteredTile;
        private readonly MessageBusHandler<LayoutSelectedEvent> m_handlerLayoutSelected;
        private readonly MessageBusHandler<LayoutUnselectedEvent> m_handlerLayoutUnselected;
        private readonly MessageBusHandler<SetTouchInterceptionExemptionEvent> m_handlerTouchInterceptionExemption;
        private readonly SubscriptionToken m_tokenDragEnteredTile;
        private readonly SubscriptionToken m_tokenLayoutSelected;
        private readonly SubscriptionToken m_tokenLayoutUnselected;
        private readonly SubscriptionToken m_tokenTouchInterceptionExemption;

        /// <summary>
        /// Created in OnActivityCreated only while null, so they outlive view destruction and
        /// recreation within one fragment instance.
        /// </summary>
        private EntitySelector m_entitySelector;
        /// <summary>
        /// The m_lazy fields are set either in OnCreateView or on first property access.
        /// OnDestroyView clears them, so a recreated view looks them up again.
        /// </summary>
        private EntityAndSavedLayoutsBrowserFragment m_lazyEntityAndSavedLayoutsBrowserFragment;
        private LinearLayout m_lazyEntityAndSavedLayoutsBrowserLayout;
        private MonitoringLayoutFragment m_lazyMonitoringLayoutFragment;
        private LinearLayout m_monitoringLayout;
        /// <summary>
        /// Set in OnResume and consumed by the first global layout pass after it, so the action bar
        /// is refreshed once after returning from another view.
        /// </summary>
        private Boolean m_navigationButtonUpdateNeededAfterResume;
        private View m_rootView;
        private LayoutSelector m_savedLayoutsSelector;
        private SlidingPaneLayoutEx m_slidingPanel;

        /// <summary>
        /// 1 while the pane rests open or closed; during a drag it holds the pane's reported
        /// offset, which Resize multiplies into the browser width.
        /// </summary>
        private Single m_lastSlideOffset = 1.0f;
        private IMonitoringViewModel m_viewModelMonitoring;

        /// <summary>
        /// Gets the view model
        /// </summary>
        public LogicalViewModelWrapper ViewModel { get; private set; }

        /// <summary>
        /// When the fragment is re-created from saved state, OnCreateView does not create this
        /// child; the ChildFragmentManager restores it, and this lookup by container id fills the
        /// field again.
        /// </summary>
        private EntityAndSavedLayoutsBrowserFragment EntityAndSavedLayoutsBrowser
        {
            get
            {
                if (m_lazyEntityAndSavedLayoutsBrowserFragment == null)
                {
                    m_lazyEntityAndSavedLayoutsBrowserFragment = ChildFragmentManager.FindFragmentById(Resource.Id.EntityAndSavedLayoutsBrowser) as EntityAndSavedLayoutsBrowserFragment;
                }
                return m_lazyEntityAndSavedLayoutsBrowserFragment;
            }
        }

        /// <summary>
        /// Looked up from m_rootView, so it is usable only between OnCreateView and OnDestroyView.
        /// </summary>
        private LinearLayout EntityAndSavedLayoutsBrowserLayout
        {
            get
            {
                if (m_lazyEntityAndSavedLayoutsBrowserLayout == null)
                {
                    m_lazyEntityAndSavedLayoutsBrowserLayout = m_rootView.FindViewById<LinearLayout>(Resource.Id.EntityAndSavedLayoutsBrowser);
                }
                return m_lazyEntityAndSavedLayoutsBrowserLayout;
            }
        }

        /// <summary>
        /// Same lazy lookup as the browser property, for the monitoring child fragment restored by
        /// the ChildFragmentManager.
        /// </summary>
        private MonitoringLayoutFragment MonitoringLayout
        {
            get
            {
                if (m_lazyMonitoringLayoutFragment == null)
                {
                    m_lazyMonitoringLayoutFragment = ChildFragmentManager.FindFragmentById(Resource.Id.LogicalViewMonitoringLayout) as MonitoringLayoutFragment;
                }
                return m_lazyMonitoringLayoutFragment;
            }
        }


        /// <summary>
        /// Subscriptions are made once per fragment instance, here, and released in OnDestroy.
        /// </summary>
        public LogicalViewFragment()
        {
            // The wrapper must exist first, because every subscription below goes through its
            // RequestsBus.
            ViewModel = new LogicalViewModelWrapper(this);

            m_handlerDragEnteredTile = new MessageBusHandler<EntityDragEnteredEvent>(OnDragEnteredTile);
            m_tokenDragEnteredTile = ViewModel.RequestsBus.Subscribe(m_handlerDragEnteredTile);

            m_handlerTouchInterceptionExemption = new MessageBusHandler<SetTouchInterceptionExemptionEvent>(OnSetTouchInterceptionExemption);
            m_tokenTouchInterceptionExemption = ViewModel.RequestsBus.Subscribe(m_handlerTouchInterceptionExemption);

            m_handlerLayoutSelected = new MessageBusHandler<LayoutSelectedEvent>(OnLayoutSelected);
            m_tokenLayoutSelected = ViewModel.RequestsBus.Subscribe(m_handlerLayoutSelected);

            // The unselect event carries nothing this fragment uses; it only refreshes the action
            // bar title and home button.
            m_handlerLayoutUnselected = new MessageBusHandler<LayoutUnselectedEvent>(e => UpdateNavigationButton());
            m_tokenLayoutUnselected = ViewModel.RequestsBus.Subscribe(m_handlerLayoutUnselected);
        }

        /// <summary>
        /// On a first start the saved strings are null. Because of the null checks, later calls on
        /// the same instance keep the existing selectors and view model and ignore the bundle,
        /// while the child view models are handed to the wrapper each time.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            String entitySelectorStateData = null;
            String savedLayoutsSelectorStateData = null;
            String monitoringLayoutStateData = null;

            if (savedInstanceState != null)
            {
                entitySelectorStateData = savedInstanceState.GetString(EntitySelector_StateData_Bundle_Key);
                savedLayoutsSelectorStateData = savedInstanceState.GetString(SavedLayoutsSelector_StateData_Bundle_Key);
                monitoringLayoutStateData = savedInstanceState.GetString(MonitoringLayout_StateData_Bundle_Key);
            }

            if (m_entitySelector == null)
            {
                m_entitySelector = new EntitySelector(entitySelectorStateData, ViewModel.RequestsBus);
            }

            if (m_savedLayoutsSelector == null)
            {
                m_savedLayoutsSelector = new LayoutSelector(savedLayoutsSelectorStateData, ViewModel.RequestsBus);
            }

            if (m_viewModelMonitoring == null)
            {
                // The monitoring view model receives the same selector instances later passed to
                // the browser in OnStart, so selections made in the browser reach it through those
                // shared objects.
                m_viewModelMonitoring = new MonitoringViewModel(NavigationProvider, m_entitySelector, m_savedLayoutsSelector);
                m_viewModelMonitoring.Initialize(monitoringLayoutStateData);
            }

            ViewModel.InitializeChildViewModels(m_viewModelMonitoring);

            if (m_slidingPanel == null)
            {
                m_slidingPanel = m_rootView.FindViewById<SlidingPaneLayoutEx>(Resource.Id.SlidingPanel);
                // A transparent fade color means no tint is drawn over the content while the pane
                // moves.
                m_slidingPanel.SliderFadeColor = global::Android.Graphics.Color.Transparent;
                m_slidingPanel.SetPanelSlideListener(this);
                // A restored flag of true opens the pane and false closes it. With no saved state
                // the pane starts open so the browser is visible on entry, though
                // ProcessFragmentArguments in OnStart may close it afterward.
                if (savedInstanceState != null)
                {
                    if (savedInstanceState.GetBoolean(SlidingPane_StateData_Bundle_Key))
                    {
                        m_slidingPanel.OpenPane();
                    }
                    else
                    {
                        m_slidingPanel.ClosePane();
                    }
                }
                else
                {
                    m_slidingPanel.OpenPane();
                }
            }
        }

        /// <summary>
        /// Results from full-screen activities go to the wrapper. The request code is cast to
        /// ContextualActivityRequestCode, so those activities are expected to be started with such
        /// codes.
        /// </summary>
        public override void OnActivityResult(Int32 requestCode, Int32 resultCode, Intent data)
        {
            ViewModel.OnFullScreenResult((Result)resultCode, data, (ContextualActivityRequestCode)requestCode);
        }

        /// <summary>
        /// Back is offered to the monitoring view model first, and true from OnBack means it
        /// consumed the press. Next, if the pane is open and the browser is nested, it jumps
        /// straight to root rather than up one level; if already at root, it logs out. A closed
        /// pane is opened. Example: pane open two entities deep, first back returns to root, second
        /// back logs out.
        /// </summary>
        public override void OnBackButtonPressed()
        {
            if (m_viewModelMonitoring.OnBack())
            {
                return;
            }
            else if (IsSlidingPanelOpened())
            {
                if (m_lazyEntityAndSavedLayoutsBrowserFragment.IsNavigationLevelAtRoot())
                {
                    new LogOutMenuItem(NavigationProvider).OnExecute();
                }
                else
                {
                    EntityAndSavedLayoutsBrowser.NavigateToRoot();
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
            // The new width in dp is converted to pixels and passed explicitly, so Resize does not
            // fall back to the pane's width from before the change.
            Resize(ScreenUtils.ConvertToPixels(newConfig.ScreenWidthDp));
        }

        /// <summary>
        /// Each subscription is removed from the bus before its token is disposed, and all four are
        /// released here because the constructor made them once per instance.
        /// </summary>
        public override void OnDestroy()
        {
            ViewModel.RequestsBus.Unsubscribe<EntityDragEnteredEvent>(m_tokenDragEnteredTile);
            m_tokenDragEnteredTile.Dispose();

            ViewModel.RequestsBus.Unsubscribe<SetTouchInterceptionExemptionEvent>(m_tokenTouchInterceptionExemption);
            m_tokenTouchInterceptionExemption.Dispose();

            ViewModel.RequestsBus.Unsubscribe<LayoutSelectedEvent>(m_tokenLayoutSelected);
            m_tokenLayoutSelected.Dispose();

            ViewModel.RequestsBus.Unsubscribe<LayoutUnselectedEvent>(m_tokenLayoutUnselected);
            m_tokenLayoutUnselected.Dispose();

            // ensure the ViewModel is disposed
            LogicalViewModelWrapper viewModel = ViewModel;
            // ViewModel is cleared before Dispose, so OnLowMemory's null-conditional check skips
            // publishing to a disposed wrapper.
            ViewModel = null;
            viewModel?.Dispose();

            base.OnDestroy();
        }

        /// <summary>
        /// Detaches handlers, disposes the view wrappers and clears cached references so the next
        /// OnCreateView and OnStart rebuild them. The selectors and view models are kept for the
        /// next view.
        /// </summary>
        public override void OnDestroyView()
        {
            if (m_lazyEntityAndSavedLayoutsBrowserFragment != null)
            {
                m_lazyEntityAndSavedLayoutsBrowserFragment.EntityNavigationStarted -= OnEntityNavigationStarted;
                m_lazyEntityAndSavedLayoutsBrowserFragment.EntityBrowserSearchActivated -= OnEntityBrowserSearchActivated;
            }
            if (m_monitoringLayout != null)
            {
                m_monitoringLayout.Dispose();
                m_monitoringLayout = null;
            }
            if (m_rootView != null)
            {
                // The GlobalLayout handler was attached in OnCreateView and must be removed before
                // the root view is disposed.
                m_rootView.ViewTreeObserver.GlobalLayout -= OnGlobalLayout;
                m_rootView.Dispose();
                m_rootView = null;
            }
            if (m_slidingPanel != null)
            {
                // Clearing the listener stops the disposed pane from calling back into this
                // fragment.
                m_slidingPanel.SetPanelSlideListener(null);
                m_slidingPanel.Dispose();
                m_slidingPanel = null;
            }

            m_lazyEntityAndSavedLayoutsBrowserFragment = null;
            m_lazyMonitoringLayoutFragment = null;

            base.OnDestroyView();
        }

        public override void OnLowMemory()
        {
            Logger.TraceWarning("Low memory signal received");
            // Published on the bus so that subscribers can react to the signal. Both null checks
            // cover a signal arriving after OnDestroy has cleared ViewModel.
            ViewModel?.RequestsBus?.Publish(new LowMemoryNotification(this));
            base.OnLowMemory();
        }

        /// <summary>
        /// Invisible, unlike Gone, keeps the browser's layout width, which Resize reads. The offset
        /// is reset to 1, and Resize(0) measures from the pane's current width.
        /// </summary>
        public void OnPanelClosed(View panel)
        {
            EntityAndSavedLayoutsBrowserLayout.Visibility = ViewStates.Invisible;
            m_lastSlideOffset = 1.0f;
            Resize(0);
            UpdateNavigationButton();
        }

        public void OnPanelOpened(View panel)
        {
            EntityAndSavedLayoutsBrowserLayout.Visibility = ViewStates.Visible;
            m_lastSlideOffset = 1.0f;
            Resize(0);
            UpdateNavigationButton();
        }

        /// <summary>
        /// Keeps the browser shown during the drag and stores the offset so the monitoring width
        /// shrinks or grows with the pane. The action bar is refreshed only once the pane settles.
        /// </summary>
        public void OnPanelSlide(View panel, Single slideOffset)
        {
            EntityAndSavedLayoutsBrowserLayout.Visibility = ViewStates.Visible;
            m_lastSlideOffset = slideOffset;
            Resize(0);
        }

        public override void OnResume()
        {
            // The action bar refresh is deferred to OnGlobalLayout, after the view has been laid
            // out again.
            m_navigationButtonUpdateNeededAfterResume = true;
            base.OnResume();
        }

        /// <summary>
        /// The pane flag is always written, while empty selector or monitoring strings are skipped.
        /// A missing key reads back as null, which OnActivityCreated treats like a first start.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutBoolean(SlidingPane_StateData_Bundle_Key, IsSlidingPanelOpened());

            var stateData = m_entitySelector.GetStateData();
            if (!String.IsNullOrEmpty(stateData))
            {
                outState.PutString(EntitySelector_StateData_Bundle_Key, stateData);
            }

            var savedLayoutsStateData = m_savedLayoutsSelector.GetStateData();
            if (!String.IsNullOrEmpty(savedLayoutsStateData))
            {
                outState.PutString(SavedLayoutsSelector_StateData_Bundle_Key, savedLayoutsStateData);
            }

            var monitoringLayoutStateData = m_viewModelMonitoring.GetStateData();
            if (!String.IsNullOrEmpty(monitoringLayoutStateData))
            {
                outState.PutString(MonitoringLayout_StateData_Bundle_Key, monitoringLayoutStateData);
            }

            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Runs on every start. The children get the shared selectors, the browser events are
        /// hooked, and the monitoring layout is sized to the full display width.
        /// </summary>
        public override void OnStart()
        {
            Logger.TraceInformation("LogicalViewFragment - OnStart");

            base.OnStart();

            MonitoringLayout.Initialize(m_viewModelMonitoring);
            EntityAndSavedLayoutsBrowser.Initialize(NavigationProvider, m_entitySelector, m_savedLayoutsSelector);

            if (m_monitoringLayout == null)
            {
                m_monitoringLayout = m_rootView.FindViewById<LinearLayout>(Resource.Id.LogicalViewMonitoringLayout);
            }

            // The backing field is set at this point, either in OnCreateView or by the
            // EntityAndSavedLayoutsBrowser property access a few lines above.
            m_lazyEntityAndSavedLayoutsBrowserFragment.EntityNavigationStarted += OnEntityNavigationStarted;
            m_lazyEntityAndSavedLayoutsBrowserFragment.EntityBrowserSearchActivated += OnEntityBrowserSearchActivated;
            m_lazyEntityAndSavedLayoutsBrowserFragment.BrowserFragmentChanged += OnBrowserFragmentChanged;

            // Full display width in pixels; in landscape Resize subtracts the browser's share when
            // the pane is open.
            DisplayMetrics displayMetrics = new DisplayMetrics();
            Activity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
            var availableWidth = displayMetrics.WidthPixels;
            Resize(availableWidth);

            // process fragment arguments if no entity is selected yet
            if (m_entitySelector.SelectedItems.Count == 0)
            {
                // Fragment arguments are applied only while nothing is selected, so an entity
                // restored from saved state is not replaced.
                ProcessFragmentArguments();
            }
        }

        public override void OnTouch(MotionEvent e)
        {
            // Only Down is handled, so each gesture publishes one AnyClickEvent rather than one
            // for every move or up event.
            if (e.Action == MotionEventActions.Down)
            {
                ViewModel.RequestsBus.Publish(new AnyClickEvent(this));
            }
        }

        private void OnBrowserFragmentChanged(Object sender, BrowserFragmentIdentifier e)
        {
            UpdateNavigationButton();
        }

        private void OnDragEnteredTile(EntityDragEnteredEvent e)
        {
            // In portrait Resize gives the monitoring layout the full width, so the open pane lies
            // over it. Dragging an entity closes the pane there, while in landscape the browser
            // stays beside the tiles.
            if (IsSlidingPanelOpened() && Resources.Configuration.Orientation != global::Android.Content.Res.Orientation.Landscape)
            {
                // auto-hide on drag of the entity
                m_slidingPanel.ClosePane();
            }
        }

        private void OnEntityBrowserSearchActivated(Object sender, EventArgs e)
        {
            // A search started while the pane is closed opens it so the browser's search is on
            // screen.
            if (!IsSlidingPanelOpened())
            {
                m_slidingPanel.OpenPane();
            }
        }

        private void OnEntityNavigationStarted(IEntity entity)
        {
            // update the action bar
            UpdateNavigationButton();
        }

        /// <summary>
        /// Runs on every layout pass of the root view. After a resume it posts one action bar
        /// refresh to the UI thread and clears the flag, then resizes from the current display
        /// width. The Activity check skips passes that arrive while the fragment is detached.
        /// </summary>
        private void OnGlobalLayout(Object sender, EventArgs e)
        {
            if (m_navigationButtonUpdateNeededAfterResume)
            {
                // Back from another view
                ExecuteOnUIThread(() => UpdateNavigationButton());
                m_navigationButtonUpdateNeededAfterResume = false;
            }

            var activity = Activity;
            if (activity != null)
            {
                DisplayMetrics displayMetrics = new DisplayMetrics();
                activity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
                var availableWidth = displayMetrics.WidthPixels;
                Resize(availableWidth);
            }
        }

        private void OnLayoutSelected(LayoutSelectedEvent layoutSelectedEvent)
        {
            // Closing the pane triggers OnPanelClosed, which refreshes the action bar, so the
            // direct refresh is needed only when the pane is already closed.
            if (IsSlidingPanelOpened())
            {
                m_slidingPanel.ClosePane();
            }
            else
            {
                UpdateNavigationButton();
            }
        }

        private void OnSetTouchInterceptionExemption(SetTouchInterceptionExemptionEvent e)
        {
            m_slidingPanel.SetTouchInterceptionExemption(e.ExemptedView);
        }

        public override void ClearAllTiles()
        {
            // Published on the monitoring view model's own bus, not on ViewModel.RequestsBus.
            m_viewModelMonitoring.RequestsBus.Publish(new EntitiesUnselectedEvent(this));
        }

        public override Boolean IsLiveTileShowing()
        {
            return m_viewModelMonitoring.IsLiveTileShowing();
        }

        /// <summary>
        /// Inflated without attaching, because the fragment manager adds the returned view to the
        /// container. Child fragments are created only when there is no saved state; otherwise the
        /// ChildFragmentManager restores them and the lazy properties find them by id.
        /// </summary>
        public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            // It is possible to receive a null container, simply ignore the event
            if (container == null)
            {
                return null;
            }

            m_rootView = inflater.Inflate(Resource.Layout.logicalview, container, false);
            if (savedInstanceState == null)
            {
                var transaction = ChildFragmentManager.BeginTransaction();

                m_lazyEntityAndSavedLayoutsBrowserFragment = new EntityAndSavedLayoutsBrowserFragment();
                transaction.Add(Resource.Id.EntityAndSavedLayoutsBrowser, m_lazyEntityAndSavedLayoutsBrowserFragment);

                m_lazyMonitoringLayoutFragment = new MonitoringLayoutFragment();
                transaction.Add(Resource.Id.LogicalViewMonitoringLayout, m_lazyMonitoringLayoutFragment);

                transaction.Commit();
            }
            m_rootView.ViewTreeObserver.GlobalLayout += OnGlobalLayout;

            return m_rootView;
        }

        /// <summary>
        /// With the pane open, Up moves the browser back one level; with it closed, Up opens the
        /// pane. It always returns true, so the press counts as handled.
        /// </summary>
        public override Boolean OnHomeUpButtonPressed()
        {
            if (IsSlidingPanelOpened())
            {
                EntityBrowserNavigateUp();
            }
            else
            {
                m_slidingPanel.OpenPane();
            }
            return true;
        }

        public override void SaveCurrentLayout()
        {
            m_viewModelMonitoring.RequestsBus.Publish(new SaveLayoutEvent(this));
        }

        public override void SelfUpdateSelection()
        {
            // Resets the browser to its root level.
            EntityAndSavedLayoutsBrowser.NavigateToRoot();
        }

        private void EntityBrowserNavigateUp()
        {
            EntityAndSavedLayoutsBrowser.NavigateBack();
        }

        private BrowserFragmentIdentifier GetCurrentBrowserFragmentIdentifier()
        {
            return m_lazyEntityAndSavedLayoutsBrowserFragment.CurrentFragment;
        }

        /// <summary>
        /// A selected layout counts only when its title is non-empty, so a selected item without a
        /// title is treated as no selection.
        /// </summary>
        private Boolean IsLayoutItemSelected()
        {
            return !String.IsNullOrEmpty(m_savedLayoutsSelector?.SelectedItem?.Title);
        }

        private Boolean IsSlidingPanelOpened()
        {
            // False while the pane has not been found yet or after OnDestroyView has cleared it.
            return m_slidingPanel?.IsOpen ?? false;
        }

        /// <summary>
        /// The start-stream argument holds an XML-serialized selection, which is deserialized and
        /// selected. The pane argument goes through Boolean.TryParse, so only a parsed false closes
        /// the pane; true, a missing value or an unparsable value leaves it as it is. Any exception
        /// is logged and swallowed, and an exception in the first step skips the pane step.
        /// </summary>
        private void ProcessFragmentArguments()
        {
            try
            {
                // Get the associated start stream
                String mapEntityId = this.GetStringExtra(FragmentArgumentType.StartStreamForCamera);
                if (!String.IsNullOrEmpty(mapEntityId))
                {
                    IEntitySelectionProperties selectedEntityToBeShown = EntitySelectionPropertiesHelper.XmlDeserialize(mapEntityId);
                    if (selectedEntityToBeShown != null)
                    {
                        m_entitySelector.SelectItem(selectedEntityToBeShown);
                    }
                }

                // Preserves the opened state of the sliding panel.
                String isSlidingPanelOpenStr = this.GetStringExtra(FragmentArgumentType.IsSlidingPanelOpen);
                if (!String.IsNullOrEmpty(isSlidingPanelOpenStr) && Boolean.TryParse(isSlidingPanelOpenStr, out Boolean isSlidingPanelOpen))
                {
                    if (!isSlidingPanelOpen)
                    {
                        m_slidingPanel.ClosePane();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.TraceError("Error in ProcessFragmentArguments: {0}", e);
            }
        }

        /// <summary>
        /// Zero means "use the pane's current width". In landscape, with the pane open or
        /// mid-slide, the browser's width times the offset is taken off. Example: 1920 px, measured
        /// browser 480 px, offset 1 gives 1440; offset 0.5 gives 1680. In portrait the full width
        /// is kept.
        /// </summary>
        private void Resize(Int32 screenWidthPixels)
        {
            var slideOffset = m_lastSlideOffset;
            var availableWidth = screenWidthPixels == 0 ? m_slidingPanel.Width : screenWidthPixels;
            if (Resources.Configuration.Orientation == global::Android.Content.Res.Orientation.Landscape)
            {
                if (IsSlidingPanelOpened() || slideOffset < 1)
                {
                    Int32 entityBrowserWidthPixels = DefaultEntityBrowserWidthDp;
                    if (EntityAndSavedLayoutsBrowserLayout.Width > 0)
                    {
                        entityBrowserWidthPixels = EntityAndSavedLayoutsBrowserLayout.Width;
                    }

                    var entityBrowserWidthWithOffsetPixels = entityBrowserWidthPixels * slideOffset;
                    // The cast truncates, so 480 * 0.33 = 158.4 removes 158 pixels.
                    availableWidth -= (Int32)entityBrowserWidthWithOffsetPixels;
                }
            }

            MonitoringLayout.ResizeView(availableWidth);
        }

        private void SetActionBarTitle(String title)
        {
            // Needs an attached Activity that has an ActionBar.
            Activity.ActionBar.Title = title;
        }

        /// <summary>
        /// Picks the action bar content from the pane state; called after pane events, layout
        /// selection, browser changes and resume.
        /// </summary>
        private void UpdateNavigationButton()
        {
            if (IsSlidingPanelOpened())
            {
                UpdateNavigationButtonForOpenedSlidingPanel();
            }
            else
            {
                UpdateNavigationButtonForClosedSlidingPanel();
            }
        }

        private void UpdateNavigationButtonForClosedSlidingPanel()
        {
            // A closed pane with a titled saved layout selected shows Up and that layout's title;
            // otherwise it shows Up with true as the second argument and the main title string.
            if (IsLayoutItemSelected())
            {
                // Show selected saved layout
                NavigationProvider.SetHomeButtonType(HomeButtonType.Up, false);

                // IsLayoutItemSelected has already checked both values, so these throws fire only
                // if the selection changes in between.
                var savedLayoutsSelector = m_savedLayoutsSelector ?? throw new InvalidOperationException("savedLayoutsSelector is null");
                var selectedLayout = savedLayoutsSelector.SelectedItem ?? throw new InvalidOperationException("selectedLayout is null");
                SetActionBarTitle(selectedLayout.Title);
            }
            else
            {
                // Show mobile video logo
                NavigationProvider.SetHomeButtonType(HomeButtonType.Up, true);
                SetActionBarTitle(Resources.GetString(Resource.String.LabelMainTitle));
            }
        }

        private void UpdateNavigationButtonForOpenedSlidingPanel()
        {
            // Any identifier other than Entities or SavedLayouts throws NotImplementedException,
            // so a new browser fragment kind needs its own case here.
            var browserFragmentType = GetCurrentBrowserFragmentIdentifier();
            switch (browserFragmentType)
            {
                case BrowserFragmentIdentifier.Entities:
                    UpdateNavigationButtonForOpenedSlidingPanelAndEntityListFragment();
                    break;
                case BrowserFragmentIdentifier.SavedLayouts:
                    UpdateNavigationButtonForOpenedSlidingPanelAndLayoutsFragment();
                    break;
                default:
                    throw new NotImplementedException($"Missing implementation for {browserFragmentType}");
            }
        }

        private void UpdateNavigationButtonForOpenedSlidingPanelAndEntityListFragment()
        {
            // At the browser root the title comes from CurrentDrawerItem, which must be set. The
            // home button is the drawer when the provider allows it and none otherwise. Deeper
            // levels show Up and the current entity's title.
            var browserFragment = m_lazyEntityAndSavedLayoutsBrowserFragment ?? throw new InvalidOperationException("entityAndSavedLayoutsBrowserFragment is null");
            if (browserFragment.IsNavigationLevelAtRoot())
            {
                var drawerItem = CurrentDrawerItem ?? throw new InvalidOperationException($"{nameof(CurrentDrawerItem)} is null");
                SetActionBarTitle(drawerItem.Title);
                if (NavigationProvider.DrawerCanBeDisplayed())
                {
                    NavigationProvider.SetHomeButtonType(HomeButtonType.Drawer, false);
                }
                else
                {
                    NavigationProvider.SetHomeButtonType(HomeButtonType.None, true);
                }
            }
            else
            {
                // Update title to show the current entity name.
                NavigationProvider.SetHomeButtonType(HomeButtonType.Up, false);
                SetActionBarTitle(browserFragment.GetCurrentEntityTitle());
            }
        }

        private void UpdateNavigationButtonForOpenedSlidingPanelAndLayoutsFragment()
        {
            // The layouts list always shows the fixed layouts label and uses the same
            // drawer-or-none choice for the home button as the entity root.
            SetActionBarTitle(Resources.GetString(Resource.String.ButtonLayouts));
            if (NavigationProvider.DrawerCanBeDisplayed())
            {
                NavigationProvider.SetHomeButtonType(HomeButtonType.Drawer, false);
            }
            else
            {
                NavigationProvider.SetHomeButtonType(HomeButtonType.None, true);
            }
        }
    }
}
