using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Opengl;
using Android.Widget;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Backs a text field that offers saved items in a dropdown. Items may be a filtered subset,
    /// and DeleteItem also receives the EditText being edited.
    /// </summary>
    public interface IEditTextWithDropdownViewModel
    {
        /// <summary>
        /// Items to be displayed (can be affected by filtering)
        /// </summary>
        IList<EditTextDropdownItem> Items { get; }

        /// <summary>
        /// Remove a item from the list of "saved items" (where the text editor gets its data)
        /// </summary>
        bool DeleteItem(Guid itemId, EditText serverTextField);

        bool IsFriendlyNameValid(string server, string friendlyName);

        void SelectItem(EditTextDropdownItem item);

        void Refresh();

        void RenameItem(EditTextDropdownItem item, string newFriendlyName);
    }
}
