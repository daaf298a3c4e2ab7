namespace Lantedor.ScMobile.Android.Core
{
    using global::Android.Content;
    using Lantedor.ScMobile.Android.Phone;
    using Lantedor.ScMobile.Core;

    public class TileViewFactory : ITileViewFactory
    {
        /// <summary>
        /// Builds a Tile view based on a view model.
        /// </summary>
        /// <param name="context">The current context in which the layout will be created</param>
        /// <param name="viewModel">The view model used to create this view.</param>
        public ITileLayout BuildView(Context context, ITileViewModelWrapper viewModel)
        {
            
            // The PTZ interface is tested before the live one, so a wrapper implementing both gets
            // the PTZ layout. Any other view model yields null.
            if (viewModel is ILivePtzCameraTileViewModelWrapper)
            {
                return new LivePtzTileLayoutPhone(context);
            }
            else if (viewModel is ILiveCameraTileViewModelWrapper)
            {
                return new LiveTileLayoutPhone(context);
            }
            else if (viewModel is IPlaybackCameraTileViewModelWrapper)
            {
                return new PlaybackTileLayoutPhone(context);
            }

            return null;
        }
    }
}
