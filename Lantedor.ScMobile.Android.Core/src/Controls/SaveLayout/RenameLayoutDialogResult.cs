/*
 * Holds the outcome of a rename-layout dialog: whether a rename was asked for, the new name, and
 * the layout being renamed. Only the success flag can be changed after construction.
 */
#region Using Directives

using Lantedor.ScMobile.Core;

#endregion

namespace Lantedor.ScMobile.Android.Core.Controls.SaveLayout
{
    public class RenameLayoutDialogResult
    {
        public string NewLayoutName { get; private set; }

        public SavedTileLayoutModel OriginalLayout { get; private set; }

        public bool RenameLayoutRequested { get; private set; }

        public bool RenameLayoutSuccessful { get; set; }

        public RenameLayoutDialogResult(bool saveLayoutRequested, string layoutName, SavedTileLayoutModel originalLayout)
        {
            // The constructor parameter is named saveLayoutRequested, but it fills
            // RenameLayoutRequested.
            RenameLayoutRequested = saveLayoutRequested;
            NewLayoutName = layoutName;
            OriginalLayout = originalLayout;
        }
    }
}
