namespace Lantedor.ScMobile.Android.Core
{
    using Lantedor.Mobile.Core.Diagnostics;
    using Lantedor.Mobile.Core.Messaging;
    using Lantedor.ScMobile.Android.Core.Controls.SavedLayoutsBrowser;
    using Lantedor.ScMobile.Core.Common;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    /// Represents a fragment that displays a saved layout browser.
    /// </summary>
    public class SavedLayoutsBrowserFragment : global::Android.Support.V4.App.ListFragment
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SavedLayoutsBrowserFragment"/> class.
        /// </summary>
        public SavedLayoutsBrowserFragment()
            : base()
        {
            this.m_listAdapterIsInitialized = false;
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Handler for the saved tile layout changed message.
        /// </summary>
        protected MessageBusHandler<SavedTileLayoutChangedMessage> m_handlerTileLayoutChanged;

        /// <summary>
        /// Reference for unsubscribing.
        /// </summary>
        protected SubscriptionToken m_tokenTileLayoutChanged;

        #endregion Events

        #region Fields

        /// <summary>
        /// The layout displayed when the list is empty.
        /// </summary>
        private global::Android.Widget.LinearLayout m_emptyListLayout;

        /// <summary>
        /// When the list is empty, it contains the text to display.
        /// </summary>
        private string m_emptyListMessage;

        /// <summary>
        /// When the list is empty, it displays this text view.
        /// </summary>
        private global::Android.Widget.TextView m_emptyListTextView;

        /// <summary>
        /// The root view of this fragment.
        /// </summary>
        private global::Android.Views.View m_rootView;

        /// <summary>
        /// The viewmodel.
        /// </summary>
        private SavedLayoutsBrowserViewModel m_viewModel;

        /// <summary>
        /// A flag indicating that the list adapter is initialized.
        /// </summary>
        private bool m_listAdapterIsInitialized;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // The token only exists after Initialize, which sets m_viewModel in the same step,
                // so the bus can be reached here.
                if (this.m_tokenTileLayoutChanged != null)
                {
                    this.m_viewModel.SavedTileLayoutsProvider.MessageBus.Unsubscribe<SavedTileLayoutChangedMessage>(this.m_tokenTileLayoutChanged);
                    this.m_tokenTileLayoutChanged.Dispose();
                }

                // Cleared so that a second Dispose(true) does not unsubscribe or dispose the token
                // again.
                this.m_tokenTileLayoutChanged = null;
            }
        }

        /// <summary>
        /// Called when the associated view is about to be destroyed.
        /// </summary>
        public override void OnDestroyView()
        {
            // Releases the wrappers for the views found in OnCreateView and OnResume. Each field
            // is nulled so no disposed wrapper stays reachable through this fragment.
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

            if (this.m_rootView != null)
            {
                this.m_rootView.Dispose();
                this.m_rootView = null;
            }

            // The next view gets its adapter and empty-list views again in OnResume, so this
            // view's adapter is detached and released with its bus subscriptions.
            var adapter = this.ListAdapter as SavedLayoutsBrowserAdapter;
            this.ListAdapter = null;
            adapter?.Dispose();

            // The list view is released before base.OnDestroyView, while the fragment still holds
            // it.
            this.ListView.Dispose();

            this.m_listAdapterIsInitialized = false;

            base.OnDestroyView();
        }

        /// <summary>
        /// Only at this point can we fully initialize the list adapter. It will cause the list adapter to display
        /// data.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            // This runs once per fragment view, and only after Initialize has supplied a view model.
            // Later resumes keep the existing adapter. m_rootView must already be set by
            // OnCreateView, because the empty-list views are looked up inside it.
            if (this.m_viewModel != null && this.m_listAdapterIsInitialized == false)
            {
                this.m_emptyListMessage = global::Android.App.Application.Context.GetString(Resource.String.LabelEmptySavedLayoutsList);

                this.ListView.TextFilterEnabled = false; // Filtering is unaccessible in this mode.

                this.m_emptyListLayout = this.m_rootView.FindViewById<global::Android.Widget.LinearLayout>(Resource.Id.EmptyListLayout);
                this.m_emptyListTextView = this.m_rootView.FindViewById<global::Android.Widget.TextView>(Resource.Id.EmptyListTextView);

                this.ListAdapter = new SavedLayoutsBrowserAdapter(this.Activity, this.m_viewModel);

                this.ListView.LongClickable = true;

                // Sets the empty message's starting visibility from the current item count. It
                // needs both empty-list views found above.
                this.RefreshMessageForEmptyList(null);

                // The flag is set last, so an exception above leaves it false and the adapter is
                // built again on the next resume.
                this.m_listAdapterIsInitialized = true;
            }
        }

        /// <summary>
        /// Called when the fragment is visible to the user and actively running.
        /// </summary>
        public override void OnStart()
        {
            Logger.TraceInformation("SavedLayoutsBrowserFragment - OnStart");
            base.OnStart();
        }

        /// <summary>
        /// Initializes with the specified view model.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public void Initialize(SavedLayoutsBrowserViewModel viewModel)
        {
            // Calling Initialize again with the same view model does nothing, so each view model
            // gets a single subscription.
            if (this.m_viewModel == null || this.m_viewModel != viewModel)
            {
                this.m_viewModel = viewModel;

                // Subscribe to the message indicating that the saved tile layouts changed.
                this.m_handlerTileLayoutChanged = new MessageBusHandler<SavedTileLayoutChangedMessage>(message => this.RefreshMessageForEmptyList(message));
                // The token is kept so Dispose can unsubscribe from the same message bus.
                this.m_tokenTileLayoutChanged = this.m_viewModel.SavedTileLayoutsProvider.MessageBus.Subscribe(this.m_handlerTileLayoutChanged);
            }
        }

        /// <summary>
        /// Called to have the fragment instantiate its user interface view.
        /// </summary>
        /// <param name="inflater">The inflater.</param>
        /// <param name="container">The container.</param>
        /// <param name="savedInstanceState">Last known state of the saved instance.</param>
        /// <returns>A <see cref="Android.Views.View"/> for the fragment UI.</returns>
        public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState)
        {
            // Inflated without attaching to the container (false), because the fragment manager
            // adds the returned view itself.
            this.m_rootView = inflater.Inflate(Resource.Layout.savedlayoutsbrowser, container, false);
            // With HasOptionsMenu set, the host calls OnCreateOptionsMenu for this fragment.
            this.HasOptionsMenu = true;
            return this.m_rootView;
        }

        /// <summary>
        /// Shows the empty list layout and the related message.
        /// </summary>
        private void DisplayEmptyListLayout()
        {
            this.m_emptyListTextView.Text = this.m_emptyListMessage;
            this.m_emptyListLayout.Visibility = global::Android.Views.ViewStates.Visible;
        }

        /// <summary>
        /// Hides the empty list layout.
        /// </summary>
        private void HideEmptyListMessage()
        {
            this.m_emptyListLayout.Visibility = global::Android.Views.ViewStates.Gone;
        }

        /// <summary>
        /// Lists are empty if: The view model is not yiedled any item, OR the item that would be there would be
        /// about to disappear.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>If the list would be empty after this message (if any) is processed.</returns>
        private bool ListIsEmpty(SavedTileLayoutChangedMessage message)
        {
            // A null message means there is no pending change, which is how OnResume calls it. The
            // answer then rests only on the current item count.
            if (message == null)
            {
                return this.m_viewModel.Items.Count == 0;
            }

            // With no items and nothing added, this message cannot make the list non-empty.
            if (this.m_viewModel.Items.Count == 0 && message.AddedSavedLayouts.Count == 0)
            {
                return true;
            }

            // Items is read as the state before the message is applied. When exactly one item is
            // shown and the message removes its LayoutId, the list becomes empty once the change
            // is processed.
            if (this.m_viewModel.Items.Count == 1 && message.RemovedSavedLayouts.Contains(this.m_viewModel.Items[0].LayoutId))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Chooses to show the empty list layout and message appropriately for the list's context.
        /// </summary>
        /// <param name="message">The message.</param>
        private void RefreshMessageForEmptyList(SavedTileLayoutChangedMessage message)
        {
            if (this.m_emptyListLayout == null || this.m_emptyListTextView == null)
            {
                return;
            }

            if (this.ListIsEmpty(message))
            {
                this.DisplayEmptyListLayout();
                return;
            }

            this.HideEmptyListMessage();
        }

        #endregion Methods
    }
}
