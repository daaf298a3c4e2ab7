using System;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core.Common;

namespace Lantedor.ScMobile.Android.Core.Controls.SavedLayoutsBrowser
{
    /// <summary>
    /// One row of the saved layouts browser: a tap selects the layout, a long tap shows the rename
    /// and delete buttons of the row. The buttons hide again when another layout is selected.
    /// </summary>
    public class TextItemViewHolder : Java.Lang.Object
    {
        /// <summary>
        /// Receives every tap on this row, keyed by ItemId.
        /// </summary>
        private readonly ITextItemActionsManager m_actionsManager;
        private SubscriptionToken m_tokenLayoutSelected;

        public TextItemViewHolder(Guid itemId, RelativeLayout itemLayout, TextView itemTextView, RelativeLayout hiddenControlsLayout,
            Button renameButton, Button deleteButton, TextView itemNameText, ITextItemActionsManager actionsManager, TextView itemNumberText)
        {
            ItemId = itemId;
            ItemLayout = itemLayout;
            ItemTextView = itemTextView;
            HiddenControlsLayout = hiddenControlsLayout;
            RenameButton = renameButton;
            DeleteButton = deleteButton;
            ItemNameText = itemNameText;
            ItemNumberText = itemNumberText;
            m_actionsManager = actionsManager;

            // Handlers are attached once per holder. ItemId is read when the tap happens, so
            // reassigning it for a reused row redirects the taps.
            ItemLayout.Click += (s, e) => m_actionsManager.SelectItem(ItemId);
            ItemLayout.LongClick += OnItemLayoutLongClick;
            // The buttons hide before the action runs, so the row leaves edit mode whichever
            // action is chosen.
            RenameButton.Click += (s, e) => { HideControls(); m_actionsManager.StartRenaming(ItemId); };
            DeleteButton.Click += (s, e) => { HideControls(); m_actionsManager.DeleteItem(ItemId); };
        }

        public Guid ItemId { get; set; }

        public RelativeLayout ItemLayout { get; private set; }

        public TextView ItemTextView { get; private set; }

        public RelativeLayout HiddenControlsLayout { get; private set; }

        public Button RenameButton { get; private set; }

        public Button DeleteButton { get; private set; }

        public TextView ItemNameText { get; private set; }

        public TextView ItemNumberText { get; private set; }

        public void InitializeMessageBus(IMessageBus eventsBus)
        {
            // Post moves HideControls onto the UI thread, whichever thread publishes the event.
            m_tokenLayoutSelected = eventsBus.Subscribe(new MessageBusHandler<LayoutSelectedEvent>(e => ItemLayout.Post(HideControls)));
        }

        public void HideControls()
        {
            HiddenControlsLayout.Visibility = ViewStates.Gone;
        }

        public void ShowControls()
        {
            HiddenControlsLayout.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// A long tap switches the row to edit mode: the next tap on it does not select.
        /// </summary>
        private void OnItemLayoutLongClick(object sender, View.LongClickEventArgs e)
        {
            m_actionsManager.SetEditMode();
            ShowControls();
            // Marking the long tap handled keeps it from also raising Click, which would select
            // the item.
            e.Handled = true;
        }

        protected override void Dispose(bool disposing)
        {
            // Null when InitializeMessageBus was never called.
            m_tokenLayoutSelected?.Dispose();
            base.Dispose(disposing);
        }
    }
}
