/*
 * Bus message that LayoutSelector publishes when a layout becomes the current selection; it
 * carries the selected layout itself.
 */
#region Using Directives

using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Core;
using System;

#endregion

namespace Lantedor.ScMobile.Android.Core.Controls.SavedLayoutsBrowser
{
    public class LayoutSelectedEvent : InternalMessage
    {
        #region Properties

        public SavedTileLayoutModel SelectedTileLayout { get; private set; }

        #endregion

        #region Public methods

        public LayoutSelectedEvent(object sender, SavedTileLayoutModel selectedTileLayout) : base(sender)
        {
            // Rejecting null here means handlers can read SelectedTileLayout without checking it
            // for null.
            if (selectedTileLayout == null)
            {
                throw new ArgumentNullException("selectedTileLayout");
            }

            SelectedTileLayout = selectedTileLayout;
        }

        #endregion
    }
}
