/*
 * Displays one live camera tile on Android. It binds a live camera view-model wrapper to its child
 * views, draws the incoming video frames, and shows or hides the header and footer controls.
 * SetViewModel releases any previous view model and stores the new one. UpdateBindings then wires
 * click handlers and one-way bindings through converters, and registers VideoFrameHandler, which
 * passes each frame through UpdateVideoBitmap into UpdateContentDescription. A tap shows the
 * controls, and a System.Timers timer hides them again from a pool thread by posting to the UI
 * thread; a second, threading timer debounces resizes. The m_lock object serializes view-model
 * swaps, frame updates and control toggling across these threads.
 */
using System;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace Lantedor.ScMobile.Android.Core
{
    public abstract partial class LiveTileLayout : LinearLayout, ILiveTileLayout
    {
        #region Controls definition

        /// <summary>
        /// Controls auto-hide interval in milliseconds, i.e. 15 seconds.
        /// </summary>
        private const int ControlsTimerInterval = 15000;
        /// <summary>
        /// Used in OnSizeChanged as the due time and the period of the resize timer, so a view size
        /// is reported 250 ms after the last size change.
        /// </summary>
        private const int DoubleClickDelayMs = 250;

        protected ImageButton m_addBookmarkButton;
        protected CameraTileStateEnableConverter m_addBookmarkButtonConverter;
        protected LinearLayout m_addBookmarkButtonWrapperLayout;
        protected ImageButton m_bigPlayButton;
        protected CameraTileStateVisibilityConverter m_bigPlayButtonVisibilityConverter;
        protected TextView m_cameraNameTextView;
        protected ImageButton m_clearTileButton;
        protected ImageButton m_digitalZoomButton;
        /// <summary>
        /// Set on the first Dispose call and read by the UI-thread lambdas, VideoFrameHandler and
        /// the BindAction guards, so callbacks that arrive late become no-ops instead of touching
        /// released views.
        /// </summary>
        protected bool m_disposed;
        protected ImageButton m_enablePtzModeButton;
        protected ImageView m_entityImageView;
        protected ImageView m_entitySyncImageView;
        protected TextView m_errorMessage;
        protected RelativeLayout m_errorMessageLayout;
        protected ImageButton m_expandButton;
        protected TextView m_frameResolutionTextView;
        protected BooleanVisibilityConverter m_frameResolutionVisibilityConverter;
        protected VerticalSeekBar m_jumpBackSlider;
        protected RelativeLayout m_jumpBackSliderLayout;
        protected string[] m_jumpValues;
        protected ImageButton m_playbackJumpBackButton;
        protected ProgressBar m_progressImage;
        protected TextView m_progressJumpBackTextView;
        protected RelativeLayout m_progressMessageLayout;
        protected TextView m_progressMessageTextView;
        protected CameraPTZTileStateEnableConverter m_ptzVideoFrameDependentControlConverter;
        protected ImageButton m_seekPlaybackButton;
        protected ImageButton m_shrinkButton;
        protected ImageButton m_snapshotButton;
        protected LinearLayout m_snapshotButtonWrapper;
        protected RelativeLayout m_tileContentLayout;
        protected View m_tileControlsFooterSeparator;
        protected View m_tileControlsHeaderSeparator;
        protected RelativeLayout m_tileFooterControlsLayout;
        protected LinearLayout m_tileHeaderControlsLayout;
        protected RelativeLayout m_tileHeaderLayout;
        protected CameraTileStateEnableConverter m_videoFrameDependentControlConverter;
        protected ImageView m_videoFrameView;
        protected string m_videoSequenceSkippedMessage;
        /// <summary>
        /// Set by SetViewModel and cleared by ClearViewModel and Dispose. Click handlers such as
        /// OnClearTileButtonClicked call it directly, so they expect a view model to be bound when
        /// the user can reach them.
        /// </summary>
        protected ILiveCameraTileViewModelWrapper m_viewModel;
        protected ZoomLevelView m_zoomLevel;
        /// <summary>
        /// Shared by SetViewModel, Clear, ToggleHeaderVisibility, UpdateVideoBitmap,
        /// UpdateContentDescription and the controls timer callback. Monitor locks are reentrant,
        /// so UpdateVideoBitmap can call UpdateContentDescription while it already holds the lock.
        /// </summary>
        private readonly object m_lock = new object();
        private CameraTileStateAndLowMemoryErrorConverter m_cameraErrorMessageConverter;
        private CameraTileStateMessageConverter m_cameraStateMessageConverter;
        private CameraTileStateImageAlphaConverter m_cameraTileStateToAlphaConverterForImage;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
        /// OnControlsDisplayTimerElapsed posts its view work to the UI thread instead of touching
        /// views directly.
        /// </summary>
        private Timer m_controlsDisplayTimer;
        /// <summary>
        /// Pixel bounds of the last non-null frame, and null until the first one arrives. It feeds
        /// SetDigitalZoomViewParams both when the frame size changes and when the view is resized.
        /// </summary>
        private RectF m_currentFrameSourceRect;
        private CameraTileStateEnableConverter m_digitalZoomButtonEnableConverter;
        private BooleanVisibilityConverter2 m_digitalZoomButtonVisibilityConverter;
        private IDigitalZoomTouchListener m_digitalZoomDetector;
        /// <summary>
        /// Largest gap between two content clicks that still counts as a double click in
        /// OnTileContentLayoutClick.
        /// </summary>
        private TimeSpan m_doubleClickSpan;
        private CameraTileStateAndLowMemoryVisibilityConverter m_errorLayoutVisibilityConverter;
        private BooleanVisibilityConverter2 m_expandButtonVisibilityConverter;
        /// <summary>
        /// Starts at DateTime.MinValue, so the gap measured for the first click is enormous and
        /// that click can never count as a double click.
        /// </summary>
        private DateTime m_lastClickTime;
        /// <summary>
        /// Together with m_previousContentDescriptionStreaming, this caches what the frame view's
        /// content description was last built from, so it is rebuilt only when one of the two
        /// changes.
        /// </summary>
        private IEntity m_previousContentDescriptionEntity;
        private bool m_previousContentDescriptionStreaming;
        private CameraTileStateVisibilityConverter m_progressLayoutVisibilityConverter;
        private CameraTileStateVisibilityConverter m_progressVisibilityConverter;
        private BooleanVisibilityConverter2 m_shrinkButtonVisibilityConverter;
        private Drawable m_tileHeaderBackground;
        private Drawable m_tileHeaderControlsBackground;
        /// <summary>
        /// Debounce timer for resizes: OnSizeChanged arms it and OnResizedTimerCallback disarms it
        /// after reporting the size.
        /// </summary>
        private System.Threading.Timer m_timerChangeResOnViewResize;
        /// <summary>
        /// Maintained by OnInterceptTouchEvent for the whole tile subtree. The controls timer reads
        /// it so that it does not hide the controls while a finger is on the screen.
        /// </summary>
        private bool m_touchIsDown;
        private BooleanVisibilityConverter m_zoomLevelVisibilityConverter;
        public ILiveCameraTileViewModelWrapper ViewModel => m_viewModel;

        #endregion

        #region .ctor

        /// <summary>
        /// All three inflation constructors run Initialize with the context.
        /// </summary>
        public LiveTileLayout(Context context) : base(context)
        {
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
        /// Used by the Xamarin.Android runtime to wrap an existing Java peer. It skips Initialize,
        /// so the control fields stay unset for such an instance.
        /// </summary>
        protected LiveTileLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        #endregion

        #region Dispose

        /// <summary>
        /// The disposed flag is set first, so repeated calls return immediately. Each field is
        /// copied to a local, set to null, then unhooked and disposed, so code running afterwards
        /// sees null rather than a disposed view. Views are released only when disposing is true;
        /// the controls-timer handler, the event and the view model reference are dropped on both
        /// paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                m_disposed = true;

                if (disposing)
                {
                    var timer = m_timerChangeResOnViewResize;
                    m_timerChangeResOnViewResize = null;
                    if (timer != null)
                    {
                        // Passing -1 for both the due time and the period (Timeout.Infinite) stops
                        // the resize callback before the timer is disposed.
                        timer.Change(-1, -1);
                        timer.Dispose();
                    }
                    // Clear stops and disposes the view model and sets m_tileContentLayout to
                    // Gone, so it has to run before that layout is disposed and set to null
                    // further down.
                    Clear();

                    var button = m_addBookmarkButton;
                    m_addBookmarkButton = null;
                    if (button != null)
                    {
                        button.Click -= OnAddBookmark;
                        button.Dispose();
                    }

                    var layout = m_addBookmarkButtonWrapperLayout;
                    m_addBookmarkButtonWrapperLayout = null;
                    if (layout != null)
                    {
                        layout.Click -= OnAddBookmark;
                        layout.Dispose();
                    }

                    var bigPlayButton = m_bigPlayButton;
                    m_bigPlayButton = null;
                    if (bigPlayButton != null)
                    {
                        bigPlayButton.Click -= OnBigPlayButtonClicked;
                        bigPlayButton.Dispose();
                    }

                    var view = m_cameraNameTextView;
                    m_cameraNameTextView = null;
                    if (view != null)
                    {
                        view.Dispose();
                    }

                    var clearTileButton = m_clearTileButton;
                    m_clearTileButton = null;
                    if (clearTileButton != null)
                    {
                        clearTileButton.Click -= OnClearTileButtonClicked;
                        clearTileButton.Dispose();
                    }

                    // The snapshot button and its wrapper may not exist in every layout, so both
                    // are null-checked here as they are in UpdateBindings.
                    if (m_snapshotButton != null)
                    {
                        m_snapshotButton.Click -= OnSnapshotButtonClicked;
                        m_snapshotButton.Dispose();
                    }
                    if (m_snapshotButtonWrapper != null)
                    {
                        m_snapshotButtonWrapper.Dispose();
                    }

                    var entityImageView = m_entityImageView;
                    m_entityImageView = null;
                    if (entityImageView != null)
                    {
                        entityImageView.Dispose();
                    }

                    var imageView = m_entitySyncImageView;
                    m_entitySyncImageView = null;
                    if (imageView != null)
                    {
                        imageView.Dispose();
                    }

                    var errorMessage = m_errorMessage;
                    m_errorMessage = null;
                    if (errorMessage != null)
                    {
                        errorMessage.Dispose();
                    }

                    var errorMessageLayout = m_errorMessageLayout;
                    m_errorMessageLayout = null;
                    if (errorMessageLayout != null)
                    {
                        errorMessageLayout.Dispose();
                    }

                    var digitalZoomButton = m_digitalZoomButton;
                    m_digitalZoomButton = null;
                    if (digitalZoomButton != null)
                    {
                        digitalZoomButton.Click -= OnDigitalZoomClicked;
                        digitalZoomButton.Dispose();
                    }

                    var expandButton = m_expandButton;
                    m_expandButton = null;
                    if (expandButton != null)
                    {
                        expandButton.Click -= OnExpandButtonClicked;
                        expandButton.Dispose();
                    }

                    var seekBar = m_jumpBackSlider;
                    m_jumpBackSlider = null;
                    if (seekBar != null)
                    {
                        seekBar.Dispose();
                    }

                    var jumpBackSliderLayout = m_jumpBackSliderLayout;
                    m_jumpBackSliderLayout = null;
                    if (jumpBackSliderLayout != null)
                    {
                        jumpBackSliderLayout.Dispose();
                    }

                    var playbackJumpBackButton = m_playbackJumpBackButton;
                    m_playbackJumpBackButton = null;
                    if (playbackJumpBackButton != null)
                    {
                        playbackJumpBackButton.Dispose();
                    }

                    var bar = m_progressImage;
                    m_progressImage = null;
                    if (bar != null)
                    {
                        bar.Dispose();
                    }

                    var progressJumpBackTextView = m_progressJumpBackTextView;
                    m_progressJumpBackTextView = null;
                    if (progressJumpBackTextView != null)
                    {
                        progressJumpBackTextView.Dispose();
                    }

                    var progressMessageLayout = m_progressMessageLayout;
                    m_progressMessageLayout = null;
                    if (progressMessageLayout != null)
                    {
                        progressMessageLayout.Dispose();
                    }

                    var progressMessageTextView = m_progressMessageTextView;
                    m_progressMessageTextView = null;
                    if (progressMessageTextView != null)
                    {
                        progressMessageTextView.Dispose();
                    }

                    var shrinkButton = m_shrinkButton;
                    m_shrinkButton = null;
                    if (shrinkButton != null)
                    {
                        shrinkButton.Click -= OnShrinkButtonClicked;
                        shrinkButton.Dispose();
                    }

                    var tileContentLayout = m_tileContentLayout;
                    m_tileContentLayout = null;
                    if (tileContentLayout != null)
                    {
                        tileContentLayout.Click -= OnTileContentLayoutClick;
                        tileContentLayout.Dispose();
                    }

                    var enablePtzModeButton = m_enablePtzModeButton;
                    m_enablePtzModeButton = null;
                    if (enablePtzModeButton != null)
                    {
                        enablePtzModeButton.Click -= OnEnablePtzModeButtonClicked;
                        enablePtzModeButton.Dispose();
                    }

                    var tileControlsFooterSeparator = m_tileControlsFooterSeparator;
                    m_tileControlsFooterSeparator = null;
                    if (tileControlsFooterSeparator != null)
                    {
                        tileControlsFooterSeparator.Dispose();
                    }

                    var tileControlsHeaderSeparator = m_tileControlsHeaderSeparator;
                    m_tileControlsHeaderSeparator = null;
                    if (tileControlsHeaderSeparator != null)
                    {
                        tileControlsHeaderSeparator.Dispose();
                    }

                    var tileFooterControlsLayout = m_tileFooterControlsLayout;
                    m_tileFooterControlsLayout = null;
                    if (tileFooterControlsLayout != null)
                    {
                        tileFooterControlsLayout.Dispose();
                    }

                    var tileHeaderControlsLayout = m_tileHeaderControlsLayout;
                    m_tileHeaderControlsLayout = null;
                    if (tileHeaderControlsLayout != null)
                    {
                        tileHeaderControlsLayout.Dispose();
                    }

                    var tileHeaderLayout = m_tileHeaderLayout;
                    m_tileHeaderLayout = null;
                    if (tileHeaderLayout != null)
                    {
                        tileHeaderLayout.Dispose();
                    }

                    var drawable = m_tileHeaderBackground;
                    m_tileHeaderBackground = null;
                    if (drawable != null)
                    {
                        drawable.Dispose();
                    }

                    var tileHeaderControlsBackground = m_tileHeaderControlsBackground;
                    m_tileHeaderControlsBackground = null;
                    if (tileHeaderControlsBackground != null)
                    {
                        tileHeaderControlsBackground.Dispose();
                    }

                    var level = m_zoomLevel;
                    m_zoomLevel = null;
                    if (level != null)
                    {
                        level.DigitalZoomCancelled -= OnDigitalZoomCancelled;
                        level.Dispose();
                    }

                    var frameResolutionTextView = m_frameResolutionTextView;
                    m_frameResolutionTextView = null;
                    if (frameResolutionTextView != null)
                    {
                        frameResolutionTextView.Dispose();
                    }
                }

                // Detaching Elapsed keeps a tick that is already scheduled from calling back into
                // this instance after it has been disposed.
                var controlsDisplayTimer = m_controlsDisplayTimer;
                m_controlsDisplayTimer = null;
                if (controlsDisplayTimer != null)
                {
                    controlsDisplayTimer.Elapsed -= OnControlsDisplayTimerElapsed;
                }

                // Dropping every subscriber of the header visibility event releases their
                // references to this tile.
                TileHeaderVisibilityChanged = null;

                // With the view model gone, the callbacks that check ViewModel for null, such as
                // OnResizedTimerCallback, do nothing.
                m_viewModel = null;
            }
        }

        ~LiveTileLayout()
        {
            // The finalizer path runs only the non-disposing part: it detaches the timer handler
            // and clears the event and the view model, without touching Android views.
            Dispose(false);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region abstract methods for video files
        protected abstract void SpecializedDisplayControls();
        protected abstract void SpecializedHideControls();
        protected abstract void SpecializedInitialize(Context context);
        #endregion

        #region abstract methods

        /// <summary>
        /// Called near the end of UpdateBindings with the same binding set, after the shared
        /// bindings and before the current view size is reported, so derived tiles can add their
        /// own controls.
        /// </summary>
        protected abstract void UpdateDeviceSpecificBindings(IBindingSet<CameraTileViewModelWrapper> bindingSet);

        /// <summary>
        /// Restarts the controls auto-hide countdown, resumes the stream, then reports the current
        /// view size so the resumed stream matches the tile's present dimensions.
        /// </summary>
        protected virtual void OnBigPlayButtonClicked(object sender, EventArgs args)
        {
            ResetControlsTimer();
            m_viewModel.ResumeStreamCommand.Execute();
            // we might be resizing this tile / stream
            m_viewModel.SetCurrentViewSize(Width, Height);
        }

        /// <summary>
        /// Each size change re-arms the resize timer for 250 ms, so a burst of changes is
        /// collapsed. For example, changes at 0, 100 and 200 ms lead to a single SetCurrentViewSize
        /// call at about 450 ms. The digital-zoom mapping is updated at once with the new size, but
        /// only after a frame has been seen; the type test also fails when ViewModel is null.
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            var camera = ViewModel;
            var timer = m_timerChangeResOnViewResize;
            if (timer != null)
            {
                timer.Change(DoubleClickDelayMs, DoubleClickDelayMs);
            }

            if (m_currentFrameSourceRect != null && camera is ILiveCameraTileViewModelWrapper)
            {
                camera.SetDigitalZoomViewParams(m_currentFrameSourceRect, new RectF(0, 0, w, h));
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Handles clicks on both the bookmark button and its wrapper layout. It does nothing when
        /// no view model is bound.
        /// </summary>
        private void OnAddBookmark(object sender, EventArgs args)
        {
            var livecamera = m_viewModel;
            if (livecamera != null)
            {
                livecamera.DisplayAddBookmarkDialogCommand.Execute();
            }
        }

        /// <summary>
        /// Raised by the view model's ClearedTile event, which UpdateBindings subscribes to. The
        /// drawable is detached before the view is disposed, and the field then stays null.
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
        /// Runs on a timer thread. Stopping the auto-reset timer under the lock prevents further
        /// ticks while the UI work is pending. The posted lambda checks m_disposed again because it
        /// may run after Dispose. If a touch is still down, ResetControlsTimer starts a fresh
        /// interval instead of hiding the controls, so the controls outlive any press held across a
        /// tick.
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
                        // Ignore if the layout has already been disposed.
                        if (m_disposed)
                        {
                            return;
                        }

                        // Whenever the user presses some area of the screen don't hide the controls.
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
        /// Raised by the zoom level view when the user cancels zoom; it leaves digital zoom through
        /// the view model.
        /// </summary>
        private void OnDigitalZoomCancelled(object sender, EventArgs e)
        {
            m_viewModel.LeaveDigitalZoomCommand.Execute();
        }

        /// <summary>
        /// Bound through BindAction to DigitalZoomParams, so every zoom or pan change replaces the
        /// frame view's image matrix.
        /// </summary>
        private void OnDigitalZoomChanged(DigitalZoomArgs zoomParams)
        {
            m_videoFrameView.ImageMatrix = zoomParams.DigitalZoomMatrix;
        }

        /// <summary>
        /// The digital zoom button behaves exactly like a double tap on the video area.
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
        /// The button is disabled first and enabled only when privileges exist, allow bookmarks and
        /// the stream has started. OnTileStateChange applies the same test, so the result is
        /// correct whichever of Privileges or StateType changes last. For example, if privileges
        /// arrive with CanAddBookmark while the state is StreamStarted, the button is enabled; a
        /// later state change disables it.
        /// </summary>
        private void OnPrivilegeChange(CameraInfoCommandResult privileges)
        {
            m_addBookmarkButton.Enabled = false;
            m_addBookmarkButtonWrapperLayout.Enabled = false;
            if (privileges != null && privileges.CanAddBookmark && ViewModel.StateType == CameraTileStateType.StreamStarted)
            {
                m_addBookmarkButton.Enabled = true;
                m_addBookmarkButtonWrapperLayout.Enabled = true;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Width and Height are read inside the UI-thread lambda, so
        /// the size reported is the size at the moment it runs, not the size when it was queued.
        /// Errors at either level are logged rather than thrown.
        /// </summary>
        private void OnResizedTimerCallback(object state)
        {
            try
            {
                var camera = ViewModel;
                if (camera != null)
                {
                    var provider = camera.NavigationProvider;
                    if (provider != null)
                    {
                        provider.ExecuteOnUIThread(() =>
                        {
                            try
                            {
                                // We want to do UI things here so we need to put it on the UI thread.

                                var currentWidth = Width;
                                var currentHeight = Height;
                                var viewModel = ViewModel;
                                if (viewModel != null)
                                {
                                    viewModel.SetCurrentViewSize(currentWidth, currentHeight);
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.TraceError(ex);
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
                // Timer should only trigger when resized
                var timer = m_timerChangeResOnViewResize;
                if (timer != null)
                {
                    // Disarming the timer makes each burst of resizes produce one report. This can
                    // happen before the posted lambda has run, which does not affect that lambda.
                    timer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Same action as the expand button; ToggleFullScreenCommand switches the mode in either
        /// direction.
        /// </summary>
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
        /// Also subscribed to the view model's DigitalZoomSingleTap. Every click toggles the
        /// controls, and a click that follows the previous one within m_doubleClickSpan also runs
        /// the double-click action. With a 300 ms span, clicks 200 ms apart toggle the controls
        /// twice, leaving them unchanged, and fire the double click. Because m_lastClickTime is
        /// updated on every click, a quick third click counts as another double click.
        /// </summary>
        private void OnTileContentLayoutClick(object sender, EventArgs e)
        {
            var now = DateTime.Now;
            var timeSpan = now - m_lastClickTime;
            m_lastClickTime = now;

            ToggleHeaderVisibility();

            if (timeSpan < m_doubleClickSpan)
            {

                OnTileContentLayoutDoubleClick();
            }
        }

        /// <summary>
        /// When digital zoom is available, a double click leaves zoom if it is active, and enters
        /// it only once the stream has started. Otherwise it only enters full screen; it never
        /// leaves it.
        /// </summary>
        private void OnTileContentLayoutDoubleClick()
        {

            if (ViewModel.CanUseDigitalZoom)
            {
                if (ViewModel.DigitalZoom)
                {
                    m_viewModel.LeaveDigitalZoomCommand.Execute();
                }
                else if (!ViewModel.DigitalZoom && m_viewModel.StateType == CameraTileStateType.StreamStarted)
                {
                    m_viewModel.StartDigitalZoomCommand.Execute();
                }
            }
            else
            {
                if (!ViewModel.FullScreen)
                {
                    m_viewModel.ToggleFullScreenCommand.Execute();
                }
            }
        }

        /// <summary>
        /// The state argument is not used; it re-reads ViewModel.StateType and applies the same
        /// bookmark rule as OnPrivilegeChange.
        /// </summary>
        private void OnTileStateChange(CameraTileStateType state)
        {
            m_addBookmarkButton.Enabled = false;
            m_addBookmarkButtonWrapperLayout.Enabled = false;
            if (ViewModel.StateType == CameraTileStateType.StreamStarted && ViewModel.Privileges != null && ViewModel.Privileges.CanAddBookmark)
            {
                m_addBookmarkButton.Enabled = true;
                m_addBookmarkButtonWrapperLayout.Enabled = true;
            }
        }

        #endregion

        #region ILiveTileLayout Members
        #region IDisposable Members

        /// <summary>
        /// Stops and disposes the current view model, unless it is absent or already disposed, and
        /// hides the tile content. The reference is kept, so a later SetViewModel sees Disposed and
        /// does not dispose it a second time.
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

        #endregion

        /// <summary>
        /// Drops the view model without stopping or disposing it, after clearing its bindings and
        /// unhooking the tile's handlers. It requires a bound view model.
        /// </summary>
        public void ClearViewModel()
        {
            m_viewModel.ClearBindingSet();
            m_viewModel.ClearedTile -= OnClearImageViewResources;
            m_viewModel.DigitalZoomSingleTap -= OnTileContentLayoutClick;
            m_viewModel = null;
        }


        /// <summary>
        /// An intercept override sees events bound for child views as well, so the flag covers
        /// touches anywhere in the tile. Returning the base result means the tile never takes those
        /// events from its children. Move events leave the flag unchanged.
        /// </summary>
        public override bool OnInterceptTouchEvent(global::Android.Views.MotionEvent ev)
        {
            if (ev.Action == MotionEventActions.Down)
            {
                m_touchIsDown = true;
            }
            else if (ev.Action == MotionEventActions.Up || ev.Action == MotionEventActions.Cancel)
            {
                m_touchIsDown = false;
            }

            return base.OnInterceptTouchEvent(ev);
        }

        /// <summary>
        /// Binds and starts streaming immediately.
        /// </summary>
        public void SetViewModel(ITileViewModelWrapper viewModel)
        {
            SetViewModel(viewModel, true);
        }

        /// <summary>
        /// Only live camera wrappers are accepted; other tile types throw ArgumentException. Under
        /// the lock, the old view model is unhooked and disposed, the new one is stored and bound,
        /// and it is optionally resumed. The controls are hidden after the lock is released.
        /// </summary>
        public void SetViewModel(ITileViewModelWrapper viewModel, bool startStream)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }
            var newViewModel = viewModel as ILiveCameraTileViewModelWrapper;
            if (newViewModel == null)
            {
                throw new ArgumentException("Type mismatch between View and ViewModelWrapper", "viewModel");
            }
            lock (m_lock)
            {

                if (ViewModel != null && !ViewModel.Disposed)
                {
                    ViewModel.ClearedTile -= OnClearImageViewResources;
                    ViewModel.DigitalZoomSingleTap -= OnTileContentLayoutClick;
                    ViewModel.Dispose();
                }

                m_viewModel = newViewModel;

                // The log line dereferences Entity, so the new view model must already carry an
                // entity.
                Logger.TraceInformation("UpdateBindings for camera: {0}", m_viewModel.Entity.Guid);
                UpdateBindings();

                if (startStream)
                {
                    m_viewModel.Resume();
                }
            }
            HideControls();
        }

        /// <summary>
        /// The footer layout's visibility stands for the state of the whole control set, because
        /// DisplayControls and HideControls always change it together with the header.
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

        public event EventHandler<TileHeaderVisibilityChangedEventArgs> TileHeaderVisibilityChanged;
        #endregion

        #region Private methods

        /// <summary>
        /// Stop followed by Start restarts the countdown from a full interval.
        /// </summary>
        protected void ResetControlsTimer()
        {
            m_controlsDisplayTimer.Stop();
            m_controlsDisplayTimer.Start();
        }

        /// <summary>
        /// Shows the header, footer and separators, switches the header to its controls background,
        /// and restarts the auto-hide countdown. Subscriber exceptions from the visibility event
        /// are logged through a logger resolved from the container, so a faulty listener cannot
        /// stop the toggle. For view models that are not live, UpdateBindings detaches the Elapsed
        /// handler, so the timer runs but does not hide anything.
        /// </summary>
        private void DisplayControls()
        {
            m_tileHeaderControlsLayout.Visibility = ViewStates.Visible;
            m_tileControlsFooterSeparator.Visibility = ViewStates.Visible;
            m_tileControlsHeaderSeparator.Visibility = ViewStates.Visible;
            m_tileFooterControlsLayout.Visibility = ViewStates.Visible;
            m_tileHeaderLayout.SetBackgroundDrawable(m_tileHeaderControlsBackground);
            m_tileHeaderLayout.Visibility = ViewStates.Visible;

            // Whenever the timer is disabled it means someone requested to display the controls, the timer is always in auto-reset mode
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
            catch (Exception ex)
            {
                var logger = DependencyResolver.Container.Resolve<ILogger>();
                if (logger != null)
                {
                    logger.TraceError(ex);
                }

            }
        }

        /// <summary>
        /// The reverse of DisplayControls. It also hides the jump-back slider if it is showing, and
        /// reports false to the visibility event with the same exception logging.
        /// </summary>
        private void HideControls()
        {
            m_tileHeaderControlsLayout.Visibility = ViewStates.Gone;
            m_tileControlsFooterSeparator.Visibility = ViewStates.Gone;
            m_tileControlsHeaderSeparator.Visibility = ViewStates.Gone;
            m_tileFooterControlsLayout.Visibility = ViewStates.Gone;
            m_tileHeaderLayout.SetBackgroundDrawable(m_tileHeaderBackground);

            if (m_jumpBackSliderLayout != null && m_jumpBackSliderLayout.Visibility == ViewStates.Visible)
            {
                m_jumpBackSliderLayout.Visibility = ViewStates.Gone;
            }

            m_tileHeaderLayout.Visibility = ViewStates.Gone;

            try
            {
                if (TileHeaderVisibilityChanged != null)
                {
                    TileHeaderVisibilityChanged(this, new TileHeaderVisibilityChangedEventArgs(false));
                }
            }
            catch (Exception ex)
            {
                var logger = DependencyResolver.Container.Resolve<ILogger>();
                if (logger != null)
                {
                    logger.TraceError(ex);
                }
            }
        }

        /// <summary>
        /// The order matters here. Frame-view handlers and the frame are reset first.
        /// UpdateVideoBitmap(null, null) reads m_viewModel.IsLive and resets the content
        /// description as not streaming. Every click subscription is removed before it is added, so
        /// binding a new view model to the same layout never leaves duplicate handlers.
        /// </summary>
        private void UpdateBindings()
        {
            if (ViewModel != null)
            {
                var entity = ViewModel.Entity;

                m_viewModel.ClearedTile += OnClearImageViewResources;
                m_viewModel.DigitalZoomSingleTap += OnTileContentLayoutClick;

                // Clear everything in the layout.
                UpdateVideoBitmap(null, null);

                var iconResourceId = entity.GetIconResourceId();
                m_entityImageView.SetImageResource(iconResourceId);

                if (entity.IsSynchronized)
                {
                    m_entitySyncImageView.Visibility = ViewStates.Visible;
                }
                else
                {
                    m_entitySyncImageView.Visibility = ViewStates.Gone;
                }

                HideControls();

                // Setup automatic hide control when stream is live
                if (ViewModel.IsLive)
                {
                    // Live streams get auto-hiding controls. For recorded content the handler is
                    // removed, so the controls stay until the user toggles them.
                    m_controlsDisplayTimer.Elapsed += OnControlsDisplayTimerElapsed;
                    m_controlsDisplayTimer.AutoReset = true;
                }
                else
                {
                    m_controlsDisplayTimer.Elapsed -= OnControlsDisplayTimerElapsed;
                }
                var bindingSet = m_viewModel.CreateBindingSet<CameraTileViewModelWrapper>();

                //cameraNameTextView
                var cameraNameTextViewTextTmpValue = m_cameraNameTextView.Text;
                m_cameraNameTextView.Text = cameraNameTextViewTextTmpValue;
                bindingSet.BindOneWay(m_cameraNameTextView, obj => obj.Text, vm => vm.Title);

                //progressMessageLayout
                var progressMessageLayoutVisibilityTmpValue = m_progressMessageLayout.Visibility;
                m_progressMessageLayout.Visibility = progressMessageLayoutVisibilityTmpValue;
                bindingSet.BindOneWay(m_progressMessageLayout, obj => obj.Visibility, vm => vm.StateType, m_progressLayoutVisibilityConverter);

                //progressImage
                var progressImageVisibilityTmpValue = m_progressImage.Visibility;
                m_progressImage.Visibility = progressImageVisibilityTmpValue;
                bindingSet.BindOneWay(m_progressImage, obj => obj.Visibility, vm => vm.StateType, m_progressVisibilityConverter);

                //progressMessageTextView
                var progressMessageTextViewTextTmpValue = m_progressMessageTextView.Text;
                m_progressMessageTextView.Text = progressMessageTextViewTextTmpValue;
                bindingSet.BindOneWay(m_progressMessageTextView, obj => obj.Text, vm => vm.State, m_cameraStateMessageConverter);

                //videoFrameView
                var videoFrameViewAlphaTmpValue = m_videoFrameView.Alpha;
                m_videoFrameView.Alpha = videoFrameViewAlphaTmpValue;
                bindingSet.BindOneWay(m_videoFrameView, obj => obj.Alpha, vm => vm.StateType, m_cameraTileStateToAlphaConverterForImage);

                //errorMessageLayout
                var errorMessageLayoutVisibilityTmpValue = m_errorMessageLayout.Visibility;
                m_errorMessageLayout.Visibility = errorMessageLayoutVisibilityTmpValue;
                bindingSet.BindOneWay(m_errorMessageLayout, obj => obj.Visibility, vm => vm.StateType, vm => vm.LowMemory, m_errorLayoutVisibilityConverter);

                //errorMessage
                var errorMessageTextTmpValue = m_errorMessage.Text;
                m_errorMessage.Text = errorMessageTextTmpValue;
                bindingSet.BindOneWay(m_errorMessage, obj => obj.Text, vm => vm.State, vm => vm.LowMemory, m_cameraErrorMessageConverter);

                //expandButton
                var expandButtonVisibilityTmpValue = m_expandButton.Visibility;
                m_expandButton.Visibility = expandButtonVisibilityTmpValue;
                bindingSet.BindOneWay(m_expandButton, obj => obj.Visibility, vm => vm.FullScreen, vm => vm.CanUseDigitalZoom, m_expandButtonVisibilityConverter);
                m_expandButton.Visibility = ViewStates.Gone;

                //shrinkButton
                var shrinkButtonVisibilityTmpValue = m_shrinkButton.Visibility;
                m_shrinkButton.Visibility = shrinkButtonVisibilityTmpValue;
                bindingSet.BindOneWay(m_shrinkButton, obj => obj.Visibility, vm => vm.FullScreen, vm => vm.CanUseDigitalZoom, m_shrinkButtonVisibilityConverter);

                m_clearTileButton.Click -= OnClearTileButtonClicked;
                m_clearTileButton.Click += OnClearTileButtonClicked;

                m_expandButton.Click -= OnExpandButtonClicked;
                m_expandButton.Click += OnExpandButtonClicked;
                m_shrinkButton.Click -= OnShrinkButtonClicked;
                m_shrinkButton.Click += OnShrinkButtonClicked;
                if (m_snapshotButton != null)
                {
                    m_snapshotButton.Click -= OnSnapshotButtonClicked;
                    m_snapshotButton.Click += OnSnapshotButtonClicked;
                    var snapshotButtonEnabledTmpValue = m_snapshotButton.Enabled;
                    m_snapshotButton.Enabled = snapshotButtonEnabledTmpValue;
                    bindingSet.BindOneWay(m_snapshotButton, ctrl => ctrl.Enabled, vm => vm.StateType, m_videoFrameDependentControlConverter);

                    bindingSet.BindOneWay(m_snapshotButtonWrapper, ctrl => ctrl.Enabled, vm => vm.StateType, m_videoFrameDependentControlConverter);
                }
                
                m_addBookmarkButton.Click -= OnAddBookmark;
                m_addBookmarkButton.Click += OnAddBookmark;
                m_addBookmarkButtonWrapperLayout.Click -= OnAddBookmark;
                m_addBookmarkButtonWrapperLayout.Click += OnAddBookmark;

                m_bigPlayButton.Click -= OnBigPlayButtonClicked;
                m_bigPlayButton.Click += OnBigPlayButtonClicked;

                // The guard lambdas stop both action bindings from calling back into this tile
                // after Dispose.
                bindingSet.BindAction<CameraInfoCommandResult>(OnPrivilegeChange, vm => vm.Privileges, () => !m_disposed);
                bindingSet.BindAction<CameraTileStateType>(OnTileStateChange, vm => vm.StateType, () => !m_disposed);

                // hide/show PTZ button depending on whether the camera is PTZ
                var cameraEntity = ViewModel.Entity as Camera;
                if (cameraEntity != null)
                {
                    // PTZ button visibility is set once here from the camera's PTZ capability and
                    // the current zoom state; it is not bound, so it does not follow later
                    // DigitalZoom changes.
                    m_enablePtzModeButton.Visibility = cameraEntity.IsPtz && !ViewModel.DigitalZoom ? ViewStates.Visible : ViewStates.Gone; 
                    m_enablePtzModeButton.Click -= OnEnablePtzModeButtonClicked;
                    m_enablePtzModeButton.Click += OnEnablePtzModeButtonClicked;

                }
                else
                {
                    m_enablePtzModeButton.Visibility = ViewStates.Gone;
                }
                var enablePtzModeButtonEnabledTmpValue = m_enablePtzModeButton.Enabled;
                m_enablePtzModeButton.Enabled = enablePtzModeButtonEnabledTmpValue;
                bindingSet.BindOneWay(m_enablePtzModeButton, obj => obj.Enabled, vm => vm.StateType, vm => vm.BasicPtzOperationsPrivilegeGranted, m_ptzVideoFrameDependentControlConverter);

                // From here on, frames produced by the view model arrive in VideoFrameHandler.
                m_viewModel.RegisterImageHandler(VideoFrameHandler);
                m_tileContentLayout.Visibility = ViewStates.Visible;
                m_videoFrameView.Visibility = ViewStates.Visible;

                //big play button
                var bigPlayButtonVisibilityTmpValue = m_bigPlayButton.Visibility;
                m_bigPlayButton.Visibility = bigPlayButtonVisibilityTmpValue;
                bindingSet.BindOneWay(m_bigPlayButton, obj => obj.Visibility, vm => vm.StateType, m_bigPlayButtonVisibilityConverter);

                //digitalZoomButton
                var digitalZoomButtonVisibilityTmpValue = m_digitalZoomButton.Visibility;
                m_digitalZoomButton.Visibility = digitalZoomButtonVisibilityTmpValue;
                bindingSet.BindOneWay(m_digitalZoomButton, obj => obj.Visibility, vm => vm.DigitalZoom, vm => vm.CanUseDigitalZoom, m_digitalZoomButtonVisibilityConverter);
                var digitalZoomButtonEnabledTmpValue = m_digitalZoomButton.Enabled;
                m_digitalZoomButton.Enabled = digitalZoomButtonEnabledTmpValue;
                bindingSet.BindOneWay(m_digitalZoomButton, obj => obj.Enabled, vm => vm.StateType, m_digitalZoomButtonEnableConverter);

                m_digitalZoomButton.Click -= OnDigitalZoomClicked;
                m_digitalZoomButton.Click += OnDigitalZoomClicked;
                bindingSet.BindAction<DigitalZoomArgs>(OnDigitalZoomChanged, vm => vm.DigitalZoomParams, () => !m_disposed);

                // Cached from the view model each time the bindings are rebuilt, so it follows the
                // bound camera.
                m_digitalZoomDetector = m_viewModel.DigitalZoomGesturesDetector;

                //zoomLevel
                var zoomLevelVisibilityTmpValue = m_zoomLevel.Visibility;
                m_zoomLevel.Visibility = zoomLevelVisibilityTmpValue;
                bindingSet.BindOneWay(m_zoomLevel, obj => obj.Visibility, vm => vm.DigitalZoom, m_zoomLevelVisibilityConverter);
                bindingSet.BindOneWay(m_zoomLevel, obj => obj.ZoomParams, vm => vm.DigitalZoomParams);

                m_zoomLevel.DigitalZoomCancelled -= OnDigitalZoomCancelled;
                m_zoomLevel.DigitalZoomCancelled += OnDigitalZoomCancelled;

                // Get the device specific controls.
                UpdateDeviceSpecificBindings(bindingSet);

                // Update layout dimensions when the bindings are setup
                ViewModel.SetCurrentViewSize(Width, Height);
            }
            else
            {
                // Without a view model, the tile only hides its content area.
                m_tileContentLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// <para>Ensure there is no alpha in media content description.</para>
        /// <para>While it is allowed, it provides to much information to the user, overloading them with state changes, which results in a spamming user experience.</para>
        /// <para>Limiting content description updates to channel/streaming state changes leads to a far better experience.</para>
        /// </summary>
        /// <param name="streaming"></param>
        private void UpdateContentDescription(bool streaming)
        {
            // Rebuilds the frame view's description only on the first call, or when the entity or
            // the streaming flag has changed. For example, a continuous run of non-null frames
            // sets it once, and the first null frame sets it again as not streaming. A null entity
            // is cached too, so the next real entity always triggers a rebuild.
            lock (m_lock)
            {
                if (ViewModel != null)
                {
                    var entity = ViewModel.Entity;

                    if (entity != null)
                    {
                        if (m_previousContentDescriptionEntity == null || m_previousContentDescriptionStreaming != streaming || m_previousContentDescriptionEntity != entity)
                        {
                            m_videoFrameView.ContentDescription = ContentDescriptionBuilder.From(entity, false, streaming);
                        }
                    }

                    m_previousContentDescriptionEntity = entity;
                    m_previousContentDescriptionStreaming = streaming;
                }
                else
                {
                    m_previousContentDescriptionEntity = null;
                    m_previousContentDescriptionStreaming = false;
                }
            }
        }

        private void UpdateVideoBitmap(Bitmap bitmap, VideoFrameData videoFrameData)
        {
            lock (m_lock)
            {
                if (!m_viewModel.IsLive)
                {
                    if (videoFrameData != null)
                    {
                        var timeStampWithTimeZone = videoFrameData.Timestamp.AddMinutes(videoFrameData.UtcOffset);
                        var stampAndTimeZoneAbbreviation = string.Format("{0} ({1})", timeStampWithTimeZone.ToString("G"), videoFrameData.TimeZoneAbbreviation);
                    }                    
                }

                // A null bitmap blanks the view and marks the description as not streaming; any
                // other bitmap marks it as streaming.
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
        /// Frames are dropped once the tile is disposed or while IsShown is false, that is, while
        /// the view or one of its ancestors is hidden or detached. The zoom mapping is recomputed
        /// only when the frame size changes. For example, repeated 1280×720 frames trigger it once,
        /// and a switch to 640×360 triggers it again.
        /// </summary>
        private void VideoFrameHandler(Bitmap bitmap, VideoFrameData videoFrameData)
        {
            if (!m_disposed && IsShown)
            {
                // bitmap can be null here, I actually have a video sequence that is tagged as InvalidData
                // so the ActiveResource is never set (ConverterToFrame returns a null bitmap).

                if (bitmap != null)
                {
                    var newSourceRect = new RectF(0, 0, bitmap.Width, bitmap.Height);
                    // Android's RectF compares coordinates, so identical frame sizes match even
                    // though a new rectangle is allocated for every frame.
                    if (m_currentFrameSourceRect == null || !m_currentFrameSourceRect.Equals(newSourceRect))
                    {
                        m_currentFrameSourceRect = newSourceRect;
                        ViewModel.SetDigitalZoomViewParams(newSourceRect, new RectF(0, 0, Width, Height));
                    }
                }
                UpdateVideoBitmap(bitmap, videoFrameData);
            }
        }

        #endregion
    }
}
