/*
 * An abstract Android tile view that shows a camera's video frames from a playback view model
 * wrapper and keeps the tile's widgets in sync with it. SetViewModel swaps the view model under
 * m_lock and calls UpdateBindings, which wires click and view model events, creates one-way
 * bindings from view model state to widgets through converters, and registers VideoFrameHandler
 * for frames. Each frame then flows through VideoFrameHandler into UpdateVideoBitmap, which draws
 * it, moves the playback timeline to the frame's time and refreshes the accessibility description.
 * Taps toggle the header and footer controls; a timer hides them again in live mode. A debounced
 * timer reports view size changes. Dispose releases everything.
 */
using System;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;

namespace Lantedor.Sollarel.Android.Core
{
    public abstract partial class PlaybackTileLayout : LinearLayout, IPlaybackTileLayout
    {
        #region Constants

        /// <summary>
        /// Auto-hide period for the tile controls in milliseconds; 15000 ms is the 15 s mentioned
        /// where the live-mode timer handler is attached.
        /// </summary>
        private const int ControlsTimerInterval = 15000;
        /// <summary>
        /// OnSizeChanged uses this value as the resize debounce delay. Each size change pushes the
        /// resize timer 250 ms further out.
        /// </summary>
        private const int DoubleClickDelayMs = 250;

        #endregion Constants

        #region Fields

        private readonly object m_favoriteLock = new object();
        /// <summary>
        /// Guards view model swaps, clearing, control toggling and bitmap updates. These can be
        /// reached from the UI thread and from timer callbacks. Monitor locks are reentrant, so
        /// nested calls that take it again on the same thread do not block.
        /// </summary>
        private readonly object m_lock = new object();

        protected ImageButton m_addBookmarkButton;
        protected CameraTileStateEnableConverter m_addBookmarkButtonConverter;
        protected ImageButton m_bigPlayButton;
        protected CameraTileStateVisibilityConverter m_bigPlayButtonVisibilityConverter;
        protected TextView m_cameraNameTextView;
        protected ImageButton m_clearTileButton;
        private CameraTileStateErrorConverter m_cameraErrorMessageConverter;
        private CameraTileStateMessageConverter m_cameraStateMessageConverter;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread pool thread, so its handler posts UI work
        /// through the navigation provider instead of touching views directly.
        /// </summary>
        private System.Timers.Timer m_controlsDisplayTimer;
        /// <summary>
        /// Rectangle of the last frame's pixel size, (0, 0, width, height). Digital zoom view
        /// parameters are sent only when this changes, and are sent again with it when the view is
        /// resized.
        /// </summary>
        private RectF m_currentFrameSourceRect;
        protected TextView m_currentTimestampTextView;
        protected ImageButton m_digitalZoomButton;
        private CameraTileStateEnableConverter m_digitalZoomButtonEnableConverter;
        private BooleanVisibilityConverter m_digitalZoomButtonVisibilityConverter;
        private IDigitalZoomTouchListener m_digitalZoomDetector;
        protected bool m_disposed;
        /// <summary>
        /// Two content taps closer together than this span count as a double tap.
        /// </summary>
        private TimeSpan m_doubleClickSpan;
        protected ImageView m_entityImageView;
        protected ImageView m_entitySyncImageView;
        private CameraTileStateVisibilityConverter m_errorLayoutVisibilityConverter;
        protected TextView m_errorMessage;
        protected RelativeLayout m_errorMessageLayout;
        protected ImageButton m_expandButton;
        private BooleanVisibilityConverter m_expandButtonVisibilityConverter;
        protected TextView m_frameResolutionTextView;
        protected BooleanVisibilityConverter m_frameResolutionVisibilityConverter;
        protected ImageButton m_goToLiveButton;
        protected BooleanVisibilityConverter m_goToLiveVisibilityConverter;
        protected VerticalSeekBar m_jumpBackSlider;
        protected RelativeLayout m_jumpBackSliderLayout;
        protected VerticalSeekBar m_jumpForwardSlider;
        protected RelativeLayout m_jumpForwardSliderLayout;
        /// <summary>
        /// Time of the previous content tap. At its default value the first tap's span is huge, so
        /// a first tap is never a double tap.
        /// </summary>
        private DateTime m_lastClickTime;
        protected LiveOverviewLayout m_liveOverview;
        protected ToggleButton m_liveOverviewButton;
        protected ImageButton m_pauseButton;
        private CameraTileStateVisibilityConverter m_playButtonVisibilityConverter;
        protected CameraTileStateVisibilityNotConverter m_playbackControlsVisibilityConverter;
        protected ImageButton m_playbackJumpBackButton;
        protected ImageButton m_playbackJumpForwardButton;
        protected Timeline m_playbackTimeline;
        protected RelativeLayout m_playPauseInPlayback;
        protected TextView m_previewJumpToDateTime;
        /// <summary>
        /// Cached entity and streaming flag for which the frame view's content description was last
        /// built. UpdateContentDescription uses them to skip rebuilding it for every frame.
        /// </summary>
        private IEntity m_previousContentDescriptionEntity;
        private bool m_previousContentDescriptionStreaming;
        protected ProgressBar m_progressImage;
        private CameraTileStateVisibilityConverter m_progressLayoutVisibilityConverter;
        protected TextView m_progressJumpBackTextView;
        protected TextView m_progressJumpForwardTextView;
        protected RelativeLayout m_progressMessageLayout;
        protected TextView m_progressMessageTextView;
        private CameraTileStateVisibilityConverter m_progressVisibilityConverter;
        protected ImageButton m_resumeFromPauseButton;
        protected ImageButton m_shrinkButton;
        private BooleanVisibilityConverter m_shrinkButtonVisibilityConverter;
        protected ImageButton m_snapshotButton;
        /// <summary>
        /// Footer height applied by DisplayControls when the timeline is visible.
        /// </summary>
        private int m_styledFooterHeight;
        protected RelativeLayout m_tileContentLayout;
        protected View m_tileControlsFooterSeparator;
        protected View m_tileControlsHeaderSeparator;
        protected RelativeLayout m_tileFooterControlsLayout;
        private Drawable m_tileHeaderBackground;
        protected LinearLayout m_tileHeaderControlsLayout;
        private Drawable m_tileHeaderControlsBackground;
        protected RelativeLayout m_tileHeaderLayout;
        /// <summary>
        /// One-shot resize debounce timer. Dispose stops it first so its callback cannot run during
        /// teardown.
        /// </summary>
        private System.Threading.Timer m_timerChangeResOnViewResize;

        /// <summary>
        /// True while a finger is down anywhere in the tile. The auto-hide handler restarts the
        /// countdown instead of hiding controls under the finger.
        /// </summary>
        private bool m_touchIsDown;
        protected CameraTileStateEnableConverter m_videoFrameDependentControlConverter;
        protected ImageView m_videoFrameView;
        protected string m_videoSequenceSkippedMessage;
        /// <summary>
        /// The current view model. ClearViewModel and Dispose set it to null. Handlers such as
        /// OnClearTileButtonClicked call it without a null check, so they rely on one being set.
        /// </summary>
        protected IPlaybackCameraTileViewModelWrapper m_viewModel;
        protected ZoomLevelView m_zoomLevel;
        private BooleanVisibilityConverter m_zoomLevelVisibilityConverter;

        #endregion Fields

        #region Properties

        public LiveOverviewLayout LiveOverview
        {
            get => m_liveOverview;
            set => m_liveOverview = value;
        }

        public IPlaybackCameraTileViewModelWrapper ViewModel => m_viewModel;

        private Lantedor.ScMobile.Core.Tracking.IScMobileTracker ScMobileTracker { get; set; }

        #endregion Properties

        #region Events

        /// <summary>
        /// DisplayControls raises this with true and HideControls with false. Exceptions thrown by
        /// subscribers are caught and logged.
        /// </summary>
        public event EventHandler<TileHeaderVisibilityChangedEventArgs> TileHeaderVisibilityChanged;

        #endregion Events

        #region Constructors

        /// <summary>
        /// The constructors used for code creation and layout inflation all run
        /// Initialize(context).
        /// </summary>
        public PlaybackTileLayout(Context context) : base(context) =>
            Initialize(context);

        public PlaybackTileLayout(Context context, IAttributeSet attrs)
            : base(context, attrs) =>
            Initialize(context);

        public PlaybackTileLayout(
            Context context, IAttributeSet attrs,
            int defStyle) : base(context, attrs, defStyle) => Initialize(context);

        /// <summary>
        /// Xamarin.Android uses this JNI handle constructor to wrap an existing Java object. It
        /// runs no Initialize, so the widget fields are not set up here.
        /// </summary>
        protected PlaybackTileLayout(
            IntPtr javaReference,
            global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The m_disposed guard makes a second call reach only base.Dispose. When disposing is
        /// true, the resize timer is stopped first, then the view model is cleared, the frame view
        /// is released, and each widget has its click handler removed before it is disposed. Field
        /// nulling runs in both the disposing and finalizer paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // The field is read and set to null before the timer is stopped.
                    // OnResizedTimerCallback reaches the timer only through this field, so a
                    // callback already running can no longer re-arm it.
                    var timer = m_timerChangeResOnViewResize;
                    m_timerChangeResOnViewResize = null;

                    if (timer != null)
                    {
                        // Change(Infinite, Infinite) halts any further callbacks before the timer
                        // is disposed.
                        timer.Change(Timeout.Infinite, Timeout.Infinite);
                        timer.Dispose();
                    }
                    // Clear stops and disposes the view model and hides m_tileContentLayout. It
                    // therefore has to run before that layout is disposed further down.
                    Clear();

                    // Drops the frame view's drawable and disposes the frame view.
                    OnClearImageViewResources(this, EventArgs.Empty);

                    if (m_addBookmarkButton != null)
                    {
                        m_addBookmarkButton.Click -= OnAddBookmark;
                        m_addBookmarkButton.Dispose();
                    }

                    if (m_bigPlayButton != null)
                    {
                        m_bigPlayButton.Click -= OnBigPlayButtonClicked;
                        m_bigPlayButton.Dispose();
                    }

                    if (m_cameraNameTextView != null)
                    {
                        m_cameraNameTextView.Dispose();
                    }

                    if (m_clearTileButton != null)
                    {
                        m_clearTileButton.Click -= OnClearTileButtonClicked;
                        m_clearTileButton.Dispose();
                    }

                    if (m_currentTimestampTextView != null)
                    {
                        m_currentTimestampTextView.Dispose();
                    }

                    if (m_entityImageView != null)
                    {
                        m_entityImageView.Dispose();
                    }

                    if (m_entitySyncImageView != null)
                    {
                        m_entitySyncImageView.Dispose();
                    }

                    if (m_errorMessage != null)
                    {
                        m_errorMessage.Dispose();
                    }

                    if (m_errorMessageLayout != null)
                    {
                        m_errorMessageLayout.Dispose();
                    }

                    if (m_digitalZoomButton != null)
                    {
                        m_digitalZoomButton.Click -= OnDigitalZoomClicked;
                        m_digitalZoomButton.Dispose();
                    }

                    if (m_expandButton != null)
                    {
                        m_expandButton.Click -= OnExpandButtonClicked;
                        m_expandButton.Dispose();
                    }

                    if (m_liveOverviewButton != null)
                    {
                        m_liveOverviewButton.Click -= OnLiveOverviewButtonClicked;
                        m_liveOverviewButton.Dispose();
                    }

                    if (m_goToLiveButton != null)
                    {
                        m_goToLiveButton.Dispose();
                    }

                    if (m_jumpBackSlider != null)
                    {
                        m_jumpBackSlider.Dispose();
                    }

                    if (m_jumpBackSliderLayout != null)
                    {
                        m_jumpBackSliderLayout.Dispose();
                    }

                    if (m_jumpForwardSlider != null)
                    {
                        m_jumpForwardSlider.Dispose();
                    }

                    if (m_jumpForwardSliderLayout != null)
                    {
                        m_jumpForwardSliderLayout.Dispose();
                    }

                    if (m_pauseButton != null)
                    {
                        m_pauseButton.Dispose();
                    }

                    if (m_playbackJumpBackButton != null)
                    {
                        m_playbackJumpBackButton.Dispose();
                    }

                    if (m_playbackJumpForwardButton != null)
                    {
                        m_playbackJumpForwardButton.Dispose();
                    }

                    if (m_playPauseInPlayback != null)
                    {
                        m_playPauseInPlayback.Dispose();
                    }

                    if (m_previewJumpToDateTime != null)
                    {
                        m_previewJumpToDateTime.Dispose();
                    }

                    if (m_progressImage != null)
                    {
                        m_progressImage.Dispose();
                    }

                    if (m_progressJumpBackTextView != null)
                    {
                        m_progressJumpBackTextView.Dispose();
                    }

                    if (m_progressJumpForwardTextView != null)
                    {
                        m_progressJumpForwardTextView.Dispose();
                    }

                    if (m_progressMessageLayout != null)
                    {
                        m_progressMessageLayout.Dispose();
                    }

                    if (m_progressMessageTextView != null)
                    {
                        m_progressMessageTextView.Dispose();
                    }

                    if (m_resumeFromPauseButton != null)
                    {
                        m_resumeFromPauseButton.Dispose();
                    }

                    if (m_shrinkButton != null)
                    {
                        m_shrinkButton.Click -= OnShrinkButtonClicked;
                        m_shrinkButton.Dispose();
                    }

                    if (m_playbackTimeline != null)
                    {
                        m_playbackTimeline.Dispose();
                    }

                    if (m_tileContentLayout != null)
                    {
                        m_tileContentLayout.Click -= OnTileContentLayoutClick;
                        m_tileContentLayout.Dispose();
                    }

                    if (m_tileControlsFooterSeparator != null)
                    {
                        m_tileControlsFooterSeparator.Dispose();
                    }

                    if (m_tileControlsHeaderSeparator != null)
                    {
                        m_tileControlsHeaderSeparator.Dispose();
                    }

                    if (m_tileFooterControlsLayout != null)
                    {
                        m_tileFooterControlsLayout.Dispose();
                    }

                    if (m_tileHeaderControlsLayout != null)
                    {
                        m_tileHeaderControlsLayout.Dispose();
                    }

                    if (m_tileHeaderLayout != null)
                    {
                        m_tileHeaderLayout.Dispose();
                    }

                    if (m_tileHeaderBackground != null)
                    {
                        m_tileHeaderBackground.Dispose();
                    }

                    if (m_tileHeaderControlsBackground != null)
                    {
                        m_tileHeaderControlsBackground.Dispose();
                    }

                    // The live overview's view model is detached before the overview view itself
                    // is disposed.
                    m_liveOverview?.ClearViewModel();
                    m_liveOverview?.Dispose();

                    if (m_snapshotButton != null)
                    {
                        m_snapshotButton.Click -= OnSnapshotButtonClicked;
                        m_snapshotButton.Dispose();
                    }

                    if (m_zoomLevel != null)
                    {
                        m_zoomLevel.DigitalZoomCancelled -= OnDigitalZoomCancelled;
                        m_zoomLevel.Dispose();
                    }

                    if (m_frameResolutionTextView != null)
                    {
                        m_frameResolutionTextView.Dispose();
                    }

                    // Elapsed is unhooked before disposal, so a tick that is already queued finds
                    // no handler.
                    if (m_controlsDisplayTimer != null)
                    {
                        m_controlsDisplayTimer.Elapsed -= OnControlsDisplayTimerElapsed;
                        m_controlsDisplayTimer.Dispose();
                    }
                }
                // Runs even when disposing is false, as it is from the finalizer. Managed
                // references are dropped there without calling Dispose on them.
                m_controlsDisplayTimer = null;
                // Setting the event to null drops every subscriber, so the disposed tile raises
                // nothing.
                TileHeaderVisibilityChanged = null;
                m_viewModel = null;
                m_addBookmarkButton = null;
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
                m_progressJumpBackTextView = null;
                m_progressJumpForwardTextView = null;
                m_progressMessageLayout = null;
                m_progressMessageTextView = null;
                m_resumeFromPauseButton = null;
                m_shrinkButton = null;
                m_playbackTimeline = null;
                m_tileContentLayout = null;
                m_tileControlsFooterSeparator = null;
                m_tileControlsHeaderSeparator = null;
                m_tileFooterControlsLayout = null;
                m_tileHeaderControlsLayout = null;
                m_tileHeaderLayout = null;
                m_tileHeaderControlsBackground = null;
                m_tileHeaderBackground = null;
                m_snapshotButton = null;
                m_frameResolutionTextView = null;
                m_zoomLevel = null;
                m_digitalZoomButton = null;
                // Lambdas posted to the UI thread, frame delivery and bound actions check this
                // flag and do nothing after disposal.
                m_disposed = true;
            }
            // base.Dispose is called on every call, including repeated ones.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Passes false, so only the field-nulling part of Dispose runs.
        /// </summary>
        ~PlaybackTileLayout()
        {
            Dispose(false);
        }

        protected abstract void SpecializedInitialize(Context context);

        /// <summary>
        /// Restarts the auto-hide countdown and resumes the stream. It then reports the view's
        /// current pixel size to the view model.
        /// </summary>
        protected virtual void OnBigPlayButtonClicked(object sender, EventArgs args)
        {
            ResetControlsTimer();
            m_viewModel.ResumeStreamCommand.Execute();
            m_viewModel.SetCurrentViewSize(Width, Height);
        }

        /// <summary>
        /// Size reporting is debounced: a burst of resizes ends in one SetCurrentViewSize, 250 ms
        /// after the last one. Digital zoom parameters are updated at once, provided a frame has
        /// been seen. For example, resizing to 1920x1080 sends the stored frame rectangle with a
        /// target of RectF(0, 0, 1920, 1080).
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            var playbackViewModel = ViewModel;

            // Each call pushes the first callback 250 ms into the future. The callback's finally
            // block disarms the timer, so the 250 ms period never repeats. If the field is null
            // after Dispose, nothing is scheduled.
            m_timerChangeResOnViewResize?.Change(DoubleClickDelayMs, DoubleClickDelayMs);

            var sourceRect = m_currentFrameSourceRect;
            if (sourceRect != null && playbackViewModel != null)
            {
                playbackViewModel.SetDigitalZoomViewParams(sourceRect, new RectF(0, 0, w, h));
            }
        }

        private void OnAddBookmark(object sender, EventArgs args)
        {
            m_viewModel?.DisplayAddBookmarkDialogCommand.Execute();
        }

        /// <summary>
        /// Also subscribed to the view model's ClearedTile event. The drawable is set to null
        /// before disposal so the ImageView stops referencing the old bitmap.
        /// </summary>
        private void OnClearImageViewResources(object sender, EventArgs args)
        {
            if (m_videoFrameView != null)
            {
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
        /// Called on a timer thread. Stopping the timer under m_lock keeps the auto-resetting timer
        /// from ticking again while the UI work is queued. On the UI thread the handler bails out
        /// after disposal and restarts the countdown while a finger is down. Otherwise it hides the
        /// controls.
        /// </summary>
        private void OnControlsDisplayTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (m_lock)
            {
                m_controlsDisplayTimer.Stop();

                // With no view model nothing is posted, and the timer stays stopped until
                // ResetControlsTimer or DisplayControls starts it again.
                m_viewModel?.NavigationProvider.ExecuteOnUIThread(() =>
                {
                    if (m_disposed)
                    {
                        return;
                    }

                    if (m_touchIsDown)
                    {
                        ResetControlsTimer();
                        return;
                    }

                    HideControls();
                });
            }
        }

        /// <summary>
        /// Raised by the zoom level view; leaves digital zoom through the view model command.
        /// </summary>
        private void OnDigitalZoomCancelled(object sender, EventArgs e)
        {
            m_viewModel.LeaveDigitalZoomCommand.Execute();
        }

        /// <summary>
        /// Bound to DigitalZoomParams. It applies the zoom matrix to the frame view's ImageMatrix,
        /// so zooming is done by the ImageView's drawing.
        /// </summary>
        private void OnDigitalZoomChanged(DigitalZoomArgs zoomParams)
        {
            m_videoFrameView.ImageMatrix = zoomParams.DigitalZoomMatrix;
        }

        /// <summary>
        /// The zoom button takes the double-tap path. Zoom starts only when not already zoomed and
        /// the state is Streaming.
        /// </summary>
        private void OnDigitalZoomClicked(object sender, EventArgs args)
        {
            OnTileContentLayoutDoubleClick();
        }

        /// <summary>
        /// Both the expand and the shrink handler run the same full-screen toggle command after
        /// restarting the auto-hide countdown.
        /// </summary>
        private void OnExpandButtonClicked(object sender, EventArgs args)
        {
            ResetControlsTimer();
            m_viewModel.ToggleFullScreenCommand.Execute();
        }

        /// <summary>
        /// The branch taken depends on the current LiveOverviewEnabled value, and a tracking event
        /// records the new on/off state. With no view model the click does nothing.
        /// </summary>
        private void OnLiveOverviewButtonClicked(object sender, EventArgs args)
        {
            var playbackViewModel = ViewModel;

            if (playbackViewModel != null)
            {
                if (playbackViewModel.LiveOverviewEnabled)
                {
                    playbackViewModel.HideLiveOverview();

                    // sctrack - send event
                    ScMobileTracker.SendToggleShowLiveOverview(false);
                }
                else
                {
                    playbackViewModel.ShowLiveOverview();

                    // sctrack - send event
                    ScMobileTracker.SendToggleShowLiveOverview(true);
                }
            }
        }

        /// <summary>
        /// Invoked through BindAction whenever LiveOverviewViewModel changes. The previous view
        /// model is always detached first, so the overview never keeps a stale one. Non-null shows
        /// the overview; null hides it with Gone.
        /// </summary>
        private void OnLiveOverviewViewModelChanged(ILiveOverviewViewModelWrapper liveTileOverviewVm)
        {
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
        /// Runs on a thread pool thread. Width and Height are read on the UI thread before the size
        /// is reported. Errors are logged both in the posted work and in posting it. The finally
        /// block disarms the timer, so each debounce window fires once.
        /// </summary>
        private void OnResizedTimerCallback(object state)
        {
            try
            {
                var playbackViewModel = ViewModel;
                var navigationProvider = playbackViewModel?.NavigationProvider;

                navigationProvider?.ExecuteOnUIThread(() =>
                {
                    try
                    {
                        var width = Width;
                        var height = Height;
                        ViewModel?.SetCurrentViewSize(width, height);
                    }
                    catch (Exception e)
                    {
                        Logger.TraceError(e);
                    }
                });
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
            finally
            {
                m_timerChangeResOnViewResize?.Change(Timeout.Infinite, Timeout.Infinite);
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
        /// Every tap toggles the controls, and a tap within m_doubleClickSpan of the previous one
        /// also starts zoom. If the span were 250 ms, taps at 0 and 200 ms would toggle the
        /// controls twice and leave them as they were. The second tap would then start zoom. Also
        /// subscribed to the view model's DigitalZoomSingleTap.
        /// </summary>
        private void OnTileContentLayoutClick(object sender, EventArgs e)
        {
            // Did we double tap to initiate the zoom?
            var now = DateTime.Now;
            var span = now - m_lastClickTime;
            // The time is updated on every tap, so a third tap 200 ms after the second also counts
            // as a double tap.
            m_lastClickTime = now;

            ToggleHeaderVisibility();

            if (span < m_doubleClickSpan)
            {
                OnTileContentLayoutDoubleClick();
            }
        }

        /// <summary>
        /// Starts digital zoom only from the Streaming state and only when zoom is not already
        /// active. In every other case it does nothing.
        /// </summary>
        private void OnTileContentLayoutDoubleClick()
        {
            if (!ViewModel.DigitalZoom)
            {
                if (m_viewModel.StateType == CameraTileStateType.Streaming)
                {
                    m_viewModel.StartDigitalZoomCommand.Execute();
                }
            }
        }

        /// <summary>
        /// Shows the skipped-sequence message as a short toast and removes the timeline's seek
        /// cursor.
        /// </summary>
        private void OnVideoSequenceSkipped(object sender, EventArgs e)
        {
            Toast.MakeText(Context, m_videoSequenceSkippedMessage, ToastLength.Short).Show();
            m_playbackTimeline?.ClearSeekCursor();
        }

        /// <summary>
        /// Under m_lock, stops and disposes a view model that is not yet disposed and unhooks its
        /// tap handler. The m_viewModel field stays set; ClearViewModel is what sets it to null.
        /// The content layout is hidden either way.
        /// </summary>
        public void Clear()
        {
            lock (m_lock)
            {
                if (ViewModel != null && !ViewModel.Disposed)
                {
                    ViewModel.Stop();
                    ViewModel.Dispose();
                    ViewModel.DigitalZoomSingleTap -= OnTileContentLayoutClick;
                }

                m_tileContentLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Requires a view model to be set. It detaches the tap handler, clears the binding set and
        /// drops the reference, all under m_lock.
        /// </summary>
        public void ClearViewModel()
        {
            lock (m_lock)
            {
                m_viewModel.DigitalZoomSingleTap -= OnTileContentLayoutClick;
                m_viewModel.ClearBindingSet();
                m_viewModel = null;
            }
        }

        /// <summary>
        /// Sees each touch before child views do. It tracks finger-down state for the auto-hide
        /// timer. Returning the base result leaves event delivery to children unchanged.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // Stops the controls timer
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
        /// Same as SetViewModel(viewModel, true), so streaming starts unless the view model is
        /// paused.
        /// </summary>
        public void SetViewModel(ITileViewModelWrapper viewModel)
        {
            SetViewModel(viewModel, true);
        }

        /// <summary>
        /// Null throws ArgumentNullException; a wrapper that is not
        /// IPlaybackCameraTileViewModelWrapper throws ArgumentException. Under m_lock the old view
        /// model is disposed and replaced, then the bindings are rebuilt. One of three starts
        /// follows: resume; show a paused frame; or show the big play button when startStream is
        /// false. The controls are hidden at the end.
        /// </summary>
        public void SetViewModel(ITileViewModelWrapper viewModel, bool startStream)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            if (viewModel is not IPlaybackCameraTileViewModelWrapper liveVm)
                throw new ArgumentException("Type mismatch between View and ViewModelWrapper", nameof(viewModel));

            lock (m_lock)
            {
                if (ViewModel != null && !ViewModel.Disposed)
                {
                    ViewModel.DigitalZoomSingleTap -= OnTileContentLayoutClick;

                    ViewModel.Dispose();
                }

                m_viewModel = liveVm;

                // update bindings before the call to Resume,in order to get potential StateViewModel swap before Resume is called.
                // Indeed Resume does check the StateType and loading another StateViewModel for example.
                UpdateBindings();

                // A paused view model never resumes here, even with startStream true. It always
                // takes the paused branch.
                if (startStream && !liveVm.IsPaused)
                {
                    m_viewModel.Resume();
                }
                else if (liveVm.IsPaused)
                {
                    m_pauseButton.Visibility = ViewStates.Gone;
                    m_resumeFromPauseButton.Visibility = ViewStates.Visible;
                    // If there is no last frame, or it has no bytes, nothing is drawn and the view
                    // keeps the blank frame set by UpdateBindings.
                    byte[] frame = liveVm.LastFrameReceived?.Frame;

                    // decoding with BitmapFactory to avoid JPEG errorhandling warnings.
                    var bitmapOptions = new BitmapFactory.Options
                    {
                        InMutable = true,
                        InSampleSize = 1
                    };
                    if (frame != null && frame.Length > 0)
                    {
                        var bitmap = BitmapFactory.DecodeByteArray(frame, 0, frame.Length, bitmapOptions);

                        var sourceRect = new RectF(0, 0, bitmap.Width, bitmap.Height);
                        // Same check as in VideoFrameHandler. Moving from a 1280x720 frame to a
                        // 1920x1080 frame sends new zoom parameters; a second 1920x1080 frame does
                        // not.
                        if (m_currentFrameSourceRect == null || !m_currentFrameSourceRect.Equals(sourceRect))
                        {
                            m_currentFrameSourceRect = sourceRect;
                            viewModel.SetDigitalZoomViewParams(sourceRect, new
                                                                           RectF(0, 0, Width, Height));
                        }

                        // The decoded bitmap updates the frame resolution. It is then drawn
                        // together with the last frame's data, so the timeline gets that frame's
                        // timestamp.
                        liveVm.ForceFrameResolutionUpdate(bitmap);
                        UpdateVideoBitmap(bitmap, liveVm.LastFrameReceived);
                    }
                }
                else
                {
                    // Reached when startStream is false and the view model is not paused. The big
                    // play button is shown and the progress indicators are hidden, waiting for
                    // OnBigPlayButtonClicked.
                    m_bigPlayButton.Visibility = ViewStates.Visible;
                    m_progressMessageLayout.Visibility = ViewStates.Gone;
                    m_progressImage.Visibility = ViewStates.Gone;
                }
            }

            // Runs outside the lock. It reads ViewModel.FullScreen, which the assignment above
            // guarantees is set.
            HideControls();
        }

        /// <summary>
        /// Called at the end of UpdateBindings with the binding set created there, so subclass
        /// bindings join the same set.
        /// </summary>
        protected abstract void UpdateDeviceSpecificBindings(IBindingSet<PlaybackCameraTileViewModelWrapper>
            bindingSet);

        /// <summary>
        /// Footer visibility serves as the sign of whether the controls are currently shown.
        /// </summary>
        public void ToggleHeaderVisibility()
        {
            lock (m_lock)
            {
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

        /// <summary>
        /// Stop followed by Start restarts the countdown from zero. The timer must already exist.
        /// </summary>
        protected void ResetControlsTimer()
        {
            m_controlsDisplayTimer.Stop();
            m_controlsDisplayTimer.Start();
        }

        /// <summary>
        /// Shows the header and footer and swaps the header to its controls background. The footer
        /// takes the styled height when the timeline is visible. Otherwise it takes the timestamp
        /// text view's layout height, which may be a LayoutParams constant such as WRAP_CONTENT.
        /// The auto-hide countdown is then restarted.
        /// </summary>
        private void DisplayControls()
        {
            m_tileHeaderControlsLayout.Visibility = ViewStates.Visible;
            m_tileControlsFooterSeparator.Visibility = ViewStates.Visible;
            m_tileControlsHeaderSeparator.Visibility = ViewStates.Visible;
            m_tileFooterControlsLayout.Visibility = ViewStates.Visible;

            m_tileHeaderLayout.Background = m_tileHeaderControlsBackground;
            m_tileHeaderLayout.Visibility = ViewStates.Visible;
            var footerParams = m_tileFooterControlsLayout.LayoutParameters;
            if (ViewModel.TimelineVisible)
            {
                footerParams.Height = m_styledFooterHeight;
            }
            else
            {
                var layout = m_currentTimestampTextView.LayoutParameters;
                footerParams.Height = layout.Height;
            }

            m_tileFooterControlsLayout.LayoutParameters = footerParams;

            // Both branches leave a freshly started countdown.
            if (m_controlsDisplayTimer.Enabled)
            {
                m_controlsDisplayTimer.Stop();
                m_controlsDisplayTimer.Start();
            }
            else
            {
                m_controlsDisplayTimer.Start();
            }

            // A subscriber's exception is logged through the resolved logger, so a failing
            // listener does not break the tap that showed the controls.
            try
            {
                TileHeaderVisibilityChanged?.Invoke(this,
                    new TileHeaderVisibilityChangedEventArgs(true));
            }
            catch (Exception ex)
            {
                Lantedor.Mobile.Core.IoC.DependencyResolver.Container.Resolve<Lantedor.Mobile.Core.Diagnostics.ILogger>()?.TraceError(ex);
            }
        }

        /// <summary>
        /// Hides the header and footer and restores the plain header background. The header
        /// separator becomes Gone in full screen and Invisible otherwise, so it keeps its layout
        /// space in a normal tile. Any open jump slider is closed as well.
        /// </summary>
        private void HideControls()
        {
            m_tileHeaderControlsLayout.Visibility = ViewStates.Gone;
            m_tileControlsFooterSeparator.Visibility = ViewStates.Gone;
            m_tileControlsHeaderSeparator.Visibility = ViewModel.FullScreen ? ViewStates.Gone : ViewStates.Invisible;
            m_tileFooterControlsLayout.Visibility = ViewStates.Gone;

            m_tileHeaderLayout.Background = m_tileHeaderBackground;

            // Make sure slinder is hidden
            if ((m_jumpBackSliderLayout != null) && (m_jumpBackSliderLayout.Visibility == ViewStates.Visible))
            {
                m_jumpBackSliderLayout.Visibility = ViewStates.Gone;
            }

            if ((m_jumpForwardSliderLayout != null) && (m_jumpForwardSliderLayout.Visibility == ViewStates.Visible))
            {
                m_jumpForwardSliderLayout.Visibility = ViewStates.Gone;
            }


            m_tileHeaderLayout.Visibility = ViewStates.Gone;

            try
            {
                TileHeaderVisibilityChanged?.Invoke(this,
                    new TileHeaderVisibilityChangedEventArgs(false));
            }
            catch (Exception ex)
            {
                Lantedor.Mobile.Core.IoC.DependencyResolver.Container.Resolve<Lantedor.Mobile.Core.Diagnostics.ILogger>()?.TraceError(ex);
            }
        }

        /// <summary>
        /// With no view model it only hides the content. Otherwise it hooks view model events,
        /// resets the frame, entity icon and sync badge, and sets up auto-hide for live mode. It
        /// then builds one binding set for every widget and ends by reporting the view size.
        /// Handlers are removed before being added, so running this again never subscribes one
        /// twice.
        /// </summary>
        private void UpdateBindings()
        {
            if (ViewModel == null)
                m_tileContentLayout.Visibility = ViewStates.Gone;
            else
            {
                var entity = ViewModel.Entity;

                m_viewModel.ClearedTile += OnClearImageViewResources;
                m_viewModel.DigitalZoomSingleTap += OnTileContentLayoutClick;

                ViewModel.VideoSequenceSkippedEvent += OnVideoSequenceSkipped;

                // Blanks the frame view. For playback it may still place the timeline from the
                // last frame or seek time, and it marks the description as not streaming.
                UpdateVideoBitmap(null, null);

                // Image
                var entityIconResourceId =
                    entity.GetIconResourceId();
                m_entityImageView.SetImageResource(entityIconResourceId);

                // Entity sync status
                if (entity.IsSynchronized)
                {
                    m_entitySyncImageView.Visibility = ViewStates.Visible;
                }
                else
                {
                    m_entitySyncImageView.Visibility = ViewStates.Gone;
                }

                HideControls();

                // if live mode, we hide the controls after 15s
                if (ViewModel.IsLive)
                {
                    m_controlsDisplayTimer.Elapsed -= OnControlsDisplayTimerElapsed;
                    m_controlsDisplayTimer.Elapsed += OnControlsDisplayTimerElapsed;
                    m_controlsDisplayTimer.AutoReset = true;
                }
                else
                {
                    m_controlsDisplayTimer.Elapsed -= OnControlsDisplayTimerElapsed;
                }

                var set = m_viewModel.CreateBindingSet<PlaybackCameraTileViewModelWrapper>();

                // Camera Name
                var bindingDefaultCameraFriendlyText = m_cameraNameTextView.Text;
                m_cameraNameTextView.Text = bindingDefaultCameraFriendlyText;
                set.BindOneWay
                    (
                    m_cameraNameTextView,
                    obj => obj.Text,
                    vm => vm.Title
                    );

                // Camera state progress messaging layout
                var bindingDefaultProgressMessagingLayout = m_progressMessageLayout.Visibility;
                m_progressMessageLayout.Visibility = bindingDefaultProgressMessagingLayout;
                // Progress layout, progress spinner and error layout visibility are each derived
                // from StateType by their own converter. Progress and error text come from State.
                set.BindOneWay
                    (
                    m_progressMessageLayout,
                    obj => obj.Visibility, vm => vm.StateType,
                    m_progressLayoutVisibilityConverter
                    );

                // Camera state progress image
                var bindingDefaultProgressImageVisibility = m_progressImage.Visibility;
                m_progressImage.Visibility = bindingDefaultProgressImageVisibility;
                set.BindOneWay
                    (
                    m_progressImage,
                    obj => obj.Visibility, vm => vm.StateType,
                    m_progressVisibilityConverter
                    );

                // Camera state progress message
                var bindingDefaultProgressMessageText = m_progressMessageTextView.Text;
                m_progressMessageTextView.Text = bindingDefaultProgressMessageText;
                set.BindOneWay
                    (
                    m_progressMessageTextView,
                    obj => obj.Text, vm => vm.State,
                    m_cameraStateMessageConverter
                    );

                // Camera state error messaging layout
                var bindingDefaultErrorMessagingLayout = m_errorMessageLayout.Visibility;
                m_errorMessageLayout.Visibility = bindingDefaultErrorMessagingLayout;
                set.BindOneWay
                    (
                    m_errorMessageLayout,
                    obj => obj.Visibility, vm => vm.StateType,
                    m_errorLayoutVisibilityConverter
                    );

                // Camera state error message
                var bindingDefaultErrorMessageText = m_errorMessage.Text;
                m_errorMessage.Text = bindingDefaultErrorMessageText;
                set.BindOneWay
                    (
                    m_errorMessage,
                    obj => obj.Text,
                    vm => vm.State,
                    m_cameraErrorMessageConverter
                    );

                // Expand button
                var bindingDefaultExpandButton = m_expandButton.Visibility;
                m_expandButton.Visibility = bindingDefaultExpandButton;
                // The expand and shrink buttons get no binding here and are forced to Gone on
                // every bind.
                m_expandButton.Visibility = ViewStates.Gone;

                // Shrink button
                var bindingDefaultShrinkButton = m_shrinkButton.Visibility;
                m_shrinkButton.Visibility = bindingDefaultShrinkButton;
                m_shrinkButton.Visibility = ViewStates.Gone;

                // Removing before adding registers each click handler exactly once, however many
                // times UpdateBindings runs.
                m_clearTileButton.Click -= OnClearTileButtonClicked;
                m_clearTileButton.Click += OnClearTileButtonClicked;
                m_expandButton.Click -= OnExpandButtonClicked;
                m_expandButton.Click += OnExpandButtonClicked;
                m_shrinkButton.Click -= OnShrinkButtonClicked;
                m_shrinkButton.Click += OnShrinkButtonClicked;
                m_liveOverviewButton.Click -= OnLiveOverviewButtonClicked;
                m_liveOverviewButton.Click += OnLiveOverviewButtonClicked;

                m_bigPlayButton.Click -= OnBigPlayButtonClicked;
                m_bigPlayButton.Click += OnBigPlayButtonClicked;

                // The snapshot button is optional. When it is absent, both its click handler and
                // its enabled binding are skipped.
                if (m_snapshotButton != null)
                {
                    m_snapshotButton.Click -= OnSnapshotButtonClicked;
                    m_snapshotButton.Click += OnSnapshotButtonClicked;

                    var bindingDefaultSnapshotButton = m_snapshotButton.Enabled;
                    m_snapshotButton.Enabled = bindingDefaultSnapshotButton;
                    set.BindOneWay
                        (
                        m_snapshotButton,
                        ctrl => ctrl.Enabled, vm => vm.StateType,
                        m_videoFrameDependentControlConverter
                        );
                }

                m_addBookmarkButton.Click -= OnAddBookmark;
                m_addBookmarkButton.Click += OnAddBookmark;

                var bindingDefaultAddBookmark = m_addBookmarkButton.Enabled;
                m_addBookmarkButton.Enabled = bindingDefaultAddBookmark;
                set.BindOneWay
                    (
                    m_addBookmarkButton,
                    btn => btn.Enabled,
                    vm => vm.StateType,
                    m_addBookmarkButtonConverter
                    );

                // From here on, decoded frames arrive through VideoFrameHandler.
                m_viewModel.RegisterImageHandler(VideoFrameHandler);

                m_tileContentLayout.Visibility = ViewStates.Visible;
                m_videoFrameView.Visibility = ViewStates.Visible;

                var bindingDefaultBigPlayButtonVisibility = m_bigPlayButton.Visibility;
                m_bigPlayButton.Visibility = bindingDefaultBigPlayButtonVisibility;
                set.BindOneWay
                    (
                    m_bigPlayButton,
                    obj => obj.Visibility, vm => vm.StateType,
                    m_bigPlayButtonVisibilityConverter
                    );

                set.BindOneWay
                    (
                    m_liveOverviewButton,
                    o => o.Checked,
                    vm => vm.LiveOverviewEnabled
                    );

                // The predicate reads m_disposed and becomes false once the tile is disposed. It
                // is passed with the live overview action and again with the zoom action below.
                set.BindAction
                    (
                    OnLiveOverviewViewModelChanged,
                    vm => vm.LiveOverviewViewModel,
                    () => !m_disposed
                    );

                var zoomDefaultVisibility = m_digitalZoomButton.Visibility;
                m_digitalZoomButton.Visibility = zoomDefaultVisibility;
                set.BindOneWay
                    (
                    m_digitalZoomButton,
                    obj => obj.Visibility,
                    vm => vm.DigitalZoom,
                    m_digitalZoomButtonVisibilityConverter
                    );

                var zoomDefaultEnabled = m_digitalZoomButton.Enabled;
                m_digitalZoomButton.Enabled = zoomDefaultEnabled;
                set.BindOneWay
                    (
                    m_digitalZoomButton,
                    obj => obj.Enabled, vm => vm.StateType,
                    m_digitalZoomButtonEnableConverter
                    );

                m_digitalZoomButton.Click -= OnDigitalZoomClicked;
                m_digitalZoomButton.Click += OnDigitalZoomClicked;

                // Stores the view model's gesture detector for digital zoom.
                m_digitalZoomDetector = ViewModel.DigitalZoomGesturesDetector;

                set.BindAction
                    (
                    OnDigitalZoomChanged,
                    vm => vm.DigitalZoomParams,
                    () => !m_disposed
                    );

                m_digitalZoomDetector = ViewModel.DigitalZoomGesturesDetector;

                var zoomLevelDefaultVisibility = m_zoomLevel.Visibility;
                m_zoomLevel.Visibility = zoomLevelDefaultVisibility;
                set.BindOneWay
                    (
                    m_zoomLevel,
                    obj => obj.Visibility, vm => vm.DigitalZoom,
                    m_zoomLevelVisibilityConverter
                    );

                // The zoom level view receives the same DigitalZoomParams that
                // OnDigitalZoomChanged applies to the frame matrix.
                set.BindOneWay
                    (
                    m_zoomLevel,
                    obj => obj.ZoomParams,
                    vm => vm.DigitalZoomParams
                    );
                m_zoomLevel.DigitalZoomCancelled -= OnDigitalZoomCancelled;
                m_zoomLevel.DigitalZoomCancelled += OnDigitalZoomCancelled;

                UpdateDeviceSpecificBindings(set);

                // The size is reported last, once every binding and handler is in place.
                m_viewModel.SetCurrentViewSize(Width, Height);
            }
        }

        /// <summary>
        /// Rebuilds the frame view's content description only when the entity or streaming flag
        /// changed, or nothing was cached yet. Streaming frames for one entity therefore rebuild it
        /// once, on the first frame. A null entity leaves the text as is but caches null, so the
        /// next entity rebuilds. With no view model the cache is reset.
        /// </summary>
        private void UpdateContentDescription(bool streaming)
        {
            lock (m_lock)
            {
                if (ViewModel != null)
                {
                    var entity = ViewModel.Entity;
                    if (entity != null)
                    {
                        if (m_previousContentDescriptionEntity == null ||
                            m_previousContentDescriptionStreaming != streaming ||
                            m_previousContentDescriptionEntity != entity)
                        {
                            m_videoFrameView.ContentDescription = ContentDescriptionBuilder.From(entity, false,
                                streaming);
                        }
                    }

                    m_previousContentDescriptionEntity = entity;
                    m_previousContentDescriptionStreaming = streaming;
                    return;
                }

                m_previousContentDescriptionEntity = null;
                m_previousContentDescriptionStreaming = false;
            }
        }

        /// <summary>
        /// For playback, the timestamp is chosen in order: the frame's own time, then the last
        /// received frame's time, then the last seek time only when its TimeZoneId is empty. An
        /// error is logged and leaves the timeline untouched. The bitmap is then drawn (null clears
        /// it), and the streaming flag equals bitmap != null.
        /// </summary>
        private void UpdateVideoBitmap(Bitmap bitmap, VideoFrameData videoFrameData)
        {
            lock (this.m_lock)
            {
                if (!m_viewModel.IsLive)
                {
                    // Hang the proper date on the timeline
                    DateTime? timestamp = null;

                    try
                    {
                        if (videoFrameData != null)
                        {
                            timestamp = videoFrameData.Timestamp;

                        }
                        // Try to use the last received frame to get the info
                        else if (ViewModel.LastFrameReceived != null)
                        {
                            timestamp = ViewModel.LastFrameReceived.Timestamp;
                        }
                        // Last frame was null, so we try using the seek time.
                        // We only take that information when the time zone id is not set.
                        else if (ViewModel.LastSeekTime != null && string.IsNullOrEmpty(ViewModel.LastSeekTime.TimeZoneId))
                        {
                            timestamp = ViewModel.LastSeekTime.DateTime;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.TraceError("Playback, Failed to get frame date: " + e);
                    }

                    if (m_playbackTimeline != null && timestamp != null)
                    {
                        // The cast is valid because timestamp was checked for null just above.
                        m_playbackTimeline.FrameTimeUtc = (DateTime)timestamp;
                    }
                }

                m_videoFrameView.SetImageBitmap(bitmap);

                if (bitmap != null)
                {
                    UpdateContentDescription(true);
                }
                else
                {
                    UpdateContentDescription(false);
                }
            }
        }

        /// <summary>
        /// Frames are dropped after disposal or while IsShown is false, which happens when the view
        /// or an ancestor is hidden or detached. A frame of a new size re-sends the zoom
        /// parameters. A null bitmap still reaches UpdateVideoBitmap, which clears the view.
        /// </summary>
        private void VideoFrameHandler(Bitmap bitmap, VideoFrameData videoFrameData)
        {
            if (!m_disposed && this.IsShown)
            {
                if (bitmap != null)
                {
                    var sourceRect = new RectF(0, 0, bitmap.Width, bitmap.Height);

                    if (m_currentFrameSourceRect == null || !m_currentFrameSourceRect.Equals(sourceRect))
                    {
                        m_currentFrameSourceRect = sourceRect;
                        ViewModel.SetDigitalZoomViewParams(sourceRect, new RectF(0, 0, Width, Height));
                    }
                }

                UpdateVideoBitmap(bitmap, videoFrameData);
            }
        }

        #endregion Methods
    }
}
