using System;
using System.Linq.Expressions;
using System.Threading;
using System.Timers;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Android;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Action = System.Action;
using Java.IO;
using Math = System.Math;
using Timer = System.Threading.Timer;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Base Android view that can be used to display playback camera tiles.
    /// </summary>
    public abstract partial class PlaybackTileLayout : LinearLayout, IPlaybackTileLayout, ITileLayout, IDisposable, ITileLayoutHeaderVisibilityCanChange
    {
        #region Attributes
        private const int ControlsTimerInterval = 15000;
        /// <summary>
        /// Used by OnSizeChanged as both the due time and the period of the resize timer, so a size
        /// report is sent 250 ms after the last size change rather than on every layout pass.
        /// </summary>
        private const int DoubleClickDelayMs = 250;

        /// <summary>
        /// Serializes view model swaps (SetViewModel, Clear, ClearViewModel), control visibility
        /// toggles, the controls timer callback, content description updates and bitmap updates.
        /// Monitor locks are reentrant, so UpdateVideoBitmap can call UpdateContentDescription
        /// while already holding it.
        /// </summary>
        private readonly object m_lock = new object();

        // Standard binding
        private CameraTileStateAndLowMemoryErrorConverter m_cameraErrorMessageConverter;
        private CameraTileStateMessageConverter m_cameraStateMessageConverter;
        private CameraTileStateImageAlphaConverter m_cameraTileStateToAlphaConverterForImage;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
        /// OnControlsDisplayTimerElapsed hops to the UI thread before touching any view.
        /// </summary>
        private System.Timers.Timer m_controlsDisplayTimer;
        /// <summary>
        /// Size of the last decoded frame as a rectangle at the origin, for example (0, 0, 1280,
        /// 720). It stays null until a frame is seen, and it is compared with each new frame so
        /// that SetDigitalZoomViewParams is called only when the frame size actually changes.
        /// </summary>
        private RectF m_currentFrameSourceRect;
        private CameraTileStateEnableConverter m_digitalZoomButtonEnableConverter;
        private BooleanVisibilityConverter2 m_digitalZoomButtonVisibilityConverter;

        /// <summary>
        /// Largest gap between two content taps for the second one to count as a double tap in
        /// OnTileContentLayoutClick.
        /// </summary>
        private TimeSpan m_doubleClickSpan;
        private CameraTileStateAndLowMemoryVisibilityConverter m_errorLayoutVisibilityConverter;
        private CameraTileStateEnableConverter m_expandButtonEnableConverter;
        private BooleanVisibilityConverter2 m_expandButtonVisibilityConverter;
        /// <summary>
        /// Time of the previous content tap. Its default is DateTime.MinValue, so the first tap
        /// yields a huge interval and is never treated as a double tap.
        /// </summary>
        private DateTime m_lastClickTime;
        private CameraTileStateVisibilityConverter m_playButtonVisibilityConverter;
        /// <summary>
        /// Together with the next field, caches the entity and streaming flag last used to build
        /// the video frame content description, so UpdateContentDescription rebuilds the text only
        /// when one of them changes.
        /// </summary>
        private IEntity m_previousContentDescriptionEntity;
        private bool m_previousContentDescriptionStreaming;
        private CameraTileStateVisibilityConverter m_progressLayoutVisibilityConverter;
        private CameraTileStateVisibilityConverter m_progressVisibilityConverter;
        private BooleanVisibilityConverter2 m_shrinkButtonVisibilityConverter;
        private Drawable m_tileHeaderBackground;
        private Drawable m_tileHeaderControlsBackground;
        /// <summary>
        /// Re-armed on every size change and disarmed by its own callback, so a burst of resizes
        /// produces a single SetCurrentViewSize call. Dispose sets it to null before disposing it,
        /// which is why every user null-checks it.
        /// </summary>
        private Timer m_timerChangeResOnViewResize;
        /// <summary>
        /// Set on touch down and cleared on up or cancel by OnInterceptTouchEvent. While it is
        /// true, an elapsed controls timer restarts instead of hiding the controls under the user's
        /// finger.
        /// </summary>
        private bool m_touchIsDown;
        private BooleanVisibilityConverter m_zoomLevelVisibilityConverter;
        protected ImageButton m_addBookmarkButton;
        protected CameraTileStateEnableConverter m_addBookmarkButtonConverter;
        protected LinearLayout m_addBookmarkButtonWrapperLayout;
        protected ImageButton m_bigPlayButton;
        protected CameraTileStateVisibilityConverter m_bigPlayButtonVisibilityConverter;
        protected TextView m_cameraNameTextView;
        protected ImageButton m_clearTileButton;
        protected LinearLayout m_clearTileButtonWrapperLayout;
        protected TextView m_currentTimestampTextView;
        protected ImageButton m_digitalZoomButton;
        protected bool m_disposed;
        protected ImageView m_entityImageView;
        protected ImageView m_entitySyncImageView;
        protected TextView m_errorMessage;
        protected RelativeLayout m_errorMessageLayout;
        protected ImageButton m_expandButton;
        protected TextView m_frameResolutionTextView;
        protected BooleanVisibilityConverter m_frameResolutionVisibilityConverter;
        protected ImageButton m_goToLiveButton;
        protected BooleanVisibilityConverter m_goToLiveVisibilityConverter;
        protected VerticalSeekBar m_jumpBackSlider;
        protected RelativeLayout m_jumpBackSliderLayout;
        protected VerticalSeekBar m_jumpForwardSlider;
        protected RelativeLayout m_jumpForwardSliderLayout;
        protected string[] m_jumpValues;
        protected LiveOverviewLayout m_liveOverview;
        protected ToggleButton m_liveOverviewButton;
        protected LinearLayout m_LiveOverviewButtonWrapperLayout;
        protected ImageButton m_pauseButton;
        protected CameraTileStateVisibilityNotConverter m_playbackControlsVisibilityConverter;
        protected ImageButton m_playbackJumpBackButton;
        protected ImageButton m_playbackJumpForwardButton;
        protected Timeline m_playbackTimeline;

        /// <summary>
        /// Second timeline view. Each timeline update, seek and skip step null-checks both
        /// timelines, so either one or both may be present.
        /// </summary>
        protected OldTimeline m_playbackTimelineOld;

        protected RelativeLayout m_playPauseInPlayback;

        protected TextView m_previewJumpToDateTime;

        protected ProgressBar m_progressImage;
        protected TextView m_progressJumpBackTextView;
        protected TextView m_progressJumpForwardTextView;
        protected RelativeLayout m_progressMessageLayout;
        protected TextView m_progressMessageTextView;
        protected ImageButton m_resumeFromPauseButton;
        protected ImageButton m_shrinkButton;
        protected ImageButton m_snapshotButton;
        protected LinearLayout m_snapshotButtonWrapperLayout;
        protected RelativeLayout m_tileContentLayout;
        protected View m_tileControlsFooterSeparator;
        protected View m_tileControlsHeaderSeparator;
        protected RelativeLayout m_tileFooterControlsLayout;
        protected LinearLayout m_tileHeaderControlsLayout;
        protected RelativeLayout m_tileHeaderLayout;
        protected CameraTileStateEnableConverter m_videoFrameDependentControlConverter;
        protected ImageView m_videoFrameView;
        /// <summary>
        /// Text of the short toast that OnVideoSequenceSkipped shows when the view model reports a
        /// skipped sequence.
        /// </summary>
        protected string m_videoSequenceSkippedMessage;
        /// <summary>
        /// Current view model. It is null before SetViewModel, after ClearViewModel and after
        /// disposal. Click handlers such as the clear, expand, shrink, snapshot and big play
        /// handlers, as well as UpdateVideoBitmap, expect it to be set.
        /// </summary>
        protected IPlaybackCameraTileViewModelWrapper m_viewModel;
        protected ZoomLevelView m_zoomLevel;
        #endregion

        #region Events
        /// <summary>
        /// Raised when the tile header is shown or hidden.
        /// </summary>
        public event EventHandler<TileHeaderVisibilityChangedEventArgs> TileHeaderVisibilityChanged;
        #endregion

        #region Constructors/Destructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="context">Context.</param>
        public PlaybackTileLayout(Context context) : base(context) { Initialize(context); }
        /// <summary>
        /// Constructor.
        /// </summary>
        public PlaybackTileLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Initialize(context); }
        /// <summary>
        /// Constructor.
        /// </summary>
        public PlaybackTileLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        /// <summary>
        /// Constructor used by the runtime for Java references.
        /// </summary>
        /// <param name="javaReference">Java reference.</param>
        /// <param name="transfer">Transfer flag.</param>
        protected PlaybackTileLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Live overview layout.
        /// </summary>
        public LiveOverviewLayout LiveOverview
        {
            get { return m_liveOverview; }
            set { m_liveOverview = value; }
        }
        #endregion

        /// <summary>
        /// Gets the ViewModelWrapper.
        /// </summary>
        public IPlaybackCameraTileViewModelWrapper ViewModel
        {
            get { return m_viewModel; }
        }

        /// <summary>
        /// Receives the live overview show or hide reports from OnLiveOverviewButtonClicked.
        /// </summary>
        private ScMobile.Core.Tracking.IScMobileTracker ScMobileTracker { get; set; }

        #region Protected Methods
        /// <summary>
        /// Performs the initialization steps specific to the platform/hardware.
        /// </summary>
        /// <param name="context">Context.</param>
        protected abstract void SpecializedInitialize(Context context);

        /// <summary>
        /// Updates the properties of the view in adequation with those of the view model that are
        /// specific to the platform/device.
        /// </summary>
        /// <param name="bindingSet">Binding set.</param>
        protected abstract void UpdateDeviceSpecificBindings(IBindingSet<PlaybackCameraTileViewModelWrapper> bindingSet);
        #endregion

        /// <summary>
        /// Disposes resources.
        /// </summary>
        /// <param name="disposing">true to dispose managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The guard makes a second Dispose skip all cleanup. Only the call to the base class
            // is repeated.
            if (!m_disposed)
            {
                // Child views, drawables and the view model are touched only when disposing is
                // true. On the finalizer path those managed wrappers may already have been
                // finalized.
                if (disposing)
                {
                    //Cancel timer for change resolution when view resizes
                    var resizedTimer = m_timerChangeResOnViewResize;
                    m_timerChangeResOnViewResize = null;
                    if (resizedTimer != null)
                    {
                        // Stopping both the due time and the period first prevents a new callback
                        // from being queued while Dispose runs.
                        resizedTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        resizedTimer.Dispose();
                    }

                    // Clear disposes the view model if it is still live and hides the content
                    // layout. It needs m_tileContentLayout to still exist, so it has to run before
                    // the views below are disposed.
                    Clear();

                    // Releases the drawable held by the video frame view and disposes that view,
                    // leaving m_videoFrameView null.
                    OnClearImageViewResources(this, EventArgs.Empty);

                    // Each view follows the same pattern: copy the field to a local, detach any
                    // click handler this class attached, then dispose the managed wrapper. This
                    // stops the native view from calling back into a disposed object.
                    ImageButton addBookmarkButton = m_addBookmarkButton;
                    if (addBookmarkButton != null)
                    {
                        addBookmarkButton.Click -= OnAddBookmark;
                        addBookmarkButton.Dispose();
                    }

                    LinearLayout addBookmarkButtonWrapper = m_addBookmarkButtonWrapperLayout;
                    if (addBookmarkButtonWrapper != null)
                    {
                        addBookmarkButtonWrapper.Click -= OnAddBookmark;
                        addBookmarkButtonWrapper.Dispose();
                    }

                    ImageButton bigPlayButton = m_bigPlayButton;
                    if (bigPlayButton != null)
                    {
                        bigPlayButton.Click -= OnBigPlayButtonClicked;
                        bigPlayButton.Dispose();
                    }

                    TextView cameraNameTextView = m_cameraNameTextView;
                    if (cameraNameTextView != null)
                    {
                        cameraNameTextView.Dispose();
                    }

                    LinearLayout clearTileButtonWrapper = m_clearTileButtonWrapperLayout;
                    if (clearTileButtonWrapper != null)
                    {
                        clearTileButtonWrapper.Dispose();
                    }

                    ImageButton clearButton = m_clearTileButton;
                    if (clearButton != null)
                    {
                        clearButton.Click -= OnClearTileButtonClicked;
                        clearButton.Dispose();
                    }

                    TextView currentTimestampTextView = m_currentTimestampTextView;
                    if (currentTimestampTextView != null)
                    {
                        currentTimestampTextView.Dispose();
                    }

                    ImageView entityImageView = m_entityImageView;
                    if (entityImageView != null)
                    {
                        entityImageView.Dispose();
                    }

                    ImageView entitySyncImageView = m_entitySyncImageView;
                    if (entitySyncImageView != null)
                    {
                        entitySyncImageView.Dispose();
                    }

                    TextView errorMessage = m_errorMessage;
                    if (errorMessage != null)
                    {
                        errorMessage.Dispose();
                    }

                    RelativeLayout errorMessageLayout = m_errorMessageLayout;
                    if (errorMessageLayout != null)
                    {
                        errorMessageLayout.Dispose();
                    }

                    ImageButton expandButton = m_expandButton;
                    if (expandButton != null)
                    {
                        expandButton.Click -= OnExpandButtonClicked;
                        expandButton.Dispose();
                    }

                    ToggleButton liveOverviewButton = m_liveOverviewButton;
                    if (liveOverviewButton != null)
                    {
                        liveOverviewButton.Click -= OnLiveOverviewButtonClicked;
                        liveOverviewButton.Dispose();
                    }

                    LinearLayout liveOverviewButtonWrapper = m_LiveOverviewButtonWrapperLayout;
                    if (liveOverviewButtonWrapper != null)
                    {
                        liveOverviewButtonWrapper.Click -= OnLiveOverviewButtonClicked;
                        liveOverviewButtonWrapper.Dispose();
                    }

                    ImageButton snapshotButton = m_snapshotButton;
                    if (snapshotButton != null)
                    {
                        snapshotButton.Click -= OnSnapshotButtonClicked;
                        snapshotButton.Dispose();
                    }

                    LinearLayout snapshotButtonWrapper = m_snapshotButtonWrapperLayout;
                    if (snapshotButtonWrapper != null)
                    {
                        snapshotButtonWrapper.Click -= OnSnapshotButtonClicked;
                        snapshotButtonWrapper.Dispose();
                    }

                    ImageButton goToLiveButton = m_goToLiveButton;
                    if (goToLiveButton != null)
                    {
                        goToLiveButton.Dispose();
                    }

                    VerticalSeekBar jumpBackSlider = m_jumpBackSlider;
                    if (jumpBackSlider != null)
                    {
                        jumpBackSlider.Dispose();
                    }

                    RelativeLayout jumpBackSliderLayout = m_jumpBackSliderLayout;
                    if (jumpBackSliderLayout != null)
                    {
                        jumpBackSliderLayout.Dispose();
                    }

                    VerticalSeekBar jumpForwardSlider = m_jumpForwardSlider;
                    if (jumpForwardSlider != null)
                    {
                        jumpForwardSlider.Dispose();
                    }

                    RelativeLayout jumpForwardSliderLayout = m_jumpForwardSliderLayout;
                    if (jumpForwardSliderLayout != null)
                    {
                        jumpForwardSliderLayout.Dispose();
                    }

                    ImageButton pauseButton = m_pauseButton;
                    if (pauseButton != null)
                    {
                        pauseButton.Dispose();
                    }

                    ImageButton playbackJumpBackButton = m_playbackJumpBackButton;
                    if (playbackJumpBackButton != null)
                    {
                        playbackJumpBackButton.Dispose();
                    }

                    ImageButton playbackJumpForwardButton = m_playbackJumpForwardButton;
                    if (playbackJumpForwardButton != null)
                    {
                        playbackJumpForwardButton.Dispose();
                    }

                    RelativeLayout playPauseInPlayback = m_playPauseInPlayback;
                    if (playPauseInPlayback != null)
                    {
                        playPauseInPlayback.Dispose();
                    }

                    ProgressBar progressImage = m_progressImage;
                    if (progressImage != null)
                    {
                        progressImage.Dispose();
                    }

                    TextView progressJumpBackTextView = m_progressJumpBackTextView;
                    if (progressJumpBackTextView != null)
                    {
                        progressJumpBackTextView.Dispose();
                    }

                    TextView progressJumpForwardTextView = m_progressJumpForwardTextView;
                    if (progressJumpForwardTextView != null)
                    {
                        progressJumpForwardTextView.Dispose();
                    }

                    RelativeLayout progressMessageLayout = m_progressMessageLayout;
                    if (progressMessageLayout != null)
                    {
                        progressMessageLayout.Dispose();
                    }

                    TextView progressMessageTextView = m_progressMessageTextView;
                    if (progressMessageTextView != null)
                    {
                        progressMessageTextView.Dispose();
                    }

                    ImageButton resumeFromPauseButton = m_resumeFromPauseButton;
                    if (resumeFromPauseButton != null)
                    {
                        resumeFromPauseButton.Dispose();
                    }

                    ImageButton shrinkButton = m_shrinkButton;
                    if (shrinkButton != null)
                    {
                        shrinkButton.Click -= OnShrinkButtonClicked;
                        shrinkButton.Dispose();
                    }

                    Timeline timelineView = m_playbackTimeline;
                    if (timelineView != null)
                    {
                        timelineView.Dispose();
                    }

                    // Same null-guarded disposal as the other views, written with the
                    // null-conditional operator.
                    m_playbackTimelineOld?.Dispose();

                    RelativeLayout tileContentLayout = m_tileContentLayout;
                    if (tileContentLayout != null)
                    {
                        tileContentLayout.Click -= OnTileContentLayoutClick;
                        tileContentLayout.Dispose();
                    }

                    View tileControlsFooterSeparator = m_tileControlsFooterSeparator;
                    if (tileControlsFooterSeparator != null)
                    {
                        tileControlsFooterSeparator.Dispose();
                    }

                    View tileControlsHeaderSeparator = m_tileControlsHeaderSeparator;
                    if (tileControlsHeaderSeparator != null)
                    {
                        tileControlsHeaderSeparator.Dispose();
                    }

                    RelativeLayout tileFooterControlsLayout = m_tileFooterControlsLayout;
                    if (tileFooterControlsLayout != null)
                    {
                        tileFooterControlsLayout.Dispose();
                    }

                    LinearLayout tileHeaderControlsLayout = m_tileHeaderControlsLayout;
                    if (tileHeaderControlsLayout != null)
                    {
                        tileHeaderControlsLayout.Dispose();
                    }

                    RelativeLayout tileHeaderLayout = m_tileHeaderLayout;
                    if (tileHeaderLayout != null)
                    {
                        tileHeaderLayout.Dispose();
                    }

                    Drawable tileHeaderBackground = m_tileHeaderBackground;
                    if (tileHeaderBackground != null)
                    {
                        tileHeaderBackground.Dispose();
                    }

                    Drawable tileHeaderControlsBackground = m_tileHeaderControlsBackground;
                    if (tileHeaderControlsBackground != null)
                    {
                        tileHeaderControlsBackground.Dispose();
                    }

                    ILiveOverviewLayout liveOverview = m_liveOverview;
                    if (liveOverview != null)
                    {
                        // The live overview drops its own view model before it is disposed, so
                        // that view model no longer references a dead view.
                        liveOverview.ClearViewModel();
                        liveOverview.Dispose();
                    }

                    ImageButton digitalZoomButton = m_digitalZoomButton;
                    if (digitalZoomButton != null)
                    {
                        digitalZoomButton.Click -= OnDigitalZoomClicked;
                        digitalZoomButton.Dispose();
                    }

                    ZoomLevelView zoomLevel = m_zoomLevel;
                    if (zoomLevel != null)
                    {
                        // The cancel event is detached so a late cancel cannot run
                        // LeaveDigitalZoomCommand on a view model that is already cleared.
                        zoomLevel.DigitalZoomCancelled -= OnDigitalZoomCancelled;
                        zoomLevel.Dispose();
                    }

                    TextView frameResolutionTextView = m_frameResolutionTextView;
                    if (frameResolutionTextView != null)
                    {
                        frameResolutionTextView.Dispose();
                    }
                }
                // This step sits outside the disposing check, so even the finalizer path unhooks
                // the elapsed handler. That keeps the timer from calling into this instance after
                // teardown.
                var controlsDisplayTimer = m_controlsDisplayTimer;
                if (controlsDisplayTimer != null)
                {
                    controlsDisplayTimer.Elapsed -= OnControlsDisplayTimerElapsed;
                }

                // Dropping every subscriber to the header visibility event releases the objects
                // that listened to this tile.
                TileHeaderVisibilityChanged = null;

                // Once the view model reference is gone, bound actions rely on their !m_disposed
                // guards, and the UI-thread callbacks check m_disposed before doing anything.
                m_viewModel = null;

                m_clearTileButtonWrapperLayout = null;
                m_addBookmarkButton = null;
                m_addBookmarkButtonWrapperLayout = null;
                m_bigPlayButton = null;
                m_cameraNameTextView = null;
                m_clearTileButton = null;
                m_currentTimestampTextView = null;
                m_entityImageView = null;
                m_entitySyncImageView = null;

                m_errorMessage = null;
                m_errorMessageLayout = null;
                m_expandButton = null;
                m_liveOverviewButton = null;
                m_LiveOverviewButtonWrapperLayout = null;
                m_goToLiveButton = null;

                m_jumpBackSlider = null;
                m_jumpBackSliderLayout = null;
                m_jumpForwardSlider = null;
                m_jumpForwardSliderLayout = null;

                m_pauseButton = null;

                m_playbackJumpBackButton = null;
                m_playbackJumpForwardButton = null;

                m_playPauseInPlayback = null;

                m_progressImage = null;
                m_progressJumpBackTextView = null;
                m_progressJumpForwardTextView = null;
                m_progressMessageLayout = null;
                m_progressMessageTextView = null;
                m_resumeFromPauseButton = null;

                m_shrinkButton = null;

                m_playbackTimeline = null;
                m_playbackTimelineOld = null;

                m_tileContentLayout = null;
                m_tileControlsFooterSeparator = null;
                m_tileControlsHeaderSeparator = null;
                m_tileFooterControlsLayout = null;

                m_tileHeaderControlsLayout = null;
                m_tileHeaderLayout = null;
                m_tileHeaderControlsBackground = null;
                m_tileHeaderBackground = null;

                m_snapshotButton = null;
                m_snapshotButtonWrapperLayout = null;
                m_frameResolutionTextView = null;

                m_zoomLevel = null;
                m_digitalZoomButton = null;

                // This flag is set last. It is read by queued UI-thread work, bound-action guards,
                // VideoFrameHandler and OnVideoSequenceSkipped.
                m_disposed = true;
            }
            // The base class is always called, even on a repeated Dispose, so the Java peer
            // handling of the base view still runs.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~PlaybackTileLayout()
        {
            // Takes the non-disposing path, which skips the child views but still unhooks the
            // controls timer handler and clears the field references.
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Handler for the Big play button click.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Args.</param>
        protected virtual void OnBigPlayButtonClicked(object sender, EventArgs args)
        {
            // Restarting the hide timer keeps the controls visible for a full period after the
            // user presses play.
            ResetControlsTimer();
            m_viewModel.ResumeStreamCommand.Execute();
        }

        /// <summary>
        /// Handler for size changed events.
        /// </summary>
        /// <param name="w">Width.</param>
        /// <param name="h">Height.</param>
        /// <param name="oldw">Old width.</param>
        /// <param name="oldh">Old height.</param>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            var viewModel = ViewModel;
            // Pushes the resize report 250 ms into the future on each size change. For example,
            // changes at 0, 100 and 200 ms lead to one callback at about 450 ms, which then
            // disarms the timer.
            m_timerChangeResOnViewResize?.Change(DoubleClickDelayMs, DoubleClickDelayMs);
            // Digital zoom mapping needs both the frame size and the new view size, so it is
            // refreshed here only once a frame has been seen and a view model is present.
            if (m_currentFrameSourceRect != null && viewModel != null)
            {
                viewModel.SetDigitalZoomViewParams(m_currentFrameSourceRect, new RectF(0, 0, w, h));
            }
        }
        #region Event Handlers
        private void OnAddBookmark(object sender, EventArgs args)
        {
            // Read into a local so a concurrent ClearViewModel cannot null the field between the
            // check and the call.
            IPlaybackCameraTileViewModelWrapper viewModel = m_viewModel;
            if (viewModel != null)
            {
                viewModel.DisplayAddBookmarkDialogCommand.Execute();
            }
        }

        /// <summary>
        /// Handles the view model's ClearedTile event and is also called from Dispose. Afterwards
        /// m_videoFrameView is null, so UpdateVideoBitmap skips drawing.
        /// </summary>
        private void OnClearImageViewResources(object sender, EventArgs args)
        {
            if (m_videoFrameView != null)
            {
                // The drawable is detached before the view is disposed so the ImageView no longer
                // holds the last frame bitmap.
                m_videoFrameView.SetImageDrawable(null);

                m_videoFrameView.Dispose();
            }
            m_videoFrameView = null;
        }

        private void OnClearTileButtonClicked(object sender, EventArgs args)
        {
            m_viewModel.ClearTileCommand.Execute();
        }

        /// <summary>
        /// Runs on a thread-pool thread. Stopping the timer first means that, even with AutoReset
        /// set, no further tick arrives until DisplayControls or ResetControlsTimer starts it
        /// again.
        /// </summary>
        private void OnControlsDisplayTimerElapsed(object sender, ElapsedEventArgs e)
        {
            lock (m_lock)
            {
                m_controlsDisplayTimer.Stop();
                if (m_viewModel != null)
                {
                    m_viewModel.NavigationProvider.ExecuteOnUIThread(() =>
                    {
                        // The UI-thread work may run after the tile has been disposed, so it
                        // checks the flag before touching any view.
                        if (m_disposed)
                        {
                            return;
                        }

                        if (m_touchIsDown)
                        {
                            ResetControlsTimer();
                        }
                        else
                        {
                            HideControls();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Raised by the zoom level view's cancel control, and maps directly to leaving digital
        /// zoom on the view model.
        /// </summary>
        private void OnDigitalZoomCancelled(object sender, EventArgs e)
        {
            m_viewModel.LeaveDigitalZoomCommand.Execute();
        }

        /// <summary>
        /// Bound to DigitalZoomParams, so every zoom or pan update replaces the frame view's image
        /// matrix with the one computed by the view model.
        /// </summary>
        private void OnDigitalZoomChanged(DigitalZoomArgs zoomParams)
        {
            m_videoFrameView.ImageMatrix = zoomParams.DigitalZoomMatrix;
        }

        /// <summary>
        /// The zoom button behaves exactly like a double tap on the content, so it enters or leaves
        /// zoom, or switches to full screen when zoom is not available.
        /// </summary>
        private void OnDigitalZoomClicked(object sender, EventArgs args)
        {
            OnTileContentLayoutDoubleClick();
        }

        private void OnExpandButtonClicked(object sender, EventArgs args)
        {
            ResetControlsTimer();
            m_viewModel.ToggleFullScreenCommand.Execute();
        }

        private void OnLiveOverviewButtonClicked(object sender, System.EventArgs args)
        {
            var viewModel = ViewModel;
            if (viewModel != null)
            {
                // Toggles the overview based on the view model's current flag and reports the new
                // state to the tracker. For example, if the overview is currently enabled, it
                // hides it and sends false.
                if (viewModel.LiveOverviewEnabled)
                {
                    viewModel.HideLiveOverview();
                    ScMobileTracker.SendToggleShowLiveOverview(false);
                }
                else
                {
                    viewModel.ShowLiveOverview();
                    ScMobileTracker.SendToggleShowLiveOverview(true);
                }
            }
        }

        private void OnLiveOverviewViewModelChanged(ILiveOverviewViewModelWrapper liveTileOverviewVm)
        {
            // The old overview view model is always cleared first, so the overview layout is never
            // bound to two view models. A null argument then hides the overview entirely.
            m_liveOverview.ClearViewModel();

            if (liveTileOverviewVm != null)
            {
                m_liveOverview.SetViewModel(liveTileOverviewVm);
                m_liveOverview.Visibility = ViewStates.Visible;
                m_liveOverview.ToggleLiveOverview(true);
            }
            else
            {
                m_liveOverview.Visibility = ViewStates.Gone;
                m_liveOverview.ToggleLiveOverview(false);
            }
        }

        /// <summary>
        /// A null privileges object leaves the live overview button as it is but still disables the
        /// bookmark controls. Bookmarks are enabled only when CanAddBookmark is set and the tile is
        /// paused or in PlaybackFeedReady. OnTileStateAddBookmarkChange applies the same rule when
        /// the state changes.
        /// </summary>
        private void OnPrivilegeChanged(CameraInfoCommandResult privileges)
        {
            if (privileges != null)
            {
                // If the user loses live viewing rights while the overview is open, the overview
                // is closed before the button is disabled.
                if ((ViewModel?.LiveOverviewEnabled ?? false) && !privileges.CanViewLive)
                {
                    ViewModel?.HideLiveOverview();
                }
                m_liveOverviewButton.Enabled = privileges.CanViewLive;
            }

            // Add bookmark button, when in playback and paused.
            m_addBookmarkButton.Enabled = false;
            m_addBookmarkButtonWrapperLayout.Enabled = false;

            if (privileges != null && privileges.CanAddBookmark)
            {
                if (ViewModel.IsPaused || ViewModel.StateType == CameraTileStateType.PlaybackFeedReady)
                {
                    m_addBookmarkButton.Enabled = true;
                    m_addBookmarkButtonWrapperLayout.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread, so Width and Height are read inside the UI-thread delegate, when
        /// they reflect the settled layout. Errors are logged rather than rethrown, so a failing
        /// report cannot crash the timer thread.
        /// </summary>
        private void OnResizedTimerCallback(object state)
        {
            try
            {
                var viewModel = ViewModel;
                if (viewModel != null)
                {
                    var navProvider = viewModel.NavigationProvider;
                    if (navProvider != null)
                    {
                        navProvider.ExecuteOnUIThread(() =>
                        {
                            try
                            {
                                int width = Width;
                                int height = Height;
                                // The view model is read again on the UI thread because it may
                                // have been replaced or cleared after the work was queued.
                                IPlaybackCameraTileViewModelWrapper block = ViewModel;
                                if (block != null)
                                {
                                    block.SetCurrentViewSize(width, height);
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.TraceError(e);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }
            finally
            {
                // The finally block disarms the timer so it fires once per burst of resizes. The
                // surrounding catch absorbs the ObjectDisposedException that Change throws if
                // Dispose has just disposed the timer.
                try
                {
                    Timer resizedTimer = m_timerChangeResOnViewResize;
                    resizedTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                }
                catch
                {
                    // nothing to do
                }
            }
        }

        private void OnShrinkButtonClicked(object sender, EventArgs args)
        {
            ResetControlsTimer();
            m_viewModel.ToggleFullScreenCommand.Execute();
        }

        private void OnSnapshotButtonClicked(object sender, EventArgs e)
        {
            m_viewModel.SaveSnapshotCommand.Execute();
        }

        /// <summary>
        /// Every tap toggles the controls. If the gap since the previous tap is below
        /// m_doubleClickSpan, the double tap action runs as well. For example, with a span of 300
        /// ms, taps 200 ms apart toggle the controls twice, which restores their visibility, and
        /// also trigger the zoom or full screen action.
        /// </summary>
        private void OnTileContentLayoutClick(object sender, EventArgs e)
        {
            var now = DateTime.Now;
            var clickInterval = now - m_lastClickTime;
            m_lastClickTime = now;

            ToggleHeaderVisibility();

            if (clickInterval < m_doubleClickSpan)
            {
                OnTileContentLayoutDoubleClick();
            }
        }

        /// <summary>
        /// When digital zoom is available, a double tap leaves zoom if it is active, or enters it
        /// only in PlaybackFeedReady or Stopped, when a frame is on screen. Without zoom, a double
        /// tap switches to full screen. In full screen without zoom it does nothing.
        /// </summary>
        private void OnTileContentLayoutDoubleClick()
        {
            if (ViewModel.CanUseDigitalZoom)
            {
                if (ViewModel.DigitalZoom)
                {
                    // Double tap when in digital zoom : leave digital zoom
                    m_viewModel.LeaveDigitalZoomCommand.Execute();
                }
                else if (!ViewModel.DigitalZoom && (m_viewModel.StateType == CameraTileStateType.PlaybackFeedReady
                    || m_viewModel.StateType == CameraTileStateType.Stopped))
                {
                    // Double tap when not in digital zoom and both video frame and timeline are present : enter digital zoom
                    m_viewModel.StartDigitalZoomCommand.Execute();
                }
            }
            else if (!ViewModel.FullScreen)
            {
                m_viewModel.ToggleFullScreenCommand.Execute();
            }
        }

        /// <summary>
        /// Bound to StateType. It resets both bookmark controls to disabled and re-enables them
        /// only when the tile is paused or in PlaybackFeedReady and the current privileges allow
        /// adding bookmarks.
        /// </summary>
        private void OnTileStateAddBookmarkChange(CameraTileStateType state)
        {
            m_addBookmarkButton.Enabled = false;
            m_addBookmarkButtonWrapperLayout.Enabled = false;

            // Add bookmark button, when in playback and paused.
            if (ViewModel.IsPaused || ViewModel.StateType == CameraTileStateType.PlaybackFeedReady)
            {
                if (ViewModel.Privileges != null && ViewModel.Privileges.CanAddBookmark)
                {
                    m_addBookmarkButton.Enabled = true;
                    m_addBookmarkButtonWrapperLayout.Enabled = true;
                }
            }
        }

        private void OnVideoSeekRequestSentEvent(object sender, DateTime utcSeekTime)
        {
            // After a seek request, the old timeline repositions its cursor right away, while the
            // new timeline waits for the next frame to recenter.
            m_playbackTimelineOld?.RepositionCursor();
            m_playbackTimeline?.RecenterCursorOnNextFrame();
        }

        /// <summary>
        /// The flag check matters because the view model event can arrive after teardown, when
        /// Context and the timelines are no longer usable.
        /// </summary>
        private void OnVideoSequenceSkipped(object sender, EventArgs e)
        {
            if (!m_disposed)
            {
                Toast.MakeText(Context, m_videoSequenceSkippedMessage, ToastLength.Short).Show();
                m_playbackTimeline?.ClearSeekCursor();
                m_playbackTimelineOld?.ClearSeekCursor();
                // Besides dropping the seek cursor, the old timeline also repositions its frame
                // cursor, matching what it does after a seek request.
                m_playbackTimelineOld?.RepositionCursor();
            }
        }

        #endregion

        #region ITileLayout Implementation

        /// <summary>
        /// Removes references to the view model and clears the bitmap object.
        /// </summary>
        public void Clear()
        {
            // Disposes the view model if it is still live and hides the tile content, but keeps
            // the m_viewModel reference. ClearViewModel, by contrast, drops the reference without
            // disposing the view model.
            lock (m_lock)
            {
                if (ViewModel != null && !ViewModel.Disposed)
                {
                    ViewModel.Dispose();
                    ViewModel.DigitalZoomSingleTap -= OnTileContentLayoutClick;
                }

                m_tileContentLayout.Visibility = ViewStates.Gone; // Empty tile layout
            }
        }

        /// <summary>
        /// Detaches every handler that UpdateBindings attached, clears the binding set and drops
        /// the reference, leaving the view model itself alive. It requires a view model to be set,
        /// because it dereferences m_viewModel directly.
        /// </summary>
        public void ClearViewModel()
        {
            lock (m_lock)
            {
                m_viewModel.DigitalZoomSingleTap -= OnTileContentLayoutClick;
                m_viewModel.ClearedTile -= OnClearImageViewResources;
                m_viewModel.VideoSequenceSkippedEvent -= OnVideoSequenceSkipped;
                m_viewModel.VideoSeekRequestSentEvent -= OnVideoSeekRequestSentEvent;
                // Make sure the viewmodel can know when we are doing a ClearViewModel only
                m_viewModel.ClearBindingSet();
                m_viewModel = null;
            }
        }

        /// <summary>
        /// Determines if the parent view should intercept touch events.
        /// </summary>
        /// <param name="ev">Even args.</param>
        /// <returns>True if the parent view should not handle these events.</returns>
        public override bool OnInterceptTouchEvent(global::Android.Views.MotionEvent ev)
        {
            // Only records whether a finger is down for the controls timer. The interception
            // decision is left entirely to the base LinearLayout.
            if (ev.Action == MotionEventActions.Down)
            {
                m_touchIsDown = true;
            }
            else if (ev.Action == MotionEventActions.Cancel || ev.Action == MotionEventActions.Up)
            {
                m_touchIsDown = false;
            }

            return base.OnInterceptTouchEvent(ev);
        }

        /// <summary>
        /// Sets the view model.
        /// </summary>
        /// <param name="viewModel">ViewModelWrapper.</param>
        public void SetViewModel(ITileViewModelWrapper viewModel)
        {
            // The one-argument form always asks for the stream to start.
            SetViewModel(viewModel, true);
        }

        /// <summary>
        /// Sets the view model.
        /// </summary>
        /// <param name="viewModel">ViewModelWrapper.</param>
        /// <param name="startStream">Whether to start the stream automatically or wait for user to press the play button.</param>
        public void SetViewModel(ITileViewModelWrapper viewModel, bool startStream)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }

            // Any tile view model type other than the playback wrapper is rejected with an
            // ArgumentException, after null has already been rejected.
            IPlaybackCameraTileViewModelWrapper playbackModel = viewModel as IPlaybackCameraTileViewModelWrapper;
            if (playbackModel == null)
            {
                throw new ArgumentException("Type mismatch between View and ViewModelWrapper", "viewModel");
            }

            lock (m_lock)
            {
                // The previous view model is disposed here, but its binding set and its other
                // event handlers are not cleared, because Clear would also hide the content
                // layout.
                if (ViewModel != null && !ViewModel.Disposed)
                {
                    // Cannot call Clear because the Texture has been set to this view.
                    ViewModel.DigitalZoomSingleTap -= OnTileContentLayoutClick;
                    ViewModel.Dispose();
                }

                m_viewModel = playbackModel;
                // Bindings and the frame handler are set up before Resume, so the first frames and
                // state changes already reach this view.
                UpdateBindings();

                // The tile starts streaming only when asked to and the view model is not paused.
                // Otherwise, the checks run in order: paused, then not active, then stopped, then
                // any other state.
                if (startStream && !playbackModel.IsPaused)
                {
                    m_viewModel.Resume();
                }
                else
                {
                    if (playbackModel.IsPaused)
                    {
                        // A paused tile shows the resume button in place of the pause button and
                        // redraws the last received frame.
                        m_pauseButton.Visibility = ViewStates.Gone;
                        m_resumeFromPauseButton.Visibility = ViewStates.Visible;

                        // The last frame holds encoded image bytes that BitmapFactory decodes at
                        // full size (InSampleSize 1) into a mutable bitmap. An empty array leaves
                        // the frame blank, as set earlier by UpdateBindings.
                        var array = playbackModel.LastFrameReceived.Frame;
                        var options = new BitmapFactory.Options { InMutable = true, InSampleSize = 1 };

                        if (array.Length > 0)
                        {
                            var bitmap = BitmapFactory.DecodeByteArray(array, 0, array.Length, options);
                            // For example, a 1280 x 720 frame gives the rectangle (0, 0, 1280,
                            // 720). This is compared with the cached rectangle so that zoom
                            // parameters are recomputed only for a new frame size.
                            var newSourceRect = new RectF(0, 0, bitmap.Width, bitmap.Height);
                            if (m_currentFrameSourceRect == null || !m_currentFrameSourceRect.Equals(newSourceRect))
                            {
                                m_currentFrameSourceRect = newSourceRect;
                                playbackModel.SetDigitalZoomViewParams(newSourceRect, new RectF(0, 0, Width, Height));
                            }

                            // The decoded bitmap is handed to the view model so its resolution
                            // display reflects this frame even though it did not arrive through
                            // the stream.
                            playbackModel.ForceFrameResolutionUpdate(bitmap);

                            UpdateVideoBitmap(bitmap, playbackModel.LastFrameReceived);
                        }
                    }
                    else if (!playbackModel.IsActive)
                    {
                        // An inactive tile waits for the user: it shows the big play button and
                        // hides the progress indicators.
                        m_bigPlayButton.Visibility = ViewStates.Visible;
                        m_progressMessageLayout.Visibility = ViewStates.Gone;
                        m_progressImage.Visibility = ViewStates.Gone;
                    }
                    else if (playbackModel.StateType == CameraTileStateType.Stopped)
                    {
                        // A stopped tile repeats the paused branch's redraw of the last frame, but
                        // leaves the pause and resume buttons as they are.
                        var array = playbackModel.LastFrameReceived.Frame;
                        var options = new BitmapFactory.Options { InMutable = true, InSampleSize = 1 };

                        if (array.Length > 0)
                        {
                            var bitmap = BitmapFactory.DecodeByteArray(array, 0, array.Length, options);
                            var newSourceRect = new RectF(0, 0, bitmap.Width, bitmap.Height);
                            if (m_currentFrameSourceRect == null || !m_currentFrameSourceRect.Equals(newSourceRect))
                            {
                                m_currentFrameSourceRect = newSourceRect;
                                playbackModel.SetDigitalZoomViewParams(newSourceRect, new RectF(0, 0, Width, Height));
                            }

                            playbackModel.ForceFrameResolutionUpdate(bitmap);

                            UpdateVideoBitmap(bitmap, playbackModel.LastFrameReceived);
                        }
                    }
                    else
                    {
                        // For any other state without auto-start, the progress indicators are
                        // hidden.
                        m_progressMessageLayout.Visibility = ViewStates.Gone;
                        m_progressImage.Visibility = ViewStates.Gone;
                    }
                }
            }
            // Runs outside the lock, after every branch, so a newly bound tile always starts with
            // its controls hidden. It reads ViewModel.FullScreen, which the new view model now
            // provides.
            HideControls();
        }

        /// <summary>
        /// Toggles the header buttons visibility.
        /// </summary>
        public void ToggleHeaderVisibility()
        {
            lock (m_lock)
            {
                // The footer's visibility is used as the single indicator of whether the controls
                // are currently shown.
                if (m_tileFooterControlsLayout.Visibility == ViewStates.Visible)
                {
                    HideControls();
                }
                else
                {
                    DisplayControls();
                }
            }
        }
        #endregion

        /// <summary>
        /// Restart timer that hides control buttons
        /// </summary>
        protected void ResetControlsTimer()
        {
            // Stopping and then starting restarts the countdown from a full interval. The timer
            // must already exist when this is called.
            m_controlsDisplayTimer.Stop();
            m_controlsDisplayTimer.Start();
        }

        /// <summary>
        /// Shows the header controls, both separators and the footer, switches the header to its
        /// controls background, restarts the hide timer and raises TileHeaderVisibilityChanged with
        /// true.
        /// </summary>
        private void DisplayControls()
        {
            m_tileHeaderControlsLayout.Visibility = ViewStates.Visible;
            m_tileControlsFooterSeparator.Visibility = ViewStates.Visible;
            m_tileControlsHeaderSeparator.Visibility = ViewStates.Visible;
            m_tileFooterControlsLayout.Visibility = ViewStates.Visible;
            m_tileHeaderLayout.SetBackgroundDrawable(m_tileHeaderControlsBackground);
            m_tileHeaderLayout.Visibility = ViewStates.Visible;

            // Both branches leave the timer running with a fresh countdown. A running timer is
            // stopped first so the restart takes effect.
            if (m_controlsDisplayTimer.Enabled)
            {
                m_controlsDisplayTimer.Stop();
                m_controlsDisplayTimer.Start();
            }
            else
            {
                m_controlsDisplayTimer.Start();
            }

            try
            {
                if (TileHeaderVisibilityChanged != null)
                {
                    TileHeaderVisibilityChanged(this, new TileHeaderVisibilityChangedEventArgs(true));
                }
            }
            catch (Exception e)
            {
                // A failing subscriber is logged through the container's logger instead of
                // propagating, so one bad listener cannot break showing the controls.
                var logger = Mobile.Core.IoC.DependencyResolver.Container.Resolve<Mobile.Core.Diagnostics.ILogger>();
                if (logger != null)
                {
                    logger.TraceError(e);
                }
            }
        }

        private void HideControls()
        {
            m_tileHeaderControlsLayout.Visibility = ViewStates.Gone;
            m_tileControlsFooterSeparator.Visibility = ViewStates.Gone;
            // In tile mode the header separator becomes Invisible and keeps its space in the
            // layout. In full screen it is removed entirely.
            m_tileControlsHeaderSeparator.Visibility = ViewModel.FullScreen ? ViewStates.Gone : ViewStates.Invisible;
            m_tileFooterControlsLayout.Visibility = ViewStates.Gone;
            m_tileHeaderLayout.SetBackgroundDrawable(m_tileHeaderBackground);
            // Any open jump sliders close together with the controls.
            if (m_jumpBackSliderLayout != null && m_jumpBackSliderLayout.Visibility == ViewStates.Visible)
            {
                m_jumpBackSliderLayout.Visibility = ViewStates.Gone;
            }
            if (m_jumpForwardSliderLayout != null && m_jumpForwardSliderLayout.Visibility == ViewStates.Visible)
            {
                m_jumpForwardSliderLayout.Visibility = ViewStates.Gone;
            }
            // HideControls mirrors DisplayControls step by step, but it does not touch the hide
            // timer, and it raises the header visibility event with false.
            m_tileHeaderLayout.Visibility = ViewStates.Gone;

            try
            {
                if (TileHeaderVisibilityChanged != null)
                {
                    TileHeaderVisibilityChanged(this, new TileHeaderVisibilityChangedEventArgs(false));
                }
            }
            catch (Exception e)
            {
                var logger = Mobile.Core.IoC.DependencyResolver.Container.Resolve<Mobile.Core.Diagnostics.ILogger>();
                if (logger != null)
                {
                    logger.TraceError(e);
                }
            }
        }

        private void UpdateBindings()
        {
            if (ViewModel != null)
            {
                IEntity entity = ViewModel.Entity;

                // These four subscriptions are the ones ClearViewModel removes, so the two methods
                // must stay paired.
                m_viewModel.ClearedTile += OnClearImageViewResources;
                m_viewModel.DigitalZoomSingleTap += OnTileContentLayoutClick;

                var viewModel = ViewModel;
                if (viewModel != null)
                {
                    viewModel.VideoSequenceSkippedEvent += OnVideoSequenceSkipped;
                    viewModel.VideoSeekRequestSentEvent += OnVideoSeekRequestSentEvent;
                }

                // With a null bitmap the image is cleared and the description is set to not
                // streaming. A playback tile also gets its timeline time from the last frame or
                // the last seek.
                UpdateVideoBitmap(null, null);

                var iconResourceId = entity.GetIconResourceId();
                m_entityImageView.SetImageResource(iconResourceId);

                // The sync badge shows only for synchronized entities.
                if (entity.IsSynchronized)
                {
                    m_entitySyncImageView.Visibility = ViewStates.Visible;
                }
                else
                {
                    m_entitySyncImageView.Visibility = ViewStates.Gone;
                }

                // Hides Controls
                HideControls();

                // The elapsed handler is attached only for live view models. In playback it is
                // detached, so playback controls stay visible until tapped away.
                if (ViewModel.IsLive)
                {
                    // Wire up events to display and hide controls after timeout
                    m_controlsDisplayTimer.Elapsed += OnControlsDisplayTimerElapsed;
                    m_controlsDisplayTimer.AutoReset = true;
                }
                else
                {
                    m_controlsDisplayTimer.Elapsed -= OnControlsDisplayTimerElapsed;
                }

                // Each BindOneWay call pushes a view model property, optionally through a
                // converter, into a view property. Each BindAction call runs a callback on
                // changes, guarded by the given predicate.
                var bindingSet = ViewModel.CreateBindingSet<PlaybackCameraTileViewModelWrapper>();

                // Camera Name
                string cameraNameTextViewText = m_cameraNameTextView.Text;
                m_cameraNameTextView.Text = cameraNameTextViewText;
                bindingSet.BindOneWay(m_cameraNameTextView, obj => obj.Text, vm => vm.Title);

                // Progress Layout
                var progressMessageLayoutVisibility = m_progressMessageLayout.Visibility;
                m_progressMessageLayout.Visibility = progressMessageLayoutVisibility;
                // The progress layout, the progress bar and the message below all follow StateType
                // or State through their own converters.
                bindingSet.BindOneWay(m_progressMessageLayout, obj => obj.Visibility, vm => vm.StateType, m_progressLayoutVisibilityConverter);

                // Progress Bar
                var progressImageVisibility = m_progressImage.Visibility;
                m_progressImage.Visibility = progressImageVisibility;
                bindingSet.BindOneWay(m_progressImage, obj => obj.Visibility, vm => vm.StateType, m_progressVisibilityConverter);

                // Progress Message
                string progressMessageTextViewText = m_progressMessageTextView.Text;
                m_progressMessageTextView.Text = progressMessageTextViewText;
                bindingSet.BindOneWay(m_progressMessageTextView, obj => obj.Text, vm => vm.State, m_cameraStateMessageConverter);

                // Frame
                var videoFrameViewAlpha = m_videoFrameView.Alpha;
                m_videoFrameView.Alpha = videoFrameViewAlpha;
                // The frame's alpha follows StateType, so the last image can be dimmed in some
                // states instead of being hidden.
                bindingSet.BindOneWay(m_videoFrameView, obj => obj.Alpha, vm => vm.StateType, m_cameraTileStateToAlphaConverterForImage);

                // Error Message Layout
                var errorMessageLayoutVisibility = m_errorMessageLayout.Visibility;
                m_errorMessageLayout.Visibility = errorMessageLayoutVisibility;
                // This binding has two sources: the error layout depends on both StateType and
                // LowMemory, so a low-memory condition can show the error even in a normal state.
                bindingSet.BindOneWay(m_errorMessageLayout, obj => obj.Visibility, vm => vm.StateType, vm => vm.LowMemory, m_errorLayoutVisibilityConverter);

                // Error Message
                string errorMessageTextViewText = m_errorMessage.Text;
                m_errorMessage.Text = errorMessageTextViewText;
                bindingSet.BindOneWay(m_errorMessage, obj => obj.Text, vm => vm.State, vm => vm.LowMemory, m_cameraErrorMessageConverter);

                // Expend button
                var expandButtonVisibility = m_expandButton.Visibility; // prevents R# from removing the assignation... lol
                m_expandButton.Visibility = expandButtonVisibility;

                // The expand button is visible only when the tile is not full screen, digital zoom
                // is neither available nor active, and the state is not Inactive. The bool
                // argument is ignored, and the rule is recomputed from the view model each time.
                // For example, with FullScreen false, CanUseDigitalZoom false, DigitalZoom false
                // and state PlaybackFeedReady, the button is visible.
                Action<bool> expandVisibilityAction = (f) =>
                {
                    try
                    {
                        var localViewModel = ViewModel;
                        if (localViewModel == null)
                        {
                            return;
                        }

                        var expandButton = m_expandButton;
                        if (expandButton == null)
                        {
                            return;
                        }

                        expandButton.Visibility = !localViewModel.FullScreen && !localViewModel.CanUseDigitalZoom && !localViewModel.DigitalZoom
                                       && localViewModel.StateType != CameraTileStateType.Inactive
                            ? ViewStates.Visible
                            : ViewStates.Gone;
                    }
                    catch (Exception ex)
                    {
                        Logger.TraceError(ex);
                    }
                };

                // This adapter lets StateType changes re-run the same visibility rule, since the
                // rule itself takes a bool.
                Action<CameraTileStateType> verticalVideoAction = t => expandVisibilityAction(true);

                // The !m_disposed predicate keeps the bound actions from touching views after
                // teardown.
                bindingSet.BindAction(expandVisibilityAction, vm => vm.FullScreen, () => !m_disposed);
                bindingSet.BindAction(expandVisibilityAction, vm => vm.CanUseDigitalZoom, () => !m_disposed);
                bindingSet.BindAction(expandVisibilityAction, vm => vm.DigitalZoom, () => !m_disposed);
                bindingSet.BindAction(verticalVideoAction, vm => vm.StateType, () => !m_disposed);

                bool expandButtonEnabled = m_expandButton.Enabled;
                m_expandButton.Enabled = expandButtonEnabled;
                bindingSet.BindOneWay(m_expandButton, obj => obj.Enabled, vm => vm.StateType, m_expandButtonEnableConverter);

                // Shrink button
                var shrinkButtonVisibility = m_shrinkButton.Visibility;
                m_shrinkButton.Visibility = shrinkButtonVisibility;
                // The shrink button depends on both FullScreen and CanUseDigitalZoom through a
                // single converter.
                bindingSet.BindOneWay(m_shrinkButton, obj => obj.Visibility, vm => vm.FullScreen, vm => vm.CanUseDigitalZoom, m_shrinkButtonVisibilityConverter);

                // Button Events
                m_clearTileButtonWrapperLayout.Click -= OnClearTileButtonClicked;
                m_clearTileButtonWrapperLayout.Click += OnClearTileButtonClicked;
                m_clearTileButton.Click -= OnClearTileButtonClicked;
                m_clearTileButton.Click += OnClearTileButtonClicked;
                m_expandButton.Click -= OnExpandButtonClicked;
                m_expandButton.Click += OnExpandButtonClicked;
                m_shrinkButton.Click -= OnShrinkButtonClicked;
                m_shrinkButton.Click += OnShrinkButtonClicked;
                m_liveOverviewButton.Click -= OnLiveOverviewButtonClicked;
                m_liveOverviewButton.Click += OnLiveOverviewButtonClicked;
                m_LiveOverviewButtonWrapperLayout.Click -= OnLiveOverviewButtonClicked;
                m_LiveOverviewButtonWrapperLayout.Click += OnLiveOverviewButtonClicked;
                m_bigPlayButton.Click -= OnBigPlayButtonClicked;
                m_bigPlayButton.Click += OnBigPlayButtonClicked;

                // The snapshot button is optional. Its wrapper's Enabled state is bound only when
                // the button exists, and only the button gets a click handler.
                if (m_snapshotButton != null)
                {
                    m_snapshotButton.Click -= OnSnapshotButtonClicked;
                    m_snapshotButton.Click += OnSnapshotButtonClicked;
                    bool snapshotButtonEnabled = m_snapshotButton.Enabled;
                    m_snapshotButton.Enabled = snapshotButtonEnabled;
                    bindingSet.BindOneWay(m_snapshotButton, ctrl => ctrl.Enabled, vm => vm.StateType, m_videoFrameDependentControlConverter);
                    bindingSet.BindOneWay(m_snapshotButtonWrapperLayout, ctrl => ctrl.Enabled, vm => vm.StateType, m_videoFrameDependentControlConverter);
                }

                m_addBookmarkButton.Click -= OnAddBookmark;
                m_addBookmarkButton.Click += OnAddBookmark;
                m_addBookmarkButtonWrapperLayout.Click -= OnAddBookmark;
                m_addBookmarkButtonWrapperLayout.Click += OnAddBookmark;

                // From this point on, streamed frames reach VideoFrameHandler.
                m_viewModel.RegisterImageHandler(VideoFrameHandler);

                // Content Layout
                m_tileContentLayout.Visibility = ViewStates.Visible;
                m_videoFrameView.Visibility = ViewStates.Visible;

                // Big play button
                var bigPlayButtonVisibility = m_bigPlayButton.Visibility; // prevent R# from removing assignation... lol
                m_bigPlayButton.Visibility = bigPlayButtonVisibility;
                bindingSet.BindOneWay(m_bigPlayButton, obj => obj.Visibility, vm => vm.StateType, m_bigPlayButtonVisibilityConverter);

                // Live overview button
                bindingSet.BindOneWay(m_liveOverviewButton, obj => obj.Enabled, vm => vm.CanViewLive);
                bindingSet.BindOneWay(m_liveOverviewButton, o => o.Checked, vm => vm.LiveOverviewEnabled);
                bindingSet.BindOneWay(m_LiveOverviewButtonWrapperLayout, obj => obj.Enabled, vm => vm.CanViewLive);
                bindingSet.BindAction(OnLiveOverviewViewModelChanged, vm => vm.LiveOverviewViewModel, () => !m_disposed);

                // Manage privilege changes
                bindingSet.BindAction(OnPrivilegeChanged, vm => vm.Privileges, () => !m_disposed);

                // Manage Add bookmark when the tile state changes
                bindingSet.BindAction(OnTileStateAddBookmarkChange, vm => vm.StateType, () => !m_disposed);

                // Digital zoom button
                var digitalZoomButtonVisibility = m_digitalZoomButton.Visibility;
                m_digitalZoomButton.Visibility = digitalZoomButtonVisibility;
                // The zoom button's visibility depends on both DigitalZoom and CanUseDigitalZoom,
                // and it is enabled according to StateType.
                bindingSet.BindOneWay(m_digitalZoomButton, obj => obj.Visibility, vm => vm.DigitalZoom, vm => vm.CanUseDigitalZoom, m_digitalZoomButtonVisibilityConverter);
                bool digitalZoomEnabled = m_digitalZoomButton.Enabled;
                m_digitalZoomButton.Enabled = digitalZoomEnabled;
                bindingSet.BindOneWay(m_digitalZoomButton, obj => obj.Enabled, vm => vm.StateType, m_digitalZoomButtonEnableConverter);
                m_digitalZoomButton.Click -= OnDigitalZoomClicked;
                m_digitalZoomButton.Click += OnDigitalZoomClicked;
                // Zoom parameter changes feed both the frame view's image matrix, through
                // OnDigitalZoomChanged, and the zoom level view, through its ZoomParams binding.
                bindingSet.BindAction(OnDigitalZoomChanged, vm => vm.DigitalZoomParams, () => !m_disposed);

                // Digital zoom level and cancelation view
                var zoomLevelVisibility = m_zoomLevel.Visibility;
                m_zoomLevel.Visibility = zoomLevelVisibility;

                bindingSet.BindOneWay(m_zoomLevel, obj => obj.Visibility, vm => vm.DigitalZoom, m_zoomLevelVisibilityConverter);
                bindingSet.BindOneWay(m_zoomLevel, obj => obj.ZoomParams, vm => vm.DigitalZoomParams);
                m_zoomLevel.DigitalZoomCancelled -= OnDigitalZoomCancelled;
                m_zoomLevel.DigitalZoomCancelled += OnDigitalZoomCancelled;

                // Subclasses add their own bindings to the same set, so ClearBindingSet releases
                // them as well.
                UpdateDeviceSpecificBindings(bindingSet);

                // Call SetCurrentViewSize at the end to avoid concurrent access
                ViewModel.SetCurrentViewSize(Width,Height);
            }

            // Empty tile layout
            else
            {
                m_tileContentLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Rebuilds the accessibility text only when there was no cached entity, the streaming flag
        /// changed, or the entity is a different instance. For example, a stream of frames rebuilds
        /// the text on the first frame only. The cache is updated even when the entity is null, and
        /// it is reset when there is no view model.
        /// </summary>
        private void UpdateContentDescription(bool streaming)
        {
            lock (m_lock)
            {
                var localViewModel = ViewModel;
                if (localViewModel != null)
                {
                    var ent = localViewModel.Entity;
                    if (ent != null)
                    {
                        if (m_previousContentDescriptionEntity == null
                            || m_previousContentDescriptionStreaming != streaming
                            || !ReferenceEquals(m_previousContentDescriptionEntity, ent))
                        {
                            m_videoFrameView.ContentDescription = ContentDescriptionBuilder.From(ent, false, streaming);
                        }
                    }

                    m_previousContentDescriptionEntity = ent;
                    m_previousContentDescriptionStreaming = streaming;
                }
                else
                {
                    m_previousContentDescriptionEntity = null;
                    m_previousContentDescriptionStreaming = false;
                }
            }
        }

        /// <summary>
        /// For playback, the frame time comes from the frame data, then from the last received
        /// frame, then from the last seek time. The new timeline receives the UTC time, and the old
        /// one receives local time plus the offset in minutes. For example, 12:00 UTC with an
        /// offset of -300 gives the old timeline 07:00 and -300. The method requires a view model
        /// to be set.
        /// </summary>
        private void UpdateVideoBitmap(Bitmap bitmap, VideoFrameData videoFrameData)
        {
            lock (m_lock)
            {
                // Use the frame data last received to display the time on the timeline.
                if (!m_viewModel.IsLive)
                {
                    DateTime? frameDateTime = null;
                    int utcOffset = 0;
                    try
                    {
                        if (videoFrameData != null)
                        {
                            utcOffset = videoFrameData.UtcOffset;
                            frameDateTime = videoFrameData.Timestamp;
                        }
                        else if (ViewModel.LastFrameReceived != null)
                        {
                            utcOffset = ViewModel.LastFrameReceived.UtcOffset;
                            frameDateTime = ViewModel.LastFrameReceived.Timestamp;
                        }
                        else if (ViewModel.LastSeekTime != null)
                        {
                            // With no frame available, the seek time is shown using the device's
                            // current offset in minutes. For example, UTC+2 gives 120.
                            utcOffset = Convert.ToInt32(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalMinutes);
                            frameDateTime = ViewModel.LastSeekTime.DateTime;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure to read the time is logged, and the timelines are then simply
                        // left unchanged because frameDateTime stays null.
                        Logger.TraceError("Playback, Failed to get frame date: " + ex);
                    }

                    if (m_playbackTimeline != null && frameDateTime.HasValue)
                    {
                        m_playbackTimeline.FrameTimeUtc = frameDateTime.Value;
                    }

                    if (m_playbackTimelineOld != null && frameDateTime.HasValue)
                    {
                        m_playbackTimelineOld.FrameTime = Tuple.Create(frameDateTime.Value.AddMinutes(utcOffset), utcOffset);
                    }
                }

                var currentVideoFrameView = m_videoFrameView;
                if (currentVideoFrameView != null)
                {
                    // The bitmap is always applied, so null clears the image. The description then
                    // marks the tile as streaming only when a bitmap is present.
                    currentVideoFrameView.SetImageBitmap(bitmap);
                    if (bitmap != null)
                    {
                        UpdateContentDescription(true);
                    }
                    else
                    {
                        // when bitmap == null, we are not streaming, so pass 'false'
                        UpdateContentDescription(false);
                    }
                }
            }
        }

        /// <summary>
        /// The registered frame callback. It drops frames after disposal or while the view is not
        /// shown on screen. For a real bitmap, it refreshes the zoom mapping when the frame size
        /// changes and then draws through UpdateVideoBitmap.
        /// </summary>
        private void VideoFrameHandler(Bitmap bitmap, VideoFrameData videoFrameData)
        {
            if (!this.m_disposed && this.IsShown)
            {
                if (bitmap != null)
                {
                    var newSourceRect = new RectF(0f, 0f, (float)bitmap.Width, (float)bitmap.Height);
                    if (m_currentFrameSourceRect == null || !m_currentFrameSourceRect.Equals(newSourceRect))
                    {
                        m_currentFrameSourceRect = newSourceRect;
                        ViewModel.SetDigitalZoomViewParams(newSourceRect, new RectF(0f, 0f, (float)Width, (float)Height));
                    }
                }

                UpdateVideoBitmap(bitmap, videoFrameData);
            }
        }
    }
}
