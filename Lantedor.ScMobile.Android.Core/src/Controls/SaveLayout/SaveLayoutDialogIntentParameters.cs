namespace Lantedor.ScMobile.Android.Core
{
    using Lantedor.ScMobile.Android.Core.Controls.SavedLayoutsBrowser;
    using Lantedor.ScMobile.Core;

    /// <summary>
    /// What the save layout dialog needs, handed over through the object relay: the state of the
    /// tiles to save and the selector that shows the saved layouts.
    /// </summary>
    public class SaveLayoutDialogIntentParameters
    {
        public SaveLayoutDialogIntentParameters(TileStateModel[] tileState, ILayoutSelector layoutSelector)
        {
            TileState = tileState;
            LayoutSelector = layoutSelector;
        }

        public TileStateModel[] TileState { get; private set; }

        public ILayoutSelector LayoutSelector { get; private set; }
    }
}
