/*
 * Runs the phone version of a live camera tile, including a jump-back slider that switches the
 * tile to playback at an earlier time. SpecializedInitialize inflates the live_tile layout and
 * fills the base class's view fields, which the other methods then use.
 * UpdateDeviceSpecificBindings attaches the slider, seek button and image layout handlers, and
 * Dispose detaches the same set. A jump-back gesture runs in order: slider started records the
 * last frame's timestamp, level changed shows a preview of the target time, and level selected
 * stops live video and publishes a SwitchToPlaybackEvent. The three timestamp fields are the state
 * shared across that gesture.
 */
using System;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.Sollarel.Android.Core;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Android.Mvvm;

namespace Lantedor.Sollarel.Android.Phone
{
	/// <summary>
	/// Represents a camera tile in live mode.
	/// </summary>
	public class LiveTileLayoutPhone : LiveTileLayout
	{
		/// <summary>
		/// Default constructor for the layout. This is used to create the layout in C#.
		/// </summary>
		/// <param name="context">Context used to build the view.</param>
		public LiveTileLayoutPhone(Context context) : base(context)
		{
		}

		/// <summary>
		/// Constructor used by the runtime when creating the managed peer of a Java object.
		/// </summary>
		/// <param name="javaReference">Handler used to identify the object.</param>
		/// <param name="transfer">Who owns the handler.</param>
		protected LiveTileLayoutPhone (IntPtr javaReference, JniHandleOwnership transfer)
			: base (javaReference, transfer)
		{}

		/// <summary>
		/// Detaches exactly the handlers that UpdateDeviceSpecificBindings attaches, and only for a
		/// managed dispose; a repeat call skips everything once m_disposed is set.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					var playbackSlider = m_playbackJumpBackButton as SlidingButton;
					playbackSlider.SlidingLevelSelected -= OnPlaybackJumpBackSlidingLevelSelected;
					playbackSlider.SlidingLevelChanged -= OnPlaybackJumpBackSlidingLevelChanged;
					playbackSlider.SliderHidden -= OnPlaybackJumpbackSliderHidden;
					playbackSlider.SliderStarted -= OnPlaybackJumpbackSliderStarted;
					m_seekPlaybackButton.Click -= OnPlaybackSeekButtonClicked;
					m_entityImageView.LayoutChange -= OnEntityImageViewLayoutChange; 
				}

				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Hides the entity image while its width shrinks and shows it again once a layout pass
		/// leaves the width unchanged. For example, 400 to 300 makes it invisible, a later 300 to
		/// 300 makes it visible, and widening leaves visibility as it is.
		/// </summary>
		private void OnEntityImageViewLayoutChange(object sender, LayoutChangeEventArgs e)
		{
			var oldWidth = e.OldRight - e.OldLeft;
			var newWidth = e.Right - e.Left;
			if (newWidth < oldWidth)
			{
				m_entityImageView.Visibility = ViewStates.Invisible;
            }
			else if (newWidth == oldWidth && m_entityImageView.Visibility != ViewStates.Visible)
			{
				m_entityImageView.Visibility = ViewStates.Visible;
			}
		}

		private void OnPlaybackJumpBackSlidingLevelSelected(object sender, int timespanInSeconds)
		{
            // Live video is stopped and the view model is kept in a local before Clear, so the
            // event below is built from the view model that was active, whatever Clear leaves in
            // m_viewModel.
            m_viewModel.Stop();

			var liveViewModel = m_viewModel;
			Clear();

            var timestampToJumpFrom = TimeSpan.FromSeconds(timespanInSeconds);
			// A default value means the slider start found no frame, so the current UTC time is
			// used instead. For example, a frame stamped T with a level of 30 gives a jump target
			// of T minus 30 seconds.
			var timeToJumpFrom = m_timestampToJumpFrom != default(DateTime) ? m_timestampToJumpFrom : DateTime.UtcNow;
			timeToJumpFrom = timeToJumpFrom.Subtract(timestampToJumpFrom);

			// The preview text from OnPlaybackJumpBackSlidingLevelChanged is cleared and
			// collapsed, because the tile is leaving live mode.
			var jumpbackMessageTextView = FindViewById<TextView>(Resource.Id.JumpbackPreviewTimestampLive);
			if (jumpbackMessageTextView != null)
			{
				jumpbackMessageTextView.Text = string.Empty;
                jumpbackMessageTextView.Visibility = ViewStates.Gone;
            }

			// The entity is passed through an as-cast to Camera, together with the connection id
			// of the current camera selection and the computed UTC target.
			liveViewModel.RequestBus.Publish(new SwitchToPlaybackEvent(this, liveViewModel.Entity as Camera, liveViewModel.CameraSelectionProperty.ConnectionId, timeToJumpFrom));
		}

        private void OnPlaybackJumpBackSlidingLevelChanged(object sender, int timespanInSeconds)
		{
            var liveViewModel = m_viewModel;

            // The preview appears only when the slider start captured an entity-local time. That
            // needs a time zone helper, so without one the slider still works but shows no text.
            if (m_timestampForPreview != default(DateTime))
            {
                var jumpBackDateTime = m_timestampForPreview;
                jumpBackDateTime = jumpBackDateTime.Subtract(TimeSpan.FromSeconds(timespanInSeconds));

				var jumpbackMessageTextView = FindViewById<TextView>(Resource.Id.JumpbackPreviewTimestampLive);
				if (jumpbackMessageTextView != null)
                {
					jumpbackMessageTextView.Visibility = ViewStates.Visible;
					// Shows the entity-local target, for example the local frame time minus 30
					// seconds, as a long time followed by the abbreviation in parentheses.
					jumpbackMessageTextView.Text = string.Format("Jumping to {0} ({1})", DateTimeFormat.ToLongTime(jumpBackDateTime), m_timezoneAbbreviation);
				}
            }
		}

		private void OnPlaybackJumpbackSliderHidden(object sender, EventArgs eventArgs)
		{
			var jumpbackMessageTextView = FindViewById<TextView>(Resource.Id.JumpbackPreviewTimestampLive);
			if (jumpbackMessageTextView != null)
			{
				jumpbackMessageTextView.Visibility = ViewStates.Gone;
            }
        }

		/// <summary>
		/// The UTC timestamp of the last frame, recorded when the slider starts. The jump target in
		/// OnPlaybackJumpBackSlidingLevelSelected is computed from it.
		/// </summary>
		private DateTime m_timestampToJumpFrom;
        /// <summary>
        /// The same frame time converted to the entity's local zone; it is used only for the
        /// preview text.
        /// </summary>
        private DateTime m_timestampForPreview;
        private string m_timezoneAbbreviation;

		/// <summary>
		/// Because this is async void, the awaits can finish after the first level-changed events
		/// have fired. Until they finish, the preview fields keep their default or earlier values.
		/// </summary>
		private async void OnPlaybackJumpbackSliderStarted(object sender, EventArgs eventArgs)
        {
            var liveViewModel = m_viewModel;

            if (liveViewModel != null && liveViewModel.LastFrameReceived != null)
			{
                var timeZoneHelper = liveViewModel.TimeZoneHelper;

                m_timestampToJumpFrom = liveViewModel.LastFrameReceived.Timestamp;
				// Without a time zone helper (the server reports no time zones) no preview is
				// captured, so none shows.
				if (timeZoneHelper != null)
				{
					m_timestampForPreview = await timeZoneHelper.ConvertToEntityLocalAsync(liveViewModel.LastFrameReceived.Timestamp);
					m_timezoneAbbreviation = await timeZoneHelper.GetTimezoneAbbreviationFromUtcAsync(liveViewModel.LastFrameReceived.Timestamp);
				}
			}
		}

		/// <summary>
		/// Opens the playback seek dialog through the view model's command; nothing happens if no
		/// view model is attached.
		/// </summary>
		private void OnPlaybackSeekButtonClicked(object sender, EventArgs args)
		{
			var liveViewModel = m_viewModel;
			if (liveViewModel != null)
			{
				liveViewModel.DisplayPlaybackSeekDialogCommand.Execute();
			}
		}

		protected override void SpecializedDisplayControls()
		{
		}

		protected override void SpecializedHideControls()
		{
			// Restores the entity image, which OnEntityImageViewLayoutChange may have left
			// invisible during a shrink.
			m_entityImageView.Visibility = ViewStates.Visible;
		}

		protected override void SpecializedInitialize(Context context)
		{
			var inflater = context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
			// Inflates with attachToRoot true, so the layout's views become children of this tile
			// before the FindViewById calls below resolve them.
			inflater.Inflate(Resource.Layout.live_tile, this, true);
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
			m_digitalZoomButton = FindViewById<ImageButton>(Resource.Id.DigitalZoomButton);
			m_expandButton = FindViewById<ImageButton>(Resource.Id.ExpandButton);
			m_shrinkButton = FindViewById<ImageButton>(Resource.Id.ShrinkButton);
			m_bigPlayButton = FindViewById<ImageButton>(Resource.Id.BigPlayButton);
			// Looked up as a SlidingButton; the slider handlers wired in
			// UpdateDeviceSpecificBindings and removed in Dispose cast this field back to that
			// type.
			m_playbackJumpBackButton = FindViewById<SlidingButton>(Resource.Id.PlaybackJumpBack);
			m_enablePtzModeButton = FindViewById<ImageButton>(Resource.Id.StartPtzModeButton);
			m_addBookmarkButton = FindViewById<ImageButton>(Resource.Id.AddBookmarkButton);
			m_seekPlaybackButton = FindViewById<ImageButton>(Resource.Id.PlaybackSeek);
			m_frameResolutionTextView = FindViewById<TextView>(Resource.Id.FrameResolution);
			m_zoomLevel = FindViewById<ZoomLevelView>(Resource.Id.ZoomLevel);
        }
			/// <summary>
		/// Attaches the handlers that Dispose detaches, and binds the frame resolution text.
		/// </summary>
		protected override void UpdateDeviceSpecificBindings(IBindingSet<CameraTileViewModelWrapper> bindingSet)
		{
			// Each handler is removed before it is added, so repeated binding updates leave
			// exactly one subscription per event.
			var playbackSlider = m_playbackJumpBackButton as SlidingButton;
			playbackSlider.SlidingLevelSelected -= OnPlaybackJumpBackSlidingLevelSelected;
			playbackSlider.SlidingLevelSelected += OnPlaybackJumpBackSlidingLevelSelected;
			playbackSlider.SlidingLevelChanged -= OnPlaybackJumpBackSlidingLevelChanged;
			playbackSlider.SlidingLevelChanged += OnPlaybackJumpBackSlidingLevelChanged;
			playbackSlider.SliderHidden -= OnPlaybackJumpbackSliderHidden;
			playbackSlider.SliderHidden += OnPlaybackJumpbackSliderHidden;
			playbackSlider.SliderStarted -= OnPlaybackJumpbackSliderStarted;
			playbackSlider.SliderStarted += OnPlaybackJumpbackSliderStarted;
			// The slider starts at the view model's default jump time, converted to whole seconds,
			// each time it is shown.
			playbackSlider.SetDefaultValueOnShow((int)CameraTileViewModelWrapper.DefaultJumpBackForwardTime.TotalSeconds);
			m_seekPlaybackButton.Click -= OnPlaybackSeekButtonClicked;
			m_seekPlaybackButton.Click += OnPlaybackSeekButtonClicked;
			m_entityImageView.LayoutChange -= OnEntityImageViewLayoutChange;
			m_entityImageView.LayoutChange += OnEntityImageViewLayoutChange;

			// The zoom touch listener is attached only when digital zoom is on. Nothing here
			// removes it when digital zoom is off.
			if (ViewModel.DigitalZoom)
			{
				m_videoFrameView.SetOnTouchListener(ViewModel.DigitalZoomGesturesDetector);
			}

			// Visibility is bound through a converter that turns the view model's
			// ShowFrameResolution value into a view visibility; the text is bound directly.
			bindingSet.BindOneWay(m_frameResolutionTextView, t => t.Visibility, vm => vm.ShowFrameResolution, m_frameResolutionVisibilityConverter);
			bindingSet.BindOneWay(m_frameResolutionTextView, t => t.Text, vm => vm.FrameResolutionText);
		}
	}
}
