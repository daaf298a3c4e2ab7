namespace Lantedor.ScMobile.Android.Core
{
    using System;
    using global::Android.Content;
    using Lantedor.ScMobile.Core;

    /// <summary>
    /// The set-up half of <see cref="PlaybackTileLayout"/>: the converters the bindings use, the
    /// device-specific views (SpecializedInitialize inflates them) and the tile's own handlers.
    /// </summary>
    public abstract partial class PlaybackTileLayout
    {
        /// <summary>
        /// In milliseconds: the controls timer interval is 15 s.
        /// </summary>
        private const int PlaybackControlsTimerInterval = 15000;
        /// <summary>
        /// m_doubleClickSpan is built from this, which is 250 ms.
        /// </summary>
        private const int PlaybackDoubleClickDelayMs = 250;

        private void Initialize(Context context)
        {
            ScMobileTracker = Lantedor.Mobile.Core.IoC.DependencyResolver.Container.Resolve<Lantedor.ScMobile.Core.Tracking.IScMobileTracker>();
            m_doubleClickSpan = TimeSpan.FromMilliseconds(PlaybackDoubleClickDelayMs);
            // Created but not started here.
            m_controlsDisplayTimer = new System.Timers.Timer(PlaybackControlsTimerInterval);
            // Armed by OnSizeChanged only: the tile's size reaches the view model once a resize settles.
            m_timerChangeResOnViewResize = new System.Threading.Timer(OnResizedTimerCallback, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            m_videoSequenceSkippedMessage = context.Resources.GetString(Resource.String.MessageMissingRecordingSkippedToClosest);

            // The progress layout shows in nine states. The spinner inside it shows only in the
            // first four: Contacting, Starting, Buffering and ConnectedWaiting.
            m_progressLayoutVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Contacting, CameraTileStateType.Starting, CameraTileStateType.Buffering,
                CameraTileStateType.ConnectedWaiting, CameraTileStateType.CameraOffline, CameraTileStateType.NoVideo, CameraTileStateType.CameraBlocked, CameraTileStateType.EndReached, CameraTileStateType.Stopped);
            m_progressVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Contacting, CameraTileStateType.Starting, CameraTileStateType.Buffering, CameraTileStateType.ConnectedWaiting);
            m_cameraStateMessageConverter = new CameraTileStateMessageConverter();
            m_cameraErrorMessageConverter = new CameraTileStateAndLowMemoryErrorConverter();
            m_errorLayoutVisibilityConverter = new CameraTileStateAndLowMemoryVisibilityConverter(CameraTileStateType.Error);
            m_cameraTileStateToAlphaConverterForImage = new CameraTileStateImageAlphaConverter(CameraTileStateType.Streaming);
            // The big and small play buttons follow the same rule and are visible only when
            // Stopped.
            m_bigPlayButtonVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Stopped);
            m_playButtonVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Stopped);
            m_playbackControlsVisibilityConverter = new CameraTileStateVisibilityNotConverter(CameraTileStateType.Error);

            m_videoFrameDependentControlConverter = new CameraTileStateEnableConverter(true, CameraTileStateType.Streaming);
            m_addBookmarkButtonConverter = new CameraTileStateEnableConverter(true, CameraTileStateType.Streaming);
            m_digitalZoomButtonEnableConverter = new CameraTileStateEnableConverter(true, CameraTileStateType.Streaming);
            m_expandButtonEnableConverter = new CameraTileStateEnableConverter(false, CameraTileStateType.Error);

            m_frameResolutionVisibilityConverter = new BooleanVisibilityConverter();
            m_zoomLevelVisibilityConverter = new BooleanVisibilityConverter();
            m_goToLiveVisibilityConverter = new BooleanVisibilityConverter(false);
            m_expandButtonVisibilityConverter = new BooleanVisibilityConverter2(false, true);
            m_shrinkButtonVisibilityConverter = new BooleanVisibilityConverter2(true, true);
            m_digitalZoomButtonVisibilityConverter = new BooleanVisibilityConverter2(false, true);

            // This must come before the handler below is attached, because m_tileContentLayout is
            // not set earlier in this method.
            SpecializedInitialize(context);

            m_tileHeaderBackground = context.Resources.GetDrawable(Resource.Drawable.tile_header_background);
            m_tileHeaderControlsBackground = context.Resources.GetDrawable(Resource.Drawable.tile_controls_background);
            m_tileContentLayout.Click += OnTileContentLayoutClick;
        }
    }
}
