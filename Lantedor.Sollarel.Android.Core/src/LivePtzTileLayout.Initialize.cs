namespace Lantedor.Sollarel.Android.Core
{
    using System;
    using global::Android.Content;
    using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;

    // The constructors' Initialize: the converters the bindings use, the PTZ drawing sizes and
    // texts, the phone layout (SpecializedInitialize) and the header backgrounds.
    public abstract partial class LivePtzTileLayout
    {
        private void Initialize(Context context)
        {
            // Unlike the overview, Stopped also shows the progress layout, beside the big play
            // button.
            m_progressLayoutVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Contacting, CameraTileStateType.Starting, CameraTileStateType.Buffering,
                CameraTileStateType.ConnectedWaiting, CameraTileStateType.CameraOffline, CameraTileStateType.NoVideo, CameraTileStateType.CameraBlocked, CameraTileStateType.EndReached, CameraTileStateType.Stopped);
            m_progressVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Contacting, CameraTileStateType.Starting, CameraTileStateType.Buffering, CameraTileStateType.ConnectedWaiting);
            m_cameraStateMessageConverter = new CameraTileStateMessageConverter();
            m_cameraErrorMessageConverter = new CameraTileStateErrorConverter();
            m_errorLayoutVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Error);
            m_bigPlayButtonVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Stopped);
            // Controls that need a frame are enabled only while Streaming.
            m_videoFrameDependentControlConverter = new CameraTileStateEnableConverter(true, CameraTileStateType.Streaming);
            m_addBookmarkButtonConverter = new CameraTileStateEnableConverter(true, CameraTileStateType.Streaming);
            m_digitalZoomButtonEnableConverter = new CameraTileStateEnableConverter(true, CameraTileStateType.Streaming);
            m_frameResolutionVisibilityConverter = new BooleanVisibilityConverter();
            m_zoomLevelVisibilityConverter = new BooleanVisibilityConverter();
            m_digitalZoomButtonVisibilityConverter = new BooleanVisibilityConverter(false);
            m_stopPtzModeVisibilityConverter = new BooleanVisibilityConverter(false);

            var res = context.Resources;
            // Lazy, so these sizes are computed on first use rather than here.
            m_lazyPtzZoomCircleRadius = new Lazy<int>(InitializePtzZoomCircleRadius);
            m_lazyPtzZoomCircleStroke = new Lazy<int>(InitializePtzZoomCircleStroke);
            m_lazyPtzZoomPlusSize = new Lazy<int>(InitializePtzZoomPlusSize);
            m_lazyPtzZoomPlusStroke = new Lazy<float>(InitializePtzZoomPlusStroke);
            m_ptzPanTiltIndicatorText = res.GetString(Resource.String.PtzPanTiltIndicator);
            m_ptzZoomInIndicatorText = res.GetString(Resource.String.PtzZoomInIndicator);
            m_ptzZoomOutIndicatorText = res.GetString(Resource.String.PtzZoomOutIndicator);
            // Dead zone in dp scaled to pixels: with a density of 2.0 every dp becomes two pixels.
            m_swipeDrawableDeadZonePixels = SwipeDrawableDeadZoneDp * res.DisplayMetrics.Density;

            // Runs after the converters, sizes and texts exist and before the header backgrounds
            // load.
            SpecializedInitialize(context);

            m_tileHeaderBackground = res.GetDrawable(Resource.Drawable.tile_ptz_header_background);
            m_tileHeaderControlsBackground = res.GetDrawable(Resource.Drawable.tile_controls_background);
        }
    }
}
