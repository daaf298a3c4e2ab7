using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core;
using System;

namespace Lantedor.ScMobile.Android.Core.Controls.SavedLayoutsBrowser
{
    /// <summary>
    /// Selector interface that all selectors (single/multi) must implement.
    /// </summary>
    public interface ILayoutSelector
    {
        /// <summary>
        /// The selected layout, otherwise null.
        /// </summary>
        SavedTileLayoutModel SelectedItem { get; }

        /// <summary>
        /// Returns a string representation of the internal state.
        /// </summary>
        /// <returns></returns>
        string GetStateData();

        /// <summary>
        /// Force selection of an item.
        /// </summary>
        /// <param name="item"></param>
        void SelectItem(SavedTileLayoutModel item);

        /// <summary>
        /// Force selection of an item.
        /// </summary>
        /// <param name="layoutId"></param>
        void SelectItem(Guid layoutId);

        /// <summary>
        /// Forces unselection of all items.
        /// </summary>
        void UnselectItem();

        /// <summary>
        /// Forces unselection of an item.
        /// </summary>
        /// <param name="itemGuid"></param>
        void UnselectItem(Guid itemGuid);

        /// <summary>
        /// Receives events from this selector. Currently supported events:
        /// ItemSelectedMessage and ItemUnselectedMessage.
        /// </summary>
        IMessageBus EventsBus { get; }
    }
}
