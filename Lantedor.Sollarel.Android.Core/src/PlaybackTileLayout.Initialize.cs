namespace Lantedor.Sollarel.Android.Core
{
    using System;
    using global::Android.Content;
    using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;

    // The constructors' Initialize: the converters the bindings use, the phone layout
    // (SpecializedInitialize), the header backgrounds and the content click.
    public abstract partial class PlaybackTileLayout
    {
        /// <summary>
        /// Run by the constructors. Every converter must exist before SpecializedInitialize, and
        /// the click hookup comes last because it uses m_tileContentLayout.
        /// </summary>
        private void Initialize(Context context)
        {
            ScMobileTracker = Lantedor.Mobile.Core.IoC.DependencyResolver.Container.Resolve<Lantedor.ScMobile.Core.Tracking.IScMobileTracker>();
            m_doubleClickSpan = TimeSpan.FromMilliseconds(DoubleClickDelayMs);
            // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread.
            m_controlsDisplayTimer = new System.Timers.Timer(ControlsTimerInterval);
            m_controlsDisplayTimer.Elapsed += OnControlsDisplayTimerElapsed;
            // Created disarmed (Infinite due time and period); it fires only after a later Change
            // call.
            m_timerChangeResOnViewResize = new System.Threading.Timer(OnResizedTimerCallback, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            m_videoSequenceSkippedMessage = context.Resources.GetString(Resource.String.MessageMissingRecordingSkippedToClosest);

            // The progress layout covers the connecting and waiting states plus the offline,
            // blocked, no-video, end and stopped states that show a message.
            m_progressLayoutVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Contacting, CameraTileStateType.Starting, CameraTileStateType.Buffering,
                CameraTileStateType.ConnectedWaiting, CameraTileStateType.CameraOffline, CameraTileStateType.NoVideo, CameraTileStateType.CameraBlocked, CameraTileStateType.EndReached, CameraTileStateType.Stopped);
            // The spinner, a subset of the states above: only while contacting, starting,
            // buffering or waiting.
            m_progressVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Contacting, CameraTileStateType.Starting, CameraTileStateType.Buffering, CameraTileStateType.ConnectedWaiting);
            m_cameraStateMessageConverter = new CameraTileStateMessageConverter();
            m_cameraErrorMessageConverter = new CameraTileStateErrorConverter();
            m_errorLayoutVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Error);
            m_bigPlayButtonVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Stopped);
            m_playButtonVisibilityConverter = new CameraTileStateVisibilityConverter(CameraTileStateType.Stopped);
            // Playback controls show in every state except Error.
            m_playbackControlsVisibilityConverter = new CameraTileStateVisibilityNotConverter(CameraTileStateType.Error);
            m_videoFrameDependentControlConverter = new CameraTileStateEnableConverter(true, CameraTileStateType.Streaming);
            m_addBookmarkButtonConverter = new CameraTileStateEnableConverter(true, CameraTileStateType.Streaming);
            m_digitalZoomButtonEnableConverter = new CameraTileStateEnableConverter(true, CameraTileStateType.Streaming);

            m_frameResolutionVisibilityConverter = new BooleanVisibilityConverter();
            m_zoomLevelVisibilityConverter = new BooleanVisibilityConverter();
            m_goToLiveVisibilityConverter = new BooleanVisibilityConverter(false);
            m_expandButtonVisibilityConverter = new BooleanVisibilityConverter(false);
            m_shrinkButtonVisibilityConverter = new BooleanVisibilityConverter(true);
            m_digitalZoomButtonVisibilityConverter = new BooleanVisibilityConverter(false);

            // The phone-specific setup runs after the converters exist and before the header
            // drawables and click hookup.
            SpecializedInitialize(context);

            m_tileHeaderBackground = context.Resources.GetDrawable(Resource.Drawable.tile_header_background);
            m_tileHeaderControlsBackground = context.Resources.GetDrawable(Resource.Drawable.tile_controls_background);
            m_tileContentLayout.Click += OnTileContentLayoutClick;
        }
    }
}
