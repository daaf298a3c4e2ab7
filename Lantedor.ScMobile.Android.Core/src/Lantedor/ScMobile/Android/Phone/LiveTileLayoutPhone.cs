/*
 * Phone-specific camera tile that inflates the live_tile layout into the shared base tile, stores
 * its child views in base-class fields, and wires the two playback buttons. SpecializedInitialize
 * must run before UpdateDeviceSpecificBindings, because the latter uses the jump-back and seek
 * buttons that it finds. The jump-back button, by tap or by a sliding level, stops live video,
 * clears the tile and publishes a SwitchToPlaybackEvent at a time before the last frame. The seek
 * button runs the view model's seek dialog command, and Dispose detaches those handlers.
 */
using System;
using Lantedor.ScMobile.Android.Core;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.Mobile.Core.Android.Mvvm;
using global::Android.Content;
using global::Android.Runtime;
using global::Android.Views;
using global::Android.Widget;

namespace Lantedor.ScMobile.Android.Phone
{
    /// <summary>
    ///     Represents live tile view attributed to a Camera phone.
    /// </summary>
    public class LiveTileLayoutPhone : LiveTileLayout
    {
        private CameraTileStateEnableConverter m_liveControlsEnableConverter;

        /// <summary>
        /// Used when the tile is created from code; it adds nothing beyond the base constructor.
        /// </summary>
        public LiveTileLayoutPhone(global::Android.Content.Context context) : base(context)
        {
        }

        /// <summary>
        /// Constructor the Xamarin.Android runtime calls when it wraps an existing Java peer; it
        /// only forwards to the base.
        /// </summary>
        protected LiveTileLayoutPhone(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The m_disposed guard makes this run once, so a second call neither unsubscribes again
        /// nor reaches base.Dispose twice. Handlers are removed only on explicit disposal, not on
        /// the finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_playbackJumpBackButton != null)
                    {
                        // The sliding event exists only on SlidingButton, so it is detached only
                        // when the cast succeeds.
                        var slidingButton = m_playbackJumpBackButton as SlidingButton;
                        if (slidingButton != null)
                        {
                            slidingButton.SlidingLevelSelected -= OnPlaybackJumpBackSlidingLevelSelected;
                        }

                        m_playbackJumpBackButton.Click -= OnPlaybackJumpBackButtonClicked;
                    }

                    if (m_seekPlaybackButton != null)
                    {
                        m_seekPlaybackButton.Click -= OnPlaybackSeekButtonClicked;
                    }
                }

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// A plain tap jumps back by the default span, converted to whole seconds, and takes the
        /// same path as a sliding selection.
        /// </summary>
        private void OnPlaybackJumpBackButtonClicked(object sender, EventArgs args)
        {
            OnPlaybackJumpBackSlidingLevelSelected(sender, (int)CameraTileViewModelWrapper.DefaultJumpBackForwardTime.TotalSeconds);
        }

        /// <summary>
        /// A disabled button, whose state follows the CanViewPlayback binding, makes the gesture do
        /// nothing.
        /// </summary>
        private void OnPlaybackJumpBackSlidingLevelSelected(object sender, int timespanInSeconds)
        {
            if (m_playbackJumpBackButton.Enabled == false)
            {
                return;
            }

            m_viewModel.Stop();
            // The view model is copied before Clear so the steps below publish through the one
            // that was active when the gesture arrived.
            var localViewModel = m_viewModel;
            Clear();

            var timeSpan = TimeSpan.FromSeconds(timespanInSeconds);
            // When no frame has arrived this falls back to the current UTC time, and the next line
            // treats a frame stamped with the default DateTime the same way. Example: a last frame
            // at 10:00:30 and a 15-second level give 10:00:15.
            var timestamp = localViewModel.LastFrameReceived != null ? localViewModel.LastFrameReceived.Timestamp : DateTime.UtcNow;
            timestamp = timestamp == default(DateTime) ? DateTime.UtcNow : timestamp;
            timestamp = timestamp.Subtract(timeSpan);
            // The entity is passed as Camera, so if it is another type the event carries null for
            // the camera.
            localViewModel.RequestBus.Publish(new SwitchToPlaybackEvent(localViewModel, localViewModel.Entity as Camera, timestamp));
        }

        private void OnPlaybackSeekButtonClicked(object sender, EventArgs args)
        {
            // The local copy plus ?. make a tap with no view model attached do nothing.
            var localViewModel = m_viewModel;
            localViewModel?.DisplayPlaybackSeekDialogCommand.Execute();
        }

        protected override void SpecializedDisplayControls()
        {
            //nothing to show        
        }

        protected override void SpecializedHideControls()
        {
            // Hiding controls brings the entity image back into view, while showing controls needs
            // no phone-specific change.
            m_entityImageView.Visibility = ViewStates.Visible;
        }

        protected override void SpecializedInitialize(global::Android.Content.Context context)
        {
            var layoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            // With attachToRoot true the inflated views go under this tile, so the FindViewById
            // calls below search them.
            layoutInflater.Inflate(Resource.Layout.live_tile, this, true);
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
            m_snapshotButton = FindViewById<ImageButton>(Resource.Id.SnapshotButton);
            m_snapshotButtonWrapper = FindViewById<LinearLayout>(Resource.Id.SnapshotButtonWrapper);
            m_digitalZoomButton = FindViewById<ImageButton>(Resource.Id.DigitalZoomButton);
            m_expandButton = FindViewById<ImageButton>(Resource.Id.ExpandButton);
            m_shrinkButton = FindViewById<ImageButton>(Resource.Id.ShrinkButton);
            m_bigPlayButton = FindViewById<ImageButton>(Resource.Id.BigPlayButton);
            // Looked up as SlidingButton; UpdateDeviceSpecificBindings casts it back to use its
            // sliding event.
            m_playbackJumpBackButton = FindViewById<SlidingButton>(Resource.Id.PlaybackJumpBack);
            m_enablePtzModeButton = FindViewById<ImageButton>(Resource.Id.StartPtzModeButton);
            m_addBookmarkButton = FindViewById<ImageButton>(Resource.Id.AddBookmarkButton);
            m_addBookmarkButtonWrapperLayout = FindViewById<LinearLayout>(Resource.Id.AddBookmarkButtonWrapper);
            m_seekPlaybackButton = FindViewById<ImageButton>(Resource.Id.PlaybackSeek);
            m_frameResolutionTextView = FindViewById<TextView>(Resource.Id.FrameResolution);
            m_zoomLevel = FindViewById<ZoomLevelView>(Resource.Id.ZoomLevel);
        }

        protected override void UpdateDeviceSpecificBindings(IBindingSet<CameraTileViewModelWrapper> bindingSet)
        {
            // Removing before adding keeps exactly one subscription even when the bindings are
            // refreshed several times.
            m_playbackJumpBackButton.Click -= OnPlaybackJumpBackButtonClicked;
            m_playbackJumpBackButton.Click += OnPlaybackJumpBackButtonClicked;
            m_seekPlaybackButton.Click -= OnPlaybackSeekButtonClicked;
            m_seekPlaybackButton.Click += OnPlaybackSeekButtonClicked;
            var enable = m_seekPlaybackButton.Enabled;
            m_seekPlaybackButton.Enabled = enable;
            // Both playback buttons follow CanViewPlayback one way, from view model to view.
            bindingSet.BindOneWay(m_seekPlaybackButton, obj => obj.Enabled, vm => vm.CanViewPlayback);
            var playbackJumpBackButtonEnabled = m_playbackJumpBackButton.Enabled;
            m_playbackJumpBackButton.Enabled = playbackJumpBackButtonEnabled;
            bindingSet.BindOneWay(m_playbackJumpBackButton, obj => obj.Enabled, vm => vm.CanViewPlayback);

            var slidingButton = m_playbackJumpBackButton as SlidingButton;
            slidingButton.SlidingLevelSelected -= OnPlaybackJumpBackSlidingLevelSelected;
            slidingButton.SlidingLevelSelected += OnPlaybackJumpBackSlidingLevelSelected;
            // The slider opens at the default jump-back span, in seconds.
            slidingButton.SetDefaultValueOnShow((int)CameraTileViewModelWrapper.DefaultJumpBackForwardTime.TotalSeconds);

            // Touch gestures go to the zoom detector only when digital zoom is on; otherwise no
            // listener is set here.
            if (ViewModel.DigitalZoom)
            {
                m_videoFrameView.SetOnTouchListener(ViewModel.DigitalZoomGesturesDetector);
            }

            var visibility = m_frameResolutionTextView.Visibility;
            m_frameResolutionTextView.Visibility = visibility;
            // Visibility is converted from the ShowFrameResolution flag, and the text follows
            // FrameResolutionText.
            bindingSet.BindOneWay(m_frameResolutionTextView, t => t.Visibility, vm => vm.ShowFrameResolution, m_frameResolutionVisibilityConverter);
            var text = m_frameResolutionTextView.Text;
            m_frameResolutionTextView.Text = text;
            bindingSet.BindOneWay(m_frameResolutionTextView, t => t.Text, vm => vm.FrameResolutionText);
        }
    }
}
