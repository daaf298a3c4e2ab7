/*
 * List adapter that shows the view model's saved layouts, each with an entity-count label and a
 * marker on the layout currently selected. Row buttons reach this class through
 * ITextItemActionsManager, which it implements, to select, delete or start renaming a layout. The
 * adapter subscribes to selection, live/playback switch and saved-layout change messages, and each
 * one triggers a redraw on the main thread. While a layout is selected it also keeps the screen
 * on. The five subscription tokens are released in Dispose.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Android;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Android.Core.Common;
using Lantedor.ScMobile.Android.Core.ViewModels.SavedLayouts;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Common;

#endregion

namespace Lantedor.ScMobile.Android.Core.Controls.SavedLayoutsBrowser
{
    public class SavedLayoutsBrowserAdapter : ArrayAdapter<SavedTileLayoutModel>, ITextItemActionsManager
    {
        #region Fields

        private Activity m_context;
        private bool m_isEditMode;
        private ILayoutSelector m_layoutSelector;

        /// <summary>
        /// Source of both the rows and Count. GetView indexes the same Items list.
        /// </summary>
        private SavedLayoutsBrowserViewModel m_viewModel;

        protected readonly SubscriptionToken m_tokenLayoutSelected;

        protected readonly SubscriptionToken m_tokenLayoutUnselected;

        protected readonly SubscriptionToken m_tokenSwitchToLive;

        protected readonly SubscriptionToken m_tokenSwitchToPlayback;

        protected readonly SubscriptionToken m_tokenTileLayoutChanged;

        /// <summary>
        /// Each handler is stored for the adapter's lifetime next to its token. All five of them
        /// only call RefreshAfterSelectionUpdate.
        /// </summary>
        protected readonly MessageBusHandler<LayoutSelectedEvent> m_handlerLayoutSelected;

        protected readonly MessageBusHandler<LayoutUnselectedEvent> m_handlerLayoutUnselected;

        protected readonly MessageBusHandler<SwitchToLiveEvent> m_handlerSwitchToLive;

        protected readonly MessageBusHandler<SwitchToPlaybackEvent> m_handlerSwitchToPlayback;

        protected readonly MessageBusHandler<SavedTileLayoutChangedMessage> m_handlerTileLayoutChanged;

        #endregion

        #region Properties

        public override int Count
        {
            // Uses the view model's list, so Count matches the positions GetView indexes into.
            get { return m_viewModel.Items.Count; }
        }

        #endregion

        #region Public methods

        public SavedLayoutsBrowserAdapter(Activity context, SavedLayoutsBrowserViewModel viewModel)
            : base(context, Resource.Layout.savedlayoutsbrowser_listitem, viewModel.Items)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }

            this.ResolveAllDependencies();

            m_context = context;
            m_viewModel = viewModel;
            m_layoutSelector = viewModel.LayoutSelector;

            m_handlerLayoutSelected = new MessageBusHandler<LayoutSelectedEvent>((LayoutSelectedEvent e) => RefreshAfterSelectionUpdate());
            m_handlerLayoutUnselected = new MessageBusHandler<LayoutUnselectedEvent>((LayoutUnselectedEvent e) => RefreshAfterSelectionUpdate());
            m_handlerSwitchToLive = new MessageBusHandler<SwitchToLiveEvent>((SwitchToLiveEvent e) => RefreshAfterSelectionUpdate());
            m_handlerSwitchToPlayback = new MessageBusHandler<SwitchToPlaybackEvent>((SwitchToPlaybackEvent e) => RefreshAfterSelectionUpdate());
            m_handlerTileLayoutChanged = new MessageBusHandler<SavedTileLayoutChangedMessage>((SavedTileLayoutChangedMessage e) => RefreshAfterSelectionUpdate());

            // Four of the subscriptions go to the selector's bus. The layout-changed subscription
            // goes to the saved-layouts provider's own bus.
            m_tokenLayoutSelected = m_layoutSelector.EventsBus.Subscribe(m_handlerLayoutSelected);
            m_tokenLayoutUnselected = m_layoutSelector.EventsBus.Subscribe(m_handlerLayoutUnselected);
            m_tokenSwitchToLive = m_layoutSelector.EventsBus.Subscribe(m_handlerSwitchToLive);
            m_tokenSwitchToPlayback = m_layoutSelector.EventsBus.Subscribe(m_handlerSwitchToPlayback);
            m_tokenTileLayoutChanged = m_viewModel.SavedTileLayoutsProvider.MessageBus.Subscribe(m_handlerTileLayoutChanged);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if(disposing)
            {
                m_tokenLayoutSelected?.Dispose();
                m_tokenLayoutUnselected?.Dispose();
                m_tokenSwitchToLive?.Dispose();
                m_tokenSwitchToPlayback?.Dispose();

                // The provider-bus subscription is explicitly unsubscribed from that bus before
                // its token is disposed. The other four tokens are only disposed.
                if (m_tokenTileLayoutChanged != null)
                {
                    m_viewModel.SavedTileLayoutsProvider.MessageBus.Unsubscribe<SavedTileLayoutChangedMessage>(m_tokenTileLayoutChanged);
                    m_tokenTileLayoutChanged.Dispose();
                }
            }
        }

        /// <summary>
        /// An unknown id makes FindLayoutById return null, and that null is passed on to the view
        /// model. NotifyDataSetChanged then redraws the list.
        /// </summary>
        public void DeleteItem(Guid id)
        {
            var layout = FindLayoutById(id);
            m_viewModel.DeleteSavedLayout(layout);
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Row ids are simply positions, so an id refers to a different layout after a deletion
        /// shifts the rows.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            TextItemViewHolder viewHolder = null;

            // A fresh row is inflated only when there is no recycled view. Its holder is built
            // once with that position's layout id, hooked to the selector's bus and stored in Tag.
            // Recycled views reuse the holder from Tag.
            if (view == null)
            {
                view = m_context.LayoutInflater.Inflate(Resource.Layout.savedlayoutsbrowser_listitem, null);

                var itemTextView = view.FindViewById<TextView>(Resource.Id.EntityText);
                var renameButton = view.FindViewById<Button>(Resource.Id.RenameButton);
                var deleteButton = view.FindViewById<Button>(Resource.Id.DeleteButton);
                var itemLayout = view.FindViewById<RelativeLayout>(Resource.Id.SavedLayoutsBrowserItemLayout);
                var hiddenControlsLayout = view.FindViewById<RelativeLayout>(Resource.Id.ListItemControls);

                var entityNameText = view.FindViewById<TextView>(Resource.Id.EntityText);
                var entityNumberText = view.FindViewById<TextView>(Resource.Id.EntityNumberText);
                deleteButton.Text = this.Context.GetString(Resource.String.ButtonDelete);
                renameButton.Text = this.Context.GetString(Resource.String.ButtonRename);

                viewHolder = new TextItemViewHolder(m_viewModel.Items[position].LayoutId, itemLayout, itemTextView, hiddenControlsLayout,
                                               renameButton, deleteButton, entityNameText, this, entityNumberText);

                viewHolder.InitializeMessageBus(m_layoutSelector.EventsBus);

                view.Tag = viewHolder;
            }
            else
            {
                viewHolder = view.Tag as TextItemViewHolder;
            }

            if (viewHolder != null)
            {
                var item = m_viewModel.Items[position];

                viewHolder.ItemTextView.Text = item.Title;
                // The holder's id is reset on every call, because a recycled holder still carries
                // the id of the row it last showed.
                viewHolder.ItemId = item.LayoutId;

                var entityNumber = "";
                // Counts above 1 use the formatted label: an ActiveTileCount of 3 gives the count
                // string filled with 3. Both 0 and 1 fall through to the single-entity label.
                if (item.ActiveTileCount > 1)
                    entityNumber = string.Format(global::Android.App.Application.Context.GetString(Resource.String.LabelEntityCount), item.ActiveTileCount);
                else
                    entityNumber = global::Android.App.Application.Context.GetString(Resource.String.LabelEntitySingle);
                viewHolder.ItemNumberText.Text = entityNumber;
                // Collapses any rename/delete controls left revealed on a recycled row.
                viewHolder.HideControls();
            }

            var entitySelectorLayout = view.FindViewById<RelativeLayout>(Resource.Id.EntitySelected);

            // The selection marker is shown only on the row whose layout id equals the selector's
            // current selection. Every other row hides it, which also clears the marker from
            // recycled views.
            if (m_layoutSelector.SelectedItem != null && m_layoutSelector.SelectedItem.LayoutId.Equals(m_viewModel.Items[position].LayoutId))
            {
                entitySelectorLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                entitySelectorLayout.Visibility = ViewStates.Gone;
            }

            var itemLabel = view.FindViewById<TextView>(Resource.Id.EntityText);
            itemLabel.Text = m_viewModel.Items[position].Title;

            return view;
        }

        /// <summary>
        /// Edit mode blocks exactly one selection: the flag is cleared after every call, whether or
        /// not it blocked anything.
        /// </summary>
        public void SelectItem(Guid id)
        {
            var layout = FindLayoutById(id);

            if(!m_isEditMode)
            {
                m_layoutSelector.SelectItem(layout);
            }

            m_isEditMode = false;
        }

        public void SetEditMode()
        {
            m_isEditMode = true;
        }

        /// <summary>
        /// The parameters travel through the object relay under a fresh GUID key, and only that key
        /// goes into the intent. The receiving dialog retrieves the object by the key, the same way
        /// SaveLayout.OnCreate does.
        /// </summary>
        public void StartRenaming(Guid id)
        {
            var intentKey = Guid.NewGuid().ToString();
            var viewModel = new RenameLayoutDialogIntentParameters(FindLayoutById(id), m_layoutSelector);

            DependencyResolver.Container.Resolve<IObjectRelay>().Register(intentKey, viewModel, 15);
            var intentParameters = new List<IntentParameter> { new IntentParameter(IntentParameterType.RelayedObjectKey, intentKey) };
            m_viewModel.NavigationProvider.NavigateToActivity(DependencyResolver.Container.Resolve<ICommonViewsProvider>().RenameLayoutType, intentParameters, false);
        }

        #endregion

        #region Non-public methods

        /// <summary>
        /// Returns null when no layout in the view model has this id.
        /// </summary>
        private SavedTileLayoutModel FindLayoutById(Guid id)
        {
            return m_viewModel.Items.FirstOrDefault(x => x.LayoutId.Equals(id));
        }

        /// <summary>
        /// Bus messages may arrive off the UI thread, so the screen flag is set on the UI thread
        /// and the redraw is posted to the main thread. ObjectDisposedException and
        /// ArgumentException from NotifyDataSetChanged are swallowed, for example when the adapter
        /// has already been disposed by the time the post runs.
        /// </summary>
        private void RefreshAfterSelectionUpdate()
        {
            m_context.RunOnUiThread(SetFlagScreenOn);

            MainThreadHelper.Post(() =>
            {
                try
                {
                    NotifyDataSetChanged();
                }
                catch (ObjectDisposedException)
                {
                }
                catch (ArgumentException)
                {
                }
            });
        }

        /// <summary>
        /// Keeps the window's screen on while any layout is selected and clears the flag when none
        /// is.
        /// </summary>
        private void SetFlagScreenOn()
        {
            if(m_layoutSelector.SelectedItem != null)
            {
                m_context.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            }
            else
            {
                m_context.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
            }
        }

        #endregion
    }
}
