using System;
using Android.Runtime;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Android;
using Lantedor.ScMobile.Core;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.ScMobile.Android.Core;

namespace Lantedor.ScMobile.Android.Phone
{
    /// <summary>
    /// The page layout for a playback tile on a phone device.
    /// </summary>
    public class PlaybackTileLayoutPhone : PlaybackTileLayout
    {
        #region Member variables

        /// <summary>
        /// The converter for playback controls enable flag.
        /// </summary>
        private CameraTileStateEnableConverter m_playbackControlsEnableConverter;

        /// <summary>
        /// The converter for playback timeline visibility.
        /// </summary>
        private BooleanVisibilityConverter m_timelineOldVisibilityConverter;

        /// <summary>
        /// The converter for playback timeline visibility.
        /// </summary>
        private BooleanVisibilityConverter m_timelineVisibilityConverter;

        /// <summary>
        /// The timestamp to use for tile preview image, reused to prevent allocations in our UI thread.
        /// </summary>
        private DateTime m_timestampForPreview;

        /// <summary>
        /// The timestamp to jump back and forward from, reused to prevent allocations in our UI thread.
        /// </summary>
        private DateTime m_timestampToJumpFrom;

        /// <summary>
        /// The current timezone abbreviation.
        /// </summary>
        private string m_timezoneAbbreviation;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybackTileLayoutPhone" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public PlaybackTileLayoutPhone(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybackTileLayoutPhone" /> class.
        /// </summary>
        /// <param name="javaReference">The the reference from the JVM/Dalvik.</param>
        /// <param name="transfer">The flags.</param>
        protected PlaybackTileLayoutPhone(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="PlaybackTileLayoutPhone" />
        /// and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Dispose does its work only while m_disposed is false, so a repeated call neither
            // detaches the handlers again nor disposes the base twice.
            if (!m_disposed)
            {
                // Handlers are detached only on an explicit Dispose; on the finalizer path the
                // managed views are left alone.
                if (disposing)
                {
                    m_goToLiveButton.Click -= OnGoToLiveButtonClicked;
                    m_pauseButton.Click -= OnPauseButtonClicked;
                    m_playbackJumpBackButton.Click -= OnPlaybackJumpBackButtonClicked;
                    m_playbackJumpForwardButton.Click -= OnPlaybackJumpForwardButtonClicked;
                    m_resumeFromPauseButton.Click -= OnResumeFromPauseButtonClicked;

                    ((SlidingButton)m_playbackJumpBackButton).SlidingLevelSelected -= OnPlaybackJumpBackSlidingLevelSelected;
                    ((SlidingButton)m_playbackJumpForwardButton).SlidingLevelSelected -= OnPlaybackJumpForwardSlidingLevelSelected;

                    m_currentTimestampTextView.Click -= OnCurrentTimestampClicked;

                    // Both timelines share OnTimelineCursorMotion, so each one must be detached
                    // separately.
                    m_playbackTimeline.CursorMotion -= OnTimelineCursorMotion;
                    m_playbackTimelineOld.CursorMotion -= OnTimelineCursorMotion;
                }

                // The base is disposed after the handlers are detached, inside the same guard.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Called when [current timestamp clicked].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnCurrentTimestampClicked(object sender, EventArgs e)
        {
            // The field is read once, so the null check and the call use the same reference.
            IPlaybackCameraTileViewModelWrapper viewModel = m_viewModel;
            if (viewModel != null)
            {
                viewModel.DisplayPlaybackSeekDialogCommand.Execute();
            }
        }

        /// <summary>
        /// Called when the Go to Live button has been clicked.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The event args.</param>
        private void OnGoToLiveButtonClicked(object sender, EventArgs args)
        {
            IPlaybackCameraTileViewModelWrapper viewModel = m_viewModel;

            //We first clear the playback timeline manually
            Clear();
            if (viewModel != null)
            {
                viewModel.GotoLiveCommand.Execute();
            }
        }

        /// <summary>
        /// Called when [pause button clicked].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The event args.</param>
        private void OnPauseButtonClicked(object sender, EventArgs args)
        {
            // The buttons are swapped before the command runs and even when no view model is
            // attached. Exactly one of pause and resume stays visible.
            m_pauseButton.Visibility = ViewStates.Gone;
            m_resumeFromPauseButton.Visibility = ViewStates.Visible;

            IPlaybackCameraTileViewModelWrapper viewModel = m_viewModel;
            if (viewModel != null)
            {
                viewModel.PauseCommand.Execute();
            }
        }

        /// <summary>
        /// Called when [playback jump back button clicked].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The event args.</param>
        private void OnPlaybackJumpBackButtonClicked(object sender, EventArgs args)
        {
            // Only m_viewModel is null-checked; JumpBackCommand is used as is.
            m_viewModel?.JumpBackCommand.Execute();

            // The cursor is recentered whether or not a view model was there to jump.
            m_playbackTimeline?.RecenterCursorOnNextFrame();
        }

        /// <summary>
        /// Called when [playback jump back sliding level selected].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="timespanInSeconds">The timespan to jump back in seconds.</param>
        private void OnPlaybackJumpBackSlidingLevelSelected(object sender, int timespanInSeconds)
        {
            // The slider level is a count of seconds. A level of 30 jumps back 30 seconds.
            m_viewModel?.JumpBack(TimeSpan.FromSeconds(timespanInSeconds));

            m_playbackTimeline?.RecenterCursorOnNextFrame();
        }

        /// <summary>
        /// Called When the 'seek forward' button has been clicked.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The event args.</param>
        private void OnPlaybackJumpForwardButtonClicked(object sender, EventArgs args)
        {
            m_viewModel?.JumpForwardCommand.Execute();

            m_playbackTimeline?.RecenterCursorOnNextFrame();
        }

        /// <summary>
        /// Called when the jump forward timespan in seconds has been changed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="level">The new jump forward level.</param>
        private void OnPlaybackJumpForwardSlidingLevelSelected(object sender, int level)
        {
            // The level is taken as seconds, the same as for jump back.
            m_viewModel?.JumpForward(TimeSpan.FromSeconds(level));

            m_playbackTimeline?.RecenterCursorOnNextFrame();
        }

        /// <summary>
        /// Called when [pause button resumed].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The event args.</param>
        private void OnResumeFromPauseButtonClicked(object sender, EventArgs args)
        {
            // This is the reverse of the pause handler: pause is shown again and resume is hidden.
            m_pauseButton.Visibility = ViewStates.Visible;
            m_resumeFromPauseButton.Visibility = ViewStates.Gone;

            IPlaybackCameraTileViewModelWrapper viewModel = m_viewModel;

            if (viewModel != null)
            {
                viewModel.ResumeCommand.Execute();
            }
        }

        /// <summary>
        /// Called when [timeline cursor motion].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="TimelineEventArgs" /> instance containing the event data.</param>
        private void OnTimelineCursorMotion(object sender, TimelineEventArgs e)
        {
            IPlaybackCameraTileViewModelWrapper viewModel = m_viewModel;
            if (viewModel != null)
            {
                // The cursor position is passed on as UTC.
                viewModel.OnTimelineCursorMotion(e.Action, e.PositionUtc);
            }
        }

        /// <summary>
        /// Called when [timeline data query request].
        /// </summary>
        /// <param name="startUtc">The start UTC.</param>
        /// <param name="endUtc">The end UTC.</param>
        private void OnTimelineDataQueryRequest(DateTime startUtc, DateTime endUtc)
        {
            // We'll request a segment cluster per pixel available on screen
            int screenWidth = Context.Resources.DisplayMetrics.WidthPixels;

            // With zero pixels the division below gives an infinite or NaN millisecond count, and
            // TimeSpan.FromMilliseconds throws on that. The query is skipped and only a warning is
            // logged.
            if (screenWidth <= 0)
            {
                Logger.TraceWarning("Warning: unexpected screen width of {0} pixels", screenWidth);
                return;
            }

            // One segment cluster per pixel. For example, a one-hour range on a 1080 pixel wide
            // screen gives 3,600,000 / 1080 ≈ 3333 ms, about 3.3 seconds per cluster.
            TimeSpan timeSpanForResolution = TimeSpan.FromMilliseconds((endUtc - startUtc).TotalMilliseconds / screenWidth);

            IPlaybackCameraTileViewModelWrapper viewModel = m_viewModel;
            if (viewModel != null)
            {
                viewModel.QueryTimelineData(startUtc, endUtc, timeSpanForResolution);
            }
        }

        /// <summary>
        /// Called when [timeline visibility changed].
        /// </summary>
        /// <param name="timelineVisible">if set to <c>true</c> [timeline visible].</param>
        private void OnTimelineVisibilityChanged(bool timelineVisible)
        {
            m_viewModel.RequestBus.Publish(new SetTouchInterceptionExemptionEvent(this, timelineVisible ? (View)m_playbackTimeline : m_playbackTimelineOld));
        }

        /// <summary>
        /// Inflates the phone's playback tile and finds its controls.
        /// </summary>
        protected override void SpecializedInitialize(Context context)
        {
            var layoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            layoutInflater.Inflate(Resource.Layout.playback_tile, this, true);

            m_tileContentLayout = FindViewById<RelativeLayout>(Resource.Id.CameraTileContent);
            m_tileHeaderLayout = FindViewById<RelativeLayout>(Resource.Id.TileHeaderLayout);
            m_cameraNameTextView = FindViewById<TextView>(Resource.Id.CameraNameTextView);
            m_entityImageView = FindViewById<ImageView>(Resource.Id.EntityImage);
            m_entitySyncImageView = FindViewById<ImageView>(Resource.Id.EntitySyncImage);
            m_videoFrameView = FindViewById<ImageView>(Resource.Id.VideoFrameImage);
            m_progressMessageLayout = FindViewById<RelativeLayout>(Resource.Id.ProgressMessageLayout);
            m_progressMessageTextView = FindViewById<TextView>(Resource.Id.ProgressMessageTextView);
            m_progressImage = FindViewById<ProgressBar>(Resource.Id.TileProgressImage);
            m_errorMessageLayout = FindViewById<RelativeLayout>(Resource.Id.CameraTileErrorLayout);
            m_errorMessage = FindViewById<TextView>(Resource.Id.CameraTileErrorMessage);
            m_tileHeaderControlsLayout = FindViewById<LinearLayout>(Resource.Id.TileHeaderControls);
            m_tileFooterControlsLayout = FindViewById<RelativeLayout>(Resource.Id.TileFooterControls);
            m_tileControlsHeaderSeparator = FindViewById(Resource.Id.TileHeaderControlsSeparator);
            m_tileControlsFooterSeparator = FindViewById(Resource.Id.TileFooterControlsSeparator);
            m_clearTileButton = FindViewById<ImageButton>(Resource.Id.ClearTileButton);
            m_clearTileButtonWrapperLayout = FindViewById<LinearLayout>(Resource.Id.ClearTileButtonWrapper);
            m_expandButton = FindViewById<ImageButton>(Resource.Id.ExpandButton);
            m_shrinkButton = FindViewById<ImageButton>(Resource.Id.ShrinkButton);
            m_snapshotButton = FindViewById<ImageButton>(Resource.Id.SnapshotButton);
            m_snapshotButtonWrapperLayout = FindViewById<LinearLayout>(Resource.Id.SnapshotButtonWrapper);
            m_addBookmarkButton = FindViewById<ImageButton>(Resource.Id.AddBookmarkButton);
            m_addBookmarkButtonWrapperLayout = FindViewById<LinearLayout>(Resource.Id.AddBookmarkButtonWrapper);
            m_bigPlayButton = FindViewById<ImageButton>(Resource.Id.BigPlayButton);
            m_frameResolutionTextView = FindViewById<TextView>(Resource.Id.FrameResolution);
            m_digitalZoomButton = FindViewById<ImageButton>(Resource.Id.DigitalZoomButton);
            m_zoomLevel = FindViewById<ZoomLevelView>(Resource.Id.ZoomLevel);
            m_liveOverviewButton = FindViewById<ToggleButton>(Resource.Id.LiveTileOverviewButton);
            m_LiveOverviewButtonWrapperLayout = FindViewById<LinearLayout>(Resource.Id.LiveOverviewButtonWrapper);
            m_liveOverview = FindViewById<LiveOverviewLayout>(Resource.Id.LiveOverviewScreen);

            m_goToLiveButton = FindViewById<ImageButton>(Resource.Id.GoToLiveButton);
            m_pauseButton = FindViewById<ImageButton>(Resource.Id.PauseButton);
            m_resumeFromPauseButton = FindViewById<ImageButton>(Resource.Id.ResumeFromPauseButton);
            m_playPauseInPlayback = FindViewById<RelativeLayout>(Resource.Id.PlayPauseInPlayback);
            m_playbackJumpBackButton = FindViewById<ImageButton>(Resource.Id.PlaybackJumpBack);
            m_playbackJumpForwardButton = FindViewById<ImageButton>(Resource.Id.PlaybackJumpForward);
            m_jumpBackSlider = FindViewById<VerticalSeekBar>(Resource.Id.PlaybackJumpBackSlider);
            m_jumpForwardSlider = FindViewById<VerticalSeekBar>(Resource.Id.PlaybackJumpForwardSlider);
            m_currentTimestampTextView = FindViewById<TextView>(Resource.Id.PlaybackTimestamp);
            m_playbackTimeline = FindViewById<Timeline>(Resource.Id.PlaybackTimeline);
            m_playbackTimelineOld = FindViewById<OldTimeline>(Resource.Id.OldPlaybackTimeline);

            // The playback controls work once the feed is there; the new timeline shows when
            // TimelineVisible is true, the old one when it is false.
            m_playbackControlsEnableConverter = new CameraTileStateEnableConverter(true, CameraTileStateType.Streaming, CameraTileStateType.Stopped, CameraTileStateType.EndReached);
            m_timelineVisibilityConverter = new BooleanVisibilityConverter(true);
            m_timelineOldVisibilityConverter = new BooleanVisibilityConverter(false);
        }

        /// <summary>
        /// Updates the device specific bindings.
        /// </summary>
        /// <param name="bindingSet">The binding set.</param>
        protected override void UpdateDeviceSpecificBindings(IBindingSet<PlaybackCameraTileViewModelWrapper> bindingSet)
        {
            // We need to bind (not databind) the current time text, otherwise at times the bound text would be shrunk 
            string txt = m_currentTimestampTextView.Text;
            // Assigning the text to itself leaves it unchanged. It only exercises the setter that
            // the binding below drives.
            m_currentTimestampTextView.Text = txt;
            bindingSet.BindOneWay(m_currentTimestampTextView, obj => obj.Text, vm => vm.TimestampText);

            ViewStates viewState = m_goToLiveButton.Visibility;
            m_goToLiveButton.Visibility = viewState;
            // The source is the constant false, so this visibility never follows the view model.
            // It is whatever m_goToLiveVisibilityConverter maps false to.
            bindingSet.BindOneWay(m_goToLiveButton, obj => obj.Visibility, vm => false, m_goToLiveVisibilityConverter);

            m_playbackJumpBackButton.Click -= OnPlaybackJumpBackButtonClicked;
            m_playbackJumpBackButton.Click += OnPlaybackJumpBackButtonClicked;
            // Both jump buttons must be SlidingButton instances. The as casts are not
            // null-checked, so any other type throws here.
            SlidingButton jumpBackSlidingButton = m_playbackJumpBackButton as SlidingButton;
            jumpBackSlidingButton.SlidingLevelSelected -= OnPlaybackJumpBackSlidingLevelSelected;
            jumpBackSlidingButton.SlidingLevelSelected += OnPlaybackJumpBackSlidingLevelSelected;
            // The cast drops any fractional seconds of the default, so 10.5 s becomes a default
            // level of 10.
            jumpBackSlidingButton.SetDefaultValueOnShow((int)(CameraTileViewModelWrapper.DefaultJumpBackForwardTime.TotalSeconds));
            SlidingButton jumpForwardSlidingButton = m_playbackJumpForwardButton as SlidingButton;
            jumpForwardSlidingButton.SlidingLevelSelected -= OnPlaybackJumpForwardSlidingLevelSelected;
            jumpForwardSlidingButton.SlidingLevelSelected += OnPlaybackJumpForwardSlidingLevelSelected;
            jumpForwardSlidingButton.SetDefaultValueOnShow((int)(CameraTileViewModelWrapper.DefaultJumpBackForwardTime.TotalSeconds));

            // The gesture detector is attached only when digital zoom is on at binding time.
            // Otherwise the video frame keeps its existing touch handling.
            if (ViewModel.DigitalZoom)
            {
                m_videoFrameView.SetOnTouchListener(ViewModel.DigitalZoomGesturesDetector);
            }

            ViewStates frameResolutionVisibility = m_frameResolutionTextView.Visibility;
            // Writing back the current visibility leaves it unchanged before the binding takes
            // over.
            m_frameResolutionTextView.Visibility = frameResolutionVisibility;
            bindingSet.BindOneWay(m_frameResolutionTextView, t => t.Visibility, vm => vm.ShowFrameResolution,
                            m_frameResolutionVisibilityConverter);

            txt = m_frameResolutionTextView.Text;
            m_frameResolutionTextView.Text = txt;
            bindingSet.BindOneWay(m_frameResolutionTextView, t => t.Text, vm => vm.FrameResolutionText);

            // The playback bindings and handlers are added after the frame-resolution bindings.
            UpdatePlaybackViewModelBindings(bindingSet);
        }

        /// <summary>
        /// Updates the playback bindings.
        /// </summary>
        /// <param name="bindingSet">The binding set.</param>
        private void UpdatePlaybackViewModelBindings(IBindingSet<PlaybackCameraTileViewModelWrapper> bindingSet)
        {
            ViewStates viewState = m_playbackJumpBackButton.Visibility;
            m_playbackJumpBackButton.Visibility = viewState;
            bindingSet.BindOneWay(m_playbackJumpBackButton, obj => obj.Enabled, vm => vm.StateType,
                                    m_playbackControlsEnableConverter);

            ViewStates playbackJumpForwardButtonVisibility = m_playbackJumpForwardButton.Visibility;
            m_playbackJumpForwardButton.Visibility = playbackJumpForwardButtonVisibility;
            bindingSet.BindOneWay(m_playbackJumpForwardButton, obj => obj.Enabled, vm => vm.StateType,
                                    m_playbackControlsEnableConverter);

            ViewStates playPauseInPlaybackVisibility = m_playPauseInPlayback.Visibility;
            m_playPauseInPlayback.Visibility = playPauseInPlaybackVisibility;
            bindingSet.BindOneWay(m_pauseButton, obj => obj.Enabled, vm => vm.StateType,
                                    m_playbackControlsEnableConverter);

            // Resume starts hidden. From here on only the pause and resume click handlers swap the
            // two buttons.
            m_resumeFromPauseButton.Visibility = ViewStates.Gone;
            bindingSet.BindOneWay(m_resumeFromPauseButton, obj => obj.Enabled, vm => vm.StateType, m_playbackControlsEnableConverter);

            m_goToLiveButton.Click -= OnGoToLiveButtonClicked;
            m_goToLiveButton.Click += OnGoToLiveButtonClicked;

            m_pauseButton.Click -= OnPauseButtonClicked;
            m_pauseButton.Click += OnPauseButtonClicked;
            m_resumeFromPauseButton.Click -= OnResumeFromPauseButtonClicked;
            m_resumeFromPauseButton.Click += OnResumeFromPauseButtonClicked;
            // The jump forward click is attached here, while jump back was attached in
            // UpdateDeviceSpecificBindings. Dispose detaches both.
            m_playbackJumpForwardButton.Click -= OnPlaybackJumpForwardButtonClicked;
            m_playbackJumpForwardButton.Click += OnPlaybackJumpForwardButtonClicked;

            m_currentTimestampTextView.Click -= OnCurrentTimestampClicked;
            m_currentTimestampTextView.Click += OnCurrentTimestampClicked;

            bindingSet.BindOneWay(m_playbackTimeline, obj => obj.TimelineQueryState, vm => vm.TimelineDataRequestState);
            // The timeline is enabled from the same tile state as the playback buttons.
            bindingSet.BindOneWay(m_playbackTimeline, obj => obj.Enabled, vm => vm.StateType, m_playbackControlsEnableConverter);
            bindingSet.BindOneWay(m_playbackTimeline, obj => obj.Visibility, vm => vm.TimelineVisible,
                                    m_timelineVisibilityConverter);

            m_playbackTimeline.CursorMotion -= OnTimelineCursorMotion;
            m_playbackTimeline.CursorMotion += OnTimelineCursorMotion;
            // Only the new timeline asks for data. The old timeline only reports cursor motion.
            m_playbackTimeline.RegisterTimelineDataQueryHandler(OnTimelineDataQueryRequest);

            bindingSet.BindOneWay(m_playbackTimelineOld, obj => obj.Enabled, vm => vm.StateType, m_playbackControlsEnableConverter);
            // Both timelines follow TimelineVisible through separate converters.
            // OnTimelineVisibilityChanged treats true as the new timeline and false as the old
            // one.
            bindingSet.BindOneWay(m_playbackTimelineOld, obj => obj.Visibility, vm => vm.TimelineVisible, m_timelineOldVisibilityConverter);

            m_playbackTimelineOld.CursorMotion -= OnTimelineCursorMotion;
            m_playbackTimelineOld.CursorMotion += OnTimelineCursorMotion;

            // The action is skipped once the layout is disposed, so no touch exemption is
            // published for views that are gone.
            bindingSet.BindAction<bool>(OnTimelineVisibilityChanged, vm => vm.TimelineVisible, () => !m_disposed);
        }

        #endregion

        /// <summary>
        /// Gets the time zone helper of the view model.
        /// </summary>
        /// <returns>The time zone helper.</returns>
        private TimeZoneHelper GetTimeZoneHelper()
        {
            return ViewModel.TimeZoneHelper;
        }
    }
}
