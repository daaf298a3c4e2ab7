namespace Lantedor.ScMobile.Android.Core
{
    using System;
    using global::Android.Content;
    using global::Android.Views;
    using Lantedor.ScMobile.Core;
    using Timer = System.Timers.Timer;

    /// <summary>
    /// The set-up half of <see cref="LiveTileLayout"/>: the converters the bindings use, the
    /// device-specific views (SpecializedInitialize inflates them) and the tile's own handlers.
    /// </summary>
    public abstract partial class LiveTileLayout
    {
        private void Initialize(Context context)
        {
            m_doubleClickSpan = TimeSpan.FromMilliseconds(DoubleClickDelayMs);
            m_controlsDisplayTimer = new Timer(ControlsTimerInterval);
            // Armed by OnSizeChanged only: the tile's size reaches the view model once a resize settles.
            m_timerChangeResOnViewResize = new System.Threading.Timer(OnResizedTimerCallback, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

            // The progress message shows in every state but streaming and error; the spinner only
            // while the stream is being set up.
            m_progressLayoutVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Contacting, CameraTileStateType.Starting, CameraTileStateType.Buffering,
                CameraTileStateType.ConnectedWaiting, CameraTileStateType.CameraOffline, CameraTileStateType.NoVideo, CameraTileStateType.CameraBlocked, CameraTileStateType.EndReached, CameraTileStateType.Stopped);
            m_progressVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Contacting, CameraTileStateType.Starting, CameraTileStateType.Buffering, CameraTileStateType.ConnectedWaiting);
            m_cameraStateMessageConverter = new CameraTileStateMessageConverter();
            m_cameraErrorMessageConverter = new CameraTileStateAndLowMemoryErrorConverter();
            m_errorLayoutVisibilityConverter = new CameraTileStateAndLowMemoryVisibilityConverter(CameraTileStateType.Error);
            m_cameraTileStateToAlphaConverterForImage = new CameraTileStateImageAlphaConverter(CameraTileStateType.Streaming);
            m_bigPlayButtonVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Stopped);

            // Controls that act on the video need frames.
            m_videoFrameDependentControlConverter = new CameraTileStateEnableConverter(true, CameraTileStateType.Streaming);
            m_addBookmarkButtonConverter = new CameraTileStateEnableConverter(true, CameraTileStateType.Streaming);
            m_digitalZoomButtonEnableConverter = new CameraTileStateEnableConverter(true, CameraTileStateType.Streaming);
            m_ptzVideoFrameDependentControlConverter = new CameraPTZTileStateEnableConverter(true, CameraTileStateType.Streaming);

            m_frameResolutionVisibilityConverter = new BooleanVisibilityConverter();
            m_zoomLevelVisibilityConverter = new BooleanVisibilityConverter();
            // Expand shows outside full screen, shrink in it; digital zoom when it can be used and is off.
            m_expandButtonVisibilityConverter = new BooleanVisibilityConverter2(false, true);
            m_shrinkButtonVisibilityConverter = new BooleanVisibilityConverter2(true, true);
            m_digitalZoomButtonVisibilityConverter = new BooleanVisibilityConverter2(false, true);

            SpecializedInitialize(context);

            m_tileHeaderBackground = Resources.GetDrawable(Resource.Drawable.tile_header_background);
            m_tileHeaderControlsBackground = Resources.GetDrawable(Resource.Drawable.tile_controls_background);
            m_tileContentLayout.Click += OnTileContentLayoutClick;
        }
    }
}
