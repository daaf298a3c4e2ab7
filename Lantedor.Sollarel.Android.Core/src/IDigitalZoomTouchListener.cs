namespace Lantedor.Sollarel.Android.Core
{
    using global::Android.Views;

    /// <summary>
    /// Receives the touches of a tile's video to drive the digital zoom, and the video state that
    /// tells whether zooming is possible.
    /// </summary>
    public interface IDigitalZoomTouchListener : View.IOnTouchListener
    {
        void OnVideoStateChanged(Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States.CameraTileStateType stateType);
    }
}
