/*
 * Connects a camera tile view to a CameraTileViewModel and turns each video frame it raises into
 * an Android Bitmap for a registered image handler on the UI thread. The constructor resolves
 * dependencies, builds the commands and attaches a view model, which is either reused through the
 * abstract RetrieveCameraTileViewModel or newly created as live, live overview or playback. Frame,
 * state and privilege events from the attached view model arrive under m_lock, and bitmaps are
 * reused through a small pool that has its own lock. Full screen, digital zoom start and stop
 * first detach the view model and then publish it on the request bus, so the receiver takes it
 * over. Stop reports abandoned streams, Resume reattaches or restarts streaming in the background,
 * and Dispose releases the view model and every bitmap.
 */
namespace Lantedor.Sollarel.Android.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Lantedor.Mobile.Core;
    using Lantedor.Mobile.Core.Android.Mvvm;
    using Lantedor.Mobile.Core.Diagnostics;
    using Lantedor.Mobile.Core.IoC;
    using Lantedor.Mobile.Core.Messaging;
    using Lantedor.Mobile.Core.RestApi;
    using Lantedor.ScMobile.Core;
    using Lantedor.ScMobile.Core.Common;
    using Lantedor.ScMobile.Core.Entities;
    using Lantedor.ScMobile.Core.RestCommands;
    using Lantedor.ScMobile.Core.Tracking;
    using Lantedor.Sollarel.Android.Core.Common;
    using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile;
    using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;
    using VideoFrameData = Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.VideoFrameData;
    using CameraTileStateBase = Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States.CameraTileStateBase;
    using CameraTileStateType = Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States.CameraTileStateType;
    using StateChangedEventArgs = Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.StateChangedEventArgs;
    using FrameReceivedEventArgs = Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.FrameReceivedEventArgs;
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Content.PM;
    using global::Android.Graphics;
    using global::Android.OS;
    using global::Android.Support.V4.Content;
    using global::Android.Widget;

    /// <summary>
    /// Base for tile wrappers that differ only in how an existing view model is found
    /// (RetrieveCameraTileViewModel) and in optional per-frame and post-init work
    /// (OnFrameReceivedEventSpecific, SpecializedInit). Fields m_lock and m_poolBitmaps are
    /// separate locks; when both are held, m_lock is taken first, as in OnFrameReceivedEvent.
    /// </summary>
    public abstract class CameraTileViewModelWrapper : ViewModelWrapperBase<CameraTileViewModelWrapper>
    {
        private const long MINIMUM_FREESPACE_BEFORE_SNAPSHOT = 2097152;

        /// <summary>
        /// The default jump to previous iwndow time
        /// </summary>
        public static readonly TimeSpan DefaultJumpBackForwardTime = TimeSpan.FromSeconds(15);

        /// <summary>
        /// The default abandonned time
        /// </summary>
        private readonly TimeSpan DefaultAbandonedTime = TimeSpan.FromSeconds(5);

        /// <summary>
        /// The object lock
        /// </summary>
        private readonly object m_lock = new object();

        /// <summary>
        /// The pool of bitmap.
        /// </summary>
        private readonly System.Collections.Generic.Queue<Bitmap> m_poolBitmaps = new System.Collections.Generic.Queue<Bitmap>();

        /// <summary>
        /// Handle of the action to change image
        /// </summary>
        protected Action<Bitmap, VideoFrameData> m_imageActionHandler;

        /// <summary>
        /// Current size of the view
        /// </summary>
        private Size m_currentViewSize;

        /// <summary>
        /// Digital zoom is on/off
        /// </summary>
        private bool m_digitalZoom;

        /// <summary>
        /// digital zoom gestures detector
        /// </summary>
        private DigitalZoomGesturesDetector m_digitalZoomGesturesDetector;

        /// <summary>
        /// FullScreen is on/off
        /// </summary>
        private bool m_fullScreen;

        /// <summary>
        /// last received frame
        /// </summary>
        private VideoFrameData m_lastFrameReceived;

        /// <summary>
        /// The frame resolution to display the text in view
        /// </summary>
        private string m_frameResolutionText = string.Empty;

        /// <summary>
        /// Manage digital zoom state
        /// </summary>
        protected readonly DigitalZoomStateMachine m_digitalZoomState = new DigitalZoomStateMachine();

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraTileViewModelWrapper"/> class.
        /// </summary>
        /// <param name="navigationProvider">Navigation provider</param>
        /// <param name="cameraSelectionProperty">Selection Properties</param>
        /// <param name="requestBus">Local Request bus</param>
        protected CameraTileViewModelWrapper(INavigationProvider navigationProvider, CameraSelectionProperties cameraSelectionProperty, IMessageBus requestBus)
            : base(navigationProvider)
        {
            if (cameraSelectionProperty == null)
            {
                throw new ArgumentNullException("cameraSelectionProperty");
            }

            if (requestBus == null)
            {
                throw new ArgumentNullException("requestBus");
            }

            // Runs before the view model is created, so properties marked [Dependency], such as
            // ScMobileTracker, are in place before any state or frame handler can use them.
            this.ResolveAllDependencies();

            this.CameraSelectionProperty = cameraSelectionProperty;
            this.Entity = cameraSelectionProperty.Entity;
            this.RequestBus = requestBus;

            // Each command wraps a private handler; Resume does its real work on a background
            // task, so the command returns at once.
            this.ResumeStreamCommand = new ViewCommand(this.Resume);
            this.ToggleFullScreenCommand = new ViewCommand(this.OnToggleFullScreenCommand);
            this.StartDigitalZoomCommand = new ViewCommand(this.OnStartDigitalZoomCommand);
            this.LeaveDigitalZoomCommand = new ViewCommand(this.OnLeaveDigitalZoomCommand);
            this.DisplayAddBookmarkDialogCommand = new ViewCommand(this.OnDisplayAddBookmarkDialogCommand);

            // The gesture detector and this wrapper share the same DigitalZoomStateMachine:
            // gestures drive the machine, and the machine's ZoomChanged and SingleTap events are
            // turned into property changes and DigitalZoomSingleTap below.
            this.m_digitalZoomGesturesDetector = new DigitalZoomGesturesDetector(this.m_digitalZoomState);

            this.m_digitalZoomState.ZoomChanged += this.OnDigitalZoomChanged;
            this.m_digitalZoomState.SingleTap += this.OnSingleTap;

            // Called from the base constructor, so the overridden RetrieveCameraTileViewModel and
            // SpecializedInit run before any derived constructor body has run; they can rely only
            // on field initializers in the derived class.
            this.InitializeViewModel();
        }

        /// <summary>
        /// Occurs when the cleared tile.
        /// </summary>
        public event EventHandler ClearedTile;

        /// <summary>
        /// Occurs when a single tap occurs in Digital Zoom mode.
        /// </summary>
        public event EventHandler DigitalZoomSingleTap;

        /// <summary>
        /// Gets the camera selection property
        /// </summary>
        public CameraSelectionProperties CameraSelectionProperty { get; protected set; }

        /// <summary>
        /// Gets a value indicating if it's digital Zoom is started
        /// </summary>
        public bool DigitalZoom
        {
            get
            {
                return this.m_digitalZoom;
            }

            set
            {
                // PropertyChanged is raised only on a real change, so setting the same value again
                // causes no rebinding.
                if (this.m_digitalZoom != value)
                {
                    this.m_digitalZoom = value;
                    this.RaisePropertyChanged("DigitalZoom");
                }
            }
        }

        /// <summary>
        /// Gets the digital zoom gestures detector
        /// </summary>
        public IDigitalZoomTouchListener DigitalZoomGesturesDetector
        {
            get { return this.m_digitalZoomGesturesDetector; }
        }

        /// <summary>
        /// Gets the digital zoom parameters.
        /// </summary>
        public DigitalZoomArgs DigitalZoomParams
        {
            get { return this.m_digitalZoomState.CurrentTransformationParams; }
        }

        /// <summary>
        /// Gets the set bookmark command
        /// </summary>
        public IViewCommand DisplayAddBookmarkDialogCommand { get; private set; }

        /// <summary>
        /// Gets a value indicating if the view model is disposed.
        /// </summary>
        public bool Disposed
        {
            get { return this.m_disposed; }
        }

        /// <summary>
        /// Gets the entity
        /// </summary>
        public IEntity Entity { get; private set; }

        /// <summary>
        /// Gets or sets the frame data
        /// </summary>
        public VideoFrameData FrameData
        {
            get
            {
                // Reads and writes go through m_lock so they never interleave with
                // OnFrameReceivedEvent, which sets this property while holding the same lock.
                lock (this.m_lock)
                {
                    return this.ViewModel.Frame;
                }
            }

            set
            {
                lock (this.m_lock)
                {
                    this.ViewModel.Frame = value;
                }

                // Raised after the lock is released, so listeners run without holding m_lock.
                this.RaisePropertyChanged("FrameData");
            }
        }

        /// <summary>
        /// Gets or sets the frame resolution
        /// </summary>
        public string FrameResolutionText
        {
            get
            {
                return this.m_frameResolutionText;
            }

            set
            {
                // A null assignment is stored as an empty string, so bindings never see null.
                this.m_frameResolutionText = value ?? string.Empty;
                this.RaisePropertyChanged("FrameResolutionText");
            }
        }

        /// <summary>
        /// Gets or a value indicating if the full screen is on
        /// </summary>
        public bool FullScreen
        {
            get
            {
                return this.m_fullScreen;
            }

            set
            {
                if (this.m_fullScreen != value)
                {
                    this.m_fullScreen = value;
                    this.RaisePropertyChanged("FullScreen");
                }
            }
        }

        /// <summary>
        /// Gets the last frame received
        /// </summary>
        public VideoFrameData LastFrameReceived
        {
            get
            {
                return this.m_lastFrameReceived;
            }
        }

        /// <summary>
        /// Gets the LeaveDigitalZoom command
        /// </summary>
        public IViewCommand LeaveDigitalZoomCommand { get; private set; }

        /// <summary>
        /// Gets the local request bus
        /// </summary>
        public IMessageBus RequestBus { get; private set; }

        /// <summary>
        /// Gets the resume stream command
        /// </summary>
        public IViewCommand ResumeStreamCommand { get; private set; }

        /// <summary>
        /// Determines if the frame resolution text is visible
        /// </summary>
        public bool ShowFrameResolution
        {
            get
            {
                var viewModel = ViewModel;

                // With no attached view model, for example between a detach and the next attach,
                // the text is reported as hidden.
                return viewModel?.ShowFrameResolution ?? false;
            }

            set { /*The logical tiles synchronize from the single view*/ }
        }

        /// <summary>
        /// Gets the StartDigitalZoom command
        /// </summary>
        public IViewCommand StartDigitalZoomCommand { get; private set; }

        /// <summary>
        /// Gets the current state of the tile
        /// </summary>
        public CameraTileStateBase State
        {
            get
            {
                lock (this.m_lock)
                {
                    return this.ViewModel?.CameraTileState;
                }
            }
        }

        /// <summary>
        /// Gets the current state type of the tile.
        /// State Properties Notify on state changed events.
        /// </summary>
        public CameraTileStateType StateType
        {
            get
            {
                lock (this.m_lock)
                {
                    var viewModel = this.ViewModel;

                    // None stands for "no view model attached" as well as the view model's own
                    // None state.
                    return viewModel == null ? CameraTileStateType.None : viewModel.StateType;
                }
            }
        }

        /// <summary>
        /// Gets the TimeZone helper
        /// </summary>
        public TimeZoneHelper TimeZoneHelper
        {
            get
            {
                /*
                 * Make sure the server image info has been received and 
                 * that the time zone is not null or empty
                 */
                if (this.ViewModel.ServerSideTimeZoneInfoAvailable
                    && !string.IsNullOrEmpty(this.ViewModel.CameraTimeZoneId))
                {
                    return this.ViewModel.TimeZoneHelper;
                }

                // Null until the server side time zone information has arrived and the camera has
                // a non-empty time zone id; callers must allow for this.
                return null;
            }
        }

        /// <summary>
        /// Gets the tile title
        /// </summary>
        public string Title
        {
            get
            {
                // The entity title is cut to at most 30 characters for the tile header.
                return this.Entity.GetTruncatedTitle(30);
            }
        }

        /// <summary>
        /// Gets the ToggleFullScreen command
        /// </summary>
        public IViewCommand ToggleFullScreenCommand { get; private set; }


        /// <summary>
        /// Gets a value indicating whether the current state is valid for an abandonned state
        /// </summary>
        protected bool IsValidAbandonedState
        {
            get
            {
                var stateType = this.StateType;
                return stateType != CameraTileStateType.Error
                    && stateType != CameraTileStateType.Error
                    && stateType != CameraTileStateType.Error
                    && stateType != CameraTileStateType.Error;
            }
        }

        /// <summary>
        /// Gets or sets the scMobile tracker
        /// </summary>
        [Dependency]
        protected IScMobileTracker ScMobileTracker { get; set; }

        /// <summary>
        /// Gets the view model state of the tile
        /// </summary>
        protected CameraTileViewModel ViewModel { get; set; }

        /// <summary>
        /// Gets or sets the current Bitmap
        /// </summary>
        private Bitmap CurrentFrameBitmap { get; set; }

        /// <summary>
        /// Creates a binding set for this presenter.
        /// </summary>
        /// <typeparam name="T">Type of the view model wrapper.</typeparam>
        /// <returns>The binding set</returns>
        public new IBindingSet<T> CreateBindingSet<T>()
            where T : CameraTileViewModelWrapper
        {
            return base.CreateBindingSet<T>();
        }

        public virtual CameraTileViewModel DetachViewModel()
        {
            // Not locked here; callers that need it atomic, such as Dispose and
            // InitializeViewModel, already hold m_lock. The returned view model is no longer
            // referenced by the wrapper, so the caller owns it and must dispose it or pass it on.
            var currentVm = ViewModel;
            // The property is cleared before the handlers are removed, so StateType and State
            // report no view model from this point.
            ViewModel = null;

            if (currentVm != null)
            {
                Logger.TraceInformation("Detach ViewModel for camera: {0}", currentVm.Camera.Guid);

                // Detach the event handlers for good measure.
                currentVm.FrameReceivedEvent -= this.OnFrameReceivedEvent;
                currentVm.StateChangedEvent -= this.OnStateChangedEvent;
            }

            // Null when nothing was attached, which callers handle with null checks or pass on in
            // events as is.
            return currentVm;
        }

        /// <summary>
        /// Lets a caller refresh the resolution text from a bitmap it already has, through the same
        /// ShowFrameResolution check used for each decoded frame.
        /// </summary>
        public void ForceFrameResolutionUpdate(Bitmap lastFrameBitmap)
        {
            this.UpdateFrameResolutionText(lastFrameBitmap);
        }

        /// <summary>
        /// Initialize the digital with the given data coming from the one in the single view
        /// </summary>
        /// <param name="initData">The data to use</param>
        public virtual void InitializeDigitalZoom(DigitalZoomState initData)
        {
            // DigitalZoom is set first, because SetCurrentViewSize and OnStateChangedEvent stop
            // applying view-sized resolutions once it is true.
            this.DigitalZoom = true;
            this.m_digitalZoomState.Initialize(initData);

            var viewModel = this.ViewModel;
            if (viewModel != null)
            {
                // In digital zoom the stream is switched to the camera's maximum resolution so
                // zoomed areas keep detail; failures of the asynchronous apply are only logged.
                viewModel.UpdateResolutionToMaximumCameraResolution();
                viewModel.ApplyStreamResolution().ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Registers an image handler for new bitmap image received
        /// </summary>
        /// <param name="action">Action to protorm</param>
        public void RegisterImageHandler(Action<Bitmap, VideoFrameData> action)
        {
            // Written under m_lock so OnFrameReceivedEvent, which copies the handler under the
            // same lock, sees either the old or the new handler and never a half-way state.
            lock (this.m_lock)
            {
                this.m_imageActionHandler = action;
            }
        }

        /// <summary>
        /// Restart stream for the cam.
        /// </summary>
        public void Resume()
        {
            // The size is copied before the task starts, so the background resume uses the view
            // size as it was when Resume was called.
            var size = this.m_currentViewSize;

            // ResumeStreaming runs off the calling thread; a fault is logged by the continuation
            // and does not propagate.
            Task.Run(() => this.ResumeStreaming(size)).ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Entry point for width and height changed/set
        /// </summary>
        /// <param name="width">Window width</param>
        /// <param name="height">Window height</param>
        public void SetCurrentViewSize(int width, int height)
        {
            // Zero or negative sizes, such as those reported before layout, are ignored. For
            // example, 0 x 480 does nothing, while 640 x 480 continues.
            if (width > 0 && height > 0)
            {
                var size = new Size(width, height);
                var viewModel = this.ViewModel;

                if (viewModel == null)
                {
                    // Without a view model the size is not stored either, so the first valid size
                    // after an attach is handled as new.
                    return;
                }

                // The first valid size is always stored; later sizes are stored only when they
                // differ, so 640 x 480 followed by 640 x 480 triggers one update, not two.
                if (this.m_currentViewSize == null)
                {
                    this.m_currentViewSize = size;
                    // The stream resolution follows the view only while streaming is active and
                    // digital zoom is off, since digital zoom uses the maximum camera resolution.
                    if (viewModel.IsActive && !this.DigitalZoom)
                    {
                        viewModel.UpdateStreamResolution(size);
                    }
                }
                else if (!this.m_currentViewSize.Equals(size))
                {
                    this.m_currentViewSize = size;
                    if (viewModel.IsActive && !this.DigitalZoom)
                    {
                        viewModel.UpdateStreamResolution(size);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the digital zoom view parameters.
        /// </summary>
        /// <param name="fullFrameSourceRect">The full initial video frame source rectangle</param>
        /// <param name="viewDestinationRect">The view destination rectangle.</param>
        public void SetDigitalZoomViewParams(RectF fullFrameSourceRect, RectF viewDestinationRect)
        {
            // The rectangles always go to the state machine so zoom math stays correct even when
            // zoom is off; the stream resolution changes only when zoom is on.
            this.m_digitalZoomState.SetDigitalZoomViewParams(fullFrameSourceRect, viewDestinationRect);

            var viewModel = this.ViewModel;
            if (viewModel != null && this.DigitalZoom)
            {
                viewModel.UpdateResolutionToMaximumCameraResolution();
                viewModel.ApplyStreamResolution().ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Stop the stream
        /// </summary>
        public virtual void Stop()
        {
            // Reading ViewModel once keeps the whole method on the same instance even if another
            // thread detaches it meanwhile.
            var viewModel = this.ViewModel;

            if (viewModel != null)
            {
                var streamingDuration = viewModel.StreamingDuration;

                // A stream counts as abandoned only after at least DefaultAbandonedTime (5 s)
                // with no frame ever received, and only when the tile is not in an error state.
                // For example, 7 s on a live stream with no frame sends a live-abandoned event; a
                // 3 s stream sends nothing.
                if (streamingDuration >= this.DefaultAbandonedTime &&
                    this.LastFrameReceived == null &&
                    this.IsValidAbandonedState)
                {
                    if (viewModel.IsLive)
                    {
                        this.ScMobileTracker.SendLiveStreamAbandonned(streamingDuration);
                    }
                    else
                    {
                        this.ScMobileTracker.SendPlaybackStreamAbandonned(streamingDuration);
                    }
                }

                viewModel.Dispose();
            }
        }

        public async Task UpdateResolution()
        {
            // Does nothing when no view model is attached.
            var viewModel = this.ViewModel;

            if (viewModel != null)
            {
                // The continuation logs a fault and completes normally, so awaiting this method
                // does not throw for a faulted apply.
                await viewModel.ApplyStreamResolution()
                    .ContinueWith(t => { if (t.IsFaulted) Logger.TraceError(t.Exception); });
            }
        }

        protected virtual void AttachViewModel(CameraTileViewModel viewModel)
        {
            // Takes over the given view model: any current one is detached first, so only one view
            // model at a time has this wrapper's handlers. The previous one is only detached here,
            // not disposed.
            Logger.TraceInformation("Enter Attach ViewModel for camera: {0}", viewModel.Camera.Guid);

            this.DetachViewModel();

            Logger.TraceInformation("Attach ViewModel for camera: {0}", viewModel.Camera.Guid);
            // Handlers are subscribed before ViewModel is set; an event raised in between finds
            // ViewModel still null.
            viewModel.FrameReceivedEvent += OnFrameReceivedEvent;
            viewModel.StateChangedEvent += OnStateChangedEvent;

            this.ViewModel = viewModel;
            // Seeded from the view model's current frame, so a reused view model that already
            // delivered a frame does not count as abandoned in Stop.
            this.m_lastFrameReceived = viewModel.Frame;
            // The gesture detector is synced with the new view model's state, because it only
            // learns of later states through OnStateChangedEvent.
            this.m_digitalZoomGesturesDetector.OnVideoStateChanged(viewModel.StateType);
        }

        /// <summary>
        /// Runs its cleanup only once, guarded by m_disposed, which base.Dispose is expected to
        /// set. Every step is inside one try, so an exception is logged and the remaining steps are
        /// skipped instead of propagating.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Try not to let an exception propagate when shutting down.
            if (!m_disposed)
            {
                try
                {
                    // The state machine events are removed first, so no zoom or tap handler runs
                    // during teardown.
                    this.m_digitalZoomState.SingleTap -= this.OnSingleTap;
                    this.m_digitalZoomState.ZoomChanged -= this.OnDigitalZoomChanged;

                    // m_lock keeps the detach and bitmap release from interleaving with a frame or
                    // state event being handled.
                    lock (this.m_lock)
                    {
                        if (this.ViewModel != null)
                        {
                            Logger.TraceDebug("Disposing CameraTileViewModelWrapper, Camera= {0}", this.Entity.Guid);

                            // Here the wrapper owns the detached view model, so it disposes it
                            // instead of handing it on.
                            var viewModel = this.DetachViewModel();
                            viewModel?.Dispose();
                        }

                        // The displayed bitmap is recycled to free its native pixel memory before
                        // the managed wrapper is disposed.
                        if (this.CurrentFrameBitmap != null)
                        {
                            this.CurrentFrameBitmap.Recycle();
                            this.CurrentFrameBitmap.Dispose();
                        }

                        this.CurrentFrameBitmap = null;
                    }

                    // Pooled bitmaps are released under the pool's own lock, taken after m_lock is
                    // released.
                    lock (this.m_poolBitmaps)
                    {
                        this.m_poolBitmaps.ForEach(bmp =>
                        {
                            bmp.Recycle();
                            bmp.Dispose();
                        });

                        this.m_poolBitmaps.Clear();
                    }

                    // ClearedTile is raised before base.Dispose, so listeners can still read the
                    // wrapper's state.
                    if (this.ClearedTile != null)
                    {
                        this.ClearedTile(this, null);
                    }

                    // Clearing the handler stops any later UI-thread callback path from reaching
                    // the view.
                    this.m_imageActionHandler = null;
                    base.Dispose(disposing);
                }
                catch (Exception e)
                {
                    Logger.TraceError("CameraViewModelWrapper dispose exception: " + e);
                }
            }
        }

        /// <summary>
        /// Called after each frame is processed, still under m_lock, with the frame as received,
        /// before any "n/a" patch.
        /// </summary>
        protected virtual void OnFrameReceivedEventSpecific(VideoFrameData videoFrameData)
        {
        }

        /// <summary>
        /// Runs under m_lock and raises a change for "Privileges" so bound views re-read
        /// privilege-dependent state.
        /// </summary>
        protected virtual void OnPrivilegesChangedEvent(object sender, EventArgs args)
        {
            lock (this.m_lock)
            {
                Logger.TraceDebug("CameraTileViewModelWrapper[{0}] - OnPrivilegesChangedEvent", this.ViewModel.Camera.Guid);

                this.RaiseExplicitPropertyChanged("Privileges");
            }
        }

        /// <summary>
        /// Saves the last received frame, cropped by the current digital zoom parameters and view
        /// size, under the entity name.
        /// </summary>
        protected void OnSaveSnapshotCommand()
        {
            // From API level 23 (M), write access to external storage is granted at run time, so
            // it is checked before each save.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                if (ContextCompat.CheckSelfPermission(this.NavigationProvider.CurrentContext,
                    global::Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted)
                {
                    // Permission already granted: the snapshot is saved at once on the calling
                    // thread.
                    SnapShotHelper.SaveSnapshot(this.NavigationProvider.CurrentContext, LastFrameReceived, DigitalZoomParams, this.m_currentViewSize, this.Entity.Name);
                }
                else
                {
                    // A permission request needs a BaseActivity; when the current context is not
                    // one, nothing is saved and no message is shown.
                    var activity = this.NavigationProvider.CurrentContext as Activity as BaseActivity;

                    if (activity != null)
                    {
                        var rndGen = new Random();
                        // A random request code below 0xFFFF tags this request so the callback can
                        // tell its own answer from others.
                        var currentRequestCode = rndGen.Next(0, 0xFFFF);

                        // The frame, zoom parameters, name and size are captured now, so the saved
                        // snapshot matches the moment of the command, not the moment the user
                        // answers.
                        var frameData = LastFrameReceived;
                        var digitalZoomParams = DigitalZoomParams;
                        var entityName = Entity.Name;
                        var viewSize = m_currentViewSize;

                        Action<int, string[], Permission[]> permissionResultAction = (requestCode, permissions, grantResults) =>
                        {
                            // Answers carrying another request code are ignored.
                            if (requestCode == currentRequestCode)
                            {
                                Logger.TraceInformation("Received response for Write permission request.");

                                // Exactly one granted result saves the snapshot; a denial or an
                                // unexpected result count shows a long toast instead.
                                if (grantResults.Length == 1 && grantResults[0] == Permission.Granted)
                                {
                                    SnapShotHelper.SaveSnapshot(this.NavigationProvider.CurrentContext, frameData, digitalZoomParams, viewSize, entityName);
                                }
                                else
                                {
                                    var outMessageRes = this.NavigationProvider.CurrentContext.Resources.GetString(Resource.String.MessageSnapshotStorageAccessDenied);
                                    Toast.MakeText(NavigationProvider.CurrentContext, outMessageRes, ToastLength.Long).Show();
                                }
                            }
                        };

                        activity.StartWritePermissionGainProcess(permissionResultAction, currentRequestCode);
                    }
                }
            }
            else
            {
                // We don't request permissions directly on API Levels below M. Instead, the permissions were requests at the app installation request 
                // Because the app manifest declared it.
                SnapShotHelper.SaveSnapshot(this.NavigationProvider.CurrentContext, LastFrameReceived, DigitalZoomParams, this.m_currentViewSize, this.Entity.Name);
            }
        }

        /// <summary>
        /// The view model is detached and published with this wrapper, so the receiver of
        /// DigitalZoomOnEvent owns it; this tile has no view model until another is attached.
        /// </summary>
        protected virtual void OnStartDigitalZoomCommand()
        {
            Logger.TraceDebug("Start digital zoom for camera {0}", this.Entity.Guid);
            var viewModel = this.DetachViewModel();
            this.RequestBus.Publish(new DigitalZoomOnEvent(this, viewModel, this.CameraSelectionProperty, false));
        }

        protected virtual void OnStateChangedEvent(object sender, StateChangedEventArgs eventArgs)
        {
            lock (this.m_lock)
            {
                // Runs under m_lock and uses this.ViewModel, so it depends on the view model still
                // being attached when the event arrives.
                Logger.TraceDebug("CameraTileViewModelWrapper[{0}] - OnStateChangedEvent {1}", this.ViewModel.Camera.Guid, eventArgs.StateType);

                // Each state change while the stream is inactive sends the current streaming
                // duration, as live or playback depending on the view model.
                if (!this.ViewModel.IsActive)
                {
                    if (this.ViewModel.IsLive)
                    {
                        this.ScMobileTracker.SendLiveStreamDuration(this.ViewModel.StreamingDuration);
                    }
                    else
                    {
                        this.ScMobileTracker.SendPlaybackStreamDuration(this.ViewModel.StreamingDuration);
                    }
                }

                // Update state of digital zoom gesture detector
                m_digitalZoomGesturesDetector.OnVideoStateChanged(eventArgs.StateType);

                // On entering Streaming with a known view size and no zoom, the stream resolution
                // is set to the view size.
                if (eventArgs.StateType == CameraTileStateType.Streaming)
                {
                    var currentSize = this.m_currentViewSize;
                    if (currentSize != null && this.ViewModel.IsActive && !this.DigitalZoom)
                    {
                        this.ViewModel.UpdateStreamResolution(currentSize);
                    }
                }

                // When the stream is Streaming and active, digital zoom switches to the maximum
                // camera resolution; otherwise the known view size is applied.
                if (eventArgs.StateType == CameraTileStateType.Streaming && this.ViewModel.IsActive)
                {
                    if (this.DigitalZoom)
                    {
                        this.ViewModel.UpdateResolutionToMaximumCameraResolution();
                        this.ViewModel.ApplyStreamResolution().ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                    }
                    else
                    {
                        var currentSize = this.m_currentViewSize;
                        if (currentSize != null)
                        {
                            this.ViewModel.UpdateStreamResolution(currentSize);
                        }
                    }
                }

                // Both names are raised because views bind to StateType and State separately.
                this.RaiseExplicitPropertyChanged("StateType");
                this.RaiseExplicitPropertyChanged("State");
            }
        }

        /// <summary>
        /// Returns null when the pool is empty; the decoder then allocates a new bitmap.
        /// </summary>
        private Bitmap GetPooledBitmap()
        {
            Bitmap bmp = null;
            lock (this.m_poolBitmaps)
            {
                if (this.m_poolBitmaps.Any())
                {
                    bmp = this.m_poolBitmaps.Dequeue();
                }
            }

            return bmp;
        }

        /// <summary>
        /// Handler for zoom changed event
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="zoomParams">The new zoom parameters.</param>
        private void OnDigitalZoomChanged(object sender, DigitalZoomArgs zoomParams)
        {
            // Views bound to DigitalZoomParams re-read the state machine's current transformation.
            this.RaiseExplicitPropertyChanged("DigitalZoomParams");
        }

        /// <summary>
        /// On display take image command
        /// </summary>
        private void OnDisplayAddBookmarkDialogCommand()
        {
            // For live we need to start recording (we don't for playback because the bookmark will create the clip directly)
            if (!(this.ViewModel is PlaybackCameraTileViewModel))
            {
                // Recording is started asynchronously; its outcome is only logged by
                // StartRecordingResponse and does not block the dialog.
                this.ViewModel
                    .StartRecording(true)
                    .ContinueWith(this.StartRecordingResponse);
            }

            // Send the view model as a parameter
            var viewModelKey = Guid.NewGuid().ToString();
            // The view model is registered in the object relay under a fresh GUID so the bookmark
            // activity, which receives only the key, can retrieve it.
            DependencyResolver.Container.Resolve<IObjectRelay>().Register(viewModelKey, this.ViewModel, 15);

            var myParameters = new[]
            {
                new IntentParameter(IntentParameterType.RelayedObjectKey, viewModelKey)
            }.ToList();

            // The key travels as a RelayedObjectKey intent parameter to the bookmark activity type
            // given by ICommonViewsProvider.
            this.NavigationProvider.NavigateToActivity(DependencyResolver.Container.Resolve<ICommonViewsProvider>().AddBookmarkType, myParameters, false);
        }

        /// <summary>
        /// Handler for event new frame is received
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The new <see cref="FrameReceivedEventArgs"/> instance containing the event data.</param>
        private void OnFrameReceivedEvent(object sender, FrameReceivedEventArgs eventArgs)
        {
            lock (this.m_lock)
            {
                try
                {
                    // The whole frame path runs under m_lock, which serializes it with state
                    // changes, detach and dispose.
                    Logger.TraceDebug("CameraTileViewModelWrapper[{0}] - OnFrameReceivedEvent timestamp {1}", this.ViewModel.Camera.Guid, eventArgs.FrameReceived.Timestamp);

                    // An "n/a" abbreviation, in any letter case, is replaced by an empty one; for
                    // example "N/A" becomes "" while "EST" is kept.
                    var strTimeZone = eventArgs.FrameReceived.TimeZoneAbbreviation;
                    if (!string.IsNullOrEmpty(strTimeZone) &&
                        string.Equals(strTimeZone, "n/a", StringComparison.OrdinalIgnoreCase))
                    {
                        Logger.TraceDebug("Patching for the \"n/a\" timezone abbreviation");

                        // Patch the time zone abbreviation so that it is empty, so that it is recalculated
                        FrameData = new VideoFrameData(eventArgs.FrameReceived.Frame, eventArgs.FrameReceived.Timestamp, eventArgs.FrameReceived.UtcOffset, string.Empty);
                    }
                    else
                    {
                        FrameData = eventArgs.FrameReceived;
                    }

                    // The stored frame is the one after the "n/a" patch, and it is what the
                    // display, Stop and snapshots use.
                    m_lastFrameReceived = FrameData;
                    var frameBytesToDecode = FrameData.Frame;

                    // A mutable bitmap is requested at full size (InSampleSize 1) so it can later
                    // be given back as InBitmap for reuse.
                    var options = new BitmapFactory.Options
                    {
                        InMutable = true,
                        InSampleSize = 1
                    };

                    // A pooled bitmap, when available, is handed to the decoder as InBitmap so its
                    // memory is reused for this frame.
                    var bmpToRecycle = this.GetPooledBitmap();
                    if (bmpToRecycle != null)
                    {
                        options.InBitmap = bmpToRecycle;
                    }

                    Bitmap currentBmp = null;

                    // An empty frame decodes nothing; currentBmp stays null and the pooled bitmap,
                    // if any, is neither used nor returned to the pool.
                    if (frameBytesToDecode.Length > 0)
                    {
                        try
                        {
                            // Decoding into InBitmap throws IllegalArgumentException when the
                            // pooled bitmap cannot hold this frame, for example after a resolution
                            // change.
                            currentBmp = BitmapFactory.DecodeByteArray(frameBytesToDecode, 0, frameBytesToDecode.Length, options);
                        }
                        catch (Java.Lang.IllegalArgumentException)
                        {
                            // The retry uses fresh options without InBitmap, so the decoder
                            // allocates a new bitmap.
                            options = new BitmapFactory.Options
                            {
                                InMutable = true,
                                InSampleSize = 1
                            };

                            currentBmp = BitmapFactory.DecodeByteArray(frameBytesToDecode, 0, frameBytesToDecode.Length, options);
                        }

                        // If the decoder did not reuse the pooled bitmap, that bitmap is recycled
                        // and disposed so the pool does not keep bitmaps of an old size.
                        if (bmpToRecycle != null && currentBmp != bmpToRecycle)
                        {
                            bmpToRecycle.Recycle();
                            bmpToRecycle.Dispose();
                        }
                    }

                    // Copied now, because the UI-thread lambda runs later and m_lastFrameReceived
                    // may already hold a newer frame.
                    var frameDataToDisplay = this.m_lastFrameReceived;

                    // The handler is copied under m_lock; without a handler the decoded bitmap is
                    // not shown and does not become CurrentFrameBitmap.
                    var imageActionHandler = this.m_imageActionHandler;
                    if (imageActionHandler != null)
                    {
                        NavigationProvider.ExecuteOnUIThread(() =>
                        {
                            // On the UI thread the previously shown bitmap goes back to the pool,
                            // where the next frame's decode can reuse it.
                            if (this.CurrentFrameBitmap != null)
                            {
                                this.PoolBitmap(this.CurrentFrameBitmap);
                            }

                            // The new bitmap becomes current before the handler is called, so
                            // Dispose can release it even if the handler throws.
                            this.CurrentFrameBitmap = currentBmp;
                            this.UpdateFrameResolutionText(currentBmp);
                            try
                            {
                                // The handler is skipped only when there is neither a bitmap nor
                                // frame data.
                                if (currentBmp != null || frameDataToDisplay != null)
                                {
                                    imageActionHandler(currentBmp, frameDataToDisplay);
                                }
                            }
                            catch (Exception exception)
                            {
                                Logger.TraceError(this.m_disposed + " OnFrameReceived - Failed to display video frame " + exception);
                            }
                        });
                    }

                    // The derived hook runs even when no image handler is registered.
                    this.OnFrameReceivedEventSpecific(eventArgs.FrameReceived);
                }
                catch (Exception e)
                {
                    // Any failure in the frame path is logged and the frame dropped, so the view
                    // model's event raising is not interrupted.
                    Logger.TraceError("Failed to process received frame " + e);
                }
            }
        }

        /// <summary>
        /// On leave digital zoom command
        /// </summary>
        private void OnLeaveDigitalZoomCommand()
        {
            Logger.TraceDebug("Leaving digital zoom for camera {0}", this.Entity.Guid);

            // As with the other mode switches, the detached view model goes to the receiver of
            // DigitalZoomOffEvent.
            var viewModel = this.DetachViewModel();

            this.RequestBus.Publish(new DigitalZoomOffEvent(this, viewModel));
        }

        /// <summary>
        /// Single tap event Handler
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="args">Event args</param>
        private void OnSingleTap(object sender, EventArgs args)
        {
            // The delegate is copied first, so a handler removed on another thread between the
            // check and the call does not cause a null call.
            var handler = this.DigitalZoomSingleTap;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// On Toogle full screen command
        /// </summary>
        private void OnToggleFullScreenCommand()
        {
            Logger.TraceDebug("Toogle Fullscreen for camera {0}", this.Entity.Guid);
            // FullScreen is read after the detach; the event sent asks for the opposite mode and
            // carries the detached view model to its new owner.
            var viewModel = this.DetachViewModel();

            // Set opposite of value to ask for toggle
            if (this.FullScreen)
            {
                this.RequestBus.Publish(new LogicalViewNormalScreenEvent(this, viewModel));
            }
            else
            {
                this.RequestBus.Publish<LogicalViewFullScreenEvent>(new LogicalViewFullScreenEvent(this, viewModel));
            }
        }

        /// <summary>
        /// Called under m_lock, from the constructor with no resolution and from ResumeStreaming
        /// with the view size captured by Resume.
        /// </summary>
        private void InitializeViewModel(Size resolution = null)
        {
            lock (this.m_lock)
            {
                if (this.ViewModel != null)
                {
                    // A view model in Error or CameraBlocked is discarded, so a resume rebuilds
                    // the stream from scratch.
                    if (ViewModel.StateType == CameraTileStateType.Error || ViewModel.StateType == CameraTileStateType.CameraBlocked)
                    {
                        var viewModel = DetachViewModel();
                        viewModel?.Dispose();
                    }
                }

                if (this.ViewModel == null)
                {
                    // The selected entity is expected to be a Camera; its Guid is used to look up
                    // a reusable view model.
                    var camera = this.CameraSelectionProperty.Entity as Camera;

                    /*
                     * Try to reuse an existing view model instead of disposing the existing streams
                     */
                    var viewModel = this.RetrieveCameraTileViewModel(camera.Guid);
                    // A reused view model is kept only when its kind matches the selection: a live
                    // selection drops a PlaybackCameraTileViewModel and a playback selection drops
                    // a LiveCameraTileViewModel. Other view model types are kept in both cases.
                    if (viewModel != null)
                    {
                        if (this.CameraSelectionProperty.IsLive)
                        {
                            if (viewModel is PlaybackCameraTileViewModel)
                            {
                                viewModel.Dispose();
                                viewModel = null;
                            }
                        }
                        else
                        {
                            if (viewModel is LiveCameraTileViewModel)
                            {
                                viewModel.Dispose();
                                viewModel = null;
                            }
                        }
                    }


                    if (viewModel != null)
                    {
                        // A reused view model gets a new resolution only when one was passed: the
                        // maximum camera resolution in digital zoom, otherwise the given size.
                        if (resolution != null)
                        {
                            if (DigitalZoom)
                            {
                                viewModel.UpdateResolutionToMaximumCameraResolution();
                                viewModel.ApplyStreamResolution().ContinueWith(t => Logger.TraceError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                            }
                            else
                            {
                                viewModel.UpdateStreamResolution(resolution);
                            }
                        }
                    }

                    // Create a live video view if needed
                    if (viewModel == null)
                    {
                        if (this.CameraSelectionProperty.IsLive)
                        {
                            if (CameraSelectionProperty.IsOverview)
                            {
                                viewModel = new LiveOverviewViewModel(camera, this.CameraSelectionProperty.ConnectionId);
                            }
                            else
                            {
                                // In digital zoom a new live view model gets a -1 x -1 size
                                // instead of the view size; otherwise it gets the passed
                                // resolution, which may be null.
                                Size size = (DigitalZoom) ? new Size(-1, -1) : resolution;
                                viewModel = new LiveCameraTileViewModel(camera, this.CameraSelectionProperty.ConnectionId, size);
                            }
                        }
                        else
                        {
                            // A playback view model starts from the selection's last timestamp.
                            viewModel = new PlaybackCameraTileViewModel(camera, this.CameraSelectionProperty.LastTimestamp, this.CameraSelectionProperty.ConnectionId);
                        }
                    }

                    // AttachViewModel also sets m_lastFrameReceived from the view model and syncs
                    // the gesture detector.
                    this.AttachViewModel(viewModel);

                    // The derived hook runs only after a view model is attached, so it can rely on
                    // ViewModel being set.
                    this.SpecializedInit();

                    this.RaiseExplicitPropertyChanged("StateType");
                    this.RaiseExplicitPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// Bitmaps are queued for reuse rather than recycled; they are released in
        /// OnFrameReceivedEvent when they no longer fit, or in Dispose.
        /// </summary>
        private void PoolBitmap(Bitmap bmp)
        {
            lock (m_poolBitmaps)
            {
                m_poolBitmaps.Enqueue(bmp);
            }
        }

        /// <summary>
        /// Start recording response task
        /// </summary>
        /// <param name="taskResponse">release result task</param>
        private void StartRecordingResponse(Task<RestApiCommandResult<EmptyCommandResult>> taskResponse)
        {
            // A faulted task is logged with its exception and a canceled one is ignored; a
            // completed one is logged only when the command result reports a failure.
            if (taskResponse.IsFaulted)
            {
                Logger.TraceError("CameraTileViewModelWrapper - Error on StartRecordingCommand for camera: {0}, exception: {1}", this.Entity.Guid, taskResponse.Exception);
                return;
            }

            if (!taskResponse.IsCanceled)
            {
                var result = taskResponse.Result;
                if (!result.Succeeded)
                {
                    Logger.TraceError("CameraTileViewModelWrapper - Error on StartRecordingCommand for camera: {0}, exception: {1}", this.Entity.Guid, result.Error);
                }
            }
        }

        /// <summary>
        /// Does nothing without a view model; when ShowFrameResolution is false the text is left as
        /// it was.
        /// </summary>
        private void UpdateFrameResolutionText(Bitmap frame)
        {
            var viewModel = this.ViewModel;

            if (viewModel == null)
            {
                return;
            }

            if (viewModel.ShowFrameResolution)
            {
                if (frame != null)
                {
                    // A 1280 by 720 bitmap gives "1280 x 720"; a null bitmap gives an empty text.
                    this.FrameResolutionText = string.Format("{0} x {1}", frame.Width, frame.Height);
                }
                else
                {
                    this.FrameResolutionText = string.Empty;
                }
            }
        }

        /// <summary>
        /// Do custom stuff after the view model is completely set. 
        /// </summary>
        protected virtual void SpecializedInit()
        {
        }

        /// <summary>
        /// Returns an existing view model for the camera to reuse, or null to have a new one
        /// created; called from InitializeViewModel under m_lock.
        /// </summary>
        protected abstract CameraTileViewModel RetrieveCameraTileViewModel(Guid cameraId);

        /// <summary>
        /// Runs on a background task from Resume; it reattaches or rebuilds the view model, then
        /// restarts streaming if it is not active.
        /// </summary>
        protected virtual void ResumeStreaming(Size resolution = null)
        {
            Logger.TraceInformation("ResumeStreaming for camera: {0}", this.Entity.Guid);

            // After this call ViewModel is set, since InitializeViewModel attaches one whenever
            // none is attached.
            this.InitializeViewModel(resolution);
            if (!ViewModel.IsActive)
            {
                if (this.m_imageActionHandler != null)
                {
                    // While the stream restarts, the last received frame is decoded again and
                    // shown with null frame data; any exception in this display is ignored.
                    this.NavigationProvider.ExecuteOnUIThread(() =>
                    {
                        try
                        {
                            Bitmap lastFrame = null;
                            if (m_lastFrameReceived.Frame != null)
                            {
                                lastFrame = BitmapFactory.DecodeByteArray(m_lastFrameReceived.Frame, 0, m_lastFrameReceived.Frame.Length);
                            }

                            m_imageActionHandler(lastFrame, null);
                        }
                        catch
                        {
                        }
                    });
                }

                // The state is reset to None before Stream is called; a fault from Stream is
                // logged as a warning.
                this.ViewModel.SetNextState(CameraTileStateType.None);
                this.ViewModel.Stream().ContinueWith(t => Logger.TraceWarning(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
        }
    }
}
