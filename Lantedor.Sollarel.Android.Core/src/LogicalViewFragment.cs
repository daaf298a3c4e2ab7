/*
 * Hosts two child fragments on a phone screen, an entity browser inside a sliding pane and a
 * monitoring layout, and coordinates them. The constructor creates the view-model wrapper and
 * subscribes to two request-bus events. OnCreateView inflates the layout and adds the children.
 * OnActivityCreated builds the entity selector and both child view models from any saved bundle
 * strings and sets up the pane. OnStart then binds the children to those view models. Pane
 * callbacks and layout passes call Resize to fit the monitoring area beside the browser, while
 * notification arguments start a cancellable camera search on resume.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Common;
using Lantedor.Sollarel.Android.Phone;
using Lantedor.Sollarel.Mobile.Core;
using Lantedor.Sollarel.Mobile.Core.Common;
using Result = Android.App.Result;

namespace Lantedor.Sollarel.Android.Core
{
    public class LogicalViewFragment : NavigationFragment, global::Android.Support.V4.Widget.SlidingPaneLayout.IPanelSlideListener
    {
        #region Constants

        /// <summary>
        /// Handed to EntityBrowserViewModel as its page size when OnActivityCreated creates it;
        /// this class does no paging itself.
        /// </summary>
        private const int PageSize = 50;

        /// <summary>
        /// Keys under which OnSaveInstanceState writes each component's state and OnActivityCreated
        /// reads it back; if a key is renamed, a bundle saved under the old name yields null from
        /// GetString and that component starts fresh.
        /// </summary>
        private static readonly string EntityBrowser_StateData_Bundle_Key = "Lantedor.Sollarel.Android.Phone.LogicalViewFragment.EntityBrowser.State";
        private static readonly string EntitySelector_StateData_Bundle_Key = "Lantedor.Sollarel.Android.Phone.LogicalViewFragment.EntitySelector.State";
        private static readonly string MonitoringLayout_StateData_Bundle_Key = "Lantedor.Sollarel.Android.Phone.LogicalViewFragment.MonitoringLayout.State";
        private static readonly string SlidingPane_StateData_Bundle_Key = "Lantedor.Sollarel.Android.Phone.LogicalViewFragment.SlidingPane.State";

        #endregion

        #region Fields

        /// <summary>
        /// Browser width in pixels that Resize uses until the browser layout has been measured; it
        /// is lazy because the factory reads Activity, which is not yet set when the constructor
        /// runs.
        /// </summary>
        private readonly Lazy<int> DefaultEntityBrowserWidth;
        /// <summary>
        /// Entity reported by the browser's NavigationStarted event; null means the browser is at
        /// its root, which makes back show the exit prompt and hides the up button.
        /// </summary>
        private ISollarelEntity m_currentRootEntity;
        private EntityFetcherDialog m_entityFetcherDialog;
        private EntitySelector m_entitySelector;
        private MessageBusHandler<EntityDragEnteredEvent> m_handlerDragEnteredTile;
        private MessageBusHandler<SetTouchInterceptionExemptionEvent> m_handlerTouchInterceptionExemption;
        /// <summary>
        /// Tokens kept so OnDestroy can remove exactly these two subscriptions from the request
        /// bus.
        /// </summary>
        private SubscriptionToken m_tokenDragEnteredTile;
        private SubscriptionToken m_tokenTouchInterceptionExemption;
        /// <summary>
        /// Reset by ExecuteSearch and set by OnCancelSearchClick, both under m_lock;
        /// HandleSearchEnd reads it and drops the result of a search the user cancelled.
        /// </summary>
        private bool m_isEntitySearchCanceled;
        /// <summary>
        /// Caches behind the lazy properties; OnCreateView fills them directly on first creation
        /// and OnDestroyView clears them, so the next view looks the fragments up again.
        /// </summary>
        private EntityBrowserFragment m_lazyEntityBrowserFragment;
        private LinearLayout m_lazyEntityBrowserLayout;
        private MonitoringLayoutFragment m_lazyLayoutFragment;
        private LinearLayout m_monitoringLayout;
        /// <summary>
        /// Set by OnResume and consumed by the next global layout, so the action bar update runs
        /// only after the view has been laid out.
        /// </summary>
        private bool m_navigationButtonUpdateNeededAfterResume;
        private View m_rootView;
        private SlidingPaneLayoutEx m_slidingPanel;
        private EntityBrowserViewModel m_viewModelEntityBrowser;
        private IMonitoringViewModel m_viewModelMonitoring;
        /// <summary>
        /// Last offset reported by the pane; OnPanelOpened and OnPanelClosed set it back to 1.
        /// Resize multiplies the browser width by it, so 0.25 subtracts a quarter of that width.
        /// </summary>
        private float m_lastSlideOffset = 1f;
        /// <summary>
        /// Lock taken around each write of m_isEntitySearchCanceled.
        /// </summary>
        private object m_lock = new object();

        #endregion

        #region Properties

        /// <summary>
        /// Created in the constructor and set to null in OnDestroy, so code running after
        /// destruction sees null here.
        /// </summary>
        public LogicalViewModelWrapper ViewModel { get; private set; }

        /// <summary>
        /// Looks the child up by container id when the cache is empty, for example after a restore,
        /// when OnCreateView adds no new children; the as cast gives null if another fragment type
        /// sits there.
        /// </summary>
        private EntityBrowserFragment EntityBrowser
        {
            get
            {
                if (m_lazyEntityBrowserFragment == null)
                {
                    m_lazyEntityBrowserFragment = ChildFragmentManager.FindFragmentById(Resource.Id.EntityBrowserLayout) as EntityBrowserFragment;
                }
                return m_lazyEntityBrowserFragment;
            }
        }

        /// <summary>
        /// Reads from m_rootView, so it is usable only between OnCreateView and OnDestroyView.
        /// </summary>
        private LinearLayout EntityBrowserLayout
        {
            get
            {
                if (m_lazyEntityBrowserLayout == null)
                {
                    m_lazyEntityBrowserLayout = m_rootView.FindViewById<LinearLayout>(Resource.Id.EntityBrowserLayout);
                }
                return m_lazyEntityBrowserLayout;
            }
        }

        /// <summary>
        /// Same lookup as EntityBrowser, for the monitoring container; gives null if no
        /// MonitoringLayoutFragment is attached there.
        /// </summary>
        private MonitoringLayoutFragment MonitoringLayout
        {
            get
            {
                if (m_lazyLayoutFragment == null)
                {
                    m_lazyLayoutFragment = ChildFragmentManager.FindFragmentById(Resource.Id.LogicalViewMonitoringLayout) as MonitoringLayoutFragment;
                }
                return m_lazyLayoutFragment;
            }
        }

        #endregion

        /// <summary>
        /// The bus subscriptions made here last for the fragment's whole life and are removed in
        /// OnDestroy rather than OnDestroyView, so they survive view recreation.
        /// </summary>
        public LogicalViewFragment()
        {
            #region View Model

            ViewModel = new LogicalViewModelWrapper(this);

            m_handlerDragEnteredTile = new MessageBusHandler<EntityDragEnteredEvent>(OnDragEnteredTile);
            m_tokenDragEnteredTile = ViewModel.RequestsBus.Subscribe(m_handlerDragEnteredTile);

            m_handlerTouchInterceptionExemption = new MessageBusHandler<SetTouchInterceptionExemptionEvent>(OnSetTouchInterceptionExemption);
            m_tokenTouchInterceptionExemption = ViewModel.RequestsBus.Subscribe(m_handlerTouchInterceptionExemption);

            #endregion

            // Walks the attributes of the browser slider style and returns the first dimension
            // value, converted to pixels with the display metrics; Convert.ToInt32 rounds, so
            // 240.6 becomes 241.
            DefaultEntityBrowserWidth = new Lazy<int>(() =>
             {
                 var typedArray = Activity.ApplicationContext.Resources.ObtainTypedArray(Resource.Style.Lantedor_Styles_EntityBrowser_Slider);
                 try
                 {
                     int count = typedArray.Length();
                     for (int i = 0; i < count; i++)
                     {
                         TypedValue tv = new TypedValue();
                         typedArray.GetValue(i, tv);
                         if (tv.Type == DataType.Dimension)
                         {
                             return Convert.ToInt32(tv.GetDimension(Activity.ApplicationContext.Resources.DisplayMetrics));
                         }
                     }
                 }
                 finally
                 {
                     // Runs even when the loop returns early, so the typed array is recycled on
                     // every path.
                     typedArray.Recycle();
                 }
                 // Fallback when the style holds no dimension; it is used as raw pixels, not
                 // scaled by density.
                 return 240;
             });
        }

        #region Overrides

        /// <summary>
        /// Each component is created only when its field is still null, so saved strings are
        /// applied only on first creation. The selector is built first because both view models
        /// take it.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            string entitySelectorStateData = null;
            string entityBrowserStateData = null;
            string monitoringStateData = null;

            // With no saved state all three strings stay null, which the components receive as a
            // fresh start.
            if (savedInstanceState != null)
            {
                entitySelectorStateData = savedInstanceState.GetString(EntitySelector_StateData_Bundle_Key);
                entityBrowserStateData = savedInstanceState.GetString(EntityBrowser_StateData_Bundle_Key);
                monitoringStateData = savedInstanceState.GetString(MonitoringLayout_StateData_Bundle_Key);
            }

            if (m_entitySelector == null)
            {
                m_entitySelector = new EntitySelector(entitySelectorStateData, ViewModel.RequestsBus);
            }

            if (m_viewModelEntityBrowser == null)
            {
                m_viewModelEntityBrowser = new EntityBrowserViewModel(m_entitySelector, PageSize,
                                                                      entityBrowserStateData);
            }
            if (m_viewModelMonitoring == null)
            {
                m_viewModelMonitoring = new MonitoringViewModel(NavigationProvider, m_entitySelector);
                Bundle arguments = null;
                // Arguments are specific for the action so we don't need them during Restore
                if (Arguments != null && !string.IsNullOrEmpty(Arguments.GetString("MobileAppAction")))
                {
                    arguments = Arguments;
                }
                // The monitoring view model gets the fragment arguments only when they carry an
                // action; OnResume blanks that action once handled, so later recreations pass
                // null.
                m_viewModelMonitoring.Initialize(monitoringStateData, arguments);
            }

            // Runs on every call, handing the wrapper whichever child view models now exist,
            // whether reused or just created.
            ViewModel.InitializeChildViewModels(m_viewModelEntityBrowser, m_viewModelMonitoring);

            // The pane is set up once per view. Registering this fragment as listener routes
            // opening, closing and sliding to OnPanelOpened, OnPanelClosed and OnPanelSlide. Its
            // open state is taken from the bundle, and it opens when there is none.
            if (m_slidingPanel == null)
            {
                m_slidingPanel = m_rootView.FindViewById<SlidingPaneLayoutEx>(Resource.Id.SlidingPanel);
                m_slidingPanel.SliderFadeColor = Color.Transparent;
                m_slidingPanel.SetPanelSlideListener(this);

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
                    // Open panel by default when panel is created
                    m_slidingPanel.OpenPane();
                }
            }
        }

        /// <summary>
        /// Casts the raw codes to the app's enums and forwards them to the wrapper; the base
        /// implementation is not called.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            ViewModel.OnActivityResult((Result)resultCode, data, (ContextualActivityRequestCode)requestCode);
        }

        /// <summary>
        /// Tries handlers in order and stops at the first that applies: the monitoring view model,
        /// then, with the pane open, browser back navigation or, at the root, an exit prompt whose
        /// Yes moves the task to the background. With the pane closed, back reopens it.
        /// </summary>
        public override void OnBackButtonPressed()
        {
            // first ask monitoringLayout if he can do something
            if (m_viewModelMonitoring.OnBack())
            {
                return;
            }
            if (m_slidingPanel.IsOpen)
            {
                if (m_currentRootEntity == null)
                {
                    // if the entity browser is already at the root level
                    string exitMessage = DependencyResolver.Container.Resolve<IWhiteLabelProvider>().Strings.MessageConfirmationExit;
                    var messageBox = MessageBox.Create(NavigationProvider.CurrentContext, exitMessage, Resource.Drawable.warning,
                                Resource.String.LabelYesButton, (b, d) => Activity.MoveTaskToBack(true),
                                Resource.String.LabelNoButton, (b, d) => { });
                    messageBox.Show();
                }
                else
                {
                    EntityBrowser.NavigateBack();
                }
            }
            else
            {
                m_slidingPanel.OpenPane();
            }
        }

        /// <summary>
        /// ScreenWidthDp is converted to pixels and passed on; a nonzero width is used as is, while
        /// 0 makes Resize fall back to the pane's width.
        /// </summary>
        public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            Resize(ScreenUtils.ConvertToPixels(newConfig.ScreenWidthDp));
        }

        /// <summary>
        /// Returns null without touching any field when there is no container. Children are added
        /// only when there is no saved state; otherwise the child fragment manager restores them
        /// and the lazy properties find them.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (container == null)
            {
                return null;
            }

            m_rootView = inflater.Inflate(Resource.Layout.logicalview, container, attachToRoot: false);

            if (savedInstanceState == null)
            {
                // when the fragment is created create the child fragments
                FragmentTransaction transaction = ChildFragmentManager.BeginTransaction();

                m_lazyEntityBrowserFragment = new EntityBrowserFragment();
                transaction.Add(Resource.Id.EntityBrowserLayout, m_lazyEntityBrowserFragment);

                m_lazyLayoutFragment = new MonitoringLayoutFragment();
                transaction.Add(Resource.Id.LogicalViewMonitoringLayout, m_lazyLayoutFragment);

                transaction.Commit();
            }
            // Attached on every view creation and detached in OnDestroyView, so the handlers are
            // not added twice across recreation.
            EntityBrowser.NavigationStarted += OnEntityNavigationStarted;
            EntityBrowser.NavigationOccurred += OnEntityNavigationOccurred;

            // Fires on every layout pass and drives both the deferred navigation button update and
            // resizing to the display width.
            m_rootView.ViewTreeObserver.GlobalLayout += OnGlobalLayout;
            return m_rootView;
        }

        /// <summary>
        /// ViewModel is cleared before disposal so callers see null rather than a disposed wrapper.
        /// The bus subscriptions made in the constructor are removed.
        /// </summary>
        public override void OnDestroy()
        {
            // Must run before ViewModel is cleared below, because the bus is reached through it.
            ViewModel.RequestsBus.Unsubscribe<EntityDragEnteredEvent>(m_tokenDragEnteredTile);
            ViewModel.RequestsBus.Unsubscribe<SetTouchInterceptionExemptionEvent>(m_tokenTouchInterceptionExemption);
            LogicalViewModelWrapper viewModel = ViewModel;
            ViewModel = null;
            viewModel?.Dispose();
            base.OnDestroy();
        }

        /// <summary>
        /// Tears down what OnCreateView and later calls built: the search dialog, the browser event
        /// handlers and the view wrappers. It then clears the cached fragments, so the next view
        /// lookup starts from the fragment manager.
        /// </summary>
        public override void OnDestroyView()
        {
            if (m_entityFetcherDialog != null)
            {
                m_entityFetcherDialog.Dismiss();
                m_entityFetcherDialog.Dispose();
                m_entityFetcherDialog = null;
            }
            if (m_lazyEntityBrowserFragment != null)
            {
                m_lazyEntityBrowserFragment.NavigationStarted -= OnEntityNavigationStarted;
                m_lazyEntityBrowserFragment.NavigationOccurred -= OnEntityNavigationOccurred;
            }
            if (m_lazyEntityBrowserLayout != null)
            {
                m_lazyEntityBrowserLayout.Dispose();
                m_lazyEntityBrowserLayout = null;
            }
            if (m_monitoringLayout != null)
            {
                m_monitoringLayout.Dispose();
                m_monitoringLayout = null;
            }
            if (m_rootView != null)
            {
                // The listener is removed through the root view's observer, so this must come
                // before the root view is disposed.
                m_rootView.ViewTreeObserver.GlobalLayout -= OnGlobalLayout;
                m_rootView.Dispose();
                m_rootView = null;
            }
            if (m_slidingPanel != null)
            {
                m_slidingPanel.Dispose();
                m_slidingPanel = null;
            }
            // Avoid mem leaks
            m_lazyEntityBrowserFragment = null;
            m_lazyLayoutFragment = null;

            base.OnDestroyView();
        }

        /// <summary>
        /// Records the entity (null at the root) and refreshes the up button and title to match.
        /// </summary>
        public void OnEntityNavigationStarted(ISollarelEntity entity)
        {
            m_currentRootEntity = entity;
            UpdateNavigationButton();
        }

        /// <summary>
        /// Same choice as the back button but without asking the monitoring area and without an
        /// exit prompt; returning true marks the press as handled.
        /// </summary>
        public override bool OnHomeUpButtonPressed()
        {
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

        /// <summary>
        /// Hides the browser and resizes with 0, so Resize uses the pane's width. With the offset
        /// at 1 and the pane closed, nothing is subtracted.
        /// </summary>
        public void OnPanelClosed(View panel)
        {
            EntityBrowserLayout.Visibility = ViewStates.Invisible;
            m_lastSlideOffset = 1; // Reset slide offset on close
            Resize(0);
            UpdateNavigationButton();
        }

        /// <summary>
        /// Shows the browser and resizes with offset 1, so in landscape the monitoring area loses
        /// the full browser width.
        /// </summary>
        public void OnPanelOpened(View panel)
        {
            EntityBrowserLayout.Visibility = ViewStates.Visible;
            m_lastSlideOffset = 1; // Reset slide offset on open
            Resize(0);
            UpdateNavigationButton();
        }

        /// <summary>
        /// Keeps the browser visible while it moves and resizes on each step. Example in landscape:
        /// pane width 1280, browser width 320 and offset 0.5 give 1280 - 160 = 1120.
        /// </summary>
        public void OnPanelSlide(View panel, float slideOffset)
        {
            EntityBrowserLayout.Visibility = ViewStates.Visible;
            m_lastSlideOffset = slideOffset;
            Resize(0);
        }

        /// <summary>
        /// Arms the deferred navigation button update, then handles a notification action once.
        /// Parsing failure does nothing, playback closes the pane and starts the camera search, and
        /// any other type throws NotSupportedException. The camera id, the account and a playback
        /// monitoring view model are all required.
        /// </summary>
        public override void OnResume()
        {
            m_navigationButtonUpdateNeededAfterResume = true;
            base.OnResume();
            if (Arguments != null && !string.IsNullOrEmpty(Arguments.GetString("MobileAppAction")))
            {

                NotificationActionType actionType;
                var parsingActionSucceeded = NotificationsHelper.GetNotificationActionType(Arguments, out actionType);
                if (parsingActionSucceeded)
                {
                    m_slidingPanel.ClosePane();

                    if (actionType == NotificationActionType.playback)
                    {
                        Guid cameraUniqueId;
                        if (!NotificationsHelper.GetCameraMotionCameraGuid(Arguments, out cameraUniqueId))
                        {
                            throw new ArgumentNullException("camera Guid is missing");
                        }
                        if (!(m_viewModelMonitoring.MonitoringFragmentViewModel is PlaybackMonitoringViewModel))
                        {
                            throw new InvalidOperationException("the viewModel must be set to playback if the action type is playback");
                        }
                        int accountId;
                        if (!NotificationsHelper.GetCameraMotionAccountId(Arguments, out accountId))
                        {
                            throw new ArgumentNullException("camera accountId is missing");
                        }
                        ExecuteSearch(cameraUniqueId, accountId);
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                }
                // Blanking the action makes the IsNullOrEmpty checks here and in OnActivityCreated
                // skip it from now on; the camera id and account stay in Arguments for
                // OnRetryButtonClick.
                Arguments.PutString("MobileAppAction", string.Empty);
            }
        }

        /// <summary>
        /// The pane's open state is always written. Each component string is written only when
        /// non-empty, so an absent key reads back as null in OnActivityCreated.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutBoolean(SlidingPane_StateData_Bundle_Key, m_slidingPanel.IsOpen);

            string entitySelectorStateData = m_entitySelector.GetStateData();
            if (!string.IsNullOrEmpty(entitySelectorStateData))
            {
                outState.PutString(EntitySelector_StateData_Bundle_Key, entitySelectorStateData);
            }
            string entityBrowserStateData = m_viewModelEntityBrowser.GetStateData();
            if (!string.IsNullOrEmpty(entityBrowserStateData))
            {
                outState.PutString(EntityBrowser_StateData_Bundle_Key, entityBrowserStateData);
            }
            string monitoringStateData = m_viewModelMonitoring.GetStateData();
            if (!string.IsNullOrEmpty(monitoringStateData))
            {
                outState.PutString(MonitoringLayout_StateData_Bundle_Key, monitoringStateData);
            }

            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Binds the child fragments to the view models built in OnActivityCreated on every start,
        /// then sizes the monitoring area from the full display width.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            EntityBrowser.Initialize(m_viewModelEntityBrowser, new EntityBrowserAdapterPhone(Activity, m_viewModelEntityBrowser, EntityBrowser));

            //do the same for the monitoring area
            MonitoringLayout.Initialize(m_viewModelMonitoring);

            if (m_monitoringLayout == null)
            {
                m_monitoringLayout = m_rootView.FindViewById<LinearLayout>(Resource.Id.LogicalViewMonitoringLayout);
            }

            //resize the monitoring area to the screen width
            DisplayMetrics display = new DisplayMetrics();
            Activity.WindowManager.DefaultDisplay.GetMetrics(display);
            int width = display.WidthPixels;
            Resize(width);
        }

        /// <summary>
        /// This is called by the parent activty to self-update its selection behavior
        /// </summary>
        public override void SelfUpdateSelection()
        {
            //navigate to entity browser level 0
            EntityBrowser.NavigateToRoot();
        }

        #endregion

        #region Private: Panel events

        /// <summary>
        /// Home-up with the pane open maps to the browser's back navigation.
        /// </summary>
        private void EntityBrowserNavigateUp()
        {
            EntityBrowser.NavigateBack();
        }

        #endregion

        #region Private: Notifications

        /// <summary>
        /// Resets the cancel flag, shows a progress dialog whose cancel calls OnCancelSearchClick,
        /// and starts the browser's select-or-load on a task. StartNew with an async lambda yields
        /// a task of a task, so t.Result.Result is the found flag handed to HandleSearchEnd.
        /// </summary>
        private void ExecuteSearch(Guid cameraGuid, int accountId)
        {
            Logger.TraceInformation("Search entity cameraGuid:{0}, accountId:{1}", cameraGuid.ToString(), accountId.ToString());
            lock (m_lock)
            {
                m_isEntitySearchCanceled = false;
            }
            m_entityFetcherDialog = new EntityFetcherDialog(Context, OnCancelSearchClick);
            m_entityFetcherDialog.Show();
            
            Task.Factory.StartNew(async () => await m_viewModelEntityBrowser.SelectAndOrLoadEntity(cameraGuid, accountId)).ContinueWith((t) => HandleSearchEnd(t.Result.Result));
        }

        /// <summary>
        /// Ignores a search the user cancelled. Otherwise it cancels the progress dialog, and when
        /// nothing was found it replaces it with a retry dialog created through RunOnUiThread. A
        /// found entity needs no further step here.
        /// </summary>
        private void HandleSearchEnd(bool isFound)
        {
            if (m_isEntitySearchCanceled)
                return;
            m_entityFetcherDialog?.Cancel();
            if (!isFound)
            {
                Activity.RunOnUiThread(() =>
                {
                    m_entityFetcherDialog = new EntityFetcherDialog(Context, OnRetryButtonClick, OnCancelClick);
                    m_entityFetcherDialog.Show();
                });
            }
        }

        /// <summary>
        /// Cancel on the retry dialog: publishes a switch to live on the selector's event bus, then
        /// disposes the dialog.
        /// </summary>
        private void OnCancelClick(object sender, EventArgs e)
        {
            // Switch to Live
            m_entitySelector.EventsBus.Publish(new SwitchToLiveEvent(this, null, null, Guid.Empty, false));

            if (m_entityFetcherDialog != null)
            {
                m_entityFetcherDialog.Dismiss();
                m_entityFetcherDialog.Dispose();
                m_entityFetcherDialog = null;
            }
        }

        /// <summary>
        /// The flag is set before anything else so a completion arriving afterwards is dropped by
        /// HandleSearchEnd. Then the dialog is disposed, the browser load is cancelled and the view
        /// switches to live.
        /// </summary>
        private void OnCancelSearchClick(object sender, EventArgs e)
        {
            lock (m_lock)
            {
                m_isEntitySearchCanceled = true;
            }
            if (m_entityFetcherDialog != null)
            {
                m_entityFetcherDialog.Dismiss();
                m_entityFetcherDialog.Dispose();
                m_entityFetcherDialog = null;
            }
            m_viewModelEntityBrowser.CancelSelectAndOrLoadEntity();

            // Switch to Live
            m_entitySelector.EventsBus.Publish(new SwitchToLiveEvent(this, null, null, Guid.Empty, false));
        }

        /// <summary>
        /// In any orientation other than landscape, a drag entering a tile closes an open pane. In
        /// landscape the pane stays and Resize shares the width instead.
        /// </summary>
        private void OnDragEnteredTile(EntityDragEnteredEvent e)
        {
            if (m_slidingPanel.IsOpen && Resources.Configuration.Orientation is not global::Android.Content.Res.Orientation.Landscape)
            {
                m_slidingPanel.ClosePane();
            }
        }

        /// <summary>
        /// Pushes the browser's level and parent entity to the navigation provider and asks it to
        /// refresh.
        /// </summary>
        private void OnEntityNavigationOccurred(SollarelEntityBrowserLevel browserLevel, ISollarelEntity parentEntity)
        {
            NavigationProvider.CurrentEntityBrowserLevel = browserLevel;
            NavigationProvider.CurrentParentEntity = parentEntity;
            NavigationProvider.RefreshUI();
        }

        /// <summary>
        /// The first layout after a resume runs the navigation button update once; every layout
        /// then resizes to the display width. Activity is checked because a layout pass can come
        /// while the fragment is detached.
        /// </summary>
        private void OnGlobalLayout(object sender, EventArgs e)
        {
            if (m_navigationButtonUpdateNeededAfterResume)
            {
                ExecuteOnUIThread(UpdateNavigationButton);
                m_navigationButtonUpdateNeededAfterResume = false;
            }
            FragmentActivity activity = Activity;
            if (activity is not null)
            {
                var displayMetrics = new DisplayMetrics();
                activity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
                int width = displayMetrics.WidthPixels;
                Resize(width);
            }
        }

        /// <summary>
        /// Re-reads the camera id and account that OnResume left in Arguments and starts the search
        /// again, throwing if either is absent.
        /// </summary>
        private void OnRetryButtonClick(object sender, EventArgs e)
        {
            m_entityFetcherDialog?.Dismiss();
            bool success = NotificationsHelper.GetCameraMotionCameraGuid(Arguments, out Guid cameraUniqueId);
            if (!success)
                throw new ArgumentNullException("camera guid is missing");
            success = NotificationsHelper.GetCameraMotionAccountId(Arguments, out int accountId);
            if (!success)
                throw new ArgumentNullException("camera accountId is missing");
            ExecuteSearch(cameraUniqueId, accountId);
        }

        /// <summary>
        /// Passes the event's exempted view to the pane's touch interception handling.
        /// </summary>
        private void OnSetTouchInterceptionExemption(SetTouchInterceptionExemptionEvent e)
        {
            m_slidingPanel.SetTouchInterceptionExemption(e.ExemptedView);
        }

        /// <summary>
        /// A width of 0 means the pane's own width. Only in landscape with the pane open or partly
        /// slid is the browser width times the offset subtracted, using the measured browser width
        /// or else the default. Example: width 1920, browser not yet measured so 240, offset 1
        /// gives 1680.
        /// </summary>
        private void Resize(int screenWidthPixels)
        {
            float slideOffset = m_lastSlideOffset;
            int width = screenWidthPixels == 0 ? m_slidingPanel.Width : screenWidthPixels;

            //if the device is in portrait, don't do anything
            if (Resources.Configuration.Orientation is global::Android.Content.Res.Orientation.Landscape)
            {
                //open the entity browser panel in landscape
                if (m_slidingPanel.IsOpen || slideOffset < 1)
                {
                    int entityBrowserWidth = DefaultEntityBrowserWidth.Value;
                    if (EntityBrowserLayout.Width > 0)
                    {
                        entityBrowserWidth = EntityBrowserLayout.Width;
                    }
                    float scalar = entityBrowserWidth * slideOffset;
                    width = width - (int)scalar;
                }
            }

            MonitoringLayout.ResizeView(width);
        }

        /// <summary>
        /// With the pane closed, up is enabled so home-up reopens it, and the activity title is
        /// shown. With it open, up is enabled only away from the root, where the title becomes the
        /// current entity's title truncated to 25.
        /// </summary>
        private void UpdateNavigationButton()
        {
            if (!m_slidingPanel.IsOpen)
            {
                Activity.ActionBar.SetDisplayHomeAsUpEnabled(true);
                Activity.ActionBar.Title = Activity.Title;
            }
            else
            {
                // panel is open, we want the navigationDrawer to allow us to go up one level if possible.
                if (m_currentRootEntity == null)
                {
                    // showing the root. We'll disable the up navigation button.
                    Activity.ActionBar.SetDisplayHomeAsUpEnabled(false);
                    Activity.ActionBar.Title = Activity.Title;
                }
                else
                {
                    Activity.ActionBar.SetDisplayHomeAsUpEnabled(true);
                    //Not at the root. We'll enable navigation up and say where we're at.
                    Activity.ActionBar.Title = m_currentRootEntity.GetTruncatedTitle(25);
                }
            }
        }


        #endregion
    }
}
