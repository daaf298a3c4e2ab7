/*
 * Shows one camera's live video in an Android tile and draws visual feedback for PTZ gestures over
 * it. SetViewModel unhooks and disposes any previous view model, stores the new one and calls
 * UpdateBindings. UpdateBindings subscribes to the view model's PTZ and clear events, binds
 * header, footer and overlay widgets one way to view model properties through converters, and
 * registers VideoFrameHandler as the frame sink. Each frame then passes through VideoFrameHandler,
 * UpdateVideoBitmap and UpdateContentDescription. m_lock serializes Clear, SetViewModel,
 * UpdateVideoBitmap and UpdateContentDescription. Subclasses add their own bindings through
 * UpdateDeviceSpecificBindings, which runs near the end of UpdateBindings.
 */
using System;
using System.Drawing;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Color = Android.Graphics.Color;
using Point = Android.Graphics.Point;
using Lantedor.Mobile.Core.Android.Mvvm;
using Lantedor.Mobile.Core.Logging;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;
using Java.Interop;
using SlidingPaneLayout = Android.Support.V4.Widget.SlidingPaneLayout;
using Console = System.Console;

namespace Lantedor.Sollarel.Android.Core
{
    public abstract partial class LivePtzTileLayout : LinearLayout, ILivePtzTileLayout
    {
        /// <summary>
        /// Every public constructor passes its context to Initialize, so all three ways of building
        /// the tile from managed code share one setup path.
        /// </summary>
        public LivePtzTileLayout(Context context) : base(context)
        {
            Initialize(context);
        }

        public LivePtzTileLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public LivePtzTileLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }
        
        /// <summary>
        /// Xamarin.Android uses this constructor to wrap an existing Java peer. It does not call
        /// Initialize.
        /// </summary>
        protected LivePtzTileLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        #region Widgets

        /// <summary>
        /// The dead zone is given in density-independent pixels. m_swipeDrawableDeadZonePixels is
        /// the matching field named for pixels.
        /// </summary>
        private const int SwipeDrawableDeadZoneDp = 10;

        //Top controls
        protected ImageButton m_addBookmarkButton;
        protected ImageButton m_snapshotButton;
        protected ImageButton m_stopPtzModeButton;

        //Middle controls
        protected ImageButton m_bigPlayButton;

        //Bottom controls
        protected TextView m_cameraNameTextView;
        protected ImageView m_entityImageView;
        protected ImageView m_entitySyncImageView;
        protected TextView m_errorMessage;
        protected RelativeLayout m_errorMessageLayout;
        protected TextView m_frameResolutionTextView;
        protected ImageButton m_digitalZoomButton;
        protected ProgressBar m_progressImage;
        protected RelativeLayout m_progressMessageLayout;
        protected TextView m_progressMessageTextView;
        protected RelativeLayout m_tileContentLayout;
        private Drawable m_tileHeaderBackground;
        protected RelativeLayout m_tileFooterControlsLayout;
        protected LinearLayout m_tileHeaderControlsLayout;
        private Drawable m_tileHeaderControlsBackground;
        protected RelativeLayout m_tileHeaderLayout;
        protected ImageView m_videoFrameView;
        protected ZoomLevelView m_zoomLevel;

        //PTZ overlay widgets
        protected ImageView m_ptzGesturesDrawableImageView;
        protected ImageView m_ptzPointerImageView;
        protected ProgressBar m_ptzProgressImage;
        protected TextView m_ptzSpeedTextView;
        /// <summary>
        /// The canvas draws into this bitmap. DrawZoomCircleForPtzPinch replaces both together when
        /// the measured size changes, and Dispose releases both.
        /// </summary>
        private Bitmap m_ptzGesturesDrawable;
        private Canvas m_ptzGesturesDrawableCanvas;
        private string m_ptzPanTiltIndicatorText;
        /// <summary>
        /// These are the captions that DrawZoomCircleForPtzPinch puts in m_ptzSpeedTextView, chosen
        /// by the sign of the zoom speed.
        /// </summary>
        private string m_ptzZoomInIndicatorText;
        private string m_ptzZoomOutIndicatorText;

        //This encapsulates lazy but thread-safe initialization of dimensions.
        private Lazy<int> m_lazyPtzZoomCircleRadius;
        /// <summary>
        /// DrawZoomCircleForPtzPinch reads these sizes on every redraw. The Initialize* methods in
        /// the last region return the matching dimension resources in pixels.
        /// </summary>
        private Lazy<int> m_lazyPtzZoomCircleStroke;
        private Lazy<int> m_lazyPtzZoomPlusSize;
        private Lazy<float> m_lazyPtzZoomPlusStroke;

        #endregion Widgets

        #region Converters

        /// <summary>
        /// UpdateBindings passes these converters to BindOneWay. They turn StateType or DigitalZoom
        /// into each widget's Visibility or Enabled value.
        /// </summary>
        protected CameraTileStateEnableConverter m_addBookmarkButtonConverter;
        protected CameraTileStateVisibilityConverter m_bigPlayButtonVisibilityConverter;
        protected CameraTileStateEnableConverter m_videoFrameDependentControlConverter;
        private BooleanVisibilityConverter m_zoomLevelVisibilityConverter;
        private BooleanVisibilityConverter m_stopPtzModeVisibilityConverter;
        protected BooleanVisibilityConverter m_frameResolutionVisibilityConverter;
        private BooleanVisibilityConverter m_digitalZoomButtonVisibilityConverter;
        private CameraTileStateEnableConverter m_digitalZoomButtonEnableConverter;

        #endregion Converters

        #region Properties

        /// <summary>
        /// This is null until SetViewModel runs, and again after ClearViewModel or Dispose. Most
        /// callers in this class test it before use.
        /// </summary>
        public ILivePtzCameraTileViewModelWrapper ViewModel => m_viewModel;

        protected ILivePtzCameraTileViewModelWrapper m_viewModel;
        private CameraTileStateErrorConverter m_cameraErrorMessageConverter;
        private CameraTileStateMessageConverter m_cameraStateMessageConverter;
        private CameraTileStateVisibilityConverter m_errorLayoutVisibilityConverter;

        /// <summary>
        /// Holds the pixel bounds of the last frame received, or null before the first frame.
        /// OnSizeChanged sends it again with the new view bounds so the digital zoom mapping
        /// follows resizes.
        /// </summary>
        private RectF m_currentFrameSourceRect;
        /// <summary>
        /// These cache the inputs of the last content description, so it is rebuilt only when the
        /// entity or the streaming flag changes, not on every frame.
        /// </summary>
        private IEntity m_previousContentDescriptionEntity;
        private bool m_previousContentDescriptionStreaming;
        private CameraTileStateVisibilityConverter m_progressLayoutVisibilityConverter;
        private CameraTileStateVisibilityConverter m_progressVisibilityConverter;
        private float m_swipeDrawableDeadZonePixels;
        /// <summary>
        /// The lock covers view model swaps, Clear and bitmap updates. VideoFrameHandler reads
        /// ViewModel and m_currentFrameSourceRect before it takes the lock.
        /// </summary>
        private readonly object m_lock = new object();

        #endregion Properties

        #region Disposable management

        /// <summary>
        /// Set once at the end of Dispose. After that, VideoFrameHandler drops frames and the
        /// digital zoom BindAction stops applying matrices.
        /// </summary>
        protected bool m_disposed;

        /// <summary>
        /// Disposal runs only once. Widgets with click or cancel handlers are unhooked before they
        /// are disposed, so the tile's handlers no longer stay attached to the released views.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Clear must run before the widgets are released, because it sets the
                    // visibility of m_tileContentLayout and disposes the view model with its event
                    // hooks.
                    Clear();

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

                // This also runs on the finalizer path. There, with disposing false, the
                // references are only dropped and the Java peers are not called.
                m_viewModel = null;

                m_addBookmarkButton = null;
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
                m_frameResolutionTextView = null;
                m_digitalZoomButton = null;
                m_zoomLevel = null;

                // Set last, so a second Dispose call goes straight to base.Dispose.
                m_disposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The finalizer takes the disposing-false path, so only the references are cleared and no
        /// widget is touched.
        /// </summary>
        ~LivePtzTileLayout()
        {
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        #endregion Disposable management

        #region Abstract Methods

        protected abstract void SpecializedInitialize(Context context);

        /// <summary>
        /// UpdateBindings calls this with the same binding set it has just filled, after the shared
        /// bindings and before the view size is reported.
        /// </summary>
        protected abstract void UpdateDeviceSpecificBindings(IBindingSet<LivePtzCameraTileViewModelWrapper> bindingSet);

        #endregion Abstract Methods

        #region Event handlers

        /// <summary>
        /// After resuming, the current tile size is sent so the player sizes the stream for this
        /// view.
        /// </summary>
        protected virtual void OnBigPlayButtonClicked(object sender, EventArgs args)
        {
            m_viewModel.ResumeStreamCommand.Execute();
            m_viewModel.SetCurrentViewSize(Width, Height);
        }

        /// <summary>
        /// If a frame has arrived, the zoom mapping is refreshed. For example, a 1920x1080 frame
        /// and a resize to 800x450 send (0,0,1920,1080) with (0,0,800,450). The view size goes to
        /// the player in every case.
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            var viewModel = ViewModel;
            if (viewModel == null)
            {
                return;
            }

            if (m_currentFrameSourceRect != null)
            {
                viewModel.SetDigitalZoomViewParams(m_currentFrameSourceRect, new RectF(0, 0, w, h));
            }

            //Update size in player
            viewModel.SetCurrentViewSize(w, h);
        }

        /// <summary>
        /// The local copy keeps a concurrent ClearViewModel from nulling the field between the
        /// check and the Execute.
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
        /// Handler for the view model's ClearedTile event. It detaches the drawable, then disposes
        /// the video ImageView and leaves m_videoFrameView null.
        /// </summary>
        private void OnClearImageViewResources(object sender, EventArgs args)
        {
            //Dispose bitmap being displayed in ImageView
            // Keep this for now: m_videoFrameView.SetImageResource(null) forces a view layout invalidation (there is an extra redraw) m_videoFrameView.SetImageBitmap(null) was forcing a view layout invalidation as well (not sure why)
            m_videoFrameView.SetImageDrawable(null);
            m_videoFrameView.Dispose();
            m_videoFrameView = null;
        }

        /// <summary>
        /// Raised by the zoom level widget. It asks the view model to leave digital zoom.
        /// </summary>
        private void OnDigitalZoomCancelled(object sender, EventArgs e)
        {
            m_viewModel.LeaveDigitalZoomCommand.Execute();
        }

        /// <summary>
        /// Called by the BindAction on DigitalZoomParams. It applies the view model's transform
        /// straight to the video ImageView.
        /// </summary>
        private void OnDigitalZoomChanged(DigitalZoomArgs zoomParams)
        {
            m_videoFrameView.ImageMatrix = zoomParams.DigitalZoomMatrix;
        }

        /// <summary>
        /// Starts digital zoom only if it is not already active and the tile is streaming. A tap
        /// while zoomed, paused or in error does nothing.
        /// </summary>
        private void OnDigitalZoomClicked(object sender, EventArgs args)
        {
            if (!ViewModel.DigitalZoom && m_viewModel.StateType == CameraTileStateType.Streaming)
            {
                m_viewModel.StartDigitalZoomCommand.Execute();
            }
        }

        /// <summary>
        /// A cancelled gesture and a completed command (below) clear all PTZ overlays the same way.
        /// </summary>
        private void OnPtzCommandCancelled()
        {
            HideAllPtzVisualCues();
        }

        private void OnPtzCommandSent(PtzCommand command)
        {
            HideAllPtzVisualCues();
        }

        private void OnPtzGestureInProgress(PtzGesture gesture, Rectangle ptzSurface, ScreenPointerMovement finger1, ScreenPointerMovement finger2)
        {
            //Do not call HideAllPtzVisualCues() here because it calls SetImageBitmap(null) internally and flashes the screen black
            //(last drawn content is erased). We need SetImageBitmap to always be called with an actual drawable.
            switch (gesture)
            {
                // Only a pinch gets live feedback. Other gestures leave the overlay as it was.
                case PtzGesture.Pinch:
                    DrawZoomCircleForPtzPinch(ptzSurface, finger1, finger2);
                    break;
            }
        }

        /// <summary>
        /// Runs just before a command is sent. Old cues are hidden first so they do not mix with
        /// the new ones. Center-and-click puts crosshairs and a spinner at the first touch, a zoom
        /// redraws the circle with a spinner, and any other command only clears nothing and draws
        /// nothing.
        /// </summary>
        private void OnSendingPtzCommand(PtzCommand command, Rectangle ptzSurface, ScreenPointerMovement finger1, ScreenPointerMovement finger2)
        {
            switch (command)
            {
                case PtzCommand.CenterAndClick:
                {
                    HideAllPtzVisualCues();

                    if (finger1 != null)
                    {
                        DrawCrosshairsForPtzCenterAndClick(finger1);
                    }
                    break;
                }
                case PtzCommand.Zoom:
                {
                    HideAllPtzVisualCues();

                    if (finger1 != null && finger2 != null)
                    {
                        DrawZoomCircleForPtzPinch(ptzSurface, finger1, finger2, true);
                    }
                    break;
                }
            }
        }

        private void OnSnapshotButtonClicked(object sender, EventArgs e)
        {
            m_viewModel.SaveSnapshotCommand.Execute();
        }

        private void OnStopPtzModeButtonClicked(object sender, EventArgs e)
        {
            m_viewModel.StopPtzModeCommand.Execute();
        }

        #endregion Event handlers

        #region Public Methods

        /// <summary>
        /// The view model's events are detached and it is disposed, but m_viewModel stays assigned.
        /// The Disposed check keeps a second Clear from disposing it again, and the content area is
        /// hidden in every case.
        /// </summary>
        public void Clear()
        {
            lock (m_lock)
            {
                if (ViewModel != null && !ViewModel.Disposed)
                {
                    ViewModel.ClearedTile -= OnClearImageViewResources;
                    ViewModel.PtzCommandSent -= OnPtzCommandSent;
                    ViewModel.SendingPtzCommand -= OnSendingPtzCommand;
                    ViewModel.PtzGestureInProgress -= OnPtzGestureInProgress;
                    ViewModel.PtzCommandCancelled -= OnPtzCommandCancelled;
                    ViewModel.Dispose();
                }
                m_tileContentLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// A view model must be set, because m_viewModel is dereferenced without a check. This
        /// drops the bindings and the reference but does not detach the event handlers.
        /// </summary>
        public void ClearViewModel()
        {
            m_viewModel.ClearBindingSet();
            m_viewModel = null;
        }

        /// <summary>
        /// Binding through this overload always starts the stream.
        /// </summary>
        public void SetViewModel(ITileViewModelWrapper viewModel)
        {
            SetViewModel(viewModel, true);
        }

        /// <summary>
        /// Throws ArgumentNullException for null and ArgumentException if the wrapper is not a PTZ
        /// camera wrapper. Under the lock, the previous view model is unhooked and disposed unless
        /// it is already disposed, even when the same instance is passed again.
        /// </summary>
        public void SetViewModel(ITileViewModelWrapper viewModel, bool startStream)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            var genericCameraViewModel = viewModel as ILivePtzCameraTileViewModelWrapper;
            if (genericCameraViewModel == null)
            {
                throw new ArgumentException("Type mismatch between View and ViewModelWrapper", nameof(viewModel));
            }

            lock (m_lock)
            {
                if (ViewModel != null && !ViewModel.Disposed)
                {
                    m_viewModel.ClearedTile -= OnClearImageViewResources;
                    m_viewModel.PtzCommandSent -= OnPtzCommandSent;
                    m_viewModel.SendingPtzCommand -= OnSendingPtzCommand;
                    m_viewModel.PtzGestureInProgress -= OnPtzGestureInProgress;
                    m_viewModel.PtzCommandCancelled -= OnPtzCommandCancelled;
                    ViewModel.Dispose();
                }

                m_viewModel = genericCameraViewModel;

                // Bindings, event hooks and the frame handler are in place before Resume, so the
                // first frames and state changes reach the widgets.
                UpdateBindings();

                if (startStream)
                {
                    m_viewModel.Resume();
                }
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Centers the pointer on where the first finger landed. For example, a 48x48 pointer at
        /// touch (300,200) gets margins left 276 and top 176. The size comes from the current
        /// layout parameters, so the centering math needs fixed pixel sizes there.
        /// </summary>
        private void DrawCrosshairsForPtzCenterAndClick(ScreenPointerMovement finger1)
        {
            var width = m_ptzPointerImageView.LayoutParameters.Width;
            var height = m_ptzPointerImageView.LayoutParameters.Height;

            var layoutParams = new RelativeLayout.LayoutParams(width, height);
            var left = finger1.StartPosition.X - (width/2);
            var top = finger1.StartPosition.Y - (height/2);
            layoutParams.SetMargins(left, top, 0, 0);
            m_ptzPointerImageView.LayoutParameters = layoutParams;
            m_ptzPointerImageView.Visibility = ViewStates.Visible;

            //Copy the same margins to the progress image
            layoutParams = new RelativeLayout.LayoutParams(width, height);
            layoutParams.SetMargins(left, top, 0, 0);
            m_ptzProgressImage.LayoutParameters = layoutParams;
            m_ptzProgressImage.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Redraws the whole pinch overlay into one bitmap: a filled disc, a ring, a minus sign, a
        /// vertical bar when zooming in that turns the minus into a plus, and a caption. Each step
        /// draws again from scratch on a cleared canvas.
        /// </summary>
        private void DrawZoomCircleForPtzPinch(Rectangle ptzSurface, ScreenPointerMovement finger1, ScreenPointerMovement finger2, bool showProgress = false)
        {
            //Make sure ptzgesturesdrawable_imageview has an image fit to the current measured size of the screen.
            if (m_ptzGesturesDrawable == null)
            {
                // ARGB_8888 keeps an alpha channel, so untouched pixels stay transparent over the
                // video.
                m_ptzGesturesDrawable = Bitmap.CreateBitmap(MeasuredWidth, MeasuredHeight, Bitmap.Config.Argb8888);
                m_ptzGesturesDrawableCanvas = new Canvas(m_ptzGesturesDrawable);
            }
            else if (m_ptzGesturesDrawable != null)
            {
                if (m_ptzGesturesDrawable.Width == MeasuredWidth && m_ptzGesturesDrawable.Height == MeasuredHeight)
                {
                    //What's there is what we needed.
                    //Do nothing.
                }
                else
                {
                    //Current canvas isn't the right size.
                    m_ptzGesturesDrawable.Dispose();
                    m_ptzGesturesDrawableCanvas.Dispose();

                    m_ptzGesturesDrawable = Bitmap.CreateBitmap(MeasuredWidth, MeasuredHeight, Bitmap.Config.Argb8888);
                    m_ptzGesturesDrawableCanvas = new Canvas(m_ptzGesturesDrawable);
                }
            }
            m_ptzGesturesDrawableImageView.SetImageBitmap(m_ptzGesturesDrawable);

            //Clear the canvas before drawing another frame.
            m_ptzGesturesDrawableCanvas.DrawColor(Color.Transparent, PorterDuff.Mode.Clear);

            // The sign of the speed picks zoom in (positive) or zoom out (zero or negative). Its
            // size scales the plus stroke below.
            var speed = PtzMathUtils.GetZoomSpeed(ptzSurface, finger1, finger2);
            //Hard-coded values below should probably become class properties.
            var minCircleSize = (int)Math.Sqrt(75 * 75 + 75 * 75);

            var centerX = MeasuredWidth/2;
            var centerY = MeasuredHeight/2;
            var circleRadius = m_lazyPtzZoomCircleRadius.Value - (m_lazyPtzZoomCircleStroke.Value/2); //- less than half the width of the circle because we want to overlap the circle's stroke
            // This takes the absolute value of round(plusStroke * speed / 106). For example, a
            // stroke of 6 with speed 50 or -50 gives 300/106 ≈ 2.83, which rounds to 3. Speed 0
            // gives width 0, which Android draws as a hairline.
            var plusThickness = Math.Abs(Convert.ToInt32(Math.Round((double) (m_lazyPtzZoomPlusStroke.Value*speed/minCircleSize))));

            //draw circle
            var circleColor = Context.Resources.GetColor(Resource.Color.lantedor_mobile_kindawhite_66Percent);
            var circleBackgroundColor = Context.Resources.GetColor(Resource.Color.lantedor_mobile_redwine_60Percent);
            var plusColor = Context.Resources.GetColor(Resource.Color.lantedor_mobile_kindawhite_100Percent);

            var circlePaint = new Paint(PaintFlags.AntiAlias)
            {
                StrokeWidth = m_lazyPtzZoomCircleStroke.Value,
                Color = circleColor
            };
            circlePaint.SetStyle(Paint.Style.Stroke);

            var circleBackgroundPaint = new Paint(PaintFlags.AntiAlias)
            {
                StrokeWidth = m_lazyPtzZoomCircleStroke.Value,
                Color = circleBackgroundColor         
            };
            circleBackgroundPaint.SetStyle(Paint.Style.Fill);
            // The fill is drawn first with the reduced radius, then the ring at the full radius on
            // top, so the ring covers the edge of the fill.
            m_ptzGesturesDrawableCanvas.DrawCircle(centerX, centerY, circleRadius, circleBackgroundPaint);
            m_ptzGesturesDrawableCanvas.DrawCircle(centerX, centerY, m_lazyPtzZoomCircleRadius.Value, circlePaint);

            //draw zoom intent. Zoom in for example could be a + symbol and zoom out a - symbol
            var plusPaint = new Paint(PaintFlags.AntiAlias)
            {
                StrokeWidth = plusThickness,
                Color = plusColor
            };
            plusPaint.SetStyle(Paint.Style.Stroke);

            //note: draw plus icon from top->bottom and left->right and a minus icon only from left->right
            var plusSize = m_lazyPtzZoomPlusSize.Value;
            var topPoint = new Point(centerX, centerY - plusSize);
            var bottomPoint = new Point(centerX, centerY + plusSize);
            var leftPoint = new Point(centerX - plusSize, centerY);
            var rightPoint = new Point(centerX + plusSize, centerY);

            // The vertical bar is drawn only for a positive speed. The horizontal bar below is
            // always drawn, so the result is a plus for zoom in and a minus otherwise.
            if (speed > 0)
            {
                //draw plus sign
                var plusPath = new Path();
                plusPath.MoveTo(topPoint.X, topPoint.Y);
                plusPath.LineTo(bottomPoint.X, bottomPoint.Y);
                m_ptzGesturesDrawableCanvas.DrawPath(plusPath, plusPaint);
            }

            //Draw minus sign
            var minusPath = new Path();
            minusPath.MoveTo(leftPoint.X, leftPoint.Y);
            minusPath.LineTo(rightPoint.X, rightPoint.Y);
            m_ptzGesturesDrawableCanvas.DrawPath(minusPath, plusPaint);

            //draw zoom in out text above the drawing
            if (speed > 0)
            {
                m_ptzSpeedTextView.Text = m_ptzZoomInIndicatorText;
            }
            else
            {
                m_ptzSpeedTextView.Text = m_ptzZoomOutIndicatorText;
            }
            m_ptzSpeedTextView.Visibility = ViewStates.Visible;
            // Measure(0,0) asks for the text view's natural size with UNSPECIFIED constraints.
            m_ptzSpeedTextView.Measure(0, 0);

            // The caption box is a square with sides of two radii. Its top edge sits halfway
            // between the circle's top and center. For example, a 1080x720 tile with radius 60 has
            // center (540,360), left 480 and top 330.
            var wordsParams = new RelativeLayout.LayoutParams(m_lazyPtzZoomCircleRadius.Value*2, m_lazyPtzZoomCircleRadius.Value*2);
            var left = centerX - m_lazyPtzZoomCircleRadius.Value;
            var top = centerY - m_lazyPtzZoomCircleRadius.Value/2;                    
            wordsParams.SetMargins(left, top, 0, 0);
            m_ptzSpeedTextView.LayoutParameters = wordsParams;
           
            // The spinner keeps its own laid-out size and is centered on the circle's center.
            if (showProgress)
            {
                //Move the progress image at the same location as the pinch/zoom circle
                var progressParams = new RelativeLayout.LayoutParams(m_ptzProgressImage.LayoutParameters.Width, m_ptzProgressImage.LayoutParameters.Height);
                left = centerX - progressParams.Width/2;
                top = centerY - progressParams.Height/2;
                progressParams.SetMargins(left, top, 0, 0);
                m_ptzProgressImage.LayoutParameters = progressParams;
                m_ptzProgressImage.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Each widget is checked for null, so this can run during or after disposal. Clearing the
        /// overlay bitmap is what causes the black flash described in OnPtzGestureInProgress.
        /// </summary>
        private void HideAllPtzVisualCues()
        {
            if (m_ptzPointerImageView != null)
            {
                m_ptzPointerImageView.Visibility = ViewStates.Gone;
            }
            if (m_ptzProgressImage != null)
            {
                m_ptzProgressImage.Visibility = ViewStates.Gone;
            }
            if (m_ptzSpeedTextView != null)
            {
                m_ptzSpeedTextView.Visibility = ViewStates.Gone;
            }
            m_ptzGesturesDrawableImageView?.SetImageBitmap(null);
        }

        /// <summary>
        /// Binds a newly set view model. It requires the video view, the header and footer widgets
        /// and the entity to be present, but the snapshot button may be absent.
        /// </summary>
        private void UpdateBindings()
        {
            if (ViewModel != null)
            {
                var entity = ViewModel.Entity;

                m_viewModel.ClearedTile += OnClearImageViewResources;
                m_viewModel.PtzCommandSent += OnPtzCommandSent;
                m_viewModel.SendingPtzCommand += OnSendingPtzCommand;
                m_viewModel.PtzGestureInProgress += OnPtzGestureInProgress;
                m_viewModel.PtzCommandCancelled += OnPtzCommandCancelled;

                UpdateVideoBitmap(null, null);
                HideAllPtzVisualCues();

                // The entity is dereferenced without a null check here, unlike in
                // UpdateContentDescription.
                var entityIconId = entity.GetIconResourceId();

                m_entityImageView.SetImageResource(entityIconId);

                if (entity.IsSynchronized)
                {
                    m_entitySyncImageView.Visibility = ViewStates.Visible;
                }
                else
                {
                    m_entitySyncImageView.Visibility = ViewStates.Gone;
                }

                var bindingSet = m_viewModel.CreateBindingSet<LivePtzCameraTileViewModelWrapper>();

                m_cameraNameTextView.Text = m_cameraNameTextView.Text;
                bindingSet.BindOneWay(m_cameraNameTextView, txt => txt.Text, vm => vm.Title);

                m_progressMessageLayout.Visibility = m_progressMessageLayout.Visibility;
                bindingSet.BindOneWay(m_progressMessageLayout, obj => obj.Visibility, vm => vm.StateType, m_progressLayoutVisibilityConverter);

                m_progressImage.Visibility = m_progressImage.Visibility;
                bindingSet.BindOneWay(m_progressImage, obj => obj.Visibility, vm => vm.StateType, m_progressVisibilityConverter);

                m_progressMessageTextView.Text = m_progressMessageTextView.Text;
                bindingSet.BindOneWay(m_progressMessageTextView, txt => txt.Text, vm => vm.State, m_cameraStateMessageConverter);

                m_errorMessageLayout.Visibility = m_errorMessageLayout.Visibility;
                bindingSet.BindOneWay(m_errorMessageLayout, obj => obj.Visibility, vm => vm.StateType, m_errorLayoutVisibilityConverter);

                m_errorMessage.Text = m_errorMessage.Text;
                bindingSet.BindOneWay(m_errorMessage, txt => txt.Text, vm => vm.State, m_cameraErrorMessageConverter);

                if (m_snapshotButton != null)
                {
                    // Each click handler is removed before it is added, so repeated UpdateBindings
                    // calls never attach it twice.
                    m_snapshotButton.Click -= OnSnapshotButtonClicked;
                    m_snapshotButton.Click += OnSnapshotButtonClicked;

                    m_snapshotButton.Enabled = m_snapshotButton.Enabled;
                    bindingSet.BindOneWay(m_snapshotButton, ctrl => ctrl.Enabled, vm => vm.StateType, m_videoFrameDependentControlConverter);
                }

                m_bigPlayButton.Click -= OnBigPlayButtonClicked;
                m_bigPlayButton.Click += OnBigPlayButtonClicked;

                m_stopPtzModeButton.Click -= OnStopPtzModeButtonClicked;
                m_stopPtzModeButton.Click += OnStopPtzModeButtonClicked;
                m_stopPtzModeButton.Visibility = m_stopPtzModeButton.Visibility;
                bindingSet.BindOneWay(m_stopPtzModeButton, obj => obj.Visibility, vm => vm.DigitalZoom, m_stopPtzModeVisibilityConverter);

                m_addBookmarkButton.Click -= OnAddBookmark;
                m_addBookmarkButton.Click += OnAddBookmark;

                m_addBookmarkButton.Enabled = m_addBookmarkButton.Enabled;
                bindingSet.BindOneWay(m_addBookmarkButton, btn => btn.Enabled, vm => vm.StateType, m_addBookmarkButtonConverter);

                // From here on, frames arrive in VideoFrameHandler.
                m_viewModel.RegisterImageHandler(VideoFrameHandler);

                m_tileContentLayout.Visibility = ViewStates.Visible;
                m_videoFrameView.Visibility = ViewStates.Visible;

                // The touch listener is picked once here from the current DigitalZoom value.
                // Nothing in this method picks it again when that value changes.
                if (ViewModel.DigitalZoom)
                {
                    m_videoFrameView.SetOnTouchListener(ViewModel.DigitalZoomGesturesDetector);
                }
                else
                {
                    m_videoFrameView.SetOnTouchListener(ViewModel.PtzGesturesDetector);
                }

                m_bigPlayButton.Visibility = m_bigPlayButton.Visibility;
                bindingSet.BindOneWay(m_bigPlayButton, obj => obj.Visibility, vm => vm.StateType, m_bigPlayButtonVisibilityConverter);

                m_digitalZoomButton.Visibility = m_digitalZoomButton.Visibility;
                bindingSet.BindOneWay(m_digitalZoomButton, obj => obj.Visibility, vm => vm.DigitalZoom, m_digitalZoomButtonVisibilityConverter);

                m_digitalZoomButton.Enabled = m_digitalZoomButton.Enabled;
                bindingSet.BindOneWay(m_digitalZoomButton, obj => obj.Enabled, vm => vm.StateType, m_digitalZoomButtonEnableConverter);

                m_digitalZoomButton.Click -= OnDigitalZoomClicked;
                m_digitalZoomButton.Click += OnDigitalZoomClicked;

                // The predicate stops zoom matrices from being applied after the tile is disposed.
                bindingSet.BindAction<DigitalZoomArgs>(OnDigitalZoomChanged,
                    vm => vm.DigitalZoomParams,
                    () => !m_disposed);

                m_zoomLevel.Visibility = m_zoomLevel.Visibility;
                bindingSet.BindOneWay(m_zoomLevel, obj => obj.Visibility, vm => vm.DigitalZoom, m_zoomLevelVisibilityConverter);
                bindingSet.BindOneWay(m_zoomLevel, obj => obj.ZoomParams, vm => vm.DigitalZoomParams);

                m_zoomLevel.DigitalZoomCancelled -= OnDigitalZoomCancelled;
                m_zoomLevel.DigitalZoomCancelled += OnDigitalZoomCancelled;

                //Update with derived class
                UpdateDeviceSpecificBindings(bindingSet);

                //Update size in player
                ViewModel.SetCurrentViewSize(Width, Height);
                return;
            }
            // With no view model, only the content area is hidden.
            m_tileContentLayout.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Rebuilds the accessibility description only when the entity changes, the streaming flag
        /// changes, or there was no previous entity. On steady streaming every frame passes true,
        /// so only the first frame rebuilds it. A null entity is cached too, so the next real
        /// entity always rebuilds.
        /// </summary>
        private void UpdateContentDescription(bool streaming)
        {
            lock (m_lock)
            {
                var viewModel = ViewModel;
                if (viewModel != null)
                {
                    var entity = viewModel.Entity;
                    if (entity != null)
                    {
                        var createNew =
                            m_previousContentDescriptionEntity == null ||
                            m_previousContentDescriptionStreaming != streaming ||
                            m_previousContentDescriptionEntity != entity;

                        if (createNew)
                        {
                            m_videoFrameView.ContentDescription = ContentDescriptionBuilder.From(entity, false, streaming);
                        }
                    }

                    //Store state for next update
                    m_previousContentDescriptionEntity = entity;
                    m_previousContentDescriptionStreaming = streaming;
                }
                else
                {
                    // With no view model the cache is reset, so the next bound entity always gets
                    // a new description.
                    m_previousContentDescriptionEntity = null;
                    m_previousContentDescriptionStreaming = false;
                }
            }
        }

        /// <summary>
        /// Requires a view model, because m_viewModel is read without a check. A null bitmap blanks
        /// the view and marks the description as not streaming, and any bitmap marks it as
        /// streaming.
        /// </summary>
        private void UpdateVideoBitmap(Bitmap bitmap, VideoFrameData videoFrameData)
        {
            lock (m_lock)
            {
                if (!m_viewModel.IsLive && videoFrameData != null)
                {
                    var videoFrameTimestamp = videoFrameData.Timestamp.AddMinutes(videoFrameData.UtcOffset);
                    var formattedTimestamp = $"{videoFrameTimestamp.ToString("G")} ({videoFrameData.TimeZoneAbbreviation})";
                }

                //Update image bitmap
                m_videoFrameView.SetImageBitmap(bitmap);
                if (bitmap != null)
                {
                    //Active type
                    UpdateContentDescription(true);
                }
                else
                {
                    //Inactive type
                    UpdateContentDescription(false);
                }
            }
        }

        /// <summary>
        /// Frames are dropped after disposal or while the tile is not shown, meaning it is hidden
        /// itself, has a hidden ancestor or is not attached. Zoom parameters are sent only when
        /// frame dimensions change, for example from 1280x720 to 640x360, not on every frame.
        /// </summary>
        private void VideoFrameHandler(Bitmap bitmap, VideoFrameData videoFrameData)
        {
            if (!m_disposed && IsShown)
            {
                if (bitmap != null)
                {
                    var bitmapRect = new RectF(0, 0, bitmap.Width, bitmap.Height);
                    if (m_currentFrameSourceRect == null || !m_currentFrameSourceRect.Equals(bitmapRect))
                    {
                        m_currentFrameSourceRect = bitmapRect;
                        ViewModel.SetDigitalZoomViewParams(bitmapRect, new RectF(0, 0, Width, Height));
                    }
                }
                UpdateVideoBitmap(bitmap, videoFrameData);
            }
        }

        #endregion Private Methods

        #region Lazy initialization of Dimensions

        /// <summary>
        /// GetDimension returns the resource in pixels for the current density. Convert.ToInt32
        /// rounds half to even, so 30.5 gives 30 and 31.5 gives 32.
        /// </summary>
        private int InitializePtzZoomCircleRadius()
        {
            return Convert.ToInt32(Resources.GetDimension(Resource.Dimension.ptz_zoom_circle_radius));
        }

        private int InitializePtzZoomCircleStroke()
        {
            return Convert.ToInt32(Resources.GetDimension(Resource.Dimension.ptz_zoom_circle_stroke));
        }

        /// <summary>
        /// The plus stroke is kept as a float because it is scaled by the zoom speed before
        /// rounding.
        /// </summary>
        private float InitializePtzZoomPlusStroke()
        {
            return Resources.GetDimension(Resource.Dimension.ptz_zoom_plus_stroke);
        }

        private int InitializePtzZoomPlusSize()
        {
            return Convert.ToInt32(Resources.GetDimension(Resource.Dimension.ptz_zoom_plus_size));
        }

        #endregion Lazy initialization of Dimensions
    }
}
