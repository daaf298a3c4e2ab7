namespace Lantedor.ScMobile.Android.Core
{
    using System;
    using global::Android.Content;
    using Lantedor.ScMobile.Core;

    /// <summary>
    /// The set-up half of <see cref="LivePtzTileLayout"/>: the converters the bindings use, the PTZ
    /// drawing sizes and texts, and the device-specific views (SpecializedInitialize inflates them).
    /// </summary>
    public abstract partial class LivePtzTileLayout
    {
        /// <summary>
        /// Fills in the converters and resource values before SpecializedInitialize, so the derived
        /// class sees them set.
        /// </summary>
        private void Initialize(Context context)
        {
            // Unlike the overview tile, Stopped also shows the progress layout here, with the big
            // play button shown for the same state.
            m_progressLayoutVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Contacting, CameraTileStateType.Starting, CameraTileStateType.Buffering,
                CameraTileStateType.ConnectedWaiting, CameraTileStateType.CameraOffline, CameraTileStateType.NoVideo, CameraTileStateType.CameraBlocked, CameraTileStateType.EndReached, CameraTileStateType.Stopped);
            m_progressVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Contacting, CameraTileStateType.Starting, CameraTileStateType.Buffering, CameraTileStateType.ConnectedWaiting);
            m_cameraStateMessageConverter = new CameraTileStateMessageConverter();
            // The error text and error layout also react to low memory, not only to the Error
            // state.
            m_cameraErrorMessageConverter = new CameraTileStateAndLowMemoryErrorConverter();
            m_errorLayoutVisibilityConverter = new CameraTileStateAndLowMemoryVisibilityConverter(CameraTileStateType.Error);
            m_cameraTileStateToAlphaConverterForImage = new CameraTileStateImageAlphaConverter(CameraTileStateType.Streaming);
            m_bigPlayButtonVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Stopped);
            // Controls that need a video frame are enabled only while streaming.
            m_videoFrameDependentControlConverter = new CameraTileStateEnableConverter(true, CameraTileStateType.Streaming);
            m_digitalZoomButtonEnableConverter = new CameraTileStateEnableConverter(true, CameraTileStateType.Streaming);
            m_frameResolutionVisibilityConverter = new BooleanVisibilityConverter();
            m_zoomLevelVisibilityConverter = new BooleanVisibilityConverter();
            m_digitalZoomButtonVisibilityConverter = new BooleanVisibilityConverter2(false, true);
            // Presets show with the privilege and out of digital zoom; leaving PTZ mode out of it.
            m_ptzPresetsVisibilityConverter = new BooleanVisibilityConverter2(true, false);
            m_stopPtzModeVisibilityConverter = new BooleanVisibilityConverter(false);

            var res = context.Resources;
            // Each dimension is read on first use, not at construction. GetDimension returns
            // pixels for the screen density, and the int cast truncates: 12.75 px becomes 12.
            // Strokes and the arrow width stay float.
            m_lazyPtzCenterOnClickProgressSize = new Lazy<int>(() => (int)res.GetDimension(Resource.Dimension.ptz_centeronclick_progress_size));
            m_lazyPtzPanTiltArrowHeight = new Lazy<int>(() => (int)res.GetDimension(Resource.Dimension.ptz_pantilt_arrow_height));
            m_lazyPtzPanTiltArrowStroke = new Lazy<float>(() => res.GetDimension(Resource.Dimension.ptz_pantilt_arrow_stroke));
            m_lazyPtzPanTiltArrowWidth = new Lazy<float>(() => res.GetDimension(Resource.Dimension.ptz_pantilt_arrow_width));
            m_lazyPtzPanTiltCircleStroke = new Lazy<int>(() => (int)res.GetDimension(Resource.Dimension.ptz_pantilt_circle_stroke));
            m_lazyPtzPanTiltDirectionDelimiterStroke = new Lazy<int>(() => (int)res.GetDimension(Resource.Dimension.ptz_pantilt_directiondelimiter_stroke));
            m_lazyPtzPanTiltLargeCircleRadius = new Lazy<int>(() => (int)res.GetDimension(Resource.Dimension.ptz_pantilt_largecircle_radius));
            m_lazyPtzPanTiltProgressSize = new Lazy<int>(() => (int)res.GetDimension(Resource.Dimension.ptz_pantilt_progress_size));
            m_lazyPtzPanTiltSmallCircleRadius = new Lazy<int>(() => (int)res.GetDimension(Resource.Dimension.ptz_pantilt_smallcircle_radius));
            m_lazyPtzPresetCircleRadius = new Lazy<int>(() => (int)res.GetDimension(Resource.Dimension.ptz_preset_circle_radius));
            m_lazyPtzPresetCircleStroke = new Lazy<int>(() => (int)res.GetDimension(Resource.Dimension.ptz_preset_circle_stroke));
            m_lazyPtzPresetProgressSize = new Lazy<int>(() => (int)res.GetDimension(Resource.Dimension.ptz_preset_progress_size));
            m_lazyPtzZoomCircleRadius = new Lazy<int>(() => (int)res.GetDimension(Resource.Dimension.ptz_zoom_circle_radius));
            m_lazyPtzZoomCircleStroke = new Lazy<int>(() => (int)res.GetDimension(Resource.Dimension.ptz_zoom_circle_stroke));
            m_lazyPtzZoomPlusSize = new Lazy<int>(() => (int)res.GetDimension(Resource.Dimension.ptz_zoom_plus_size));
            m_lazyPtzZoomPlusStroke = new Lazy<float>(() => res.GetDimension(Resource.Dimension.ptz_zoom_plus_stroke));

            m_ptzPanTiltIndicatorText = res.GetString(Resource.String.PtzPanTiltIndicator);
            m_ptzZoomInIndicatorText = res.GetString(Resource.String.PtzZoomInIndicator);
            m_ptzZoomOutIndicatorText = res.GetString(Resource.String.PtzZoomOutIndicator);
            // A swipe shorter than the small circle does not count.
            m_swipeDrawableDeadZonePixels = res.GetDimension(Resource.Dimension.ptz_pantilt_smallcircle_radius);

            // Runs after the shared fields are set and before the header drawables are loaded.
            SpecializedInitialize(context);

            m_tileHeaderBackground = res.GetDrawable(Resource.Drawable.tile_ptz_header_background);
            m_tileHeaderControlsBackground = res.GetDrawable(Resource.Drawable.tile_controls_background);
        }
    }
}
