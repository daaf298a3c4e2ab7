namespace Lantedor.Sollarel.Android.Core
{
    using Lantedor.Mobile.Core.Diagnostics;
    using Lantedor.Mobile.Core.IoC;
    using Lantedor.ScMobile.Core.Tracking;
    using Lantedor.Sollarel.Mobile.Core;
    using Lantedor.Sollarel.Mobile.Core.Common;

    using global::Android.App;
    using global::Android.OS;
    using global::Android.Runtime;
    using global::Android.Support.V4.App;
    using global::Android.Support.V4.Widget;
    using global::Android.Views;
    using global::Android.Widget;

    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Threading.Tasks;

    /// <summary>
    /// Fragment showing a list of entities which can be browsed.
    /// </summary>
    public class EntityBrowserFragment : global::Android.Support.V4.App.ListFragment, AbsListView.IOnScrollListener, IEntityBrowser
    {
        #region Definitions

        /// <summary>
        /// Delegate for when the user navigates.
        /// </summary>
        /// <param name="entityBrowserLevel">The new entity browser level.</param>
        /// <param name="parentEntity">Navigatd parent entity.</param>
        public delegate void NavigationOccurredDelegate(SollarelEntityBrowserLevel entityBrowserLevel, ISollarelEntity parentEntity);

        /// <summary>
        /// Delegate for when a navigate is started.
        /// </summary>
        /// <param name="entity">The new entity browser level.</param>
        public delegate void NavigationStartedDelegate(ISollarelEntity entity);

        #endregion

        #region Fields

        /// <summary>
        /// The first placeholder is the error text and the second is the localized retry hint,
        /// joined with periods.
        /// </summary>
        private const string ErrorMessageFormat = "{0}. {1}.";

        /// <summary>
        /// Measures only searches the user started; it is restarted per search load.
        /// </summary>
        private readonly Stopwatch m_stopwatch = new Stopwatch();

        private EntityBrowserAdapter m_adapter;
        private ImageButton m_cancelLoadingButton;
        private string m_emptyAreaMessage;
        private LinearLayout m_emptyListLayout;
        private TextView m_emptyListTextView;
        private LinearLayout m_errorLayout;
        private string m_errorMessageEnd;
        private TextView m_errorTextView;
        private bool m_isUserSearchAction;
        private bool m_loading;
        private LinearLayout m_loadingLayout;
        /// <summary>
        /// Guards m_loading and the overlay layouts so that loads and layout switching do not
        /// interleave.
        /// </summary>
        private object m_lock = new object();
        private string m_noSearchResults;
        private string m_queryString = string.Empty;
        private View m_rootView;
        private SwipeRefreshLayout m_swipeRefreshLayout;
        private IEntityBrowserViewModel m_viewModel;

        #endregion

        #region Events

        public event NavigationOccurredDelegate NavigationOccurred;
        public event NavigationStartedDelegate NavigationStarted;

        #endregion

        #region Properties

        #region IOC

        /// <summary>
        /// Gets or sets the ScMobileTracker instance.
        /// </summary>
        [Dependency]
        private IScMobileTracker ScMobileTracker
        {
            get;
            set;
        }

        #endregion

        #endregion

        #region BaseActivity implementation

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Dependencies such as ScMobileTracker are resolved here; tracking in LoadMoreData
            // needs this to have run first.
            this.ResolveAllDependencies();

            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Called when the <see cref="EntityBrowserFragment"/> is destroyed.
        /// </summary>
        public override void OnDestroyView()
        {
            // ListView elements must be disposed.
            if (m_emptyListLayout != null)
            {
                m_emptyListLayout.Dispose();
                m_emptyListLayout = null;
            }

            if (m_emptyListTextView != null)
            {
                m_emptyListTextView.Dispose();
                m_emptyListTextView = null;
            }

            // The field is cleared before unsubscribing and disposing, so no later code can reach
            // a disposed button.
            var cancelLoadingButton = m_cancelLoadingButton;
            m_cancelLoadingButton = null;
            if (cancelLoadingButton != null)
            {
                cancelLoadingButton.Click -= this.OnCancelLoadingClick;
                cancelLoadingButton.Dispose();
            }

            if (m_loadingLayout != null)
            {
                m_loadingLayout.Dispose();
                m_loadingLayout = null;
            }

            if (m_errorLayout != null)
            {
                m_errorLayout.Click -= this.OnRetryLastOperation;
                m_errorLayout.Dispose();
                m_errorLayout = null;
            }

            if (m_errorTextView != null)
            {
                m_errorTextView.Dispose();
                m_errorTextView = null;
            }

            if (m_swipeRefreshLayout != null)
            {
                m_swipeRefreshLayout.Refresh -= this.OnSwipeToRefresh;

                m_swipeRefreshLayout.Dispose();
                m_swipeRefreshLayout = null;
            }

            if (this.m_rootView != null)
            {
                m_rootView.Dispose();
                this.m_rootView = null;
            }

            
            // Detaching the adapter before disposing the ListView and the adapter releases the
            // list's hold on it.
            this.ListView.Adapter = null; // This line makes sure events referenced by the adapter are not leaked out.
            this.ListView.Dispose();

            // Adapter must be disposed.
            if (m_adapter != null)
            {
                m_adapter.Dispose();
                m_adapter = null;
            }

            // The views are gone, so the next Initialize must bind again.
            m_viewModel = null;

            // base.OnDestroyView runs last because the ListView is still accessed above.
            base.OnDestroyView();
        }

        /// <summary>
        /// Tracks the scolling action. If at the end of list, tries to load next page.
        /// </summary>
        /// <param name="view">View scrolled.</param>
        /// <param name="firstVisibleItem">Position of first visible item.</param>
        /// <param name="visibleItemCount">Number of visible items.</param>
        /// <param name="totalItemCount">Number of items in the list's adapter.</param>
        public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {
            // Loads the next page only when the last item is visible, the list is not empty, no
            // load is running, the previous load did not fail and the server has more entities.
            // For example, with 20 of 45 loaded and items 12 to 19 visible, 12 + 8 = 20 triggers a
            // load. After an error, only the retry tap continues.
            if ((firstVisibleItem + visibleItemCount) == totalItemCount
                && totalItemCount > 0
                && m_loading == false
                && m_adapter.ViewModel.LastOperationError == null
                && totalItemCount < m_adapter.ViewModel.TotalEntities)
            {
                this.LoadNextPage();
            }
        }

        public void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState)
        {
        }

        /// <summary>
        /// Called when the <see cref="EntityBrowserFragment"/> is starting.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            // Every start reloads the first page of the current level, clearing what was shown.
            this.Refresh();
        }

        /// <summary>
        /// Called when the <see cref="EntityBrowserFragment"/> is stopping.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();

            try
            {
                // Stopping cancels any pending request; failures are logged so that stopping never
                // throws.
                m_adapter.ViewModel.CancelCurrentRequest();
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
        }

        #endregion

        #region Event handlers

        private void OnCancelLoadingClick(object sender, EventArgs e)
        {
            m_adapter?.ViewModel?.CancelCurrentRequest();
        }

        /// <summary>
        /// Starts the last failed operation.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The event data.</param>
        private void OnRetryLastOperation(object sender, EventArgs args)
        {
            // Retry continues paging without clearing; LoadNextPage ignores the tap if a load is
            // already running.
            this.LoadNextPage();
        }

        /// <summary>
        /// If the user swipes the screen, refreshes the list.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">Event args</param>
        private void OnSwipeToRefresh(object sender, EventArgs e)
        {
            this.Refresh();
            // The swipe spinner is turned off at once, since the loading layout shows progress;
            // LoadMoreData also resets it.
            m_swipeRefreshLayout.Refreshing = false;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Displays the default empty list message.
        /// </summary>
        public void DisplayEmptyListLayout()
        {
            lock (m_lock)
            {
                this.HideAllLayouts();

                // An empty query means the level itself is empty; otherwise the search matched
                // nothing.
                if (string.IsNullOrEmpty(m_queryString))
                {
                    this.m_emptyListTextView.Text = m_emptyAreaMessage;
                }
                else
                {
                    this.m_emptyListTextView.Text = m_noSearchResults;
                }

                this.m_emptyListLayout.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Shows the error button to let the user know something went wrong.
        /// </summary>
        /// <param name="errorMessage">Error message to display</param>
        public void DisplayErrorLayout(string errorMessage)
        {
            lock (m_lock)
            {
                this.HideAllLayouts();
                // Positioning must run before showing, so the layout is placed below existing
                // items or at the top.
                this.AdjustLayoutPositions(m_errorLayout);
                m_errorLayout.Visibility = ViewStates.Visible;

                string message = string.Format(CultureInfo.InvariantCulture, ErrorMessageFormat, errorMessage, m_errorMessageEnd);
                m_errorTextView.Text = message;
            }
        }

        /// <summary>
        /// Displays the loading panel while a request is being made.
        /// </summary>
        public void DisplayLoadingLayout()
        {
            lock (m_lock)
            {
                this.HideAllLayouts();
                this.AdjustLayoutPositions(m_loadingLayout);

                m_loadingLayout.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Hides all the inner layouts.
        /// </summary>
        public void HideAllLayouts()
        {
            lock (m_lock)
            {
                // The swipe layout's bottom margin reserved by AdjustLayoutPositions is released
                // whenever overlays hide.
                using (var layoutParams = (RelativeLayout.LayoutParams)m_swipeRefreshLayout.LayoutParameters)
                {
                    layoutParams.BottomMargin = 0;
                }

                m_loadingLayout.Visibility = ViewStates.Gone;
                m_errorLayout.Visibility = ViewStates.Gone;
                m_emptyListLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Initializes the list of entities with the given adapter.
        /// </summary>
        /// <param name="viewModel">The source of all the data.</param>
        /// <param name="adapter">Adapter to display the entities.</param>
        public void Initialize(IEntityBrowserViewModel viewModel, EntityBrowserAdapter adapter)
        {
            // Re-initializing with the same view model does nothing, so views and handlers are not
            // bound twice.
            if (m_viewModel == null || (m_viewModel != viewModel))
            {
                m_viewModel = viewModel;

                // Get constant strings
                m_errorMessageEnd = Application.Context.GetString(Resource.String.MessageEntityBrowserRetry);
                m_noSearchResults = Application.Context.GetString(Resource.String.LabelNoSearchResultsMessage);
                m_emptyAreaMessage = Application.Context.GetString(Resource.String.LabelEmptyArea);

                this.ListView.TextFilterEnabled = false;

                // Get Layout elements
                m_swipeRefreshLayout = m_rootView.FindViewById<SwipeRefreshLayout>(Resource.Id.EntityBrowserRefresher);
                m_emptyListLayout = m_rootView.FindViewById<LinearLayout>(Resource.Id.EmptyListLayout);
                m_emptyListTextView = m_rootView.FindViewById<TextView>(Resource.Id.EmptyListTextView);
                m_loadingLayout = m_rootView.FindViewById<LinearLayout>(Resource.Id.LoadingLayout);
                m_cancelLoadingButton = m_rootView.FindViewById<ImageButton>(Resource.Id.CancelEntityLoading);
                m_cancelLoadingButton.Click += this.OnCancelLoadingClick;
                m_errorLayout = m_rootView.FindViewById<LinearLayout>(Resource.Id.ErrorLayout);
                m_errorTextView = m_errorLayout.FindViewById<TextView>(Resource.Id.ErrorText);

                // Set default visibility
                HideAllLayouts();
                // Requires OnCreateView to have set m_rootView; Initialize fails if called
                // earlier.
                m_rootView.FindViewById<ImageView>(Resource.Id.ErrorImage).SetImageResource(Resource.Drawable.error);

                // Set swipe to refresh scheme
                m_swipeRefreshLayout.SetColorSchemeResources(
                    Resource.Color.lantedor_mobile_darkbluegray_100Percent,
                    Resource.Color.lantedor_mobile_purple_100Percent,
                    Resource.Color.lantedor_mobile_gray2_100Percent,
                    Resource.Color.lantedor_mobile_green_100Percent);

                m_swipeRefreshLayout.Refresh += this.OnSwipeToRefresh;

                // Set events
                m_errorLayout.Click += this.OnRetryLastOperation;

                m_adapter = adapter;

                // Set the adapter
                this.ListAdapter = m_adapter;
                // The fragment itself drives infinite scrolling through OnScroll.
                this.ListView.SetOnScrollListener(this);
            }
        }

        /// <summary>
        /// Navigates back.
        /// </summary>
        public void NavigateBack()
        {
            // Refreshes only when the view model reports that it moved back a level.
            if (m_adapter.ViewModel.NavigateBack())
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Navigates back to the root.
        /// </summary>
        public void NavigateToRoot()
        {
            // Null-safe, unlike NavigateBack, so it is tolerated before Initialize.
            if (m_adapter?.ViewModel?.NavigateToRoot() == true)
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Called when the <see cref="EntityBrowserFragment"/> is first attached.
        /// </summary>
        /// <param name="inflater">The layout inflater.</param>
        /// <param name="container">The container of the <see cref="EntityBrowserFragment"/> view.</param>
        /// <param name="savedInstanceState">Bundle containing states of UI elements to be restored.</param>
        /// <returns>The created <see cref="View"/>.</returns>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            m_rootView = inflater.Inflate(Resource.Layout.entitybrowser, container, false);
            // Enables OnCreateOptionsMenu, which is where dependencies are resolved.
            this.HasOptionsMenu = true;

            return m_rootView;
        }

        /// <summary>
        /// Clears the adapter and requests the first page of the current level.
        /// </summary>
        public void Refresh()
        {
            try
            {
                // Listeners are notified before the list is cleared and reloaded.
                NavigationStarted?.Invoke(m_adapter.ViewModel.NavigatedParentEntity);

                // Any error, including an uninitialized adapter, is logged instead of thrown.
                this.LoadNextPage(true);
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
        } 

        #endregion

        #region Internal methods

        /// <summary>
        /// Some of our layouts need to be under the list when there are items in it.
        /// </summary>
        /// <param name="layout">Layout to reposition</param>
        private void AdjustLayoutPositions(LinearLayout layout)
        {
            try
            {
                using (var positions = (RelativeLayout.LayoutParams)layout.LayoutParameters)
                using (var swipeLayoutParams = (RelativeLayout.LayoutParams)m_swipeRefreshLayout.LayoutParameters)
                {
                    // Reserve space near the bottom for it
                    if (m_adapter.Count > 0)
                    {
                        // Each call assigns new parameters, so a rule from an earlier call never
                        // lingers.
                        RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(positions.Width, positions.Height);
                        layoutParams.AddRule(LayoutRules.AlignParentBottom);
                        layout.LayoutParameters = layoutParams;

                        // With items present, the list's bottom margin equals the overlay height,
                        // so the footer does not cover the last rows.
                        swipeLayoutParams.BottomMargin = positions.Height;
                    }
                    else
                    {
                        // Place it at the top of the parent
                        RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(positions.Width, positions.Height);
                        layoutParams.AddRule(LayoutRules.AlignParentTop);
                        // With an empty list, the overlay sits 2 units below the top.
                        layoutParams.TopMargin = 2;
                        layout.LayoutParameters = layoutParams;

                        swipeLayoutParams.BottomMargin = 0;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
        }

        /// <summary>
        /// Calls to get more data from the server or database and adds it to <see cref="EntityBrowserAdapter"/>.
        /// Executes in a separate, non-UI thread.
        /// </summary>
        private async void LoadMoreData()
        {
            string errorMessage = null;

            try
            {
                if (m_isUserSearchAction)
                {
                    // Timing covers only user searches; m_isUserSearchAction is reset in finally
                    // after each load.
                    m_stopwatch.Restart();
                }

                errorMessage = await m_adapter.LoadNextPage();

                if (m_isUserSearchAction)
                {
                    if (m_stopwatch.IsRunning)
                    {
                        m_stopwatch.Stop();
                    }

                    // A cancelled request is recognized by its description text and is tracked
                    // separately from a failure.
                    if (errorMessage == RestCallFailureReason.Cancelled.GetDescription())
                    {
                        ScMobileTracker.SendSearchDuration(m_stopwatch.Elapsed, TaskCompletionType.Cancelled);
                    }
                    else
                    {
                        ScMobileTracker.SendSearchDuration(m_stopwatch.Elapsed, string.IsNullOrEmpty(errorMessage) ? TaskCompletionType.Success : TaskCompletionType.Failure);
                    }

                }

                // Check if the activity hasn't been destroyed.
                if (this.Activity == null)
                {
                    // The fragment may be detached after the await; UI updates are then skipped,
                    // but the flags still reset in finally.
                    return;
                }

                // Update the UI Thread.
                this.Activity.RunOnUiThread(() =>
                {
                    try
                    {
                        m_swipeRefreshLayout.Refreshing = false;

                        if (string.IsNullOrEmpty(errorMessage))
                        {
                            // We have results, hide everything
                            HideAllLayouts();

                            // No results message
                            if (m_adapter.Count == 0)
                            {
                                // The list is hidden first, and the empty message appears only
                                // when the page produced no items.
                                DisplayEmptyListLayout();
                            }

                            // The adapter is notified on the UI thread, as Android requires.
                            m_adapter.NotifyDataSetChanged();

                            // Navigation listeners fire only after a successful load.
                            NavigationOccurred?.Invoke(m_adapter.ViewModel.CurrentLevel, m_adapter.ViewModel.NavigatedParentEntity);
                        }
                        else
                        {
                            // Show the error panel and the error message
                            DisplayErrorLayout(errorMessage);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Logger.TraceError(ex);
                    }
                });
            }
            catch (System.Exception ex)
            {
                Logger.TraceError(ex);
            }
            finally
            {
                // We're done, reset the flags
                m_loading = false;
                // Runs once the async body has finished or failed. m_loading is written outside
                // m_lock, so the next load may start before the UI update is posted.
                m_isUserSearchAction = false;
            }
        }

        /// <summary>
        /// Gets the next page for the view model and update the list when we have new data.
        /// </summary>
        private void LoadNextPage(bool reset = false)
        {
            lock (m_lock)
            {
                if (m_loading)
                {
                    // Overlapping requests are dropped, including refreshes asked for during a
                    // load.
                    return;
                }

                // m_loading is set under the lock so that only one caller can start a load.
                m_loading = true;

                if (reset)
                {
                    // A reset clears existing items before the first page is requested.
                    m_adapter.Clear();
                    // The list reflects the cleared data immediately.
                    m_adapter.NotifyDataSetChanged();
                }

                // Show the progress footer.
                DisplayLoadingLayout();

                // Launch a non-UI thread.
                Task.Factory.StartNew(LoadMoreData)
                    .ContinueWith(
                        (t) => { Logger.TraceError(t.Exception); },
                        TaskContinuationOptions.OnlyOnFaulted);
            }
        } 

        #endregion
    }
}
