/*
 * Shows a live camera tile: it binds its Android views one-way to an
 * ILivePtzCameraTileViewModelWrapper, paints each incoming video frame, and draws PTZ feedback on
 * a shared overlay bitmap (a pan/tilt circle and arrow, a zoom plus or minus, a preset circle, a
 * center-on-click pointer). SetViewModel tears down any previous view model. UpdateBindings then
 * subscribes to view-model events, builds the binding set, registers VideoFrameHandler and lets a
 * derived class add bindings through UpdateDeviceSpecificBindings. PTZ events from the view model
 * reach the send, gesture and preset handlers, which hide old cues and draw new ones. One lock
 * object serialises view-model swaps, clearing and frame updates, and m_disposed stops late
 * callbacks after disposal.
 */
#region Usings

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Lantedor.Mobile.Core.Android;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.ScMobile.Core;
using Lantedor.ScMobile.Core.Entities;
using System;
using System.Linq.Expressions;
using Object = Java.Lang.Object;

#endregion Usings

namespace Lantedor.ScMobile.Android.Core
{
/// <summary>
/// Tile layout that shows a live camera stream with PTZ controls and their gesture visual cues.
/// </summary>
public abstract partial class LivePtzTileLayout : LinearLayout, ILivePtzTileLayout
{
    #region Types

    #region Types

    #region Fields

    /// <summary>
    /// Dead zone for the swipe cue, in dp. DrawCircleForPtzSwipe compares finger displacement
    /// against the pixel value held in m_swipeDrawableDeadZonePixels.
    /// </summary>
    private const int SwipeDrawableDeadZoneDp = 10;

    #endregion Fields
    #endregion Types

    #region Fields

    protected ImageButton m_addBookmarkButton;

    protected LinearLayout m_addBookmarkButtonWrapperLayout;

    protected ImageButton m_bigPlayButton;

    protected CameraTileStateVisibilityConverter m_bigPlayButtonVisibilityConverter;

    protected TextView m_cameraNameTextView;

    protected ImageButton m_digitalZoomButton;

    /// <summary>
    /// Set once by Dispose, even when it is called from the finalizer. HideAllPtzVisualCues,
    /// VideoFrameHandler and the BindAction predicates check it so late callbacks do nothing.
    /// </summary>
    protected bool m_disposed;

    protected ImageView m_entityImageView;

    protected ImageView m_entitySyncImageView;

    protected TextView m_errorMessage;

    protected RelativeLayout m_errorMessageLayout;

    protected TextView m_frameResolutionTextView;

    protected BooleanVisibilityConverter m_frameResolutionVisibilityConverter;

    protected ProgressBar m_progressImage;

    protected RelativeLayout m_progressMessageLayout;

    protected TextView m_progressMessageTextView;

    protected ImageView m_ptzGesturesDrawableImageView;

    protected ImageView m_ptzPointerImageView;

    protected RelativeLayout m_ptzPresetLayout;

    protected Spinner m_ptzPresetSpinner;

    protected ProgressBar m_ptzProgressImage;

    protected TextView m_ptzSpeedTextView;

    protected ImageButton m_snapshotButton;

    protected LinearLayout m_snapshotButtonWrapper;

    protected ImageButton m_stopPtzModeButton;

    protected RelativeLayout m_tileContentLayout;

    protected RelativeLayout m_tileFooterControlsLayout;

    protected LinearLayout m_tileHeaderControlsLayout;

    protected RelativeLayout m_tileHeaderLayout;

    protected CameraTileStateEnableConverter m_videoFrameDependentControlConverter;

    protected ImageView m_videoFrameView;

    /// <summary>
    /// Current view model. It is replaced under m_lock by SetViewModel, set to null by
    /// ClearViewModel and Dispose, and read by most handlers without a null check.
    /// </summary>
    protected ILivePtzCameraTileViewModelWrapper m_viewModel;

    protected ZoomLevelView m_zoomLevel;

    CameraTileStateAndLowMemoryErrorConverter m_cameraErrorMessageConverter;

    CameraTileStateMessageConverter m_cameraStateMessageConverter;

    CameraTileStateImageAlphaConverter m_cameraTileStateToAlphaConverterForImage;

    /// <summary>
    /// Pixel rectangle of the last non-null video frame. It stays null until the first frame
    /// arrives; OnSizeChanged uses it to refresh the digital zoom mapping when the view is resized.
    /// </summary>
    RectF m_currentFrameSourceRect;

    CameraTileStateEnableConverter m_digitalZoomButtonEnableConverter;

    BooleanVisibilityConverter2 m_digitalZoomButtonVisibilityConverter;

    CameraTileStateAndLowMemoryVisibilityConverter m_errorLayoutVisibilityConverter;

    /// <summary>
    /// The Lazy dimension fields hold pixel sizes for the PTZ cues and are read through Value only
    /// inside the drawing methods.
    /// </summary>
    Lazy<int> m_lazyPtzCenterOnClickProgressSize;

    Lazy<int> m_lazyPtzPanTiltArrowHeight;

    Lazy<float> m_lazyPtzPanTiltArrowStroke;

    Lazy<float> m_lazyPtzPanTiltArrowWidth;

    Lazy<int> m_lazyPtzPanTiltCircleStroke;

    Lazy<int> m_lazyPtzPanTiltDirectionDelimiterStroke;

    Lazy<int> m_lazyPtzPanTiltLargeCircleRadius;

    Lazy<int> m_lazyPtzPanTiltProgressSize;

    Lazy<int> m_lazyPtzPanTiltSmallCircleRadius;

    Lazy<int> m_lazyPtzPresetCircleRadius;

    Lazy<int> m_lazyPtzPresetCircleStroke;

    Lazy<int> m_lazyPtzPresetProgressSize;

    Lazy<int> m_lazyPtzZoomCircleRadius;

    Lazy<int> m_lazyPtzZoomCircleStroke;

    Lazy<int> m_lazyPtzZoomPlusSize;

    Lazy<float> m_lazyPtzZoomPlusStroke;

    /// <summary>
    /// Entity and streaming flag last used to build the video view's content description, so
    /// UpdateContentDescription rebuilds it only when one of them changes.
    /// </summary>
    IEntity m_previousContentDescriptionEntity;

    bool m_previousContentDescriptionStreaming;

    CameraTileStateVisibilityConverter m_progressLayoutVisibilityConverter;

    CameraTileStateVisibilityConverter m_progressVisibilityConverter;

    /// <summary>
    /// Off-screen overlay bitmap shared by the three circle-drawing methods. It is shown through
    /// m_ptzGesturesDrawableImageView and reallocated when the measured size changes.
    /// </summary>
    Bitmap m_ptzGesturesDrawable;

    /// <summary>
    /// Canvas that draws into m_ptzGesturesDrawable; it is always replaced together with that
    /// bitmap.
    /// </summary>
    Canvas m_ptzGesturesDrawableCanvas;

    string m_ptzPanTiltIndicatorText;

    BooleanVisibilityConverter2 m_ptzPresetsVisibilityConverter;

    string m_ptzZoomInIndicatorText;

    string m_ptzZoomOutIndicatorText;

    BooleanVisibilityConverter m_stopPtzModeVisibilityConverter;

    float m_swipeDrawableDeadZonePixels;

    Drawable m_tileHeaderBackground;

    Drawable m_tileHeaderControlsBackground;

    BooleanVisibilityConverter m_zoomLevelVisibilityConverter;

    #endregion Fields

    /// <summary>
    /// Serialises SetViewModel, Clear, UpdateVideoBitmap and UpdateContentDescription. C# locks are
    /// re-entrant, so UpdateBindings can call UpdateVideoBitmap while SetViewModel already holds
    /// this lock without deadlocking.
    /// </summary>
    readonly object m_lock = new object();

    #region Public Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="LivePtzTileLayout"/> class.
    /// </summary>
    /// <param name="context">The context.</param>
    public LivePtzTileLayout(Context context)
            : base(context)
    {
        // Each public constructor forwards to Initialize with the same context, so every inflation
        // path sets up the tile the same way.
        Initialize(context);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LivePtzTileLayout"/> class.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="attrs">The attrs.</param>
    public LivePtzTileLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
    {
        Initialize(context);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LivePtzTileLayout"/> class.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="attrs">The attrs.</param>
    /// <param name="defStyle">The def style.</param>
    public LivePtzTileLayout(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
    {
        Initialize(context);
    }

    /// <summary>
    /// Constructor needed for Mono.Android
    /// </summary>
    /// <param name="javaReference"></param>
    /// <param name="transfer"></param>
    protected LivePtzTileLayout(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
        : base(javaReference, transfer)
    {
    }

    #endregion Public Constructor

    #endregion Types

    #region Properties

    public ILivePtzCameraTileViewModelWrapper ViewModel { get => m_viewModel; }

    #endregion Properties

    /// <summary>
    /// Hook for a derived class to do its own setup with the context.
    /// </summary>
    protected abstract void SpecializedInitialize(Context context);

    /// <summary>
    /// Called near the end of UpdateBindings with the same binding set, so a derived class can add
    /// bindings before the view size is pushed to the view model.
    /// </summary>
    protected abstract void UpdateDeviceSpecificBindings(IBindingSet<LivePtzCameraTileViewModelWrapper> bindingSet);

    #region Public Methods

    #region Dispose

    /// <summary>
    /// Releases each Java view peer after detaching the handlers this class attached to it, then
    /// sets the fields to null. The m_disposed guard makes repeated calls do only the base call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!m_disposed)
        {
            if (disposing)
            {
                // Clear runs first, so the view model's events are detached and the view model is
                // disposed before the views they update are released.
                Clear();

                if (m_addBookmarkButton != null)
                {
                    m_addBookmarkButton.Click -= OnAddBookmark;
                    m_addBookmarkButton.Dispose();
                }

                if (m_addBookmarkButtonWrapperLayout != null)
                {
                    m_addBookmarkButtonWrapperLayout.Click -= OnAddBookmark;
                    m_addBookmarkButtonWrapperLayout.Dispose();
                }

                if (m_bigPlayButton != null)
                {
                    m_bigPlayButton.Click -= OnBigPlayButtonClicked;
                    m_bigPlayButton.Dispose();
                } // m_bigPlayButton

                // The video frame view is not released in this block; OnClearImageViewResources
                // releases it when the view model raises ClearedTile.
                if (m_ptzPointerImageView != null)
                {
                    m_ptzPointerImageView.Dispose();
                }

                if (m_ptzProgressImage != null)
                {
                    m_ptzProgressImage.Dispose();
                }

                if (m_cameraNameTextView != null)
                {
                    m_cameraNameTextView.Dispose();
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

                if (m_progressImage != null)
                {
                    m_progressImage.Dispose();
                }

                if (m_progressMessageLayout != null)
                {
                    m_progressMessageLayout.Dispose();
                }

                if (m_progressMessageTextView != null)
                {
                    m_progressMessageTextView.Dispose();
                }

                if (m_tileContentLayout != null)
                {
                    m_tileContentLayout.Dispose();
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

                if (m_ptzGesturesDrawableImageView != null)
                {
                    m_ptzGesturesDrawableImageView.Dispose();
                }

                if (m_ptzGesturesDrawableCanvas != null)
                {
                    m_ptzGesturesDrawableCanvas.Dispose();
                }

                if (m_ptzGesturesDrawable != null)
                {
                    m_ptzGesturesDrawable.Dispose();
                }

                if (m_ptzSpeedTextView != null)
                {
                    m_ptzSpeedTextView.Dispose();
                }

                if (m_snapshotButtonWrapper != null)
                {
                    m_snapshotButtonWrapper.Dispose();
                }

                if (m_ptzPresetLayout != null)
                {
                    m_ptzPresetLayout.Click -= OnPtzPresetClicked;
                    m_ptzPresetLayout.Dispose();
                }

                if (m_ptzPresetSpinner != null)
                {
                    // The spinner's listener is the view model's adapter provider, so it is
                    // cleared before the spinner is disposed.
                    m_ptzPresetSpinner.OnItemSelectedListener = null;
                    m_ptzPresetSpinner.Dispose();
                }

                if (m_stopPtzModeButton != null)
                {
                    m_stopPtzModeButton.Click -= OnStopPtzModeButtonClicked;
                    m_stopPtzModeButton.Dispose();
                    m_stopPtzModeButton = null;
                }

                if (m_snapshotButton != null)
                {
                    m_snapshotButton.Click -= OnSnapshotButtonClicked;
                    m_snapshotButton.Dispose();
                }

                if (m_frameResolutionTextView != null)
                {
                    m_frameResolutionTextView.Dispose();
                }

                if (m_digitalZoomButton != null)
                {
                    m_digitalZoomButton.Click -= OnDigitalZoomClicked;
                    m_digitalZoomButton.Dispose();
                }

                if (m_zoomLevel != null)
                {
                    m_zoomLevel.DigitalZoomCancelled -= OnDigitalZoomCancelled;
                    m_zoomLevel.Dispose();
                }
            }

            // The fields are set to null on both the disposing path and the finalizer path, so
            // later calls see null views and skip their work where they check for null.
            m_viewModel = null;
            m_addBookmarkButton = null;
            m_addBookmarkButtonWrapperLayout = null;
            m_bigPlayButton = null;
            m_cameraNameTextView = null;
            m_entityImageView = null;
            m_entitySyncImageView = null;
            m_errorMessage = null;
            m_errorMessageLayout = null;
            m_progressImage = null;
            m_progressMessageLayout = null;
            m_progressMessageTextView = null;
            m_tileContentLayout = null;
            m_tileFooterControlsLayout = null;
            m_tileHeaderControlsLayout = null;
            m_tileHeaderLayout = null;
            m_tileHeaderControlsBackground = null;
            m_tileHeaderBackground = null;
            m_ptzPointerImageView = null;
            m_ptzProgressImage = null;
            m_ptzGesturesDrawableImageView = null;
            m_ptzGesturesDrawableCanvas = null;
            m_ptzGesturesDrawable = null;
            m_ptzSpeedTextView = null;
            m_snapshotButton = null;
            m_snapshotButtonWrapper = null;
            m_ptzPresetSpinner = null;
            m_ptzPresetLayout = null;
            m_frameResolutionTextView = null;
            m_digitalZoomButton = null;
            m_zoomLevel = null;

            m_disposed = true;
        }

        // The base Dispose is reached on every call, including repeat calls after m_disposed is
        // set.
        base.Dispose(disposing);
    }

    ~LivePtzTileLayout()
    {
        // Takes the non-disposing path: no Java peers are touched, but the fields are still set to
        // null and m_disposed is set.
        Dispose(false);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Resumes the stream, then sends the current view size so the view model has the tile's
    /// dimensions for the resumed stream.
    /// </summary>
    protected virtual void OnBigPlayButtonClicked(object sender, EventArgs args)
    {
        m_viewModel.ResumeStreamCommand.Execute();
        ViewModel.SetCurrentViewSize(Width, Height);
    }

    /// <summary>
    /// When the tile is resized, remaps digital zoom from the last known frame rectangle to the new
    /// view rectangle (0,0,w,h), then reports the new size. Before the first frame arrives, only
    /// the size is reported.
    /// </summary>
    protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
    {
        base.OnSizeChanged(w, h, oldw, oldh);
        var vm = ViewModel;
        if (vm != null)
        {
            if (m_currentFrameSourceRect != null)
            {
                vm.SetDigitalZoomViewParams(m_currentFrameSourceRect, new RectF(0, 0, w, h));
            }

            vm.SetCurrentViewSize(w, h);
        }
    }

    /// <summary>
    /// Reads the view model into a local so a concurrent ClearViewModel cannot null it between the
    /// check and the command.
    /// </summary>
    void OnAddBookmark(object sender, EventArgs args)
    {
        var vm = m_viewModel;
        if (vm != null)
        {
            vm.DisplayAddBookmarkDialogCommand.Execute();
        }
    }

    /// <summary>
    /// Raised by the view model's ClearedTile event. It detaches the drawable before disposing the
    /// view, so the ImageView no longer holds the frame bitmap.
    /// </summary>
    private void OnClearImageViewResources(object sender, EventArgs args)
    {
        m_videoFrameView.SetImageDrawable(null);
        m_videoFrameView.Dispose();
        m_videoFrameView = null;
    }

    private void OnDigitalZoomCancelled(object sender, System.EventArgs e)
    {
        ViewModel.LeaveDigitalZoomCommand.Execute();
    }

    /// <summary>
    /// Applies the view model's digital zoom matrix directly to the video image view, so pan and
    /// zoom happen on the view without touching the frame bitmap.
    /// </summary>
    private void OnDigitalZoomChanged(DigitalZoomArgs zoomParams)
    {
        m_videoFrameView.ImageMatrix = zoomParams.DigitalZoomMatrix;
    }

    /// <summary>
    /// Starts digital zoom only when it is off and the tile is streaming; a tap in any other state
    /// does nothing.
    /// </summary>
    private void OnDigitalZoomClicked(object sender, EventArgs args)
    {
        if (!ViewModel.DigitalZoom &&
            m_viewModel.StateType == CameraTileStateType.Streaming)
        {
            ViewModel.StartDigitalZoomCommand.Execute();
        }
    }

    /// <summary>
    /// Bound to the view model's Privileges. Bookmarking is enabled only when privileges exist,
    /// allow bookmarks, and the tile is streaming. A null privilege result leaves both controls
    /// disabled.
    /// </summary>
    private void OnPrivilegeChange(Lantedor.ScMobile.Core.RestCommands.Xml.CameraInfoCommandResult privileges)
    {
        // Restrict feature based upon privilege data
        m_addBookmarkButton.Enabled = false;
        m_addBookmarkButtonWrapperLayout.Enabled = false;

        if (privileges != null && privileges.CanAddBookmark &&
            ViewModel.StateType == CameraTileStateType.Streaming)
        {
            m_addBookmarkButton.Enabled = true;
            m_addBookmarkButtonWrapperLayout.Enabled = true;
        }
    }

    /// <summary>
    /// A cancelled PTZ command removes every cue, including the preview drawn while the gesture was
    /// in progress.
    /// </summary>
    private void OnPtzCommandCancelled()
    {
        HideAllPtzVisualCues();
    }

    private void OnPtzCommandSent(PtzCommand command)
    {
        HideAllPtzVisualCues();
    }

    /// <summary>
    /// Draws a preview while the finger is still moving, with showProgress false, so no progress
    /// spinner appears. Gestures other than swipe and pinch draw nothing.
    /// </summary>
    private void OnPtzGestureInProgress(
        PtzGesture gesture,
        System.Drawing.Rectangle ptzSurface,
        ScreenPointerMovement finger1,
        ScreenPointerMovement finger2)
    {
        switch (gesture)
        {
            case PtzGesture.Swipe:
                DrawCircleForPtzSwipe(ptzSurface, finger1, false);
                break;

            case PtzGesture.Pinch:
                DrawZoomCircleForPtzPinch(ptzSurface, finger1, finger2, false);
                break;
        }
    }

    private void OnPtzPresetClicked(object sender, EventArgs e)
    {
        m_ptzPresetSpinner.PerformClick();
    }

    /// <summary>
    /// After a preset is sent, the cues are hidden and the spinner selection is reset, so choosing
    /// the same preset again still counts as a new selection.
    /// </summary>
    private void OnPtzPresetCommandSent(PtzPreset preset)
    {
        HideAllPtzVisualCues();
        ClearPtzPresetSpinnerSelection();
    }

    /// <summary>
    /// Called just before a command goes out. Each branch first removes earlier cues, then draws
    /// the final cue with a progress spinner. Pinch zoom needs both fingers, so a null finger2
    /// leaves the overlay empty.
    /// </summary>
    private void OnSendingPtzCommand(
        PtzCommand command,
        System.Drawing.Rectangle ptzSurface,
        ScreenPointerMovement finger1,
        ScreenPointerMovement finger2)
    {
        switch (command)
        {
            case PtzCommand.CenterAndClick:
                HideAllPtzVisualCues();
                if (finger1 != null)
                {
                    DrawCrosshairsForPtzCenterAndClick(finger1);
                }

                break;

            case PtzCommand.PanTilt:
                HideAllPtzVisualCues();
                if (finger1 != null)
                {
                    DrawCircleForPtzSwipe(ptzSurface, finger1, true);
                }

                break;

            case PtzCommand.Zoom:
                HideAllPtzVisualCues();
                if (finger1 != null && finger2 != null)
                {
                    DrawZoomCircleForPtzPinch(ptzSurface, finger1, finger2, true);
                }

                break;
        }
    }

    /// <summary>
    /// The preset cue is always centered on the tile, because a preset has no touch position.
    /// </summary>
    private void OnSendingPtzPresetCommand(PtzPreset preset)
    {
        HideAllPtzVisualCues();
        DrawCircleForPtzPreset(preset);
    }

    /// <summary>
    /// Snapshot saving is left to the view model. UpdateBindings ties the button's enabled state to
    /// the tile state.
    /// </summary>
    private void OnSnapshotButtonClicked(object sender, EventArgs e)
    {
        ViewModel.SaveSnapshotCommand.Execute();
    }

    private void OnStopPtzModeButtonClicked(object sender, EventArgs e)
    {
        m_viewModel.StopPtzModeCommand.Execute();
    }

    /// <summary>
    /// Bound to StateType. It repeats the rule in OnPrivilegeChange so bookmarking is re-evaluated
    /// when either the state or the privileges change: enabled only when streaming and
    /// CanAddBookmark.
    /// </summary>
    private void OnTileStateChange(CameraTileStateType state)
    {
        // Restrict feature based upon tile state
        m_addBookmarkButton.Enabled = false;
        m_addBookmarkButtonWrapperLayout.Enabled = false;

        if (ViewModel.StateType == CameraTileStateType.Streaming &&
            ViewModel.Privileges != null && ViewModel.Privileges.CanAddBookmark)
        {
            m_addBookmarkButton.Enabled = true;
            m_addBookmarkButtonWrapperLayout.Enabled = true;
        }
    }

    #endregion Dispose

    #region Clear

    /// <summary>
    /// Clears this instance's view bindings to its view model.
    /// </summary>
    public void Clear()
    {
        // Holding m_lock keeps SetViewModel from swapping in a new view model while the old one is
        // being detached.
        lock (m_lock)
        {
            // The Disposed check lets Clear run more than once, or after SetViewModel already
            // disposed the view model, without disposing it twice.
            if (ViewModel != null && !ViewModel.Disposed)
            {
                ViewModel.ClearedTile -= OnClearImageViewResources;
                ViewModel.PtzCommandSent -= OnPtzCommandSent;
                ViewModel.SendingPtzCommand -= OnSendingPtzCommand;
                ViewModel.PtzGestureInProgress -= OnPtzGestureInProgress;
                ViewModel.PtzCommandCancelled -= OnPtzCommandCancelled;
                ViewModel.Dispose();
            }

            // Hides the whole tile content, but leaves m_viewModel assigned.
            m_tileContentLayout.Visibility = ViewStates.Gone;
        }
    }

    #endregion Clear

    #region SetViewModel, ClearViewModel

    /// <summary>
    /// Drops the view model's bindings and the reference to it without disposing it. A view model
    /// must be set, or m_viewModel.ClearBindingSet throws a NullReferenceException.
    /// </summary>
    public void ClearViewModel()
    {
        m_viewModel.ClearBindingSet();
        m_viewModel = null;
    }

    /// <summary>
    /// Sets the view model.
    /// </summary>
    /// <param name="viewModel">The vm.</param>
    /// <exception cref="System.ArgumentException">viewModel;Type mismatch between View and ViewModelWrapper</exception>
    public void SetViewModel(ITileViewModelWrapper viewModel)
    {
        // The one-argument overload always starts streaming.
        SetViewModel(viewModel, true);
    }

    /// <summary>
    /// Sets the view model.
    /// </summary>
    /// <param name="viewModel">The vm.</param>
    /// <param name="startStream">if set to <c>true</c> [start stream].</param>
    /// <exception cref="System.ArgumentException">viewModel;Type mismatch between View and ViewModelWrapper</exception>
    /// <exception cref="System.ArgumentNullException">viewModel</exception>
    public void SetViewModel(ITileViewModelWrapper viewModel, bool startStream)
    {
        // Validation happens before taking the lock, so a bad argument throws without touching the
        // current view model.
        if (viewModel == null)
        {
            throw new ArgumentNullException("viewModel");
        }

        // Only the live PTZ wrapper type is accepted; any other ITileViewModelWrapper throws an
        // ArgumentException.
        var vm = viewModel as ILivePtzCameraTileViewModelWrapper;
        if (vm == null)
        {
            throw new ArgumentException("Type mismatch between View and ViewModelWrapper", "viewModel");
        }

        lock (m_lock)
        {
            // Tear down any existing binding set
            if (ViewModel != null && !ViewModel.Disposed)
            {
                // All seven events that UpdateBindings subscribes are detached here before the old
                // view model is disposed, so its events cannot reach this tile afterwards.
                m_viewModel.ClearedTile -= OnClearImageViewResources;
                m_viewModel.PtzCommandSent -= OnPtzCommandSent;
                m_viewModel.SendingPtzCommand -= OnSendingPtzCommand;
                m_viewModel.PtzGestureInProgress -= OnPtzGestureInProgress;
                m_viewModel.PtzCommandCancelled -= OnPtzCommandCancelled;

                m_viewModel.SendingPtzPresetCommand -= OnSendingPtzPresetCommand;
                m_viewModel.PtzPresetCommandSent -= OnPtzPresetCommandSent;
                ViewModel.Dispose();
            }

            // The new view model must be assigned before UpdateBindings runs, because
            // UpdateBindings reads everything through ViewModel.
            m_viewModel = vm;

            UpdateBindings();

            // Resume is called only after the bindings and the image handler are in place, so the
            // first frame already has somewhere to go.
            if (startStream)
            {
                m_viewModel.Resume();
            }
        }
    }

    #endregion SetViewModel

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Resets the preset spinner by selecting the position equal to the item count, one past the
    /// last item index. It returns quietly when the spinner or its adapter is missing.
    /// </summary>
    private void ClearPtzPresetSpinnerSelection()
    {
        var spinner = m_ptzPresetSpinner;
        if (spinner == null)
        {
            return;
        }

        var adapter = spinner.Adapter;
        if (adapter == null)
        {
            return;
        }

        spinner.SetSelection(adapter.Count);
    }

    /// <summary>
    /// Draws a filled circle with a ring in the middle of the tile, puts the preset description
    /// inside it, and shows the progress spinner centered on it.
    /// </summary>
    private void DrawCircleForPtzPreset(PtzPreset preset)
    {
        // The overlay bitmap is created on first use and rebuilt only when the measured size
        // differs. For example, rotating from 1080x1920 to 1920x1080 disposes the old bitmap and
        // canvas and allocates new ones.
        if (m_ptzGesturesDrawable == null)
        {
            m_ptzGesturesDrawable = Bitmap.CreateBitmap(MeasuredWidth, MeasuredHeight, Bitmap.Config.Argb8888);
            m_ptzGesturesDrawableCanvas = new Canvas(m_ptzGesturesDrawable);
        }
        else
        {
            if (m_ptzGesturesDrawable != null)
            {
                if (m_ptzGesturesDrawable.Width != MeasuredWidth ||
                    m_ptzGesturesDrawable.Height != MeasuredHeight)
                {
                    m_ptzGesturesDrawable.Dispose();
                    m_ptzGesturesDrawableCanvas.Dispose();

                    m_ptzGesturesDrawable = Bitmap.CreateBitmap(MeasuredWidth, MeasuredHeight, Bitmap.Config.Argb8888);
                    m_ptzGesturesDrawableCanvas = new Canvas(m_ptzGesturesDrawable);
                }
            }
        }

        // The bitmap is attached to the view before the canvas is cleared with Transparent in
        // Clear mode, which wipes the previous cue to full transparency.
        m_ptzGesturesDrawableImageView.SetImageBitmap(m_ptzGesturesDrawable);
        m_ptzGesturesDrawableCanvas.DrawColor(Color.Transparent, PorterDuff.Mode.Clear);

        int circleCenterX = MeasuredWidth / 2;
        int circleCenterY = MeasuredHeight / 2;
        int circleRadius = m_lazyPtzPresetCircleRadius.Value;
        int circleStroke = m_lazyPtzPresetCircleStroke.Value;
        // The fill stops at the inner edge of the ring, because the stroke is centered on the
        // radius. With radius 40 and stroke 6, the fill radius is 37 and the ring covers 37 to 43.
        int innerCircleRadius = circleRadius - (circleStroke / 2);

        Color lightStrokeColor = Context.Resources.GetColor(Resource.Color.lantedor_mobile_kindawhite_66Percent);
        Color darkFillColor = Context.Resources.GetColor(Resource.Color.lantedor_mobile_redwine_60Percent);

        Paint strokePaint = new Paint(PaintFlags.AntiAlias) { StrokeWidth = circleStroke, Color = lightStrokeColor };
        strokePaint.SetStyle(Paint.Style.Stroke);

        Paint fillPaint = new Paint(PaintFlags.AntiAlias) { StrokeWidth = circleStroke, Color = darkFillColor };
        fillPaint.SetStyle(Paint.Style.Fill);

        // 1. Draw outer (larger) stroke circle
        m_ptzGesturesDrawableCanvas.DrawCircle(circleCenterX, circleCenterY, innerCircleRadius, fillPaint);
        m_ptzGesturesDrawableCanvas.DrawCircle(circleCenterX, circleCenterY, circleRadius, strokePaint);

        // Draw preset directly over drawable surface
        m_ptzSpeedTextView.Text = preset.GetDescription();
        m_ptzSpeedTextView.Visibility = ViewStates.Visible;
        m_ptzSpeedTextView.Measure(0, 0);

        // The text view is sized to the circle's diameter and its top-left margin is placed at
        // center minus radius, so it covers the circle exactly.
        var speedTextViewLayoutParams = new RelativeLayout.LayoutParams(circleRadius * 2, circleRadius * 2);
        int speedPointerCenterX = circleCenterX - circleRadius;
        int speedPointerCenterY = circleCenterY - circleRadius;
        speedTextViewLayoutParams.SetMargins(speedPointerCenterX, speedPointerCenterY, 0, 0);
        m_ptzSpeedTextView.LayoutParameters = speedTextViewLayoutParams;

        // Draw progress spinner in tile as native view above drawable surface
        var ptzProgressImageLayoutParams = new RelativeLayout.LayoutParams(m_lazyPtzPresetProgressSize.Value, m_lazyPtzPresetProgressSize.Value);
        // Progress margins are the center minus half the spinner size. For a 1080x1920 tile and a
        // 60 px spinner, that gives margins of 510 and 930.
        speedPointerCenterX = circleCenterX - (ptzProgressImageLayoutParams.Width / 2);
        speedPointerCenterY = circleCenterY - (ptzProgressImageLayoutParams.Height / 2);
        ptzProgressImageLayoutParams.SetMargins(speedPointerCenterX, speedPointerCenterY, 0, 0);
        m_ptzProgressImage.LayoutParameters = ptzProgressImageLayoutParams;
        m_ptzProgressImage.Visibility = ViewStates.Visible;
    }

    /// <summary>
    /// Draws the pan/tilt cue around the finger's start point: a filled outer circle with a ring, a
    /// small inner ring, two delimiter lines and a chevron rotated toward the drag direction. The
    /// chevron's stroke grows with the computed speed.
    /// </summary>
    private void DrawCircleForPtzSwipe(System.Drawing.Rectangle ptzSurface, ScreenPointerMovement finger1, bool showProgress)
    {
        if (m_ptzGesturesDrawable == null)
        {
            m_ptzGesturesDrawable = Bitmap.CreateBitmap(MeasuredWidth, MeasuredHeight, Bitmap.Config.Argb8888);
            m_ptzGesturesDrawableCanvas = new Canvas(m_ptzGesturesDrawable);
        }
        else
        {
            if (m_ptzGesturesDrawable != null)
            {
                if (m_ptzGesturesDrawable.Width != MeasuredWidth ||
                    m_ptzGesturesDrawable.Height != MeasuredHeight)
                {
                    m_ptzGesturesDrawable.Dispose();
                    m_ptzGesturesDrawableCanvas.Dispose();

                    m_ptzGesturesDrawable = Bitmap.CreateBitmap(MeasuredWidth, MeasuredHeight, Bitmap.Config.Argb8888);
                    m_ptzGesturesDrawableCanvas = new Canvas(m_ptzGesturesDrawable);
                }
            }
        }

        // As in the other cue methods, the overlay is attached and cleared before anything else,
        // so even an early return below leaves an empty overlay in place of an old cue.
        m_ptzGesturesDrawableImageView.SetImageBitmap(m_ptzGesturesDrawable);
        m_ptzGesturesDrawableCanvas.DrawColor(Color.Transparent, PorterDuff.Mode.Clear);

        int dY = finger1.EndPosition.Y - finger1.StartPosition.Y;
        int dX = finger1.EndPosition.X - finger1.StartPosition.X;
        // Drawing a circle at all times may be ok, its different when the finger just stay
        // as opposed to moving when you pan/tilt.
        if (Math.Abs(dX) < m_swipeDrawableDeadZonePixels && Math.Abs(dY) < m_swipeDrawableDeadZonePixels)
        {
            return;
        }

        // Calculate the speed
        var speedTuple = PtzMathUtils.GetPanTiltSpeed(ptzSurface, finger1);
        int speedX = Math.Abs(speedTuple.Item1);
        int speedY = Math.Abs(speedTuple.Item2);

        // Combines the two speeds as a vector length. Speeds of 30 and 40 give 50.
        int currentSpeed = (int)Math.Sqrt(Math.Pow(speedX, 2) + Math.Pow(speedY, 2));
        // Normaliser for the arrow stroke: sqrt(100^2 + 100^2) = 141.42, truncated to 141.
        int maxScreenPointerMovement = (int)Math.Sqrt(Math.Pow(100, 2) + Math.Pow(100, 2));

        // Compute a proportional arrow stroke (arrow size)
        int arrowStroke = (int)Math.Round((double)(m_lazyPtzPanTiltArrowStroke.Value * currentSpeed / maxScreenPointerMovement));

        // Calculate start and end circle points [begin, end].
        int initialCircleCenterX = finger1.StartPosition.X;
        int circleCenterY = finger1.StartPosition.Y;
        int pointerStartOffset = m_lazyPtzPanTiltSmallCircleRadius.Value;

        // Calculate the stroke for the external circle and its radius
        int circleStroke = m_lazyPtzPanTiltCircleStroke.Value;
        int outerCircleRadius = m_lazyPtzPanTiltLargeCircleRadius.Value;
        int innerCircleRadius = outerCircleRadius - (circleStroke / 2);

        // Calculate the delimiter arrow stroke
        int pointerDelimiterArrowStroke = m_lazyPtzPanTiltDirectionDelimiterStroke.Value;

        // Half of the screen
        if (initialCircleCenterX + pointerStartOffset > MeasuredWidth)
        {
            initialCircleCenterX -= pointerStartOffset;
        }

        // Paints
        Color lightStrokeColor = Context.Resources.GetColor(Resource.Color.lantedor_mobile_kindawhite_66Percent);
        Color darkStrokeColor = Context.Resources.GetColor(Resource.Color.lantedor_mobile_redwine_60Percent);
        Color lightArrowColor = Context.Resources.GetColor(Resource.Color.lantedor_mobile_kindawhite_100Percent);
        Color darkArrowColor = Context.Resources.GetColor(Resource.Color.lantedor_mobile_kindawhite_13Percent);

        Paint strokeSmallCirclePointerPaint = new Paint(PaintFlags.AntiAlias) { StrokeWidth = circleStroke, Color = lightStrokeColor };
        strokeSmallCirclePointerPaint.SetStyle(Paint.Style.Stroke);

        Paint strokeCirclePointerPaint = new Paint(PaintFlags.AntiAlias) { StrokeWidth = circleStroke, Color = darkStrokeColor };
        strokeCirclePointerPaint.SetStyle(Paint.Style.Fill);

        // 1. Draw outer (larger) stroke circle
        m_ptzGesturesDrawableCanvas.DrawCircle(initialCircleCenterX, circleCenterY, innerCircleRadius, strokeCirclePointerPaint);
        m_ptzGesturesDrawableCanvas.DrawCircle(initialCircleCenterX, circleCenterY, outerCircleRadius, strokeSmallCirclePointerPaint);

        // 2. Draw inner (smaller) stroke circle
        m_ptzGesturesDrawableCanvas.DrawCircle(initialCircleCenterX, circleCenterY, pointerStartOffset, strokeSmallCirclePointerPaint);

        // 3. Draw arrows
        // Arrows directions & positions.
        Point topY = new Point(initialCircleCenterX, circleCenterY - pointerStartOffset);
        Point topX = new Point(initialCircleCenterX, circleCenterY - outerCircleRadius);

        Path strokeSmallCirclePointerArrowY = new Path();
        strokeSmallCirclePointerArrowY.MoveTo(topY.X, topY.Y);
        strokeSmallCirclePointerArrowY.LineTo(topX.X, topX.Y);

        Path strokeSmallCirclePointerArrowX = new Path();
        strokeSmallCirclePointerArrowX.MoveTo(topY.X, topY.Y);
        strokeSmallCirclePointerArrowX.LineTo(topX.X, topX.Y);

        // Compute the arrow angle. We add 90 degree because the original coordinate system
        // is -90 rotated in comparison to the XY matrix. [0,0] is top-left and not bottom left.
        double degrees = 90 + (Math.Atan2(dY, dX) * 180 / Math.PI);

        // Paint the delimiter arrows.
        Paint pointerDelimiterArrowPaint = new Paint(PaintFlags.AntiAlias) { StrokeWidth = pointerDelimiterArrowStroke, Color = darkArrowColor };
        pointerDelimiterArrowPaint.SetStyle(Paint.Style.Stroke);

        var strokeSmallCirclePointerArrowYMatrix = new Matrix();
        // Rotating the same radial segment by the drag angle plus 25 and minus 25 degrees places
        // one delimiter line on each side of the arrow.
        strokeSmallCirclePointerArrowYMatrix.PostRotate((float)degrees + 25, initialCircleCenterX, circleCenterY);
        strokeSmallCirclePointerArrowY.Transform(strokeSmallCirclePointerArrowYMatrix);
        m_ptzGesturesDrawableCanvas.DrawPath(strokeSmallCirclePointerArrowY, pointerDelimiterArrowPaint);

        var strokeSmallCirclePointerArrowXMatrix = new Matrix();
        strokeSmallCirclePointerArrowXMatrix.PostRotate((float)degrees - 25, initialCircleCenterX, circleCenterY);
        strokeSmallCirclePointerArrowX.Transform(strokeSmallCirclePointerArrowXMatrix);
        m_ptzGesturesDrawableCanvas.DrawPath(strokeSmallCirclePointerArrowX, pointerDelimiterArrowPaint);

        // Draw Arrow
        // The arrow will always be in the center (relative to the small circle) from the beggining to the end.
        // The degrees will provide the move.
        int arrowWidth = Convert.ToInt32(m_lazyPtzPanTiltArrowWidth.Value / 2);
        int arrowHeight = m_lazyPtzPanTiltArrowHeight.Value;

        // Calculate the current central position taking into account the current angle.
        int arrowCenterX = initialCircleCenterX;
        // The chevron tip sits two thirds of the way from the small ring to the large ring. With
        // radii 30 and 90, that is 40 px above the small ring's top.
        int arrowRelativeCircleOffsetY = ((outerCircleRadius - pointerStartOffset) * 2 / 3);
        int arrowCenterY = circleCenterY - pointerStartOffset - arrowRelativeCircleOffsetY;

        // Paint vars.
        Paint arrowPaint = new Paint(PaintFlags.AntiAlias) { StrokeWidth = arrowStroke, Color = lightArrowColor };
        arrowPaint.SetStyle(Paint.Style.Stroke);

        // The chevron is built pointing up, with its tip at center and its arms arrowHeight below.
        // It is then rotated about the circle center, so it sits on the same ring at any angle.
        Point right = new Point(arrowCenterX + arrowWidth, arrowCenterY + arrowHeight);
        Point left = new Point(arrowCenterX - arrowWidth, arrowCenterY + arrowHeight);
        Point center = new Point(arrowCenterX, arrowCenterY);

        Path arrow = new Path();
        arrow.MoveTo(right.X, right.Y);
        arrow.LineTo(center.X, center.Y);
        arrow.LineTo(left.X, left.Y);

        Matrix arrowMatrix = new Matrix();
        arrowMatrix.PostRotate((float)degrees, initialCircleCenterX, circleCenterY);
        arrow.Transform(arrowMatrix);
        m_ptzGesturesDrawableCanvas.DrawPath(arrow, arrowPaint);

        // Speed
        m_ptzSpeedTextView.Text = m_ptzPanTiltIndicatorText;
        m_ptzSpeedTextView.Visibility = ViewStates.Visible;
        m_ptzSpeedTextView.Measure(0, 0);

        // The indicator text is sized to the small circle's diameter and centered on the finger's
        // start point.
        var speedTextViewLayoutParams = new RelativeLayout.LayoutParams(pointerStartOffset * 2, pointerStartOffset * 2);
        int speedPointerCenterX = initialCircleCenterX - pointerStartOffset;
        int speedPointerCenterY = circleCenterY - pointerStartOffset;
        speedTextViewLayoutParams.SetMargins(speedPointerCenterX, speedPointerCenterY, 0, 0);
        m_ptzSpeedTextView.LayoutParameters = speedTextViewLayoutParams;

        // Progress is shown only for a command being sent, not for a gesture still in progress.
        if (showProgress)
        {
            // Progress
            var ptzProgressImageLayoutParams = new RelativeLayout.LayoutParams(m_lazyPtzPanTiltProgressSize.Value, m_lazyPtzPanTiltProgressSize.Value);
            speedPointerCenterX = initialCircleCenterX - (ptzProgressImageLayoutParams.Width / 2);
            speedPointerCenterY = circleCenterY - (ptzProgressImageLayoutParams.Height / 2);
            ptzProgressImageLayoutParams.SetMargins(speedPointerCenterX, speedPointerCenterY, 0, 0);
            m_ptzProgressImage.LayoutParameters = ptzProgressImageLayoutParams;
            m_ptzProgressImage.Visibility = ViewStates.Visible;
        }
    }

    /// <summary>
    /// Keeps the pointer image's existing layout size and moves it so its center is on the touch
    /// point. A 48x48 pointer at (300, 500) gets margins of (276, 476).
    /// </summary>
    private void DrawCrosshairsForPtzCenterAndClick(ScreenPointerMovement finger1)
    {
        // Pointer
        int pointerWidth = m_ptzPointerImageView.LayoutParameters.Width;
        int pointerHeight = m_ptzPointerImageView.LayoutParameters.Height;

        var ptzPointerImageLayoutParams = new RelativeLayout.LayoutParams(pointerWidth, pointerHeight);
        int pointerCenterX = finger1.StartPosition.X - (pointerWidth / 2);
        int pointerCenterY = finger1.StartPosition.Y - (pointerHeight / 2);
        ptzPointerImageLayoutParams.SetMargins(pointerCenterX, pointerCenterY, 0, 0);
        m_ptzPointerImageView.LayoutParameters = ptzPointerImageLayoutParams;
        m_ptzPointerImageView.Visibility = ViewStates.Visible;

        // Progress
        int progressHeight = m_lazyPtzCenterOnClickProgressSize.Value;

        var ptzProgressImageLayoutParams = new RelativeLayout.LayoutParams(progressHeight, progressHeight);
        // The progress spinner reuses the pointer's top-left margins, so the two views share a
        // top-left corner rather than a computed center.
        ptzProgressImageLayoutParams.SetMargins(pointerCenterX, pointerCenterY, 0, 0);
        m_ptzProgressImage.LayoutParameters = ptzProgressImageLayoutParams;
        m_ptzProgressImage.Visibility = ViewStates.Visible;
    }

    /// <summary>
    /// Draws the zoom cue centered on the tile. The horizontal bar is always drawn; the vertical
    /// bar that turns it into a plus is added only for positive speed. The text switches between
    /// the zoom-in and zoom-out labels.
    /// </summary>
    private void DrawZoomCircleForPtzPinch(System.Drawing.Rectangle ptzSurface, ScreenPointerMovement finger1, ScreenPointerMovement finger2, bool showProgress)
    {
        if (m_ptzGesturesDrawable == null)
        {
            m_ptzGesturesDrawable = Bitmap.CreateBitmap(MeasuredWidth, MeasuredHeight, Bitmap.Config.Argb8888);
            m_ptzGesturesDrawableCanvas = new Canvas(m_ptzGesturesDrawable);
        }
        else
        {
            if (m_ptzGesturesDrawable != null)
            {
                if (m_ptzGesturesDrawable.Width != MeasuredWidth ||
                    m_ptzGesturesDrawable.Height != MeasuredHeight)
                {
                    m_ptzGesturesDrawable.Dispose();
                    m_ptzGesturesDrawableCanvas.Dispose();

                    m_ptzGesturesDrawable = Bitmap.CreateBitmap(MeasuredWidth, MeasuredHeight, Bitmap.Config.Argb8888);
                    m_ptzGesturesDrawableCanvas = new Canvas(m_ptzGesturesDrawable);
                }
            }
        }

        m_ptzGesturesDrawableImageView.SetImageBitmap(m_ptzGesturesDrawable);
        m_ptzGesturesDrawableCanvas.DrawColor(Color.Transparent, PorterDuff.Mode.Clear);

        int speed = PtzMathUtils.GetZoomSpeed(ptzSurface, finger1, finger2);

        // Normaliser for the bar stroke: sqrt(75^2 + 75^2) = 106.07, truncated to 106.
        int maxScreenPointerMovement = (int)Math.Sqrt(Math.Pow(75, 2) + Math.Pow(75, 2));

        int circleCenterX = MeasuredWidth / 2;
        int circleCenterY = MeasuredHeight / 2;

        int circleRadius = m_lazyPtzZoomCircleRadius.Value;
        int circleStroke = m_lazyPtzZoomCircleStroke.Value;
        int innerCircleRadius = circleRadius - (circleStroke / 2);

        // The absolute value keeps the bar stroke non-negative when speed is negative. With a base
        // of 6 and a speed of -53, 6 * -53 / 106 = -3, so the stroke is 3.
        int zoomPlusSize = Math.Abs(Convert.ToInt32(Math.Round((double)(m_lazyPtzZoomPlusStroke.Value * speed / maxScreenPointerMovement))));

        Color outerCircleColor = Context.Resources.GetColor(Resource.Color.lantedor_mobile_kindawhite_66Percent);
        Color innerCircleColor = Context.Resources.GetColor(Resource.Color.lantedor_mobile_redwine_60Percent);
        Color plusSignColor = Context.Resources.GetColor(Resource.Color.lantedor_mobile_kindawhite_100Percent);

        Paint outerCirclePaint = new Paint(PaintFlags.AntiAlias) { StrokeWidth = m_lazyPtzZoomCircleStroke.Value, Color = outerCircleColor };
        outerCirclePaint.SetStyle(Paint.Style.Stroke);

        Paint innerCirclePaint = new Paint(PaintFlags.AntiAlias) { StrokeWidth = m_lazyPtzZoomCircleStroke.Value, Color = innerCircleColor };
        innerCirclePaint.SetStyle(Paint.Style.Fill);

        m_ptzGesturesDrawableCanvas.DrawCircle(circleCenterX, circleCenterY, innerCircleRadius, innerCirclePaint);
        m_ptzGesturesDrawableCanvas.DrawCircle(circleCenterX, circleCenterY, m_lazyPtzZoomCircleRadius.Value, outerCirclePaint);

        // Plus sign points
        Paint plusSignPaint = new Paint(PaintFlags.AntiAlias) { StrokeWidth = zoomPlusSize, Color = plusSignColor };
        plusSignPaint.SetStyle(Paint.Style.Stroke);

        int plusSignSize = m_lazyPtzZoomPlusSize.Value;
        Point topPlusPointY = new Point(circleCenterX, circleCenterY - plusSignSize);
        Point bottomPlusPointY = new Point(circleCenterX, circleCenterY + plusSignSize);
        Point leftPlusPointX = new Point(circleCenterX - plusSignSize, circleCenterY);
        Point rightPlusPointX = new Point(circleCenterX + plusSignSize, circleCenterY);

        // Y
        if (speed > 0)
        {
            Path smallCirclePointerPlusY = new Path();
            smallCirclePointerPlusY.MoveTo(topPlusPointY.X, topPlusPointY.Y);
            smallCirclePointerPlusY.LineTo(bottomPlusPointY.X, bottomPlusPointY.Y);
            m_ptzGesturesDrawableCanvas.DrawPath(smallCirclePointerPlusY, plusSignPaint);
        }

        // X
        Path smallCirclePointerPlusX = new Path();
        smallCirclePointerPlusX.MoveTo(leftPlusPointX.X, leftPlusPointX.Y);
        smallCirclePointerPlusX.LineTo(rightPlusPointX.X, rightPlusPointX.Y);
        m_ptzGesturesDrawableCanvas.DrawPath(smallCirclePointerPlusX, plusSignPaint);

        if (speed > 0)
        {
            m_ptzSpeedTextView.Text = m_ptzZoomInIndicatorText;
        }
        else
        {
            m_ptzSpeedTextView.Text = m_ptzZoomOutIndicatorText;
        }

        // Speed
        m_ptzSpeedTextView.Visibility = ViewStates.Visible;
        m_ptzSpeedTextView.Measure(0, 0);

        // The text view is as wide and as tall as the circle's diameter, but its top margin is
        // center minus half the radius, so it starts lower than the circle's top.
        var speedTextViewLayoutParams = new RelativeLayout.LayoutParams(m_lazyPtzZoomCircleRadius.Value * 2, m_lazyPtzZoomCircleRadius.Value * 2);
        int speedPointerCenterX = circleCenterX - m_lazyPtzZoomCircleRadius.Value;
        int speedPointerCenterY = circleCenterY - (m_lazyPtzZoomCircleRadius.Value / 2);
        speedTextViewLayoutParams.SetMargins(speedPointerCenterX, speedPointerCenterY, 0, 0);
        m_ptzSpeedTextView.LayoutParameters = speedTextViewLayoutParams;

        if (showProgress)
        {
            // Progress
            var ptzProgressImageLayoutParams = new RelativeLayout.LayoutParams(m_ptzProgressImage.LayoutParameters.Width, m_ptzProgressImage.LayoutParameters.Height);
            speedPointerCenterX = circleCenterX - (ptzProgressImageLayoutParams.Width / 2);
            speedPointerCenterY = circleCenterY - (ptzProgressImageLayoutParams.Height / 2);
            ptzProgressImageLayoutParams.SetMargins(speedPointerCenterX, speedPointerCenterY, 0, 0);
            m_ptzProgressImage.LayoutParameters = ptzProgressImageLayoutParams;
            m_ptzProgressImage.Visibility = ViewStates.Visible;
        }
    }

    /// <summary>
    /// Hides the pointer, progress spinner and text, and detaches the overlay bitmap while keeping
    /// it for reuse. Fields are copied to locals so a concurrent Dispose that sets them to null
    /// cannot cause a null dereference between check and use.
    /// </summary>
    private void HideAllPtzVisualCues()
    {
        if (!m_disposed)
        {
            var ptzPointerImageView = m_ptzPointerImageView;
            if (ptzPointerImageView != null)
            {
                ptzPointerImageView.Visibility = ViewStates.Gone;
            }

            var ptzProgressImage = m_ptzProgressImage;
            if (ptzProgressImage != null)
            {
                ptzProgressImage.Visibility = ViewStates.Gone;
            }

            var ptzSpeedText = m_ptzSpeedTextView;
            if (ptzSpeedText != null)
            {
                ptzSpeedText.Visibility = ViewStates.Gone;
            }

            var ptzGesturesDrawableImageView = m_ptzGesturesDrawableImageView;
            if (ptzGesturesDrawableImageView != null)
            {
                ptzGesturesDrawableImageView.SetImageBitmap(null);
            }
        }
    }

    /// <summary>
    /// Wires a freshly assigned view model to the views: events, initial state, one-way bindings,
    /// click handlers, the frame handler and touch listeners. With no view model it only hides the
    /// content.
    /// </summary>
    private void UpdateBindings()
    {
        if (ViewModel != null)
        {
            var currentEntity = ViewModel.Entity;
            // SetViewModel detaches these same handlers before a new view model is bound, so they
            // are not doubled.
            m_viewModel.ClearedTile += OnClearImageViewResources;
            m_viewModel.PtzCommandSent += OnPtzCommandSent;
            m_viewModel.SendingPtzCommand += OnSendingPtzCommand;
            m_viewModel.PtzGestureInProgress += OnPtzGestureInProgress;
            m_viewModel.PtzCommandCancelled += OnPtzCommandCancelled;

            m_viewModel.SendingPtzPresetCommand += OnSendingPtzPresetCommand;
            m_viewModel.PtzPresetCommandSent += OnPtzPresetCommandSent;

            // set initial draw state
            UpdateVideoBitmap(null, null);
            HideAllPtzVisualCues();

            // The entity is used without a null check here, so the view model must carry an entity
            // when it is bound.
            var id = currentEntity.GetIconResourceId();
            m_entityImageView.SetImageResource(id);

            if (currentEntity.IsSynchronized)
            {
                m_entitySyncImageView.Visibility = ViewStates.Visible;
            }
            else
            {
                m_entitySyncImageView.Visibility = ViewStates.Gone;
            }

            var bindingSet = m_viewModel.CreateBindingSet<LivePtzCameraTileViewModelWrapper>();

            // Camera name
            string cameraNameTextViewValue = m_cameraNameTextView.Text;
            // Each bound control below has its current value read and written back before it is
            // bound, following the pattern the progress-message comment explains.
            m_cameraNameTextView.Text = cameraNameTextViewValue;
            bindingSet.BindOneWay<TextView, string>(m_cameraNameTextView, obj => obj.Text, vm => vm.Title);

            // Tranparent machine overlay progress message layout visibility
            ViewStates progressMessageLayoutVisibilityValue = m_progressMessageLayout.Visibility;
            m_progressMessageLayout.Visibility = progressMessageLayoutVisibilityValue;
            bindingSet.BindOneWay<RelativeLayout, ViewStates, CameraTileStateType>(m_progressMessageLayout, obj => obj.Visibility, vm => vm.StateType, m_progressLayoutVisibilityConverter);

            // Progress bar visibility
            ViewStates progressImageVisibilityValue = m_progressImage.Visibility;
            m_progressImage.Visibility = progressImageVisibilityValue;
            bindingSet.BindOneWay<ProgressBar, ViewStates, CameraTileStateType>(m_progressImage, obj => obj.Visibility, vm => vm.StateType, m_progressVisibilityConverter);

            // Progress machine overlay message
            // We need to set a value in order to get the existing style
            string progressMessageTextViewValue = m_progressMessageTextView.Text;
            m_progressMessageTextView.Text = progressMessageTextViewValue;
            bindingSet.BindOneWay<TextView, string, CameraTileStateBase>(m_progressMessageTextView, obj => obj.Text, vm => vm.State, m_cameraStateMessageConverter);

            // Video frame view alpha value based upon streaming state
            float videoFrameAlpha = m_videoFrameView.Alpha;
            m_videoFrameView.Alpha = videoFrameAlpha;
            bindingSet.BindOneWay<ImageView, float, CameraTileStateType>(m_videoFrameView, obj => obj.Alpha, vm => vm.StateType, m_cameraTileStateToAlphaConverterForImage);

            // Error layout visibility
            ViewStates errorLayoutVisibilityValue = m_errorMessageLayout.Visibility;
            m_errorMessageLayout.Visibility = errorLayoutVisibilityValue;
            bindingSet.BindOneWay<RelativeLayout, ViewStates, CameraTileStateType, bool>(m_errorMessageLayout, obj => obj.Visibility, vm => vm.StateType, vm => vm.LowMemory, m_errorLayoutVisibilityConverter);

            // Error Message content
            string errorMessageTextValue = m_errorMessage.Text;
            m_errorMessage.Text = errorMessageTextValue;
            bindingSet.BindOneWay<TextView, string, CameraTileStateBase, bool>(m_errorMessage, obj => obj.Text, vm => vm.State, vm => vm.LowMemory, m_cameraErrorMessageConverter);

            // Snapshot button
            if (m_snapshotButton != null)
            {
                // Removing before adding keeps exactly one subscription when UpdateBindings runs
                // again for a new view model on the same views.
                m_snapshotButton.Click -= OnSnapshotButtonClicked;
                m_snapshotButton.Click += OnSnapshotButtonClicked;
                bool snapshotButtonEnabledValue = m_snapshotButton.Enabled;
                m_snapshotButton.Enabled = snapshotButtonEnabledValue;
                bindingSet.BindOneWay<ImageButton, bool, CameraTileStateType>(m_snapshotButton, ctrl => ctrl.Enabled, vm => vm.StateType, m_videoFrameDependentControlConverter);

                // The wrapper follows the same state converter as the button, so both become
                // enabled or disabled together.
                bindingSet.BindOneWay<LinearLayout, bool, CameraTileStateType>(m_snapshotButtonWrapper, ctrl => ctrl.Enabled, vm => vm.StateType, m_videoFrameDependentControlConverter);
            }

            // Big play button
            m_bigPlayButton.Click -= OnBigPlayButtonClicked;
            m_bigPlayButton.Click += OnBigPlayButtonClicked;

            // Ptz preset layout clickable area
            bool ptzLayoutValue = m_ptzPresetLayout.Enabled;
            m_ptzPresetLayout.Enabled = ptzLayoutValue;
            var ptzPresetLayoutVisibilityValue = m_ptzPresetLayout.Visibility;
            m_ptzPresetLayout.Visibility = ptzPresetLayoutVisibilityValue;
            bindingSet.BindOneWay<RelativeLayout, bool>(m_ptzPresetLayout, obj => obj.Enabled, vm => vm.PtzControlsEnabled);
            // Preset visibility depends on both the preset privilege and digital zoom mode,
            // combined by the converter.
            bindingSet.BindOneWay<RelativeLayout, ViewStates, bool, bool>(m_ptzPresetLayout, obj => obj.Visibility, vm => vm.PresetsPrivilegeGranted, vm => vm.DigitalZoom, m_ptzPresetsVisibilityConverter);

            // Ptz preset adapter
            m_ptzPresetSpinner.Adapter = m_viewModel.PtzPresetsAdapterProvider.CreateAdapter(Context);

            // Stop ptz mode button
            m_stopPtzModeButton.Click -= OnStopPtzModeButtonClicked;
            m_stopPtzModeButton.Click += OnStopPtzModeButtonClicked;
            var stopPtzModeButtonVisibilityValue = m_stopPtzModeButton.Visibility;
            m_stopPtzModeButton.Visibility = stopPtzModeButtonVisibilityValue;
            bindingSet.BindOneWay<ImageButton, ViewStates, bool>(m_stopPtzModeButton, obj => obj.Visibility, vm => vm.DigitalZoom, m_stopPtzModeVisibilityConverter);

            m_ptzPresetLayout.Click -= OnPtzPresetClicked;
            m_ptzPresetLayout.Click += OnPtzPresetClicked;
            ClearPtzPresetSpinnerSelection();
            // The adapter provider also handles item selection, so picking a preset goes straight
            // to the view model.
            m_ptzPresetSpinner.OnItemSelectedListener = m_viewModel.PtzPresetsAdapterProvider;

            // Add bookmark button
            m_addBookmarkButton.Click -= OnAddBookmark;
            m_addBookmarkButton.Click += OnAddBookmark;

            // Add bookmark button wrapper
            m_addBookmarkButtonWrapperLayout.Click -= OnAddBookmark;
            m_addBookmarkButtonWrapperLayout.Click += OnAddBookmark;

            // Privilege change
            bindingSet.BindAction<Lantedor.ScMobile.Core.RestCommands.Xml.CameraInfoCommandResult>(OnPrivilegeChange, vm => vm.Privileges, () => !m_disposed);

            // Network state
            bindingSet.BindAction<CameraTileStateType>(OnTileStateChange, vm => vm.StateType, () => !m_disposed);

            // From here on, the view model pushes each frame into VideoFrameHandler.
            m_viewModel.RegisterImageHandler(VideoFrameHandler);

            // show the tile
            m_tileContentLayout.Visibility = ViewStates.Visible;
            m_videoFrameView.Visibility = ViewStates.Visible;

            // The touch listener depends on the digital zoom mode at bind time: the digital zoom
            // detector when it is on, otherwise the PTZ detector.
            m_videoFrameView.SetOnTouchListener(ViewModel.PtzGesturesDetector);

            if (ViewModel.DigitalZoom)
            {
                m_videoFrameView.SetOnTouchListener(ViewModel.DigitalZoomGesturesDetector);
            }
            else
            {
                m_videoFrameView.SetOnTouchListener(ViewModel.PtzGesturesDetector);
            }

            var bigPlayButtonVisibilityValue = m_bigPlayButton.Visibility;
            m_bigPlayButton.Visibility = bigPlayButtonVisibilityValue;
            bindingSet.BindOneWay<ImageButton, ViewStates, CameraTileStateType>(m_bigPlayButton, obj => obj.Visibility, vm => vm.StateType, m_bigPlayButtonVisibilityConverter);

            var digitalZoomButtonVisibilityValue = m_digitalZoomButton.Visibility;
            m_digitalZoomButton.Visibility = digitalZoomButtonVisibilityValue;
            bindingSet.BindOneWay<ImageButton, ViewStates, bool, bool>(m_digitalZoomButton, obj => obj.Visibility, vm => vm.DigitalZoom, vm => vm.CanUseDigitalZoom, m_digitalZoomButtonVisibilityConverter);

            bool digitalZoomButtonEnabledValue = m_digitalZoomButton.Enabled;
            m_digitalZoomButton.Enabled = digitalZoomButtonEnabledValue;
            bindingSet.BindOneWay<ImageButton, bool, CameraTileStateType>(m_digitalZoomButton, obj => obj.Enabled, vm => vm.StateType, m_digitalZoomButtonEnableConverter);

            m_digitalZoomButton.Click -= OnDigitalZoomClicked;
            m_digitalZoomButton.Click += OnDigitalZoomClicked;
            // Each new DigitalZoomParams value is applied to the video view's image matrix through
            // OnDigitalZoomChanged.
            bindingSet.BindAction<DigitalZoomArgs>(OnDigitalZoomChanged, vm => vm.DigitalZoomParams, () => !m_disposed);

            var zoomLevelVisibilityValue = m_zoomLevel.Visibility;
            m_zoomLevel.Visibility = zoomLevelVisibilityValue;
            bindingSet.BindOneWay<ZoomLevelView, ViewStates, bool>(m_zoomLevel, obj => obj.Visibility, vm => vm.DigitalZoom, m_zoomLevelVisibilityConverter);
            bindingSet.BindOneWay<ZoomLevelView, DigitalZoomArgs>(m_zoomLevel, obj => obj.ZoomParams, vm => vm.DigitalZoomParams);
            m_zoomLevel.DigitalZoomCancelled -= OnDigitalZoomCancelled;
            // The zoom level view can cancel digital zoom; OnDigitalZoomCancelled turns that into
            // LeaveDigitalZoomCommand.
            m_zoomLevel.DigitalZoomCancelled += OnDigitalZoomCancelled;

            // Allow derived classes to setup their own bindings
            UpdateDeviceSpecificBindings(bindingSet);
            // Sends the current size last, after all bindings exist, so the view model starts with
            // the tile's dimensions.
            ViewModel.SetCurrentViewSize(Width, Height);
        }
        else
        {
            m_tileContentLayout.Visibility = ViewStates.Gone;
        }
    }

    /// <summary>
    /// Rebuilds the video view's accessibility description only when there is no cached entity, the
    /// entity differs, or the streaming flag flipped. A stream of frames therefore rebuilds it
    /// once, not per frame.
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
                    if (m_previousContentDescriptionEntity == null
                        || m_previousContentDescriptionStreaming != streaming
                        || m_previousContentDescriptionEntity != entity)
                    {
                        m_videoFrameView.ContentDescription = ContentDescriptionBuilder.From(entity, false, streaming);
                    }
                }
                // The cache is updated even when the entity is null, so a later non-null entity is
                // always treated as new.
                m_previousContentDescriptionEntity = entity;
                m_previousContentDescriptionStreaming = streaming;
            }
            else
            {
                // With no view model the cache is reset, so the next bound view model rebuilds the
                // description.
                m_previousContentDescriptionEntity = null;
                m_previousContentDescriptionStreaming = false;
            }
        }
    }

    private void UpdateVideoBitmap(Bitmap bitmap, VideoFrameData videoFrameData)
    {
        lock (m_lock)
        {
            // A null bitmap clears the image, and the content description then reports not
            // streaming.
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
    /// Ignores frames once disposed or while the tile is not shown. Otherwise it keeps the digital
    /// zoom mapping in step with the frame size, then hands the frame to UpdateVideoBitmap.
    /// </summary>
    private void VideoFrameHandler(Bitmap bitmap, Lantedor.ScMobile.Core.VideoFrameData videoFrameData)
    {
        if (!m_disposed && IsShown)
        {
            if (bitmap != null)
            {
                // Update the digital zoom params bitmap source rect
                var sourceRect = new RectF(0, 0, bitmap.Width, bitmap.Height);
                // The mapping is recomputed only when the frame size changes. A switch from
                // 1280x720 to 640x360 frames sends a new source rectangle against the current view
                // size, while equal-sized frames skip it.
                if (m_currentFrameSourceRect == null ||
                    !m_currentFrameSourceRect.Equals(sourceRect))
                {
                    m_currentFrameSourceRect = sourceRect;
                    ViewModel.SetDigitalZoomViewParams(sourceRect, new RectF(0, 0, Width, Height));
                }
            }

            // A null bitmap still reaches this call, which clears the displayed frame.
            UpdateVideoBitmap(bitmap, videoFrameData);
        }
    }

    /// <summary>
    /// Get the zoom circle radius.
    /// </summary>
    private int PtzZoomCircleRadius
    {
        // Each property reads its dimension from resources on every access, in pixels.
        // Convert.ToInt32 rounds to the nearest integer, with halves going to even: 12.5 gives 12
        // and 13.5 gives 14.
        get
        {
            return Convert.ToInt32(this.Resources.GetDimension(Resource.Dimension.ptz_zoom_circle_radius));
        }
    }

    /// <summary>
    /// Get the zoom circle stroke.
    /// </summary>
    private int PtzZoomCircleStroke
    {
        get
        {
            return Convert.ToInt32(this.Resources.GetDimension(Resource.Dimension.ptz_zoom_circle_stroke));
        }
    }

    /// <summary>
    /// Get the plus zoom stroke.
    /// </summary>
    private float PtzZoomPlusStroke
    {
        get
        {
            // Kept as a float; it is the base value that DrawZoomCircleForPtzPinch scales by the
            // zoom speed to get the bar stroke.
            return this.Resources.GetDimension(Resource.Dimension.ptz_zoom_plus_stroke);
        }
    }

    /// <summary>
    /// Get the plus zoom size.
    /// </summary>
    private int PtzZoomPlusSize
    {
        get
        {
            return Convert.ToInt32(this.Resources.GetDimension(Resource.Dimension.ptz_zoom_plus_size));
        }
    }

    /// <summary>
    /// Get the circle radius for preset.
    /// </summary>
    private int PtzPresetCircleRadius
    {
        get
        {
            return Convert.ToInt32(this.Resources.GetDimension(Resource.Dimension.ptz_preset_circle_radius));
        }
    }

    /// <summary>
    /// Get the circle stroke for preset.
    /// </summary>
    private int PtzPresetCircleStroke
    {
        get
        {
            return Convert.ToInt32(this.Resources.GetDimension(Resource.Dimension.ptz_preset_circle_stroke));
        }
    }

    /// <summary>
    /// Get the progress size for preset.
    /// </summary>
    private int PtzPresetProgressSize
    {
        get
        {
            return Convert.ToInt32(this.Resources.GetDimension(Resource.Dimension.ptz_preset_progress_size));
        }
    }

    /// <summary>
    /// Get the pan tilt arrow stroke.
    /// </summary>
    private float PtzPanTiltArrowStroke
    {
        get
        {
            // Kept as a float; it is the base value that DrawCircleForPtzSwipe scales by speed to
            // get the chevron stroke.
            return this.Resources.GetDimension(Resource.Dimension.ptz_pantilt_arrow_stroke);
        }
    }

    /// <summary>
    /// Get the size for small circle pointer.
    /// </summary>
    private int PtzPanTiltSmallCircleRadius
    {
        get
        {
            return Convert.ToInt32(this.Resources.GetDimension(Resource.Dimension.ptz_pantilt_smallcircle_radius));
        }
    }

    /// <summary>
    /// Get the pan tilt circle stroke.
    /// </summary>
    private int PtzPanTiltCircleStroke
    {
        get
        {
            return Convert.ToInt32(this.Resources.GetDimension(Resource.Dimension.ptz_pantilt_circle_stroke));
        }
    }

    /// <summary>
    /// Get the pan tilt large circle radius.
    /// </summary>
    private int PtzPanTiltLargeCircleRadius
    {
        get
        {
            return Convert.ToInt32(this.Resources.GetDimension(Resource.Dimension.ptz_pantilt_largecircle_radius));
        }
    }

    /// <summary>
    /// Get the delimiter arrow stroke.
    /// </summary>
    private int PtzPanTiltDirectionDelimiterStroke
    {
        get
        {
            return Convert.ToInt32(this.Resources.GetDimension(Resource.Dimension.ptz_pantilt_directiondelimiter_stroke));
        }
    }

    /// <summary>
    /// Get the arrow width.
    /// </summary>
    private float PtzPanTiltArrowWidth
    {
        get
        {
            // Kept as a float; DrawCircleForPtzSwipe halves it and converts the result to get each
            // chevron arm's horizontal reach.
            return this.Resources.GetDimension(Resource.Dimension.ptz_pantilt_arrow_width);
        }
    }

    /// <summary>
    /// Get the arrow height.
    /// </summary>
    private int PtzPanTiltArrowHeight
    {
        get
        {
            return Convert.ToInt32(this.Resources.GetDimension(Resource.Dimension.ptz_pantilt_arrow_height));
        }
    }

    /// <summary>
    /// Get the pan tilt progress size.
    /// </summary>
    private int PtzPanTiltProgressSize
    {
        get
        {
            return Convert.ToInt32(this.Resources.GetDimension(Resource.Dimension.ptz_pantilt_progress_size));
        }
    }

    /// <summary>
    /// Get the center and click progress size.
    /// </summary>
    private int PtzCenterAndClickProgressSize
    {
        get
        {
            return Convert.ToInt32(this.Resources.GetDimension(Resource.Dimension.ptz_centeronclick_progress_size));
        }
    }

    #endregion Properties
}
}
