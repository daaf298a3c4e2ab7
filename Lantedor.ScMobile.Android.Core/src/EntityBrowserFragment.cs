using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Lantedor.Mobile.Core.Android;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.Tracking;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Base class for the entity browser fragments.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces")]
    public class EntityBrowserFragment : global::Android.Support.V4.App.ListFragment, global::Android.Widget.AbsListView.IOnScrollListener, IEntityBrowser
    {
        #region Fields

        private const string ErrorMessageFormat = "{0}. {1}.";

        private readonly Stopwatch m_stopwatch = new Stopwatch();

        private EntityBrowserAdapter m_adapter;

        private String m_emptyAreaMessage;

        private IEntityBrowserViewModel m_viewModel;

        private bool m_isUserSearchAction;

        // References to UI components in layout
        private LinearLayout m_emptyListLayout;

        private TextView m_emptyListTextView;

        private LinearLayout m_errorLayout;

        private String m_errorMessageEnd;

        private TextView m_errorTextView;

        private TextView m_filterText;

        private bool m_loading;

        private object m_lock = new object();

        private LinearLayout m_loadingLayout;

        private string m_noSearchResults;

        private string m_noSearchToastMessageFormat;

        private string m_queryString = string.Empty;

        private View m_rootView;

        private string m_searchToastMessageFormat;

        private SearchView m_searchView;

        private SwipeRefreshLayout m_swipeRefreshLayout;

        /// <summary>
        /// Gets or sets the scmobiletracker.
        /// </summary>
        [Dependency]
        private IScMobileTracker ScMobileTracker { get; set; }

        #endregion Fields

        #region Delegates

        /// <summary>
        /// Represents a method that is notified when the browser detects a navigation change.
        /// </summary>
        /// <param name="entity">The navigation target.</param>
        public delegate void NavigationStartedDelegate(IEntity entity);

        #endregion Delegates

        #region Events

        /// <summary>
        /// Notifies subscribers when a navigation is started.
        /// </summary>
        public event NavigationStartedDelegate NavigationStarted;

        /// <summary>
        /// Occurs when the user searches text in the search box.
        /// </summary>
        public event EventHandler SearchActivated;

        #endregion Events
        #region Methods

        /// <summary>
        /// Initialize the action bar with the search view in it.
        /// </summary>
        /// <param name="menu">The menu.</param>
        /// <param name="inflater">The inflater.</param>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // ScMobileTracker is used only for timed searches, and those need the search view
            // created here, so resolving dependencies here comes before any use.
            this.ResolveAllDependencies();
            inflater.Inflate(Resource.Menu.search_menu, menu);
            View actionView = MenuItemCompat.GetActionView(menu.FindItem(Resource.Id.SearchMenuItem));
            this.m_searchView = global::Android.Runtime.Extensions.JavaCast<SearchView>(actionView);
            this.m_searchView.QueryTextSubmit += this.OnSearchTextSubmitted;
            this.m_searchView.Close += this.OnSearchTextClosed;
            this.m_searchView.SearchClick += this.OnSearchTextClicked;
            this.m_searchView.QueryTextFocusChange += this.OnSearchTextFocusChanged;

            View filterTextElement = MenuItemCompat.GetActionView(menu.FindItem(Resource.Id.FilterValue));
            this.m_filterText = global::Android.Runtime.Extensions.JavaCast<TextView>(filterTextElement);
            // ActivateFilterLabel throws if either view is missing, so both lookups above must
            // succeed first.
            this.ActivateFilterLabel();
            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Called when the application is about to be put in background. We can no longer safely handle complex request, and we must discard them.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();
            try
            {
                // Exceptions from cancelling are logged and not rethrown, so OnStop still
                // completes.
                this.m_adapter.ViewModel.CancelCurrentRequest();
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
        }

        /// <summary>
        /// Invoked when the user restarts the application. We clear the cache and fetch data again. If the tablet is rotated or a resume happens, we will use
        /// the last updated data.
        /// </summary>
        public override void OnStart()
        {
            Logger.TraceInformation(@"EntityBrowserFragment - OnStart");
            base.OnStart();
            // The cache is cleared on every start, so coming back to the app always fetches again.
            // Refresh then reloads from the first page.
            this.m_viewModel.ClearAllCachedData();

            // Reload data if the list is empty.
            this.Refresh();
        }

        /// <summary>
        /// Called when scrolling list.
        /// </summary>
        /// <param name="view" />
        /// <param name="firstVisibleItem">The first visible item.</param>
        /// <param name="visibleItemCount">The visible item count.</param>
        /// <param name="totalItemCount">The total item count.</param>
        public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {
            // Loads the next page only when the last row is visible, at least one row exists, no
            // load is running, and fewer rows are shown than TotalEntities. Example: rows 40 to 49
            // visible out of 50 (40 + 10 = 50) with TotalEntities 120 triggers a load. With
            // TotalEntities 50 it does not.
            if (firstVisibleItem + visibleItemCount == totalItemCount && totalItemCount > 0 && !this.m_loading && totalItemCount < this.m_adapter.ViewModel.TotalEntities)
            {
                this.LoadNextPage();
            }
        }

        /// <summary>
        /// Called on scroll state changed.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="scrollState">State of the scroll.</param>
        public void OnScrollStateChanged(AbsListView view, global::Android.Widget.ScrollState scrollState)
        {
        }

        /// <summary>
        /// Called when retrying the last operation.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void OnRetryLastOperation(object sender, EventArgs args)
        {
            // Retrying continues paging (reset false), so rows loaded before the error are kept.
            this.LoadNextPage(false);
        }

        /// <summary>
        /// Search text clicked
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void OnSearchTextClicked(object sender, EventArgs args)
        {
            this.TriggerSearchActivatedEvent();
            this.ActivateFilterLabel();
        }

        /// <summary>
        /// Searc text closed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="Android.Widget.SearchView.CloseEventArgs" /> instance containing the event data.</param>
        private void OnSearchTextClosed(object sender, SearchView.CloseEventArgs args)
        {
            this.ApplySearchCriteria();
            // Handled = false lets the SearchView carry out its normal close behaviour after the
            // criteria are applied.
            args.Handled = false;
        }

        /// <summary>
        /// Search text focused.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="View.FocusChangeEventArgs"/> instance containing the event data.</param>
        private void OnSearchTextFocusChanged(object sender, View.FocusChangeEventArgs args)
        {
            // m_searchView is nulled in OnDestroyView, so a focus event arriving after that does
            // nothing.
            if (this.m_searchView == null)
            {
                return;
            }

            this.TriggerSearchActivatedEvent();
            this.ApplySearchCriteria();
        }

        /// <summary>
        /// When the user submits the text.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="Android.Widget.SearchView.QueryTextSubmitEventArgs" /> instance containing the event data.</param>
        private void OnSearchTextSubmitted(object sender, SearchView.QueryTextSubmitEventArgs args)
        {
            // Set before ApplySearchCriteria so that the load it starts is timed. The flag is
            // cleared when the next load finishes.
            this.m_isUserSearchAction = true;
            this.ApplySearchCriteria();
            // Handled = true stops the SearchView from running its own default submit action.
            args.Handled = true;
        }

        /// <summary>
        /// The swipe pull down has been triggered
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void OnSwipeToRefresh(object sender, EventArgs e)
        {
            // Pull-to-refresh clears only the current navigation level's cache, unlike OnStart,
            // which clears everything.
            this.m_viewModel.ClearCachedDataOnCurrentNavigationLevel();
            this.Refresh();
        }

        /// <summary>
        /// Hides all layouts and displays the layout with empty list
        /// </summary>
        public void DisplayEmptyListLayout()
        {
            // m_lock is a Monitor lock, which the same thread can re-enter. That is why these
            // methods can call HideAllLayouts while holding it.
            lock (this.m_lock)
            {
                this.HideAllLayouts();

                // When there is no search results we want to activate the proper message to the user.
                if (string.IsNullOrEmpty(this.m_queryString))
                {
                    // With no query the empty-area text is shown; with any query the no-results
                    // text is shown.
                    this.m_emptyListTextView.Text = this.m_emptyAreaMessage;
                }
                else
                {
                    this.m_emptyListTextView.Text = this.m_noSearchResults;
                }

                this.m_emptyListLayout.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Hides all layouts and displays the layout with an error message
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        public void DisplayErrorLayout(string errorMessage)
        {
            lock (this.m_lock)
            {
                this.HideAllLayouts();
                // Positioned after HideAllLayouts has reset the list margin, so the margin
                // reflects only this layout.
                this.AdjustLayoutPositions(this.m_errorLayout);
                this.m_errorLayout.Visibility = ViewStates.Visible;

                // Building the error message information
                string message = string.Format(CultureInfo.InvariantCulture, EntityBrowserFragment.ErrorMessageFormat, errorMessage, this.m_errorMessageEnd);
                // With ErrorMessageFormat, the message "Timeout" and the retry text "Tap to retry"
                // give "Timeout. Tap to retry.".
                this.m_errorTextView.Text = message;
            }
        }

        /// <summary>
        /// Hides all layouts and displays the layout with 'loading' message
        /// </summary>
        public void DisplayLoadingLayout()
        {
            lock (this.m_lock)
            {
                this.HideAllLayouts();

                this.AdjustLayoutPositions(this.m_loadingLayout);
                this.m_loadingLayout.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Hides the all layouts
        /// </summary>
        public void HideAllLayouts()
        {
            lock (this.m_lock)
            {
                // Each LayoutParameters read returns a new wrapper, and disposing it releases only
                // that wrapper. The params object stays attached to the view.
                using (RelativeLayout.LayoutParams lp = (RelativeLayout.LayoutParams)this.m_swipeRefreshLayout.LayoutParameters)
                {
                    // Remove the bottom margin used to ensure that last item will be visible when the error or loading layout is activated
                    lp.BottomMargin = 0;
                }

                this.m_loadingLayout.Visibility = ViewStates.Gone;
                this.m_errorLayout.Visibility = ViewStates.Gone;
                this.m_emptyListLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Initializes the fragment with the specified view model.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        /// <param name="adapter">The adapter.</param>
        public void Initialize(IEntityBrowserViewModel viewModel, EntityBrowserAdapter adapter)
        {
            // Re-initializing with the same view model keeps the current adapter. A different view
            // model replaces both the adapter and ListAdapter.
            if (this.m_viewModel == null || this.m_viewModel != viewModel)
            {
                this.m_viewModel = viewModel;
                this.m_adapter = adapter;
                this.ListAdapter = this.m_adapter;
            }
        }

        /// <summary>
        /// Called when the activity that owns this fragment has been created.
        /// </summary>
        /// <param name="savedInstanceState">The saved instance state.</param>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // Search content retrieved once
            this.m_errorMessageEnd = Application.Context.GetString(Resource.String.MessageEntityBrowserRetry);
            this.m_searchToastMessageFormat = Application.Context.GetString(Resource.String.LabelSearchToastMessage);
            this.m_noSearchToastMessageFormat = Application.Context.GetString(Resource.String.LabelNoSearchToastMessage);
            this.m_noSearchResults = Application.Context.GetString(Resource.String.LabelNoSearchResultsMessage);
            this.m_emptyAreaMessage = Application.Context.GetString(Resource.String.LabelEmptyArea);

            // Activity often doesn't exist until after Fragment.OnCreate is complete, so we place code which is dependent on specific Activity here.
            this.ListView.TextFilterEnabled = false;

            // Adds widgets to the layout
            this.m_swipeRefreshLayout = this.m_rootView.FindViewById<SwipeRefreshLayout>(Resource.Id.EntityBrowserRefresher);
            this.m_emptyListLayout = this.m_rootView.FindViewById<LinearLayout>(Resource.Id.EmptyListLayout);
            this.m_emptyListTextView = this.m_rootView.FindViewById<TextView>(Resource.Id.EmptyListTextView);
            this.m_loadingLayout = this.m_rootView.FindViewById<LinearLayout>(Resource.Id.LoadingLayout);
            this.m_errorLayout = this.m_rootView.FindViewById<LinearLayout>(Resource.Id.ErrorLayout);
            // The error text is looked up inside the error layout, not the root view.
            this.m_errorTextView = this.m_errorLayout.FindViewById<TextView>(Resource.Id.ErrorText);

            // Some layout gets multiple sizes depending on state (error message on one or two lines).
            // Hide them in OnResume.
            this.HideAllLayouts();

            // Pull to refresh and retry actions
            ImageView errorImage = this.m_rootView.FindViewById<ImageView>(Resource.Id.ErrorImage);
            errorImage.SetImageResource(Resource.Drawable.error);

            this.m_swipeRefreshLayout.SetColorScheme(
                Resource.Color.lantedor_mobile_darkbluegray_100Percent,
                Resource.Color.lantedor_mobile_purple_100Percent,
                Resource.Color.lantedor_mobile_gray2_100Percent,
                Resource.Color.lantedor_mobile_green_100Percent);

            this.m_swipeRefreshLayout.Refresh += this.OnSwipeToRefresh;
            this.m_errorLayout.Click += this.OnRetryLastOperation;

            // The fragment is its own scroll listener, and OnScroll drives paging. The listener is
            // cleared in OnDestroyView.
            this.ListView.SetOnScrollListener(this);
        }

        /// <summary>
        /// Called when the associated view is about to be destroyed.
        /// </summary>
        public override void OnDestroyView()
        {
            // Be extra careful to remove event handlers.
            if (this.m_emptyListLayout != null)
            {
                this.m_emptyListLayout.Dispose();
                this.m_emptyListLayout = null;
            }

            if (this.m_emptyListTextView != null)
            {
                this.m_emptyListTextView.Dispose();
                this.m_emptyListTextView = null;
            }

            if (this.m_loadingLayout != null)
            {
                this.m_loadingLayout.Dispose();
                this.m_loadingLayout = null;
            }

            if (this.m_errorLayout != null)
            {
                // The handlers are removed before disposing, so the views no longer call back into
                // this fragment.
                this.m_errorLayout.Click -= this.OnRetryLastOperation;
                this.m_errorLayout.Dispose();
                this.m_errorLayout = null;
            }

            if (this.m_errorTextView != null)
            {
                this.m_errorTextView.Dispose();
                this.m_errorTextView = null;
            }

            if (this.m_swipeRefreshLayout != null)
            {
                this.m_swipeRefreshLayout.Refresh -= this.OnSwipeToRefresh;
                this.m_swipeRefreshLayout.Dispose();
                this.m_swipeRefreshLayout = null;
            }

            if (this.m_searchView != null)
            {
                this.m_searchView.Dispose();
                this.m_searchView = null;
            }

            if (this.m_rootView != null)
            {
                this.m_rootView.Dispose();
                this.m_rootView = null;
            }

            this.ListAdapter = null;
            this.ListView.SetOnScrollListener(null);
            this.ListView.Dispose();

            if (this.m_adapter != null)
            {
                this.m_adapter.Dispose();
                this.m_adapter = null;
            }

            base.OnDestroyView();
            GC.Collect();
        }

        /// <summary>
        /// Calling the Navigate Back interface allow us go back from current navigation level on a Device.
        /// Navigaion level examples: Area, Door, or CameraGroup.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1623:PropertySummaryDocumentationMustMatchAccessors", Justification = "Summary is correct. The documentation analyzer is broken.")]
        public void NavigateBack()
        {
            // The list reloads only when the view model reports that the level changed.
            if (this.m_adapter.ViewModel.NavigateBack())
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Navigates to root.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1623:PropertySummaryDocumentationMustMatchAccessors", Justification = "Summary is correct. The documentation analyzer is broken.")]
        public void NavigateToRoot()
        {
            // Before Initialize there is no adapter, so this does nothing.
            if (this.m_adapter?.ViewModel?.NavigateToRoot() == true)
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Called to have the fragment instantiate its user interface view.
        /// </summary>
        /// <param name="inflater">The inflater.</param>
        /// <param name="container">The container.</param>
        /// <param name="savedInstanceState">Last known state of the saved instance.</param>
        /// <returns>A <see cref="Android.Views.View"/> for the fragment UI.</returns>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            this.m_rootView = inflater.Inflate(Resource.Layout.entitybrowser, container, false);
            this.HasOptionsMenu = true;
            return this.m_rootView;
        }

        /// <summary>
        /// Reloads data by rewinding the stack
        /// </summary>
        public void Refresh()
        {
            try
            {
                // The Root navigation level will have null parent entity showing all sites.
                if (this.NavigationStarted != null)
                {
                    // Subscribers learn about the navigation level before its load starts.
                    this.NavigationStarted(this.m_adapter.ViewModel.ParentEntity);
                }

                // Every refresh restarts from the first page with an emptied adapter, unless a
                // load is already running, in which case it is skipped.
                this.LoadNextPage(true);
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
        }

        /// <summary>
        /// Adjusts layout positions when there are items in the list and a error layout or loading layout as to be displayed
        /// </summary>
        /// <param name="layout">The layout.</param>
        private void AdjustLayoutPositions(LinearLayout layout)
        {
            try
            {
                using (RelativeLayout.LayoutParams lp = (RelativeLayout.LayoutParams)layout.LayoutParameters)
                {
                    using (RelativeLayout.LayoutParams layoutRefreshParam = (RelativeLayout.LayoutParams)this.m_swipeRefreshLayout.LayoutParameters)
                    {
                        // When rows are present, the bar is pinned to the bottom and the list gets
                        // a bottom margin equal to the bar's height, so the last row stays visible
                        // above it. With no rows, the bar sits at the top with a 2-pixel margin
                        // and the list needs no margin.
                        if (this.m_adapter.Count > 0)
                        {
                            // New params are built so that no rule from the earlier params carries
                            // over. Only Width and Height are copied.
                            var layoutParams = new RelativeLayout.LayoutParams(lp.Width, lp.Height);
                            layoutParams.AddRule(LayoutRules.AlignParentBottom);
                            layout.LayoutParameters = layoutParams;
                            layoutRefreshParam.BottomMargin = lp.Height; // Avoid the content from being hidden behind the 'loading' and 'error' layout.
                        }
                        else
                        {
                            var layoutParams = new RelativeLayout.LayoutParams(lp.Width, lp.Height);
                            layoutParams.AddRule(LayoutRules.AlignParentTop);
                            layoutParams.TopMargin = 2;
                            layout.LayoutParameters = layoutParams;
                            layoutRefreshParam.BottomMargin = 0; // No need for the margin since we are in the empty list case.
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
        }

        /// <summary>
        /// Uses the user input (coming from the Search Box), to filter the situation in the Entity Browser.
        /// </summary>
        private void ApplySearchCriteria()
        {
            lock (this.m_lock)
            {
                try
                {
                    string previousSearchCriteria = this.m_queryString;
                    string currentSearchCriteria = this.m_searchView.Query;

                    // Process search criteria only if different from the previous one
                    if (string.CompareOrdinal(currentSearchCriteria, previousSearchCriteria) == 0)
                    {
                        return;
                    }

                    // Cache new search
                    this.m_queryString = currentSearchCriteria;
                    this.TriggerSearchActivatedEvent();

                    // Show message
                    if (string.IsNullOrEmpty(this.m_queryString))
                    {
                        string message = this.m_noSearchToastMessageFormat;
                        Toast.MakeText(this.Activity, message, ToastLength.Short).Show();
                    }
                    else
                    {
                        // m_searchToastMessageFormat is a format string that takes the query as
                        // {0}.
                        string message = string.Format(CultureInfo.InvariantCulture, this.m_searchToastMessageFormat, currentSearchCriteria);
                        Toast.MakeText(this.Activity, message, ToastLength.Short).Show();

                        // Hide keyboard
                        InputMethodManager inputManager = (InputMethodManager)this.Activity.GetSystemService(Context.InputMethodService);
                        inputManager.HideSoftInputFromWindow(this.m_searchView.WindowToken, HideSoftInputFlags.None);

                        // Remove cursor from searchView.
                        this.m_searchView.ClearFocus();
                    }

                    // Refresh screen
                    this.Refresh();
                }
                catch (Exception e)
                {
                    // Cleared so that the failed search is not timed by some later load.
                    this.m_isUserSearchAction = false;

                    // nothing to do since it may be just intermittent jank
                    Logger.TraceError("Exception while handling search " + e);
                }

                // Reached when the query changed or an exception was caught. An unchanged query
                // returns before this line and leaves the label as it was.
                this.ActivateFilterLabel();
            }
        }

        /// <summary>
        /// Refreshes the data
        /// </summary>
        private async void LoadMoreData()
        {
            string errorMessage = null;

            try
            {
                // Only loads started by a submitted search are timed. m_isUserSearchAction is
                // cleared in finally, so paging and refreshes after it are not timed.
                if (this.m_isUserSearchAction)
                {
                    this.m_stopwatch.Restart();
                }

                errorMessage = await this.m_adapter.LoadNextPage(this.m_queryString);

                if (this.m_isUserSearchAction)
                {
                    if (this.m_stopwatch.IsRunning)
                    {
                        this.m_stopwatch.Stop();
                    }

                    // A cancellation is recognised only by comparing the returned text with the
                    // description of RestCallFailureReason.Cancelled. That text must stay the one
                    // LoadNextPage returns on cancel.
                    if (errorMessage == RestCallFailureReason.Cancelled.GetDescription())
                    {
                        // If cancelled due to other search request, results are invalid so do not track timing.
                        this.ScMobileTracker.SendSearchDuration(this.m_stopwatch.Elapsed, TaskCompletionType.Cancelled);
                    }
                    else if (!string.IsNullOrEmpty(errorMessage))
                    {
                        // If error occurred, we should not log a valid search. So log tracking type as error.
                        this.ScMobileTracker.SendSearchDuration(this.m_stopwatch.Elapsed, TaskCompletionType.Error);
                    }
                    else
                    {
                        // Search completed without error, so timing should be tracked.
                        this.ScMobileTracker.SendSearchDuration(this.m_stopwatch.Elapsed, TaskCompletionType.Success);
                    }
                }

                // By the time the await ends, the fragment may have been detached. With no
                // Activity, the views are left untouched.
                if (this.Activity == null)
                {
                    return;
                }

                // The load was started from a thread-pool task, so the code after the await may
                // run off the UI thread. All view updates are therefore posted to the main thread.
                MainThreadHelper.Post(() =>
                {
                    try
                    {
                        this.m_swipeRefreshLayout.Refreshing = false;

                        // A null or empty message means success. Any other text goes to the error
                        // layout, and clicking that layout retries.
                        if (string.IsNullOrEmpty(errorMessage))
                        {
                            // This also removes the bottom list margin that AdjustLayoutPositions
                            // added for the loading bar.
                            this.HideAllLayouts();

                            if (this.m_adapter.Count == 0)
                            {
                                this.DisplayEmptyListLayout();
                            }

                            this.m_adapter.NotifyDataSetChanged();
                        }
                        else
                        {
                            this.DisplayErrorLayout(errorMessage);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.TraceError(e);
                    }
                });
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
            finally
            {
                // This runs once the await completes or throws, which can be before the posted UI
                // update has run. A new page can be requested from that point on.
                this.m_loading = false;
                this.m_isUserSearchAction = false;
            }
        }

        /// <summary>
        /// method that ask for loading the next page
        /// </summary>
        /// <param name="reset">if set to <c>true</c> [reset].</param>
        private void LoadNextPage(bool reset = false)
        {
            lock (this.m_lock)
            {
                // m_loading prevents overlapping loads. A request made while a load runs is
                // dropped, not queued, and this includes a Refresh with reset. The flag is cleared
                // only in the finally block of LoadMoreData.
                if (this.m_loading)
                {
                    return;
                }

                this.m_loading = true;

                if (reset)
                {
                    this.m_adapter.Clear();
                    this.m_adapter.NotifyDataSetChanged();
                }

                // Show loading layout
                this.DisplayLoadingLayout();
                // LoadMoreData is async void, so this task finishes at its first await. The load
                // itself completes later, and m_loading stays set until then.
                Task t = Task.Factory.StartNew(() => this.LoadMoreData());
            }
        }

        /// <summary>
        /// Triggeres the search activated event.
        /// </summary>
        private void TriggerSearchActivatedEvent()
        {
            if (this.SearchActivated != null)
            {
                this.SearchActivated(this, null);
            }
        }

        /// <summary>
        /// Activates the filter label.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// When Search view is null. This implies that the action bar on the UI was not properly initialized
        /// or there is a problem with the SDK.
        /// </exception>
        private void ActivateFilterLabel()
        {
            SearchView searchView = this.m_searchView;

            if (searchView == null)
            {
                throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} is null", "m_searchView"));
            }

            TextView filterView = this.m_filterText;

            if (filterView == null)
            {
                throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} is null", "m_filterText"));
            }

            string queryString = this.m_queryString;
            // The label shows the active query only while the search view is collapsed
            // (iconified). While it is expanded, or when there is no query, the label is hidden
            // and emptied.
            if (string.IsNullOrEmpty(queryString) || !searchView.Iconified)
            {
                filterView.Visibility = ViewStates.Gone;
                filterView.Text = string.Empty;
            }
            else
            {
                filterView.Visibility = ViewStates.Visible;
                filterView.Text = queryString;
            }
        }
        #endregion Methods
    }
}
