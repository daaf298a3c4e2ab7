namespace Lantedor.ScMobile.Android.Core
{
    using Lantedor.ScMobile.Android.Core.Controls.SavedLayoutsBrowser;
    using Lantedor.ScMobile.Core;

    /// <summary>
    /// What the rename layout dialog needs, handed over through the object relay: the layout to
    /// rename and the selector that shows it.
    /// </summary>
    public class RenameLayoutDialogIntentParameters
    {
        public RenameLayoutDialogIntentParameters(SavedTileLayoutModel savedTileLayout, ILayoutSelector layoutSelector)
        {
            SavedTileLayout = savedTileLayout;
            LayoutSelector = layoutSelector;
        }

        public SavedTileLayoutModel SavedTileLayout { get; private set; }

        public ILayoutSelector LayoutSelector { get; private set; }
    }
}
