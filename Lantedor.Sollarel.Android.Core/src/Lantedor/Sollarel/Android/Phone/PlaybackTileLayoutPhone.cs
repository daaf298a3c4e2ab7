/*
 * Builds the phone version of the playback camera tile: it inflates playback_tile, finds its
 * controls, and ties its buttons, jump sliders and timeline to a
 * PlaybackCameraTileViewModelWrapper. Button clicks become view-model commands, and timeline
 * cursor moves and data queries are forwarded to the view model. The jump sliders work in three
 * steps. Starting a slider captures the last frame timestamp, moving it shows a "Jumping to"
 * preview in place of the current timestamp, and selecting a level seeks by that many seconds.
 * Handlers are attached remove-then-add, so rebinding does not double them, and Dispose detaches
 * them.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core;
using Lantedor.Sollarel.Android.Core;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;
using JetBrains.Annotations;
using CameraTileStateType = Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States.CameraTileStateType;
using Action = System.Action;
using Resource = Lantedor.Sollarel.Android.Core.Resource;

namespace Lantedor.Sollarel.Android.Phone
{
    public class PlaybackTileLayoutPhone : PlaybackTileLayout
    {
        /// <summary>
        /// Enables the jump buttons, pause and resume buttons and the timeline according to the
        /// tile's StateType. It is built once in SpecializedInitialize and shared by each of those
        /// bindings.
        /// </summary>
        CameraTileStateEnableConverter m_playbackControlsEnableConverter;
        /// <summary>
        /// Turns TimelineVisible into the timeline's Visibility.
        /// </summary>
        BooleanVisibilityConverter m_timelineVisibilityConverter;
        /// <summary>
        /// Timestamp of the last received frame, captured when a jump slider starts; seek targets
        /// are computed from it. DateTime.MinValue means no start point is held, and it is reset to
        /// MinValue after each seek.
        /// </summary>
        DateTime m_timestampToJumpFrom;
        /// <summary>
        /// Entity-local form of the captured instant, used only for the preview text. While it is
        /// MinValue, moving a slider shows no preview.
        /// </summary>
        DateTime m_timestampForPreview;
        /// <summary>
        /// Time zone abbreviation put in parentheses after the preview time; it is set together
        /// with m_timestampForPreview.
        /// </summary>
        string m_timezoneAbbreviation;

        public PlaybackTileLayoutPhone(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Constructor used by the Xamarin.Android runtime when it wraps an existing Java view
        /// instance.
        /// </summary>
        protected PlaybackTileLayoutPhone(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // Runs only while m_disposed is false. Handlers are detached only when disposing is
            // true, and base.Dispose runs in both cases.
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_goToLiveButton.Click -= OnGoToLiveButtonClicked;
                    m_pauseButton.Click -= OnPauseButtonClicked;
                    m_playbackJumpBackButton.Click -= OnPlaybackJumpBackButtonClicked;
                    m_playbackJumpForwardButton.Click -= OnPlaybackJumpForwardButtonClicked;
                    m_resumeFromPauseButton.Click -= OnResumeFromPauseButtonClicked;
                    var sliderBack = m_playbackJumpBackButton as SlidingButton;
                    sliderBack.SlidingLevelSelected -= OnPlaybackJumpBackSlidingLevelSelected;
                    sliderBack.SlidingLevelChanged -= OnPlaybackJumpBackSlidingLevelChanged;
                    sliderBack.SliderHidden -= OnPlaybackJumpbackSliderHidden;
                    sliderBack.SliderStarted -= OnPlaybackJumpbackSliderStarted;
                    var sliderForward = m_playbackJumpForwardButton as SlidingButton;
                    sliderForward.SlidingLevelSelected -= OnPlaybackJumpForwardSlidingLevelSelected;
                    sliderForward.SlidingLevelChanged -= OnPlaybackJumpForwardSlidingLevelChanged;
                    sliderForward.SliderHidden -= OnPlaybackJumpForwardSliderHidden;
                    m_currentTimestampTextView.Click -= OnCurrentTimestampClicked;
                    m_playbackTimeline.CursorMotion -= OnTimelineCursorMotion;
                }

                base.Dispose(disposing);
            }
        }

        void OnCurrentTimestampClicked(object sender, EventArgs e)
        {
            // Does nothing when no view model is bound; otherwise asks the view model to open the
            // seek dialog.
            m_viewModel?.DisplayPlaybackSeekDialogCommand.Execute();
        }

        void OnGoToLiveButtonClicked(object sender, EventArgs args)
        {
            // The view model is read before Clear() runs, so the command goes to the view model
            // the tile held when the button was clicked.
            var viewModel = m_viewModel;
            Clear();
            viewModel.GotoLiveCommand.Execute();
        }

        void OnPauseButtonClicked(object sender, EventArgs args)
        {
            // Swaps to the resume button at once, before the command runs, so the paused state
            // shows without waiting for the view model.
            m_pauseButton.Visibility = ViewStates.Gone;
            m_resumeFromPauseButton.Visibility = ViewStates.Visible;

            m_viewModel?.PauseCommand.Execute();
        }

        void OnPlaybackJumpBackButtonClicked(object sender, EventArgs args)
        {
            m_viewModel?.JumpBackCommand.Execute();
        }

        /// <summary>
        /// Seeks back from the timestamp captured in SliderStarted by the slider's level in
        /// seconds, moves the timeline cursor there, then hides the preview and shows the current
        /// timestamp again. For example, a captured 12:00:30 and a level of 30 seek to 12:00:00.
        /// Without a view model or a captured start point, only the text views are reset.
        /// </summary>
        void OnPlaybackJumpBackSlidingLevelSelected(object sender, int timespanInSeconds)
        {
            var viewModel = m_viewModel;
            if (viewModel != null && m_timestampToJumpFrom != DateTime.MinValue)
            {
                var targetTimestamp = m_timestampToJumpFrom.Subtract(TimeSpan.FromSeconds(timespanInSeconds));
                viewModel.Seek(targetTimestamp);
                // Cleared so that a later selection needs a fresh SliderStarted before it can seek
                // again.
                m_timestampToJumpFrom = DateTime.MinValue;
                m_playbackTimeline?.RepositionCursor(targetTimestamp);
            }

            // Looked up by id on each call; PlaybackTimestamp is the same view as
            // m_currentTimestampTextView. Either view may be missing, hence the null checks.
            var targetPreviewTimestampTextView = FindViewById<TextView>(Resource.Id.JumpbackPreviewTimestampPlayback);
            var currentPlaybackTimestampTextView = FindViewById<TextView>(Resource.Id.PlaybackTimestamp);

            if (targetPreviewTimestampTextView != null)
            {
                targetPreviewTimestampTextView.Text = string.Empty;
                targetPreviewTimestampTextView.Visibility = ViewStates.Gone;
            }

            if (currentPlaybackTimestampTextView != null)
            {
                currentPlaybackTimestampTextView.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Refreshes the preview while the slider moves. It uses the entity-local start rather than
        /// the frame timestamp, so the text shows camera-local time: a preview start of 08:15:00
        /// and a level of 10 show 08:14:50. Nothing happens when no preview start was captured.
        /// </summary>
        void OnPlaybackJumpBackSlidingLevelChanged(object sender, int timespanInSeconds)
        {
            if (m_timestampForPreview != DateTime.MinValue)
            {
                DateTime previewTimespan = m_timestampForPreview;
                var timespanToJumpFromPreviousTimestamp = TimeSpan.FromSeconds(timespanInSeconds);

                // DateTime.MinValue and MaxValue are passed on unshifted; only a real timestamp is
                // moved back.
                if (previewTimespan != DateTime.MinValue && previewTimespan != DateTime.MaxValue)
                {
                    previewTimespan = previewTimespan.Subtract(timespanToJumpFromPreviousTimestamp);
                }

                ShowPreviewText(previewTimespan);
            }
        }

        void OnPlaybackJumpbackSliderHidden(object sender, EventArgs eventArgs)
        {
            SliderHidden();
        }

        void OnPlaybackJumpbackSliderStarted(object sender, EventArgs eventArgs)
        {
            SliderStarted();
        }

        void OnPlaybackJumpForwardButtonClicked(object sender, EventArgs args)
        {
            m_viewModel?.JumpForwardCommand.Execute();
        }

        /// <summary>
        /// Mirror of the jump-back handler that adds the level in seconds instead: a captured
        /// 12:00:00 and a level of 15 seek to 12:00:15. Here the cursor moves before the start
        /// point is cleared.
        /// </summary>
        void OnPlaybackJumpForwardSlidingLevelSelected(object sender, int level)
        {
            var viewModel = m_viewModel;
            if (viewModel != null && m_timestampToJumpFrom != DateTime.MinValue)
            {
                var targetTimestamp = m_timestampToJumpFrom.Add(TimeSpan.FromSeconds(level));
                viewModel.Seek(targetTimestamp);
                m_playbackTimeline?.RepositionCursor(targetTimestamp);
                m_timestampToJumpFrom = DateTime.MinValue;
            }

            var targetPreviewTimestampTextView = FindViewById<TextView>(Resource.Id.JumpbackPreviewTimestampPlayback);
            var currentPlaybackTimestampTextView = FindViewById<TextView>(Resource.Id.PlaybackTimestamp);

            if (targetPreviewTimestampTextView != null)
            {
                targetPreviewTimestampTextView.Text = string.Empty;
                targetPreviewTimestampTextView.Visibility = ViewStates.Gone;
            }

            if (currentPlaybackTimestampTextView != null)
            {
                currentPlaybackTimestampTextView.Visibility = ViewStates.Visible;
            }
        }

        void OnPlaybackJumpForwardSlidingLevelChanged(object sender, int timespanInSeconds)
        {
            if (m_timestampForPreview != DateTime.MinValue)
            {
                var timespanToJumpFromPreviousTimestamp = TimeSpan.FromSeconds(timespanInSeconds);

                DateTime previewTimespan = m_timestampForPreview;

                // The MaxValue guard matters here, because adding any positive span to
                // DateTime.MaxValue throws ArgumentOutOfRangeException.
                if (previewTimespan != DateTime.MinValue && previewTimespan != DateTime.MaxValue)
                {
                    previewTimespan = previewTimespan.Add(timespanToJumpFromPreviousTimestamp);
                }

                ShowPreviewText(previewTimespan);
            }
        }

        void OnPlaybackJumpForwardSliderHidden(object sender, EventArgs eventArgs)
        {
            SliderHidden();
        }

        void OnPlaybackJumpForwardSliderStarted(object sender, EventArgs eventsArgs)
        {
            SliderStarted();
        }

        void OnResumeFromPauseButtonClicked(object sender, EventArgs args)
        {
            // Reverse of the pause handler: shows pause and hides resume before resuming.
            m_pauseButton.Visibility = ViewStates.Visible;
            m_resumeFromPauseButton.Visibility = ViewStates.Gone;

            m_viewModel?.ResumeCommand.Execute();
        }

        void OnTimelineCursorMotion(object sender, TimelineEventArgs e)
        {
            // Passes the timeline's cursor action and its UTC position to the view model
            // unchanged.
            m_viewModel?.OnTimelineCursorMotion(e.Action, e.PositionUtc);
        }

        /// <summary>
        /// Registered with the timeline through RegisterTimelineDataQueryHandler. It turns the
        /// requested range into a time span per pixel across the full screen width and asks the
        /// view model for data at that resolution.
        /// </summary>
        void OnTimelineDataQueryRequest(DateTime startUtc, DateTime endUtc)
        {
            // Compute the timeline's time resolution (compute based on the window's width, assuming
            // there are no other playback controls that occupy the window real estate on the left and right).
            int windowWidth = Context.Resources.DisplayMetrics.WidthPixels;
            // A zero or negative width would give an infinite or negative resolution, so the query
            // is dropped with a warning.
            if (windowWidth <= 0)
            {
                Logger.TraceWarning("Warning: unexpected screen width of {0} pixels", windowWidth);
                return;
            }

            // Example: a one-hour range (3,600,000 ms) on a 1080-pixel-wide screen gives about
            // 3,333 ms, so one pixel covers roughly 3.3 seconds.
            TimeSpan resolution = TimeSpan.FromMilliseconds(
                (endUtc - startUtc).TotalMilliseconds / windowWidth);

            m_viewModel?.QueryTimelineData(startUtc, endUtc, resolution);
        }

        /// <summary>
        /// Binds the controls that depend on the tile's state and wires the click, cursor and data
        /// query handlers. UpdateDeviceSpecificBindings calls it last.
        /// </summary>
        void UpdatePlaybackViewModelBindings(IBindingSet<PlaybackCameraTileViewModelWrapper> bindingSet)
        {
            var jumpBackEnabled = m_playbackJumpBackButton.Enabled;
            m_playbackJumpBackButton.Enabled = jumpBackEnabled;
            // Enabled follows StateType through the shared converter; the same binding is repeated
            // for the other playback controls below.
            bindingSet.BindOneWay(m_playbackJumpBackButton, obj => obj.Enabled, vm => vm.StateType, m_playbackControlsEnableConverter);

            var jumpForwardEnabled = m_playbackJumpForwardButton.Enabled;
            m_playbackJumpForwardButton.Enabled = jumpForwardEnabled;
            bindingSet.BindOneWay(m_playbackJumpForwardButton, obj => obj.Enabled, vm => vm.StateType, m_playbackControlsEnableConverter);

            var playPauseEnabled = m_playPauseInPlayback.Enabled;
            m_playPauseInPlayback.Enabled = playPauseEnabled;
            bindingSet.BindOneWay(m_pauseButton, obj => obj.Enabled, vm => vm.StateType, m_playbackControlsEnableConverter);

            // Resume starts hidden. From here on, the pause and resume click handlers swap the two
            // buttons' visibility.
            m_resumeFromPauseButton.Visibility = ViewStates.Gone;
            bindingSet.BindOneWay(m_resumeFromPauseButton, obj => obj.Enabled, vm => vm.StateType, m_playbackControlsEnableConverter);

            // Each handler is removed before it is added, so running these bindings again leaves
            // exactly one subscription per event.
            m_goToLiveButton.Click -= OnGoToLiveButtonClicked;
            m_goToLiveButton.Click += OnGoToLiveButtonClicked;
            m_pauseButton.Click -= OnPauseButtonClicked;
            m_pauseButton.Click += OnPauseButtonClicked;
            m_resumeFromPauseButton.Click -= OnResumeFromPauseButtonClicked;
            m_resumeFromPauseButton.Click += OnResumeFromPauseButtonClicked;
            m_playbackJumpForwardButton.Click -= OnPlaybackJumpForwardButtonClicked;
            m_playbackJumpForwardButton.Click += OnPlaybackJumpForwardButtonClicked;
            m_currentTimestampTextView.Click -= OnCurrentTimestampClicked;
            m_currentTimestampTextView.Click += OnCurrentTimestampClicked;


            // The timeline's TimelineQueryState follows the view model's TimelineDataRequestState,
            // while its Enabled and Visibility follow StateType and TimelineVisible.
            bindingSet.BindOneWay(m_playbackTimeline, obj => obj.TimelineQueryState, vm => vm.TimelineDataRequestState);
            bindingSet.BindOneWay(m_playbackTimeline, obj => obj.Enabled, vm => vm.StateType, m_playbackControlsEnableConverter);
            bindingSet.BindOneWay(m_playbackTimeline, obj => obj.Visibility, vm => vm.TimelineVisible, m_timelineVisibilityConverter);
            m_playbackTimeline.CursorMotion -= OnTimelineCursorMotion;
            m_playbackTimeline.CursorMotion += OnTimelineCursorMotion;
            // From now on the timeline calls OnTimelineDataQueryRequest whenever it needs data for
            // a time range.
            m_playbackTimeline.RegisterTimelineDataQueryHandler(OnTimelineDataQueryRequest);

            // Inform the touch interceptor to exempt the timeline from its event filter
            // (otherwise parent container could potentially hijack the events towards the timeline).
            m_viewModel.RequestBus.Publish(new SetTouchInterceptionExemptionEvent(this, m_playbackTimeline));
        }

        /// <summary>
        /// Captures the jump start point when either slider starts. It stores the last frame
        /// timestamp for seeking and, when a time zone helper exists, that timestamp's entity-local
        /// form and zone abbreviation for the preview. If the view model is not an
        /// IPlaybackCameraTileViewModelWrapper or no frame has arrived yet, nothing changes.
        /// </summary>
        void SliderStarted()
        {
            if(m_viewModel is IPlaybackCameraTileViewModelWrapper viewModel && viewModel.LastFrameReceived is not null)
            {
                TimeZoneHelper timezoneHelper = viewModel.TimeZoneHelper;

                m_timestampToJumpFrom = viewModel.LastFrameReceived.Timestamp;
                // Without a time zone helper (the server reports no time zones) the frame's camera
                // time is not known, so no preview is captured and none shows.
                if (timezoneHelper != null)
                {
                    // Only the preview copy is converted to entity-local time; the seek start
                    // keeps the frame's own timestamp.
                    m_timestampForPreview = timezoneHelper.ConvertToEntityLocalAsync(m_timestampToJumpFrom).Result;
                    m_timezoneAbbreviation = timezoneHelper.GetTimezoneAbbreviationFromUtcAsync(viewModel.LastFrameReceived.Timestamp).Result;
                }
            }
        }

        /// <summary>
        /// Hides the preview and shows the current timestamp again when a slider closes. The
        /// preview text itself is cleared only when a level is selected.
        /// </summary>
        void SliderHidden()
        {
            var targetPreviewTimestampTextView = FindViewById<TextView>(Resource.Id.JumpbackPreviewTimestampPlayback);
            var currentPlaybackTimestampTextView = FindViewById<TextView>(Resource.Id.PlaybackTimestamp);

            if (targetPreviewTimestampTextView != null)
            {
                targetPreviewTimestampTextView.Visibility = ViewStates.Gone;
            }

            if (currentPlaybackTimestampTextView != null)
            {
                currentPlaybackTimestampTextView.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Puts "Jumping to &lt;long time&gt; (&lt;zone&gt;)" in the preview view and hides the
        /// current timestamp, so the preview takes its place.
        /// </summary>
        void ShowPreviewText(DateTime timeToJumpTo)
        {
            var targetPreviewTimestampTextView = FindViewById<TextView>(Resource.Id.JumpbackPreviewTimestampPlayback);
            var currentPlaybackTimestampTextView = FindViewById<TextView>(Resource.Id.PlaybackTimestamp);

            if (targetPreviewTimestampTextView != null)
            {
                targetPreviewTimestampTextView.Text = string.Format("Jumping to {0} ({1})", DateTimeFormat.ToLongTime(timeToJumpTo), m_timezoneAbbreviation);
                targetPreviewTimestampTextView.Visibility = ViewStates.Visible;
            }

            if (currentPlaybackTimestampTextView != null)
            {
                currentPlaybackTimestampTextView.Visibility = ViewStates.Gone;
            }
        }

        TimeZoneHelper GetTimeZoneHelper()
        {
            return ViewModel.TimeZoneHelper;
        }
            // Ported from the ScMobile copy of this class (the phone layout inflates playback_tile).
        /// <summary>
        /// Inflates the phone's playback tile and finds its controls.
        /// </summary>
        protected override void SpecializedInitialize(Context context)
        {
            // attachToRoot is true, so the inflated views become children of this tile, and the
            // FindViewById calls below can find them on this view.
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
            m_expandButton = FindViewById<ImageButton>(Resource.Id.ExpandButton);
            m_shrinkButton = FindViewById<ImageButton>(Resource.Id.ShrinkButton);
            m_snapshotButton = FindViewById<ImageButton>(Resource.Id.SnapshotButton);
            m_addBookmarkButton = FindViewById<ImageButton>(Resource.Id.AddBookmarkButton);
            m_bigPlayButton = FindViewById<ImageButton>(Resource.Id.BigPlayButton);
            m_frameResolutionTextView = FindViewById<TextView>(Resource.Id.FrameResolution);
            m_digitalZoomButton = FindViewById<ImageButton>(Resource.Id.DigitalZoomButton);
            m_zoomLevel = FindViewById<ZoomLevelView>(Resource.Id.ZoomLevel);
            m_liveOverviewButton = FindViewById<ToggleButton>(Resource.Id.LiveTileOverviewButton);
            m_liveOverview = FindViewById<LiveOverviewLayout>(Resource.Id.LiveOverviewScreen);

            // Playback-only controls. UpdateDeviceSpecificBindings casts the two jump buttons to
            // SlidingButton and subscribes to their slider events, so the layout must use that
            // type for PlaybackJumpBack and PlaybackJumpForward.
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

            // The playback controls work once the feed is there; the new timeline shows when
            // TimelineVisible is true, the old one when it is false.
            m_playbackControlsEnableConverter = new CameraTileStateEnableConverter(true, CameraTileStateType.Streaming, CameraTileStateType.Stopped, CameraTileStateType.EndReached);
            // Used for the timeline's Visibility binding in UpdatePlaybackViewModelBindings.
            m_timelineVisibilityConverter = new BooleanVisibilityConverter(true);
        }

        /// <summary>
        /// Updates the device specific bindings.
        /// </summary>
        /// <param name="bindingSet">The binding set.</param>
        protected override void UpdateDeviceSpecificBindings(IBindingSet<PlaybackCameraTileViewModelWrapper> bindingSet)
        {
            // We need to bind (not databind) the current time text, otherwise at times the bound text would be shrunk 
            string txt = m_currentTimestampTextView.Text;
            m_currentTimestampTextView.Text = txt;
            // Text follows TimestampText. Tapping this view opens the seek dialog, through the
            // click handler wired in UpdatePlaybackViewModelBindings.
            bindingSet.BindOneWay(m_currentTimestampTextView, obj => obj.Text, vm => vm.TimestampText);

            ViewStates viewState = m_goToLiveButton.Visibility;
            m_goToLiveButton.Visibility = viewState;
            // The source is the constant false, so the view model never changes this button; its
            // visibility is whatever m_goToLiveVisibilityConverter returns for false.
            bindingSet.BindOneWay(m_goToLiveButton, obj => obj.Visibility, vm => false, m_goToLiveVisibilityConverter);

            // The jump-back click and every slider event are wired here, again remove-then-add;
            // the jump-forward click is wired in UpdatePlaybackViewModelBindings.
            m_playbackJumpBackButton.Click -= OnPlaybackJumpBackButtonClicked;
            m_playbackJumpBackButton.Click += OnPlaybackJumpBackButtonClicked;
            SlidingButton jumpBackButton = m_playbackJumpBackButton as SlidingButton;
            jumpBackButton.SlidingLevelSelected -= OnPlaybackJumpBackSlidingLevelSelected;
            jumpBackButton.SlidingLevelSelected += OnPlaybackJumpBackSlidingLevelSelected;
            jumpBackButton.SlidingLevelChanged -= OnPlaybackJumpBackSlidingLevelChanged;
            jumpBackButton.SlidingLevelChanged += OnPlaybackJumpBackSlidingLevelChanged;
            jumpBackButton.SliderHidden -= OnPlaybackJumpbackSliderHidden;
            jumpBackButton.SliderHidden += OnPlaybackJumpbackSliderHidden;
            jumpBackButton.SliderStarted -= OnPlaybackJumpbackSliderStarted;
            jumpBackButton.SliderStarted += OnPlaybackJumpbackSliderStarted;
            // Each slider opens at the default jump length in whole seconds; the cast drops any
            // fraction, so 10.5 seconds becomes 10.
            jumpBackButton.SetDefaultValueOnShow((int)(CameraTileViewModelWrapper.DefaultJumpBackForwardTime.TotalSeconds));
            SlidingButton jumpForwardButton = m_playbackJumpForwardButton as SlidingButton;
            jumpForwardButton.SlidingLevelSelected -= OnPlaybackJumpForwardSlidingLevelSelected;
            jumpForwardButton.SlidingLevelSelected += OnPlaybackJumpForwardSlidingLevelSelected;
            jumpForwardButton.SlidingLevelChanged -= OnPlaybackJumpForwardSlidingLevelChanged;
            jumpForwardButton.SlidingLevelChanged += OnPlaybackJumpForwardSlidingLevelChanged;
            jumpForwardButton.SliderHidden -= OnPlaybackJumpForwardSliderHidden;
            jumpForwardButton.SliderHidden += OnPlaybackJumpForwardSliderHidden;
            jumpForwardButton.SliderStarted -= OnPlaybackJumpForwardSliderStarted;
            jumpForwardButton.SliderStarted += OnPlaybackJumpForwardSliderStarted;
            jumpForwardButton.SetDefaultValueOnShow((int)(CameraTileViewModelWrapper.DefaultJumpBackForwardTime.TotalSeconds));

            // Digital zoom gestures go to the video frame view only when DigitalZoom is true at
            // the time these bindings are built.
            if (ViewModel.DigitalZoom)
            {
                m_videoFrameView.SetOnTouchListener(ViewModel.DigitalZoomGesturesDetector);
            }

            ViewStates frameResolutionVisibility = m_frameResolutionTextView.Visibility;
            m_frameResolutionTextView.Visibility = frameResolutionVisibility;
            // Visibility follows ShowFrameResolution through m_frameResolutionVisibilityConverter,
            // and the text below follows FrameResolutionText.
            bindingSet.BindOneWay(m_frameResolutionTextView, t => t.Visibility, vm => vm.ShowFrameResolution,
                            m_frameResolutionVisibilityConverter);

            txt = m_frameResolutionTextView.Text;
            m_frameResolutionTextView.Text = txt;
            bindingSet.BindOneWay(m_frameResolutionTextView, t => t.Text, vm => vm.FrameResolutionText);

            // Runs last, after the timestamp, go-to-live and slider wiring above.
            UpdatePlaybackViewModelBindings(bindingSet);
        }
    }
}
