/*
 * Displays one camera's video frames inside a tile, with header and footer controls laid over the
 * video, and forwards button taps and gestures to an ILiveCameraTileViewModelWrapper. SetViewModel
 * swaps in a wrapper under m_lock, and UpdateBindings then wires one-way bindings, click handlers
 * and the frame callback, so each later frame flows through VideoFrameHandler into
 * UpdateVideoBitmap. Showing the controls starts a System.Timers countdown; its Elapsed handler
 * moves to the UI thread and hides them unless a finger is still down. Size changes are debounced
 * through a one-shot threading timer before the new size reaches the view model. Subclasses supply
 * device-specific bindings and extra show/hide behaviour through abstract hooks.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Timers;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;
using Timer = System.Timers.Timer;

namespace Lantedor.Sollarel.Android.Core
{
    public abstract partial class LiveTileLayout : LinearLayout, ILiveTileLayout
    {
        /// <summary>
        /// Fifteen seconds expressed in milliseconds.
        /// </summary>
        private const int ControlsTimerInterval = 15000;

        /// <summary>
        /// Besides its name, this value is the delay OnSizeChanged gives the resize timer, so the
        /// view model only hears about a size once resizing has been quiet for 250 ms.
        /// </summary>
        private const int DoubleClickDelayMs = 250;

        /// <summary>
        /// Protected view fields are shared with subclasses, which fill in the device-specific
        /// parts; most of them are detached and disposed in Dispose(true) and nulled on every
        /// Dispose path.
        /// </summary>
        protected ImageButton m_addBookmarkButton;

        /// <summary>
        /// Maps the tile state to the add-bookmark button's Enabled flag through a one-way binding
        /// set up in UpdateBindings.
        /// </summary>
        protected CameraTileStateEnableConverter m_addBookmarkButtonConverter;
        protected ImageButton m_bigPlayButton;

        protected CameraTileStateVisibilityConverter m_bigPlayButtonVisibilityConverter;
        protected TextView m_cameraNameTextView;

        protected ImageButton m_clearTileButton;

        protected ImageButton m_digitalZoomButton;

        /// <summary>
        /// Set once at the start of Dispose; UI-thread callbacks, the digital zoom binding and the
        /// frame handler check it so that work posted before disposal does nothing afterwards.
        /// </summary>
        protected bool m_disposed;

        protected ImageButton m_enablePtzModeButton;
        protected ImageView m_entityImageView;

        protected ImageView m_entitySyncImageView;
        protected TextView m_errorMessage;

        protected RelativeLayout m_errorMessageLayout;

        protected ImageButton m_expandButton;
        protected VerticalSeekBar m_jumpBackSlider;
        protected RelativeLayout m_jumpBackSliderLayout;
        protected string[] m_jumpValues;

        protected ImageButton m_playbackJumpBackButton;

        protected ProgressBar m_progressImage;
        protected TextView m_progressJumpBackTextView;
        protected RelativeLayout m_progressMessageLayout;
        protected TextView m_progressMessageTextView;

        protected ImageButton m_seekPlaybackButton;

        protected ImageButton m_shrinkButton;

        protected ImageButton m_snapshotButton;
        protected RelativeLayout m_tileContentLayout;
        protected View m_tileControlsFooterSeparator;
        protected View m_tileControlsHeaderSeparator;

        protected RelativeLayout m_tileFooterControlsLayout;

        protected LinearLayout m_tileHeaderControlsLayout;

        protected RelativeLayout m_tileHeaderLayout;

        /// <summary>
        /// Shared enable converter for controls that need a video frame; UpdateBindings applies it
        /// to the snapshot button.
        /// </summary>
        protected CameraTileStateEnableConverter m_videoFrameDependentControlConverter;
        protected ImageView m_videoFrameView;
        protected string m_videoSequenceSkippedMessage;
        /// <summary>
        /// Current wrapper; replaced by SetViewModel and set to null by ClearViewModel and Dispose,
        /// so handlers that run late can find it null.
        /// </summary>
        protected ILiveCameraTileViewModelWrapper m_viewModel;
        protected ZoomLevelView m_zoomLevel;
        private CameraTileStateErrorConverter m_cameraErrorMessageConverter;

        private CameraTileStateMessageConverter m_cameraStateMessageConverter;
        /// <summary>
        /// Auto-hide countdown for the controls; its Elapsed event fires on a thread-pool thread,
        /// not the UI thread.
        /// </summary>
        private Timer m_controlsDisplayTimer;
        /// <summary>
        /// Size of the last frame seen, kept so that OnSizeChanged can recompute digital zoom
        /// parameters without waiting for a new frame.
        /// </summary>
        private RectF m_currentFrameSourceRect;
        private CameraTileStateEnableConverter m_digitalZoomButtonEnableConverter;
        private BooleanVisibilityConverter m_digitalZoomButtonVisibilityConverter;

        private IDigitalZoomTouchListener m_digitalZoomDetector;
        /// <summary>
        /// Largest gap between two taps on the content area that still counts as a double tap.
        /// </summary>
        private TimeSpan m_doubleClickSpan;
        private CameraTileStateVisibilityConverter m_errorLayoutVisibilityConverter;
        private BooleanVisibilityConverter2 m_expandButtonVisibilityConverter;
        /// <summary>
        /// Time of the previous content tap; while it still holds its default value, the first tap
        /// can never count as a double tap.
        /// </summary>
        private DateTime m_lastClickTime;
        /// <summary>
        /// Entity and streaming flag behind the current accessibility description;
        /// UpdateContentDescription compares against them so it rebuilds the text only when one of
        /// them changes.
        /// </summary>
        private IEntity m_previousContentDescriptionEntity;
        private bool m_previousContentDescriptionStreaming;
        private CameraTileStateVisibilityConverter m_progressLayoutVisibilityConverter;
        private CameraTileStateVisibilityConverter m_progressVisibilityConverter;
        private BooleanVisibilityConverter2 m_shrinkButtonVisibilityConverter;
        private readonly object m_favoriteLock = new object();
        private Drawable m_tileHeaderBackground;
        private Drawable m_tileHeaderControlsBackground;
        /// <summary>
        /// One-shot debounce timer for resizes; OnSizeChanged re-arms it and its callback disarms
        /// it.
        /// </summary>
        private System.Threading.Timer m_timerChangeResOnViewResize;

        /// <summary>
        /// Tracks whether a finger is on the tile, so the auto-hide timer postpones hiding instead
        /// of removing controls in the middle of a gesture.
        /// </summary>
        private bool m_touchIsDown;
        private BooleanVisibilityConverter m_zoomLevelVisibilityConverter;
        protected BooleanVisibilityConverter m_frameResolutionVisibilityConverter;
        protected TextView m_frameResolutionTextView;
        /// <summary>
        /// Guards the view model swap, header toggling, clearing and bitmap updates, which can be
        /// reached from timer callbacks as well as from the UI thread.
        /// </summary>
        private readonly object m_lock = new object();

        public ILiveCameraTileViewModelWrapper ViewModel => m_viewModel;

        /// <summary>
        /// Raised with true after the controls are shown and with false after they are hidden; an
        /// exception from a subscriber is logged and does not stop the show or hide.
        /// </summary>
        public event EventHandler<TileHeaderVisibilityChangedEventArgs> TileHeaderVisibilityChanged;

        public LiveTileLayout(Context context) : base(context)
        {
            // The three public constructors all run the same Initialize step, so a tile built from
            // code or inflated from XML starts in the same state.
            Initialize(context);
        }

        public LiveTileLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public LiveTileLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        /// <summary>
        /// Used when the runtime wraps an existing Java peer; it skips Initialize, so the fields
        /// keep their default values here.
        /// </summary>
        protected LiveTileLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }

        /// <summary>
        /// Idempotent: the m_disposed check lets only the first call run. Managed views are
        /// released only when disposing is true, but the timer handler, the event and every
        /// reference are cleared on both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                m_disposed = true;
                if (disposing)
                {
                    // The resize timer is detached from its field before it is stopped, so
                    // OnSizeChanged and the timer callback see null and cannot re-arm a disposed
                    // timer.
                    var resizeTimer = m_timerChangeResOnViewResize;
                    m_timerChangeResOnViewResize = null;
                    if (resizeTimer != null)
                    {
                        resizeTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        resizeTimer.Dispose();
                    }
                    // Clear stops and disposes the view model while the tile content layout still
                    // exists, because Clear sets that layout's visibility.
                    Clear();
                    if (m_addBookmarkButton != null)
                    {
                        // Each button is unsubscribed before it is disposed, so a click already
                        // queued cannot reach a handler on this disposed layout.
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
                    if (m_snapshotButton != null)
                    {
                        m_snapshotButton.Click -= OnSnapshotButtonClicked;
                        m_snapshotButton.Dispose();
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
                    if (m_jumpBackSlider != null)
                    {
                        m_jumpBackSlider.Dispose();
                    }
                    if (m_jumpBackSliderLayout != null)
                    {
                        m_jumpBackSliderLayout.Dispose();
                    }
                    if (m_playbackJumpBackButton != null)
                    {
                        m_playbackJumpBackButton.Dispose();
                    }
                    if (m_progressImage != null)
                    {
                        m_progressImage.Dispose();
                    }
                    if (m_progressJumpBackTextView != null)
                    {
                        m_progressJumpBackTextView.Dispose();
                    }
                    if (m_progressMessageLayout != null)
                    {
                        m_progressMessageLayout.Dispose();
                    }
                    if (m_progressMessageTextView != null)
                    {
                        m_progressMessageTextView.Dispose();
                    }
                    if (m_shrinkButton != null)
                    {
                        m_shrinkButton.Click -= OnShrinkButtonClicked;
                        m_shrinkButton.Dispose();
                    }
                    if (m_tileContentLayout != null)
                    {
                        m_tileContentLayout.Click -= OnTileContentLayoutClick;
                        m_tileContentLayout.Dispose();
                    }
                    if (m_enablePtzModeButton != null)
                    {
                        m_enablePtzModeButton.Click -= OnEnablePtzModeButtonClicked;
                        m_enablePtzModeButton.Dispose();
                        // Only this button is nulled inside the branch; the others are nulled in
                        // the shared block below.
                        m_enablePtzModeButton = null;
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
                    if (m_zoomLevel != null)
                    {
                        m_zoomLevel.DigitalZoomCancelled -= OnDigitalZoomCancelled;
                        m_zoomLevel.Dispose();
                    }
                    if (m_frameResolutionTextView != null)
                    {
                        m_frameResolutionTextView.Dispose();
                    }
                }

                if (m_controlsDisplayTimer != null)
                {
                    // Detaching the handler keeps a late Elapsed tick from calling into this
                    // instance; the timer object itself is left in place.
                    m_controlsDisplayTimer.Elapsed -= OnControlsDisplayTimerElapsed;
                }
                TileHeaderVisibilityChanged = null;

                m_viewModel = null;
                m_addBookmarkButton = null;
                m_bigPlayButton = null;
                m_cameraNameTextView = null;
                m_clearTileButton = null;
                m_snapshotButton = null;
                m_entityImageView = null;
                m_entitySyncImageView = null;
                m_errorMessage = null;
                m_errorMessageLayout = null;
                m_digitalZoomButton = null;
                m_expandButton = null;
                m_jumpBackSlider = null;
                m_jumpBackSliderLayout = null;
                m_playbackJumpBackButton = null;
                m_progressImage = null;
                m_progressJumpBackTextView = null;
                m_progressMessageLayout = null;
                m_progressMessageTextView = null;
                m_shrinkButton = null;
                m_tileContentLayout = null;
                m_tileControlsFooterSeparator = null;
                m_tileControlsHeaderSeparator = null;
                m_tileFooterControlsLayout = null;
                m_tileHeaderControlsLayout = null;
                m_tileHeaderLayout = null;
                m_tileHeaderControlsBackground = null;
                m_tileHeaderBackground = null;
                m_zoomLevel = null;
                m_frameResolutionTextView = null;
            }
        }

        /// <summary>
        /// Finalizer path: runs Dispose(false), which skips the view disposal and only drops
        /// handlers and references.
        /// </summary>
        ~LiveTileLayout()
        {
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Restarting the countdown keeps the controls on screen for a full interval after the tap.
        /// The current size is sent again along with the resume so the view model knows the tile's
        /// size.
        /// </summary>
        protected virtual void OnBigPlayButtonClicked(object sender, EventArgs args)
        {
            ResetControlsTimer();
            m_viewModel.ResumeStreamCommand.Execute();
            m_viewModel.SetCurrentViewSize(Width, Height);
        }

        /// <summary>
        /// Digital zoom parameters are refreshed at once from the cached frame rect, while the
        /// costlier SetCurrentViewSize call is left to the debounce timer. For example, resizes at
        /// 0, 100 and 200 ms push the timer back each time, so one callback fires at about 450 ms.
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            var viewModel = ViewModel;

            var resizeTimer = m_timerChangeResOnViewResize;
            // Period and due time are both 250 ms, but the callback turns the timer off in its
            // finally block, so each burst of resizes produces one callback.
            resizeTimer?.Change(DoubleClickDelayMs, DoubleClickDelayMs);

            var sourceRect = m_currentFrameSourceRect;
            if (sourceRect != null && viewModel != null)
            {
                viewModel.SetDigitalZoomViewParams(sourceRect, new RectF(0, 0, w, h));
            }
        }

        /// <summary>
        /// The view model is copied to a local first, so a concurrent ClearViewModel cannot null it
        /// between the check and the call.
        /// </summary>
        private void OnAddBookmark(object sender, EventArgs args)
        {
            var viewModel = m_viewModel;
            if (viewModel != null)
            {
                viewModel.DisplayAddBookmarkDialogCommand.Execute();
            }
        }

        /// <summary>
        /// Raised by the view model's ClearedTile event; the drawable is removed before the image
        /// view is disposed so the view no longer holds the last frame, and the field is nulled.
        /// </summary>
        private void OnClearImageViewResources(object sender, EventArgs args)
        {
            m_videoFrameView.SetImageDrawable(null);
            m_videoFrameView.Dispose();
            m_videoFrameView = null;
        }

        private void OnClearTileButtonClicked(object sender, EventArgs args)
        {
            m_viewModel.ClearTileCommand.Execute();
        }

        /// <summary>
        /// Execute on ui thread to avoid exceptions ("Fatal signal 11 (SIGSEGV) at 0xaaaaaaaa,...)
        /// During shutdown, the following method race condition with UI's OnNavigateFrom (HideControls)
        /// </summary>
        private void OnControlsDisplayTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Shares m_lock with ToggleHeaderVisibility and SetViewModel. The timer is stopped
            // first, so although AutoReset is true it fires once per start until DisplayControls
            // or ResetControlsTimer starts it again.
            lock (m_lock)
            {
                m_controlsDisplayTimer.Stop();

                // View is no longer available when switching to fullscreen
                if (m_viewModel != null)
                {
                    m_viewModel.NavigationProvider.ExecuteOnUIThread(() =>
                    {
                        // The posted action can run after Dispose, so it checks again on the UI
                        // thread before touching views.
                        if (m_disposed)
                        {
                            return;
                        }
                        // With a finger down the countdown simply starts over, for example so the
                        // controls stay visible while the user drags the jump-back slider.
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

        private void OnDigitalZoomCancelled(object sender, EventArgs e)
        {
            m_viewModel.LeaveDigitalZoomCommand.Execute();
        }

        /// <summary>
        /// Called through the DigitalZoomParams binding; the view model computes the matrix and
        /// this only applies it to the frame view.
        /// </summary>
        private void OnDigitalZoomChanged(DigitalZoomArgs zoomParams)
        {
            m_videoFrameView.ImageMatrix = zoomParams.DigitalZoomMatrix;
        }

        /// <summary>
        /// The zoom button reuses the double-tap path, so the same guards apply: zoom starts only
        /// while streaming and not already zoomed.
        /// </summary>
        private void OnDigitalZoomClicked(object sender, EventArgs args)
        {
            OnTileContentLayoutDoubleClick();
        }

        private void OnEnablePtzModeButtonClicked(object sender, EventArgs e)
        {
            m_viewModel.StartPtzModeCommand.Execute();
        }

        private void OnExpandButtonClicked(object sender, EventArgs args)
        {
            ResetControlsTimer();
            m_viewModel.ToggleFullScreenCommand.Execute();
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the work is posted to the UI thread, and Width and
        /// Height are read there when the action runs, not when the timer fired.
        /// </summary>
        private void OnResizedTimerCallback(object state)
        {
            try
            {
                var viewModel = ViewModel;
                var navigationProvider = viewModel?.NavigationProvider;
                if (navigationProvider != null)
                {
                    navigationProvider.ExecuteOnUIThread(() =>
                    {
                        // The inner catch covers failures on the UI thread and the outer catch
                        // covers failures while posting; both are logged and swallowed so a resize
                        // never crashes the app.
                        try
                        {
                            if (!m_disposed)
                            {
                                var currentWidth = Width;
                                var currentHeight = Height;
                                var currentViewModel = ViewModel;
                                currentViewModel?.SetCurrentViewSize(currentWidth, currentHeight);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.TraceError(ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }
            finally
            {
                // Disarms the timer after every tick, whatever happened above, which turns the
                // periodic timer into the one-shot debounce OnSizeChanged expects.
                var timer = m_timerChangeResOnViewResize;
                if (timer != null)
                {
                    timer.Change(Timeout.Infinite, Timeout.Infinite);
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
        /// Every tap toggles the controls, and a second tap within m_doubleClickSpan also starts
        /// digital zoom. For example, taps 150 ms apart inside a 250 ms span show and hide the
        /// controls and then trigger zoom. The view model's DigitalZoomSingleTap event also arrives
        /// here, so taps during zoom toggle the controls too.
        /// </summary>
        private void OnTileContentLayoutClick(object sender, EventArgs e)
        {
            var clockTime = DateTime.Now;
            var diff = clockTime - m_lastClickTime;
            m_lastClickTime = clockTime;
            ToggleHeaderVisibility();
            if (diff < m_doubleClickSpan)
            {
                OnTileContentLayoutDoubleClick();
            }
        }

        private void OnTileContentLayoutDoubleClick()
        {
            // Only a streaming tile that is not already zoomed starts digital zoom; other states
            // ignore the double tap.
            if (!ViewModel.DigitalZoom && m_viewModel.StateType == CameraTileStateType.Streaming)
            {
                m_viewModel.StartDigitalZoomCommand.Execute();
            }
        }

        /// <summary>
        /// Stops and disposes the current view model and hides the content, but keeps m_viewModel
        /// set; the Disposed check stops a second Clear from stopping it again. Requires
        /// m_tileContentLayout to be non-null.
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
                    ViewModel.ClearedTile -= OnClearImageViewResources;
                }
                m_tileContentLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Drops the bindings, event handlers and reference without disposing the view model, so
        /// the wrapper can be reused elsewhere; m_viewModel must be set when this is called.
        /// </summary>
        public void ClearViewModel()
        {
            m_viewModel.ClearBindingSet();
            m_viewModel.ClearedTile -= OnClearImageViewResources;
            m_viewModel.DigitalZoomSingleTap -= OnTileContentLayoutClick;
            m_viewModel = null;
        }

        /// <summary>
        /// Only watches the gesture to keep m_touchIsDown current for the auto-hide timer; the base
        /// result is returned, so child views still get their touches.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            if (ev.Action == MotionEventActions.Down)
            {
                m_touchIsDown = true;
            }
            else if (ev.Action == MotionEventActions.Cancel
                     || ev.Action == MotionEventActions.Up)
            {
                m_touchIsDown = false;
            }
            return base.OnInterceptTouchEvent(ev);
        }

        /// <summary>
        /// Binds and starts streaming at once.
        /// </summary>
        public void SetViewModel(ITileViewModelWrapper viewModel)
        {
            SetViewModel(viewModel, true);
        }

        /// <summary>
        /// Rejects null and any wrapper that is not an ILiveCameraTileViewModelWrapper before
        /// taking the lock, so a failed call leaves the current binding in place.
        /// </summary>
        public void SetViewModel(ITileViewModelWrapper viewModel, bool startStream)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }
            var viewModelWrapper = viewModel as ILiveCameraTileViewModelWrapper;
            if (viewModelWrapper == null)
            {
                throw new ArgumentException("Type mismatch between View and ViewModelWrapper", nameof(viewModel));
            }
            lock (m_lock)
            {
                // The old wrapper is unsubscribed and disposed unless it was already disposed; its
                // binding set is not cleared here.
                if (ViewModel != null && !ViewModel.Disposed)
                {
                    ViewModel.ClearedTile -= OnClearImageViewResources;
                    ViewModel.DigitalZoomSingleTap -= OnTileContentLayoutClick;
                    ViewModel.Dispose();
                }
                m_viewModel = viewModelWrapper;
                Logger.TraceInformation("UpdateBindings for camera: {0}", m_viewModel.Entity.Guid);
                // Bindings are built before Resume, so the first frames and state changes already
                // reach the views.
                UpdateBindings();
                if (startStream)
                {
                    m_viewModel.Resume();
                }
            }

            // UpdateBindings already hides the controls; this hide runs outside the lock and
            // repeats it after a possible Resume, raising TileHeaderVisibilityChanged with false
            // again.
            HideControls();
        }

        /// <summary>
        /// The footer layout's visibility stands for the whole control set, since DisplayControls
        /// and HideControls change it together with the header parts.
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
        /// Stop followed by Start restarts a full interval rather than carrying on the old
        /// countdown.
        /// </summary>
        protected void ResetControlsTimer()
        {
            m_controlsDisplayTimer.Stop();
            m_controlsDisplayTimer.Start();
        }

        /// <summary>
        /// Must run on the UI thread, as it changes views directly. The countdown is restarted
        /// whether or not it was running, so every display gives the controls a full interval, and
        /// the subclass hook runs last, after the event.
        /// </summary>
        private void DisplayControls()
        {
            m_tileHeaderControlsLayout.Visibility = ViewStates.Visible;
            m_tileControlsFooterSeparator.Visibility = ViewStates.Visible;
            m_tileControlsHeaderSeparator.Visibility = ViewStates.Visible;
            m_tileFooterControlsLayout.Visibility = ViewStates.Visible;
            // The header swaps to the controls background while controls are shown; HideControls
            // restores the plain one.
            m_tileHeaderLayout.Background = m_tileHeaderControlsBackground;
            m_tileHeaderLayout.Visibility = ViewStates.Visible;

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
                TileHeaderVisibilityChanged?.Invoke(this, new TileHeaderVisibilityChangedEventArgs(true));
            }
            catch (Exception ex)
            {
                // Resolves the logger from the container and checks it for null.
                var logger = DependencyResolver.Container.Resolve<ILogger>();
                if (logger != null)
                {
                    logger.TraceError(ex);
                }
            }
            SpecializedDisplayControls();
        }

        private void HideControls()
        {
            m_tileHeaderControlsLayout.Visibility = ViewStates.Gone;
            m_tileControlsFooterSeparator.Visibility = ViewStates.Gone;
            m_tileControlsHeaderSeparator.Visibility = ViewStates.Gone;
            m_tileFooterControlsLayout.Visibility = ViewStates.Gone;
            m_tileHeaderLayout.Background = m_tileHeaderBackground;
            // The jump-back slider belongs to the controls, so hiding them closes it too; the null
            // check allows it not to exist.
            if (m_jumpBackSliderLayout != null && m_jumpBackSliderLayout.Visibility == ViewStates.Visible)
            {
                m_jumpBackSliderLayout.Visibility = ViewStates.Gone;
            }
            m_tileHeaderLayout.Visibility = ViewStates.Gone;

            try
            {
                TileHeaderVisibilityChanged?.Invoke(this, new TileHeaderVisibilityChangedEventArgs(false));
            }
            catch (Exception ex)
            {
                var logger = DependencyResolver.Container.Resolve<ILogger>();
                if (logger != null)
                {
                    logger.TraceError(ex);
                }
            }
            SpecializedHideControls();
        }

        protected abstract void SpecializedDisplayControls();

        protected abstract void SpecializedHideControls();

        protected abstract void SpecializedInitialize(Context context);

        /// <summary>
        /// Runs under m_lock from SetViewModel. It subscribes to the wrapper's events, resets the
        /// frame and icon, configures auto-hide, builds every one-way binding in one binding set
        /// and finally tells the wrapper its size. With no view model it only hides the content.
        /// </summary>
        private void UpdateBindings()
        {
            if (ViewModel != null)
            {
                var entity = ViewModel.Entity;

                // Not preceded by a removal, so this relies on SetViewModel or ClearViewModel
                // having unsubscribed any earlier wrapper.
                m_viewModel.ClearedTile += OnClearImageViewResources;
                m_viewModel.DigitalZoomSingleTap += OnTileContentLayoutClick;


                // Clears the previous camera's frame and resets the content description to not
                // streaming before the new binding delivers frames.
                UpdateVideoBitmap(null, null);
                var entityImageResourceId = entity.GetIconResourceId();
                m_entityImageView.SetImageResource(entityImageResourceId);
                m_entitySyncImageView.Visibility = ViewStates.Gone;
                HideControls();

                // Auto-hide applies only to live tiles; removing the handler before adding it
                // keeps exactly one subscription across repeated bindings. For non-live tiles the
                // controls stay until toggled by a tap.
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

                var viewSet = m_viewModel.CreateBindingSet<CameraTileViewModelWrapper>();

                // Static bindings:
                {
                    // Text
                    var cameraNameTextText = m_cameraNameTextView.Text;
                    m_cameraNameTextView.Text = cameraNameTextText;
                    viewSet.BindOneWay(m_cameraNameTextView, obj => obj.Text, vm => vm.Title);
                }

                // Visibility
                // Progress
                {
                    var progressMessageLayoutVisibilityView = m_progressMessageLayout.Visibility;
                    m_progressMessageLayout.Visibility = progressMessageLayoutVisibilityView;
                    viewSet.BindOneWay(m_progressMessageLayout, obj => obj.Visibility, vm => vm.StateType,
                        m_progressLayoutVisibilityConverter);
                }

                // Progress
                {
                    var progressImageVisibilityView = m_progressImage.Visibility;
                    m_progressImage.Visibility = progressImageVisibilityView;
                    viewSet.BindOneWay(m_progressImage, obj => obj.Visibility, vm => vm.StateType, m_progressVisibilityConverter);
                }

                // Text
                {
                    var progressMessageTextText = m_progressMessageTextView.Text;
                    m_progressMessageTextView.Text = progressMessageTextText;
                    viewSet.BindOneWay(m_progressMessageTextView, obj => obj.Text, vm => vm.State,
                        m_cameraStateMessageConverter);
                }

                // Error
                {
                    var errorMessageLayoutVisibility = m_errorMessageLayout.Visibility;
                    m_errorMessageLayout.Visibility = errorMessageLayoutVisibility;
                    viewSet.BindOneWay(m_errorMessageLayout, obj => obj.Visibility, vm => vm.StateType, m_errorLayoutVisibilityConverter);
                }

                // Text
                {
                    var errorMessageText  = m_errorMessage.Text;
                    m_errorMessage.Text = errorMessageText;
                    viewSet.BindOneWay(m_errorMessage, obj => obj.Text, vm => vm.State, m_cameraErrorMessageConverter);
                }

                {
                    //Expand button
                    var expandButtonExpandButtonVisibilityView = m_expandButton.Visibility;
                    m_expandButton.Visibility = expandButtonExpandButtonVisibilityView;
                    // Expand and shrink start hidden and have no binding here; their visibility
                    // converters are not used in this method.
                    m_expandButton.Visibility = ViewStates.Gone;
                }

                {
                    //Shrink button
                    var shrinkButtonVisibilityView = m_shrinkButton.Visibility;
                    m_shrinkButton.Visibility = shrinkButtonVisibilityView;
                    m_shrinkButton.Visibility = ViewStates.Gone;
                }

                // Each remove-then-add pair keeps a single handler even when the same layout is
                // bound many times.
                m_clearTileButton.Click -= OnClearTileButtonClicked;
                m_clearTileButton.Click += OnClearTileButtonClicked;
                m_expandButton.Click -= OnExpandButtonClicked;
                m_expandButton.Click += OnExpandButtonClicked;
                m_shrinkButton.Click -= OnShrinkButtonClicked;
                m_shrinkButton.Click += OnShrinkButtonClicked;

                // The snapshot button is optional; when it exists it is enabled only in states the
                // frame-dependent converter accepts.
                if (m_snapshotButton != null)
                {
                    m_snapshotButton.Click -= OnSnapshotButtonClicked;
                    m_snapshotButton.Click += OnSnapshotButtonClicked;
                    {
                        // Enabled
                        var snapshotBtnEnabled = m_snapshotButton.Enabled;
                        m_snapshotButton.Enabled = snapshotBtnEnabled;
                        viewSet.BindOneWay(m_snapshotButton, ctrl => ctrl.Enabled, vm => vm.StateType, m_videoFrameDependentControlConverter);
                    }
                }

                m_bigPlayButton.Click -= OnBigPlayButtonClicked;
                m_bigPlayButton.Click += OnBigPlayButtonClicked;

                m_addBookmarkButton.Click -= OnAddBookmark;
                m_addBookmarkButton.Click += OnAddBookmark;
                // Enabled
                var addBookmarkBtnEnabled = m_addBookmarkButton.Enabled;
                m_addBookmarkButton.Enabled = addBookmarkBtnEnabled;
                viewSet.BindOneWay(m_addBookmarkButton, btn => btn.Enabled, vm => vm.StateType,
                    m_addBookmarkButtonConverter);


                // The PTZ button is shown only for a Camera entity that supports PTZ and only when
                // digital zoom is off; for any other entity it is hidden and its handler is left
                // unchanged.
                var camera = ViewModel.Entity as Camera;
                if (camera != null)
                {
                    m_enablePtzModeButton.Visibility = camera.IsPtz && !ViewModel.DigitalZoom
                        ? ViewStates.Visible
                        : ViewStates.Gone;
                    m_enablePtzModeButton.Click -= OnEnablePtzModeButtonClicked;
                    m_enablePtzModeButton.Click += OnEnablePtzModeButtonClicked;
                }
                else
                {
                    m_enablePtzModeButton.Visibility = ViewStates.Gone;
                }

                //Bitmap
                m_viewModel.RegisterImageHandler(VideoFrameHandler);

                m_tileContentLayout.Visibility = ViewStates.Visible;
                m_videoFrameView.Visibility = ViewStates.Visible;
                {
                    //Play button
                    var bigPlayButtonVisibilityView = m_bigPlayButton.Visibility;
                    m_bigPlayButton.Visibility = bigPlayButtonVisibilityView;
                    viewSet.BindOneWay(m_bigPlayButton, obj => obj.Visibility, vm => vm.StateType,
                        m_bigPlayButtonVisibilityConverter);
                }
                {
                    var digitalZoomButtonVisibilityView = m_digitalZoomButton.Visibility;
                    m_digitalZoomButton.Visibility = digitalZoomButtonVisibilityView;
                    // The zoom button has two bindings: visibility follows the DigitalZoom flag
                    // and Enabled follows the tile state.
                    viewSet.BindOneWay(m_digitalZoomButton, obj => obj.Visibility, vm => vm.DigitalZoom, m_digitalZoomButtonVisibilityConverter);
                    var digitalZoomButtonEnabled = m_digitalZoomButton.Enabled;
                    m_digitalZoomButton.Enabled = digitalZoomButtonEnabled;
                    viewSet.BindOneWay(m_digitalZoomButton, obj => obj.Enabled, vm => vm.StateType, m_digitalZoomButtonEnableConverter);
                }

                m_digitalZoomButton.Click -= OnDigitalZoomClicked;
                m_digitalZoomButton.Click += OnDigitalZoomClicked;

                // The predicate stops zoom matrices from being applied after the layout is
                // disposed.
                viewSet.BindAction(OnDigitalZoomChanged, vm => vm.DigitalZoomParams, () => !m_disposed);

                // Keeps the wrapper's gesture detector for digital zoom touches.
                m_digitalZoomDetector = ViewModel.DigitalZoomGesturesDetector;
                {
                    var zoomLevelVisibilityView = m_zoomLevel.Visibility;
                    m_zoomLevel.Visibility = zoomLevelVisibilityView;
                    viewSet.BindOneWay(m_zoomLevel, obj => obj.Visibility, vm => vm.DigitalZoom,
                        m_zoomLevelVisibilityConverter);
                    // The zoom level view receives the same parameters as the frame matrix, and
                    // its cancel event leaves digital zoom through the view model.
                    viewSet.BindOneWay(m_zoomLevel, obj => obj.ZoomParams, vm => vm.DigitalZoomParams);
                    m_zoomLevel.DigitalZoomCancelled -= OnDigitalZoomCancelled;
                    m_zoomLevel.DigitalZoomCancelled += OnDigitalZoomCancelled;
                }

                // Subclasses add their bindings to the same set, after the common ones.
                UpdateDeviceSpecificBindings(viewSet);

                // Sends the current size, which can be zero if the layout has not been measured
                // yet; OnSizeChanged sends the real size later.
                ViewModel.SetCurrentViewSize(Width, Height);
            }
            else
            {
                m_tileContentLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Receives the binding set built in UpdateBindings, so subclass bindings share its
        /// lifetime.
        /// </summary>
        protected abstract void UpdateDeviceSpecificBindings(IBindingSet<CameraTileViewModelWrapper> bindingSet);

        /// <summary>
        /// Rebuilds the frame view's accessibility text only on a change. For example, 100
        /// consecutive frames of one camera build it once, and a null bitmap later flips streaming
        /// to false and builds it again. Entities are compared by reference.
        /// </summary>
        private void UpdateContentDescription(bool streaming)
        {
            lock (m_lock)
            {
                if (ViewModel != null)
                {
                    var currentEntity = ViewModel.Entity;
                    if (currentEntity != null)
                    {
                        if (m_previousContentDescriptionEntity == null ||
                            m_previousContentDescriptionStreaming != streaming ||
                            m_previousContentDescriptionEntity != currentEntity)
                        {
                            m_videoFrameView.ContentDescription = ContentDescriptionBuilder.From(currentEntity, false,
                                streaming);
                        }
                    }
                    m_previousContentDescriptionEntity = currentEntity;
                    m_previousContentDescriptionStreaming = streaming;
                }
                else
                {
                    // With no view model the cache is reset, so the next bound entity always gets
                    // a fresh description.
                    m_previousContentDescriptionEntity = null;
                    m_previousContentDescriptionStreaming = false;
                }
            }
        }

        /// <summary>
        /// A null bitmap clears the image and marks the tile as not streaming; any other bitmap
        /// marks it as streaming. Takes m_lock and reads m_viewModel.IsLive, so a view model must
        /// be bound.
        /// </summary>
        private void UpdateVideoBitmap(Bitmap bitmap, VideoFrameData videoFrameData)
        {
            lock (m_lock)
            {
                if (!m_viewModel.IsLive && videoFrameData != null)
                {
                    var time = videoFrameData.Timestamp.AddMinutes(videoFrameData.UtcOffset);
                    string.Format("{0} ({1})", time.ToString("G"), videoFrameData.TimeZoneAbbreviation);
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
        /// Frames are dropped after disposal or while the view is not shown. The digital zoom
        /// source rect is recomputed only when the frame size changes: a first 1920x1080 frame sets
        /// it, later 1920x1080 frames skip it, and a switch to 640x480 updates it against the
        /// current view size.
        /// </summary>
        private void VideoFrameHandler(Bitmap bitmap, VideoFrameData videoFrameData)
        {
            if (!m_disposed && IsShown)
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
                // A null bitmap still passes through, clearing the image and updating the content
                // description.
                UpdateVideoBitmap(bitmap, videoFrameData);
            }
        }
    }
}
