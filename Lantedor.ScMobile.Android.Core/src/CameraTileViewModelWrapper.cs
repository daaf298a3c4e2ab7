/*
 * Wraps a camera tile view model for an Android video tile: it attaches to a CameraTileViewModel,
 * listens for its frame, state and privilege events, and turns them into bindable properties and
 * view commands. Frames arrive on the video thread. They are decoded into bitmaps that reuse a
 * one-slot bitmap pool and are handed to a single registered image handler on the UI thread. For
 * full screen and digital zoom the view model is detached without being stopped and published on
 * the request bus inside an event. A low-memory notification from the bus releases bitmaps and
 * stops the stream until Resume succeeds, and the last received frame can be saved as a JPEG
 * snapshot on external storage.
 */
namespace Lantedor.ScMobile.Android.Core
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;
	using global::Android.App;
	using global::Android.Content;
	using global::Android.Graphics;
	using global::Android.Media;
	using global::Android.OS;
	using global::Android.Runtime;
	using global::Android.Widget;
	using Lantedor.ScMobile.Core;
	using Lantedor.ScMobile.Core.Common;
	using Lantedor.ScMobile.Core.Entities;
	using Lantedor.ScMobile.Core.RestCommands.Xml;
	using Lantedor.ScMobile.Core.ViewModels;
	using Lantedor.Mobile.Core;
	using Lantedor.Mobile.Core.Android.Mvvm;
	using Lantedor.Mobile.Core.Diagnostics;
	using Lantedor.Mobile.Core.IoC;
	using Lantedor.Mobile.Core.Messaging;

    /// <summary>
    /// Subclasses supply RetrieveCameraTileViewModel and OnDisplayAddBookmarkDialogCommand. They
    /// can also hook frame processing through OnFrameReceivedEventSpecific and post-attach setup
    /// through SpecializedInit.
    /// </summary>
    public abstract class CameraTileViewModelWrapper : ViewModelWrapperBase<CameraTileViewModelWrapper>
    {
        #region Class Fields

        /// <summary>
        /// Free bytes required on external storage before a snapshot is written: 2 × 1024 × 1024 =
        /// 2,097,152. GetAndSaveImageForSnapshot compares against it with a strict greater-than.
        /// </summary>
        private const long MINIMUM_FREESPACE_BEFORE_SNAPSHOT = 2 * 1024 * 1024; // 2 Mo

        /// <summary>
        /// Appended as is, slashes included, to the external storage root path to form the snapshot
        /// folder, and also inserted into the success message.
        /// </summary>
        private const string SnapshotPath = "/DCIM/SecurityCenterMobile/";

        public static readonly TimeSpan DefaultJumpBackForwardTime = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Shared with the gestures detector built in the constructor. The detector feeds touch
        /// input into it, and its ZoomChanged and SingleTap events come back to this wrapper until
        /// Dispose unsubscribes them.
        /// </summary>
        protected readonly DigitalZoomStateMachine m_digitalZoomState = new DigitalZoomStateMachine();

        /// <summary>
        /// Guards the view model's frame, the image handler, CurrentFrameBitmap and the state and
        /// privilege handlers. Monitor locks are reentrant, which lets OnFrameReceivedEvent set
        /// FrameData while already holding this lock. Code may take m_lockBitmap while holding this
        /// lock, but never takes this lock while holding m_lockBitmap, so the two are always
        /// acquired in the same order.
        /// </summary>
        protected readonly object m_lock = new object();

        /// <summary>
        /// Guards only m_poolBitmap.
        /// </summary>
        private readonly object m_lockBitmap = new object();

        /// <summary>
        /// Single receiver of decoded frames, called on the UI thread with a bitmap, possibly null,
        /// and the frame data. Low memory calls it with two nulls so it clears its display.
        /// </summary>
        protected Action<Bitmap, VideoFrameData> m_imageActionHandler;

        /// <summary>
        /// Cached privilege answers, where null means not yet read. The getters fill them from
        /// Privileges on first access, and OnPrivilegesChangedEvent overwrites them through the
        /// setters.
        /// </summary>
        protected bool? m_canAddBookmark;
        protected bool? m_canUseDigitalZoom;
        protected bool? m_canViewLive;
        protected bool? m_canViewPlayback;

        /// <summary>
        /// The current display resolution
        /// </summary>
        private Size m_currentViewSize;

        /// <summary>
        /// Are we Digitally Zoomed or not
        /// </summary>
        private bool m_digitalZoom;
        private DigitalZoomGesturesDetector m_digitalZoomGesturesDetector;

        private bool m_fullScreen;
        private MessageBusHandler<LowMemoryNotification> m_handlerLowMemory;

        /// <summary>
        /// Most recent frame data. It outlives detaching, so snapshots and ResumeStreaming can
        /// still use it, and AttachViewModel seeds it from the new view model's frame.
        /// </summary>
        private VideoFrameData m_lastFrameReceived;
        private bool m_lowMemory = false;

        /// <summary>
        /// One-slot bitmap pool holding a previously displayed bitmap, so the next decode can reuse
        /// its memory through BitmapFactory.Options.InBitmap. GetPooledBitmap empties the slot when
        /// it takes the bitmap, so one pooled bitmap never goes to two decodes.
        /// </summary>
        private Bitmap m_poolBitmap;

        /// <summary>
        /// Never null, because the setter turns null into an empty string.
        /// </summary>
        private string m_frameResolutionText = string.Empty;

        /// <summary>
        /// Subscription token for low-memory notifications. Dispose releases it first, so no
        /// notification reaches a tile that is being torn down.
        /// </summary>
        private SubscriptionToken m_tokenLowMemory;

        #endregion

        #region Constructor

        /// <summary>
        /// Validates both arguments and runs ResolveAllDependencies before anything else. It then
        /// wires the commands and zoom events, subscribes to low-memory notifications, and finally
        /// builds or retrieves the view model. InitializeViewModel calls the abstract
        /// RetrieveCameraTileViewModel and the virtual AttachViewModel and SpecializedInit from
        /// here, so their overrides run before the derived constructor body and cannot rely on
        /// fields that body sets.
        /// </summary>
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

            // inject the dependencies required for this object
            this.ResolveAllDependencies();

            this.CameraSelectionProperty = cameraSelectionProperty;
            this.Entity = cameraSelectionProperty.Entity;
            this.RequestBus = requestBus;
            this.ResumeStreamCommand = new ViewCommand(this.Resume);
            this.ToggleFullScreenCommand = new ViewCommand(this.OnToggleFullScreenCommand);
            this.StartDigitalZoomCommand = new ViewCommand(this.OnStartDigitalZoomCommand);
            this.LeaveDigitalZoomCommand = new ViewCommand(this.OnLeaveDigitalZoomCommand);
            this.DisplayAddBookmarkDialogCommand = new ViewCommand(this.OnDisplayAddBookmarkDialogCommand);

            // Digital zoom
            this.m_digitalZoomGesturesDetector = new DigitalZoomGesturesDetector(this.m_digitalZoomState);
            // Zoom changes only raise DigitalZoomParams, and single taps are re-raised as
            // DigitalZoomSingleTap.
            this.m_digitalZoomState.ZoomChanged += this.OnDigitalZoomChanged;
            this.m_digitalZoomState.SingleTap += this.OnSingleTap;

            this.m_handlerLowMemory = new MessageBusHandler<LowMemoryNotification>(this.OnLowMemory);
            this.m_tokenLowMemory = requestBus.Subscribe(this.m_handlerLowMemory);

            // Instantiate a new view model tile viewmodel instance
            // If a privilege challenge is required, it will do the challenge at that moment
			this.InitializeViewModel();
        }

        #endregion Constructor

        #region Class Events

        /// <summary>
        /// Raised from Dispose with null event args, after the view model and both bitmaps have
        /// been released.
        /// </summary>
        public event EventHandler ClearedTile;

        public event EventHandler DigitalZoomSingleTap;

        #endregion Class Events

        #region Class Properties

        /// <summary>
        /// Read straight from the view model's privileges, and false when either the view model or
        /// the privileges are missing. The setter ignores its value and only raises the change
        /// notification, so bindings re-read the getter.
        /// </summary>
        public bool BasicPtzOperationsPrivilegeGranted
        {
            get
            {
                return this.ViewModel?.Privileges?.CanExecuteBasicPtzOperations == true;
            }

            protected set
            {
                base.RaisePropertyChanged("BasicPtzOperationsPrivilegeGranted");
            }
        }

        /// <summary>
        /// When Privileges is null the getter returns false without caching it, so a later call
        /// tries again. Once privileges exist, the value stays cached until the setter or
        /// OnPrivilegesChangedEvent replaces it.
        /// </summary>
        public bool CanAddBookmark
        {
            get
            {
                if (m_canAddBookmark == null)
                {
                    CameraInfoCommandResult privileges = this.Privileges;

                    if (privileges == null)
                    {
                        // Default value
                        return false;
                    }

                    m_canAddBookmark = privileges.CanAddBookmark;
                }

                return (bool)m_canAddBookmark;
            }

            protected set
            {
                m_canAddBookmark = value;
                base.RaisePropertyChanged("CanAddBookmark");
            }
        }

        public bool CanUseDigitalZoom
        {
            get
            {
                return true;
            }

            protected set
            {

            }
        }

        /// <summary>
        /// Same lazy caching as CanAddBookmark, applied to the live-view privilege.
        /// </summary>
        public bool CanViewLive
        {
            get
            {
                if (m_canViewLive == null)
                {
                    CameraInfoCommandResult privileges = this.Privileges;

                    if (privileges == null)
                    {
                        // Default value
                        return false;
                    }

                    m_canViewLive = privileges.CanViewLive;
                }

                return (bool)m_canViewLive;
            }

            protected set
            {
                m_canViewLive = value;
                base.RaisePropertyChanged("CanViewLive");
            }
        }

        /// <summary>
        /// Same lazy caching as CanAddBookmark, applied to the playback privilege.
        /// </summary>
        public bool CanViewPlayback
        {
            get
            {
                if (m_canViewPlayback == null)
                {
                    CameraInfoCommandResult privileges = this.Privileges;

                    if (privileges == null)
                    {
                        // Default value
                        return false;
                    }

                    m_canViewPlayback = privileges.CanViewPlayback;
                }

                return (bool)m_canViewPlayback;
            }

            protected set
            {
                m_canViewPlayback = value;
                base.RaisePropertyChanged("CanViewPlayback");
            }
        }

        public CameraSelectionProperties CameraSelectionProperty { get; protected set; }

        /// <summary>
        /// Are we Digitally Zoomed or not
        /// </summary>
        public bool DigitalZoom
        {
            get
            {
                return this.m_digitalZoom;
            }

            // Raises the notification only on an actual change. While it is true,
            // SetCurrentViewSize and the state handler stop pushing the view size and ask for
            // maximum camera resolution instead.
            set
            {
                if (this.m_digitalZoom != value)
                {
                    this.m_digitalZoom = value;
                    base.RaisePropertyChanged("DigitalZoom");
                }
            }
        }

        /// <summary>
        /// Exposed as the touch-listener interface so the view can forward touch events into the
        /// shared zoom state.
        /// </summary>
        public IDigitalZoomTouchListener DigitalZoomGesturesDetector
        {
            get
            {
                return this.m_digitalZoomGesturesDetector;
            }
        }

        /// <summary>
        /// Current transformation from the zoom state. Each ZoomChanged event raises a notification
        /// for this property through OnDigitalZoomChanged.
        /// </summary>
        public DigitalZoomArgs DigitalZoomParams
        {
            get
            {
                return this.m_digitalZoomState.CurrentTransformationParams;
            }
        }

        public IViewCommand DisplayAddBookmarkDialogCommand { get; private set; }
        
        public bool Disposed
        {
            get { return this.m_disposed; }
        }

        public IEntity Entity { get; private set; }
        
        /// <summary>
        /// Reads and writes go straight to the attached view model under m_lock, so both throw when
        /// no view model is attached. The setter raises its notification after releasing the lock.
        /// </summary>
        public VideoFrameData FrameData
        {
            get
            {
                lock (m_lock)
                {
                    return this.ViewModel.Frame;
                }
            }

            set
            {
                lock (m_lock)
                {
                    this.ViewModel.Frame = value;
                }

                base.RaisePropertyChanged("FrameData");
            }
        }

        /// <summary>
        /// Written by UpdateFrameResolutionText on the UI thread while frames are delivered.
        /// </summary>
        public string FrameResolutionText
        {
            get
            {
                return m_frameResolutionText;
            }
            set
            {
                m_frameResolutionText = value ?? string.Empty;
                base.RaisePropertyChanged("FrameResolutionText");
            }
        }

        /// <summary>
        /// OnToggleFullScreenCommand reads this to choose between the normal-screen and full-screen
        /// events. Nothing in this class sets it.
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
                    base.RaisePropertyChanged("FullScreen");
                }
            }
        }

        /// <summary>
        /// Unlike FrameData, this keeps its value when the view model is detached.
        /// </summary>
        public VideoFrameData LastFrameReceived
        {
            get
            {
                return this.m_lastFrameReceived;
            }
        }

        public IViewCommand LeaveDigitalZoomCommand { get; private set; }

        /// <summary>
        /// Are we low memory or not?
        /// </summary>
        public bool LowMemory
        {
            get
            {
                return m_lowMemory;
            }
            // Set true by OnLowMemory or by a Resume that finds the system low on memory, and
            // false by a Resume that does not. While it is true, OnFrameReceivedEvent drops every
            // frame.
            set
            {
                if (value != m_lowMemory)
                {
                    m_lowMemory = value;
                    base.RaisePropertyChanged("LowMemory");
                }
            }
        }

        /// <summary>
        /// Gets the privileges for the current user to perform operations on the camera.
        /// </summary>
        public CameraInfoCommandResult Privileges
        {
            get
            {
                return this.ViewModel?.Privileges;
            }
        }

        public IMessageBus RequestBus { get; private set; }
        
        public IViewCommand ResumeStreamCommand { get; private set; }

        /// <summary>
        /// Read from the view model, and false when none is attached. The setter discards its
        /// value.
        /// </summary>
        public bool ShowFrameResolution
        {
            get
            {
                return ViewModel?.ShowFrameResolution == true;
            }
            set
            {
                // No backing field
            }
        }

        public IViewCommand StartDigitalZoomCommand { get; private set; }

        public CameraTileStateBase State
        {
            get
            {
                return this.ViewModel?.CameraTileState;
            }
        }

        /// <summary>
        /// None when no view model is attached.
        /// </summary>
        public CameraTileStateType StateType
        {
            get
            {
                return ViewModel?.StateType ?? CameraTileStateType.None;
            }
        }

        public virtual string TimestampText
        {
            get
            {
                return string.Empty;
            }

            protected set
            {
                // No backing field
            }
        }

        /// <summary>
        /// Returns the view model's helper only when server-side time zone data is available and
        /// the camera has a non-empty time zone id, and null otherwise. Throws when no view model
        /// is attached.
        /// </summary>
        public TimeZoneHelper TimeZoneHelper
        {
            get
            {
                if (this.ViewModel.ServerSideTimeZoneInfoAvailable == true && ! string.IsNullOrEmpty(this.ViewModel.CameraTimeZoneId))
                {
                    return this.ViewModel.TimeZoneHelper;
                }

                return null;
            }
        }

        /// <summary>
        /// Passes 30 as the truncation limit for the entity's title.
        /// </summary>
        public string Title
        {
            get
            {
                return this.Entity.GetTruncatedTitle(30);
            }
        }

        public IViewCommand ToggleFullScreenCommand { get; protected set; }

        [Dependency]
        protected Lantedor.ScMobile.Core.Tracking.IScMobileTracker ScMobileTracker { get; set; }
        
        [Dependency]
        protected ISecurityCenterPersistentStore SecurityCenterPersistentStore { get; set; }

        /// <summary>
        /// ViewModel instance of the user control. It is using the ViewModel pattern to separate
        /// the state of the user control from the view functionality itself.
        /// </summary>
        protected CameraTileViewModel ViewModel { get; set; }

        /// <summary>
        /// Bitmap currently shown by the image handler. When a newer bitmap replaces it during
        /// frame delivery or resume, the old one goes to the pool. Low memory and Dispose recycle
        /// it instead.
        /// </summary>
        private Bitmap CurrentFrameBitmap { get; set; }

        #endregion Class Properties

        #region Class Methods

        /// <summary>
        /// Forwards to the base binding-set factory, with T limited to this wrapper type or its
        /// subclasses.
        /// </summary>
        public IBindingSet<T> CreateBindingSet<T>() where T : CameraTileViewModelWrapper
        {
            return base.CreateBindingSet<T>();
        }

        /// <summary>
        /// Clears ViewModel before unhooking the events, then hands the view model to the caller,
        /// who owns it from then on. Dispose and InitializeViewModel dispose it, while the zoom and
        /// full-screen commands publish it still running. Returns null when nothing was attached,
        /// and never stops the stream itself.
        /// </summary>
        public virtual CameraTileViewModel DetachViewModel()
        {
            CameraTileViewModel viewModelToDetach = this.ViewModel;

            this.ViewModel = null;

            if (viewModelToDetach != null)
            {
                Logger.TraceInformation(
                    "Detach ViewModel for camera: {0}",
                    viewModelToDetach.Camera.Guid);

                viewModelToDetach.FrameReceivedEvent -= this.OnFrameReceivedEvent;
                viewModelToDetach.StateChangedEvent -= this.OnStateChangedEvent;
                viewModelToDetach.PrivilegesChangedEvent -= this.OnPrivilegesChangedEvent;
            }

            return viewModelToDetach;
        }

        /// <summary>
        /// Lets the view refresh the resolution text from a bitmap it already holds, without
        /// waiting for the next frame.
        /// </summary>
        public void ForceFrameResolutionUpdate(Bitmap lastFrameBitmap)
        {
            UpdateFrameResolutionText(lastFrameBitmap);
        }

        /// <summary>
        /// Turns DigitalZoom on before restoring the zoom state, then switches the attached stream
        /// to the camera's maximum resolution. ApplyStreamResolution is not awaited, and a fault is
        /// only logged.
        /// </summary>
        public virtual void InitializeDigitalZoom(DigitalZoomState initData)
        {
            this.DigitalZoom = true;
            this.m_digitalZoomState.Initialize(initData);

            CameraTileViewModel logicalViewTileViewModel = this.ViewModel;

            if (logicalViewTileViewModel != null)
            {
                logicalViewTileViewModel.UpdateResolutionToMaximumCameraResolution();

                logicalViewTileViewModel.ApplyStreamResolution().ContinueWith(t =>
                {
                    Logger.TraceError(t.Exception);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Replaces any previous handler, since only one is kept. While it is null, decoded frames
        /// are neither delivered nor kept in CurrentFrameBitmap.
        /// </summary>
        public void RegisterImageHandler(Action<Bitmap, VideoFrameData> action)
        {
            lock (m_lock)
            {
                m_imageActionHandler = action;
            }
        }

        /// <summary>
        ///  Resume streaming, only if the tile is not active.
        /// </summary>
        public void Resume()
        {
            // Asks Android for the system memory state first. Under low memory it only sets
            // LowMemory and returns, leaving the stream stopped. Otherwise it clears LowMemory so
            // that frames are accepted again.
            ActivityManager activityManager = (ActivityManager)this.NavigationProvider.CurrentContext.GetSystemService(global::Android.Content.Context.ActivityService);
            ActivityManager.MemoryInfo memoryInfo = new ActivityManager.MemoryInfo();
            activityManager.GetMemoryInfo(memoryInfo);

            if (memoryInfo.LowMemory)
            {
                Logger.TraceWarning("Cannot resume the stream, low memory condition");
                this.LowMemory = true;
                return;
            }

            this.LowMemory = false;

            // The view size is copied before Task.Run, so the background resume uses the size
            // current at the time of the call. ResumeStreaming runs on a thread-pool thread, and
            // its faults are only logged.
            var resolution = this.m_currentViewSize;

            Task.Run(() =>
            {
                this.ResumeStreaming(resolution);
            }).ContinueWith(t => {
                    Logger.TraceError(t.Exception);
                },
                TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Sets the video display resolution
        /// </summary>
        public void SetCurrentViewSize(int width, int height)
        {
            // Zero or negative sizes are ignored. A size given while no view model is attached is
            // ignored too, and it is not stored either.
            if (width > 0 && height > 0)
            {
                Size newResolution = new Size(width, height);

                CameraTileViewModel tempViewModelRef = this.ViewModel;
                if (tempViewModelRef == null)
                {
                    return;
                }

                // The first valid size is always stored, and later sizes only when they differ, so
                // repeated layout passes reporting the same 640 × 360 cause no stream update. In
                // both branches the stream is resized only when the view model is active and
                // digital zoom is off.
                if (this.m_currentViewSize == null)
                {
                    this.m_currentViewSize = newResolution;
                    if (tempViewModelRef.IsActive && ! DigitalZoom)
                    {
                        tempViewModelRef.UpdateStreamResolution(newResolution);
                    }
                }
                else if (!this.m_currentViewSize.Equals(newResolution))
                {
                    this.m_currentViewSize = newResolution;

                    if (tempViewModelRef.IsActive && ! DigitalZoom)
                    {
                        tempViewModelRef.UpdateStreamResolution(newResolution);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the source and destination rectangles to the zoom state. While zoomed, each
        /// call also re-requests maximum camera resolution without awaiting it, and only faults are
        /// logged.
        /// </summary>
        public void SetDigitalZoomViewParams(RectF fullFrameSourceRect, RectF viewDestinationRect)
        {
            this.m_digitalZoomState.SetDigitalZoomViewParams(fullFrameSourceRect, viewDestinationRect);
            var viewModel = this.ViewModel;

            if (viewModel != null && this.DigitalZoom)
            {
                viewModel.UpdateResolutionToMaximumCameraResolution();

                viewModel.ApplyStreamResolution().ContinueWith(t =>
                {
                    Logger.TraceError(t.Exception);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Stops the tile if it's active.
        /// </summary>
        public void Stop()
        {
            // Disposes the attached view model but leaves it attached, so ViewModel still refers
            // to it. InitializeViewModel later replaces it if its state reads Stopped or
            // VideoUnavailable.
            var logicalViewTileViewModel = this.ViewModel;

            if (logicalViewTileViewModel != null)
            {
                logicalViewTileViewModel.Dispose();
            }
        }

        /// <summary>
        /// Awaits the continuation rather than the apply task, so a fault is logged and the
        /// returned task still completes normally. Does nothing when no view model is attached.
        /// </summary>
        public async Task UpdateResolution()
        {
            var viewModel = this.ViewModel;

            if (viewModel != null)
            {
                await viewModel.ApplyStreamResolution().ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        Logger.TraceError(t.Exception);
                    }
                });
            }
        }

        /// <summary>
        /// Detaches any current view model first, so the handlers are never subscribed twice.
        /// ViewModel is set only after the handlers are hooked, and the gestures detector is given
        /// the new view model's state. Logging reads the camera guid, so viewModel must not be
        /// null.
        /// </summary>
        protected virtual void AttachViewModel(CameraTileViewModel viewModel)
        {
            Logger.TraceInformation("Enter Attach ViewModel for camera: {0}", viewModel.Camera.Guid);

            // We detach the last view model in case it hasn't been detached.
            this.DetachViewModel();

            Logger.TraceInformation("Attach ViewModel for camera: {0}", viewModel.Camera.Guid);
            viewModel.FrameReceivedEvent += this.OnFrameReceivedEvent;
            viewModel.StateChangedEvent += this.OnStateChangedEvent;
            viewModel.PrivilegesChangedEvent += this.OnPrivilegesChangedEvent;

            this.ViewModel = viewModel;
            this.m_lastFrameReceived = viewModel.Frame;
            this.m_digitalZoomGesturesDetector.OnVideoStateChanged(viewModel.StateType);
        }

        /// <summary>
        /// Does nothing once m_disposed is true. First the low-memory subscription and zoom events
        /// are dropped. Next the view model is detached and disposed and the current bitmap
        /// recycled under m_lock. Then the pooled bitmap is freed under m_lockBitmap, taken
        /// separately to keep the lock order. ClearedTile fires before the handler is cleared and
        /// base.Dispose runs. An exception is logged, not rethrown, and skips every step after it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                try
                {
                    m_tokenLowMemory.Dispose();

                    // Digital Zoom
                    this.m_digitalZoomState.SingleTap -= this.OnSingleTap;
                    this.m_digitalZoomState.ZoomChanged -= this.OnDigitalZoomChanged;

                    // Dispose the ViewModelTile.
                    lock (m_lock)
                    {
                        if (this.ViewModel != null)
                        {
                            Logger.TraceDebug(
                                "Disposing CameraTileViewModelWrapper, Camera= {0}",
                                this.Entity.Guid);
                            this.DetachViewModel()?.Dispose();
                        }

                        if (this.CurrentFrameBitmap != null)
                        {
                            this.CurrentFrameBitmap.Recycle();
                            this.CurrentFrameBitmap.Dispose();
                        }

                        this.CurrentFrameBitmap = null;
                    }

                    lock(m_lockBitmap)
                    {
                        if (m_poolBitmap != null)
                        {
                            m_poolBitmap.Recycle();
                            m_poolBitmap.Dispose();
                            m_poolBitmap = null;
                        }
                    }

                    this.ClearedTile?.Invoke(this, null);

                    this.m_imageActionHandler = null;

                    base.Dispose(disposing);
                }
                catch (Exception err)
                {
                    Logger.TraceError("CameraViewModelWrapper dispose exception: " + err);
                }
            }
        }

        /// <summary>
        /// Implemented by subclasses, and runs when DisplayAddBookmarkDialogCommand executes.
        /// </summary>
        protected abstract void OnDisplayAddBookmarkDialogCommand();

        /// <summary>
        /// Decodes the received frame and send it to the UI for display. Called from the video slot 
        /// handling thread.
        /// </summary>
        protected virtual void OnFrameReceivedEvent(object sender, FrameReceivedEventArgs eventArgs)
        {
            // The whole body runs under m_lock, which orders frame delivery against the state and
            // privilege handlers and against the low-memory cleanup of CurrentFrameBitmap.
            lock (m_lock)
            {
                try
                {
                    // Frames are dropped while LowMemory is set, so no new bitmaps get allocated.
                    if (LowMemory == true)
                    {
                        /// No longer required to keep the process going
                        return;
                    }

                    // The FrameData setter stores into the view model and raises its notification.
                    // The same data becomes m_lastFrameReceived for snapshots and resumes.
                    this.FrameData = eventArgs.FrameReceived;
                    this.m_lastFrameReceived = FrameData;

                    // Decode and display the frame.
                    byte[] frameImgBuffer = this.FrameData.Frame;

                    // Android only reuses an InBitmap that is mutable, and sample size 1 decodes
                    // at full size.
                    BitmapFactory.Options options = new BitmapFactory.Options();
                    options.InMutable = true;
                    options.InSampleSize = 1;

                    Bitmap poolBmp = GetPooledBitmap();
                    if (poolBmp != null)
                    {
                        options.InBitmap = poolBmp;
                    }

                    Bitmap currentBmp = null;
                    if (frameImgBuffer.Length != 0)
                    {
                        try
                        {
                            // Android throws IllegalArgumentException when the pooled bitmap
                            // cannot take the new image, for example after the stream resolution
                            // changes. The decode is then repeated into a fresh bitmap.
                            currentBmp = BitmapFactory.DecodeByteArray(frameImgBuffer, 0, frameImgBuffer.Length, options);
                        }
                        catch (Java.Lang.IllegalArgumentException)
                        {
                            // Unable to reuse current pool bitmap, create a new one
                            options = new BitmapFactory.Options();
                            options.InMutable = true;
                            options.InSampleSize = 1;
                            currentBmp = BitmapFactory.DecodeByteArray(frameImgBuffer, 0, frameImgBuffer.Length, options);
                        }

                        // GetPooledBitmap already emptied the slot, so a pooled bitmap the decoder
                        // did not reuse is released here.
                        if (poolBmp != null && currentBmp != poolBmp)
                        {
                            poolBmp.Recycle();
                            poolBmp.Dispose();
                        }
                    }

                    // Seems we cannot detach cross-thread, use a local ref instead
                    VideoFrameData localLastFrameReceived = this.m_lastFrameReceived;

                    Action<Bitmap, VideoFrameData> imageActionHandler = this.m_imageActionHandler;

                    if (imageActionHandler != null)
                    {
                        // The previous bitmap returns to the pool for the next frame, and the new
                        // one becomes current. Both happen before the UI callback, which works
                        // only on its captured copies.
                        if (CurrentFrameBitmap != null)
                        {
                            PoolBitmap(this.CurrentFrameBitmap);
                        }

                        this.CurrentFrameBitmap = currentBmp;

                        // The handler, bitmap and frame data are captured, so the UI callback is
                        // unaffected by later frames or by RegisterImageHandler swapping the
                        // handler.
                        NavigationProvider.ExecuteOnUIThread(() =>
                        {
                            // Rebind the image on the UI thread
                            UpdateFrameResolutionText(currentBmp);
                            try
                            {
                                // An empty frame buffer produces no bitmap. The handler then
                                // receives a null bitmap together with the frame data, and is
                                // skipped only when both are null. A bitmap freed meanwhile on low
                                // memory is not drawn.
                                if (currentBmp != null && currentBmp.IsRecycled)
                                {
                                    return;
                                }

                                if (currentBmp != null || localLastFrameReceived != null)
                                {
                                    imageActionHandler(frameImgBuffer.Length != 0 ? currentBmp : null, localLastFrameReceived);
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.TraceError("{0} OnFrameReceived - Failed to display video frame {1}", m_disposed.ToString(), e);
                            }
                        });
                    }

                    // Subclass hook called under m_lock, whether or not a handler is registered,
                    // unless an earlier step threw.
                    OnFrameReceivedEventSpecific(eventArgs.FrameReceived);
                }
                catch(Exception e)            
                {
                    // Unknow error
                    Logger.TraceError("Failed to process received frame " + e);
                }
            }

        }

        /// <summary>
        /// Empty by default. Overrides run on the thread that raised the frame event, while m_lock
        /// is held.
        /// </summary>
        protected virtual void OnFrameReceivedEventSpecific(VideoFrameData videoFrameData)
        {
            
        }

        /// <summary>
        /// Update player privileges.
        /// </summary>
        protected virtual void OnPrivilegesChangedEvent(object sender, EventArgs args)
        {
            // Raises Privileges, then copies each privilege through its setter, so every bound
            // flag raises its own notification and the lazy caches hold the new values. Requires
            // an attached view model with non-null privileges.
            lock (m_lock)
            {
                Logger.TraceDebug("CameraTileViewModelWrapper[{0}] - OnPrivilegesChangedEvent", this.ViewModel.Camera.Guid);

                this.RaiseExplicitPropertyChanged("Privileges");

                // The play back and live buttons only will be enable if a user has the privilege
                CameraInfoCommandResult privileges = this.Privileges;
                this.CanViewPlayback = privileges.CanViewPlayback;
                this.CanAddBookmark = privileges.CanAddBookmark;
                this.CanViewLive = privileges.CanViewLive;
                this.CanUseDigitalZoom = privileges.CanUseDigitalZoom;
                this.BasicPtzOperationsPrivilegeGranted = privileges.CanExecuteBasicPtzOperations;
            }
        }

        /// <summary>
        /// Save snapshot of the last frame received if it exists
        /// </summary>
        protected internal void OnSaveSnapshotCommand()
        {
            // Feedback priority: a specific message for unavailable video or denied storage
            // access, otherwise success with SnapshotPath inserted, or a generic failure. The
            // toast is shown from finally, so every call ends with exactly one message, even after
            // an unexpected exception.
            bool result = false;
            string feedBack = null;
            try
            {
                if (this.LastFrameReceived != null)
                {
                    result = this.GetAndSaveImageForSnapshot();
                }
                else
                {
                    // With no frame received yet, the VideoUnavailable state gets its own message,
                    // and every other state falls through to the generic failure text.
                    if (this.ViewModel.StateType == CameraTileStateType.VideoUnavailable)
                    {
                        feedBack = NavigationProvider.CurrentContext.Resources.GetString(Resource.String.MessageSnapshotImpossible);
                    }

                    Logger.TraceError("Failed to save a snapshot, no video frame has yet been received");
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                feedBack = NavigationProvider.CurrentContext.Resources.GetString(Resource.String.MessageSnapshotStorageAccessDenied);
                Logger.TraceError(ex);
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex);
            }
            finally
            {
                if (string.IsNullOrEmpty(feedBack))
                {
                    feedBack = result ?
                        string.Format(NavigationProvider.CurrentContext.Resources.GetString(Resource.String.MessageSnapshotSuccess), SnapshotPath) :
                        NavigationProvider.CurrentContext.Resources.GetString(Resource.String.MessageSnapshotFailure);
                }

                Toast.MakeText(NavigationProvider.CurrentContext, feedBack, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Detaches the view model without stopping it and publishes it in DigitalZoomOnEvent
        /// together with the selection properties. From then on this tile receives none of its
        /// events.
        /// </summary>
        protected virtual void OnStartDigitalZoomCommand()
        {
            if (this.CanUseDigitalZoom)
            {
                Logger.TraceDebug("Start digital zoom for camera {0}", this.Entity.Guid);

                // Only detach, do not stop the video
                CameraTileViewModel cameraTileVM = this.DetachViewModel();
                this.RequestBus.Publish(new DigitalZoomOnEvent(this, cameraTileVM, CameraSelectionProperty));
            }
        }

        /// <summary>
        /// Update player state text.
        /// </summary>
        protected virtual void OnStateChangedEvent(object sender, StateChangedEventArgs eventArgs)
        {
            // Runs under m_lock and requires an attached view model.
            lock (m_lock)
            {
                Logger.TraceDebug("CameraTileViewModelWrapper[{0}] - OnStateChangedEvent {1}",
                                  this.ViewModel.Camera.Guid, eventArgs.StateType);

                // Avoid sending data for each camra moved
                if (this.ViewModel.IsActive == false)
                {
                    // The streaming duration is reported as live or playback according to the view
                    // model's mode, on each state change that arrives while it is inactive.
                    if (this.ViewModel.IsLive)
                    {
                        this.ScMobileTracker.SendLiveStreamDuration(this.ViewModel.StreamingDuration);
                    }
                    else
                    {
                        this.ScMobileTracker.SendPlaybackStreamDuration(this.ViewModel.StreamingDuration);
                    }
                }

                // Keeps the gestures detector in step with the video state.
                this.m_digitalZoomGesturesDetector.OnVideoStateChanged(eventArgs.StateType);

                // Update resolution as soon as we are online, for the cases where the video display area was computed
                // before we had gone online.
                if (eventArgs.StateType == CameraTileStateType.VideoStateGranted)
                {
                    // The view size is pushed only if SetCurrentViewSize has already stored one,
                    // the stream is active and zoom is off.
                    var resolution = this.m_currentViewSize;
                    if (resolution != null && this.ViewModel.IsActive && !DigitalZoom)
                    {
                        // Only if the stream is already playing
                        this.ViewModel.UpdateStreamResolution(resolution);
                    }
                }

                // Re-apply the stream resolution when the stream is initializing
                if (eventArgs.StateType == CameraTileStateType.InitializingStream && this.ViewModel.IsActive)
                {
                    // In zoom mode the starting stream is asked for maximum camera resolution
                    // without awaiting it. Otherwise the stored view size is reapplied, if there
                    // is one.
                    if (DigitalZoom)
                    {
                        this.ViewModel.UpdateResolutionToMaximumCameraResolution();

                        this.ViewModel.ApplyStreamResolution().ContinueWith(t =>
                        {
                            Logger.TraceError(t.Exception);
                        }, TaskContinuationOptions.OnlyOnFaulted);
                    }
                    else
                    {
                        var resolution = this.m_currentViewSize;
                        if (resolution != null)
                        {
                            this.ViewModel.UpdateStreamResolution(resolution);
                        }
                    }
                }

                // Notify everyone that the state has changed
                this.RaiseExplicitPropertyChanged("StateType");
                this.RaiseExplicitPropertyChanged("State");
            }
        }

        /// <summary>
        /// May return a cached view model of either live or playback type, or null.
        /// InitializeViewModel handles each case.
        /// </summary>
        protected abstract CameraTileViewModel RetrieveCameraTileViewModel(Guid cameraId);

        private void OnDigitalZoomChanged(object sender, DigitalZoomArgs zoomParams)
        {
            this.RaiseExplicitPropertyChanged("DigitalZoomParams");
        }

        /// <summary>
        /// Mirror of OnStartDigitalZoomCommand: hands the running view model over in
        /// DigitalZoomOffEvent, without the selection properties.
        /// </summary>
        private void OnLeaveDigitalZoomCommand()
        {
            Logger.TraceDebug("Leaving digital zoom for camera {0}", this.Entity.Guid);

            // Only detach, do not stop the video
            CameraTileViewModel cameraTileVM = this.DetachViewModel();
            this.RequestBus.Publish(new DigitalZoomOffEvent(this, cameraTileVM));
        }

        /// <summary>
        /// Called from the request bus. The pooled bitmap is freed at once under m_lockBitmap, and
        /// the rest runs on the UI thread. There LowMemory blocks further frames, Stop disposes the
        /// stream, the handler receives two nulls so it clears its view, and the current bitmap is
        /// recycled rather than pooled. This is why the UI callback in OnFrameReceivedEvent checks
        /// IsRecycled.
        /// </summary>
        private void OnLowMemory(LowMemoryNotification notif)
        {
            try
            {
                lock (m_lockBitmap)
                {
                    if (m_poolBitmap != null)
                    {
                        m_poolBitmap.Recycle();
                        m_poolBitmap.Dispose();
                        m_poolBitmap = null;
                    }
                }

                this.RunOnUiThread(() =>
                {
                    LowMemory = true;
                    Stop();

                    this.m_imageActionHandler?.Invoke(null, null);

                    // When it is low memory we can't pool the recycled bitmap, just loose it
                    lock (m_lock)
                    {
                        var tempBmp = CurrentFrameBitmap;
                        CurrentFrameBitmap = null;
                        if (tempBmp != null)
                        {
                            tempBmp.Recycle();
                            tempBmp.Dispose();
                        }
                    }
                });
            }
            catch (Exception e)
            {
                Logger.TraceError(e);
            }
        }

        private void OnSingleTap(object sender, EventArgs args)
        {
            this.DigitalZoomSingleTap?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Publishes the normal-screen event when FullScreen is already set, and the full-screen
        /// event otherwise, each carrying the detached but still running view model. FullScreen is
        /// not changed here.
        /// </summary>
        private void OnToggleFullScreenCommand()
        {
            Logger.TraceDebug(
                "Toogle Fullscreen for camera {0}", this.Entity.Guid);
            
            CameraTileViewModel cameraTileVM = this.DetachViewModel();

            if (this.FullScreen)
            {
                this.RequestBus.Publish(new LogicalViewNormalScreenEvent(this, cameraTileVM));
            }
            else
            {
                this.RequestBus.Publish(new LogicalViewFullScreenEvent(this, cameraTileVM));
            }
        }

        /// <summary>
        /// Runs a media scan on the saved JPEG so that gallery apps list it, with no completion
        /// callback.
        /// </summary>
        private void DisplayInGallery(string filePath)
        {
            // We bring the file to the attention of the gallery
            MediaScannerConnection.ScanFile(global::Android.App.Application.Context, new[] { filePath }, new[] { "image/jpeg" }, null);
        }

        /// <summary>
        /// Decodes the last received frame again, at full size and without the pool, and writes it
        /// as a JPEG at quality 100. m_currentViewSize only acts as a guard, since the saved image
        /// keeps the frame's own resolution. Callers must ensure LastFrameReceived is non-null.
        /// </summary>
        private bool GetAndSaveImageForSnapshot()
        {
            bool result = false;
            Size currentSize = this.m_currentViewSize;

            // Capture values before they are updated
            VideoFrameData frameData = LastFrameReceived;

            if (currentSize != null)
            {
                byte[] frame = frameData.Frame;
                using (Bitmap snapshot = BitmapFactory.DecodeByteArray(frame, 0, frame.Length))
                {
                    if (snapshot != null)
                    {
                        // The timestamp is shifted by UtcOffset minutes, so an offset of -300
                        // moves it back five hours. The file name joins the entity name with that
                        // time as month_day_year and hour_minute_second on a 24-hour clock, so two
                        // snapshots in the same second share a name.
                        DateTime currentTime = frameData.Timestamp.AddMinutes(frameData.UtcOffset);
                        string fileName = string.Format("{0} ({1:MM_dd_yyyy HH_mm_ss}).jpg", this.Entity.Name, currentTime);

                        string externalStorageRootPath = global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
                        using (StatFs stat = new StatFs(externalStorageRootPath))
                        {
                            // Both counts are widened to long before multiplying, so large volumes
                            // cannot overflow Int32. For example, 1,000 blocks of 4,096 bytes give
                            // 4,096,000 and pass, while 500 blocks give 2,048,000 and fail against
                            // 2,097,152.
                            Int32 availableBlocks = stat.AvailableBlocks;
                            Int32 blockSize = stat.BlockSize;
                            if (Convert.ToInt64(availableBlocks) * Convert.ToInt64(blockSize) > MINIMUM_FREESPACE_BEFORE_SNAPSHOT)
                            {
                                string targetPath = System.IO.Path.Combine(externalStorageRootPath + SnapshotPath);
                                if (!Directory.Exists(targetPath))
                                {
                                    Directory.CreateDirectory(targetPath);
                                }

                                string filePath = System.IO.Path.Combine(targetPath, fileName);
                                // An existing file with the same name is deleted so the new
                                // capture replaces it. A failed delete is swallowed, and the next
                                // check then keeps the old file and reports success with a
                                // warning.
                                if (File.Exists(filePath))
                                {
                                    try
                                    {
                                        File.Delete(filePath);
                                    }
                                    catch { }
                                }

                                if (!File.Exists(filePath))
                                {
                                    using (FileStream fileStream = File.Create(filePath))
                                    {
                                        // Compress reports failure through its return value, which
                                        // becomes the result. The stream is flushed and closed in
                                        // both outcomes.
                                        result = snapshot.Compress(Bitmap.CompressFormat.Jpeg, 100, fileStream);
                                        if (!result)
                                        {
                                            Logger.TraceError("Failed to save a snapshot, JPEG compression failed");
                                        }

                                        fileStream.Flush();
                                        fileStream.Close();
                                    }
                                }
                                else
                                {
                                    result = true;
                                    Logger.TraceWarning("File \"{0}\" already exists", fileName);
                                }

                                // The gallery scan runs whether the file was newly written or
                                // already there.
                                this.DisplayInGallery(filePath);
                                snapshot.Recycle();
                            }
                            else
                            {
                                Logger.TraceError("Failed to save a snapshot, insufficient storage space");
                            }
                        }
                    }
                    else
                    {
                        Logger.TraceError("Failed to save a snapshot, failed bitmap decoding on last received frame");
                    }
                }
            }
            else
            {
                Logger.TraceError("Failed to save a snapshot, m_currentViewSize not set");
            }

            return result;
        }

        /// <summary>
        /// Takes the pooled bitmap and empties the slot, or returns null when the slot is empty.
        /// The caller then owns the bitmap and must either let the decoder reuse it or recycle it.
        /// </summary>
        private Bitmap GetPooledBitmap()
        {
            Bitmap result = null;

            lock (m_lockBitmap)
            {
                if (m_poolBitmap != null)
                {
                    result = m_poolBitmap;
                    m_poolBitmap = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Initializes the view model of CameraTileView, and re-applies the requested resolution
        /// to a cached view model.
        /// </summary>
        private void InitializeViewModel(Size resolution = null)
        {
            // An attached view model is kept unless its state is Stopped or VideoUnavailable, in
            // which case it is detached and disposed. Only when none remains is one retrieved or
            // built, so a call while a running view model is attached changes nothing and ignores
            // the resolution argument.
            lock (m_lock)
            {
                if (this.ViewModel != null)
                {
                    // Discard a stopped or unavailable view model
                    if (this.ViewModel.StateType == CameraTileStateType.Stopped ||
                        this.ViewModel.StateType == CameraTileStateType.VideoUnavailable)
                    {
                        var vm = this.DetachViewModel();
                        vm?.Dispose();
                    }
                }

                // Instantiate a new view model tile viewmodel instance
                // If a privilege challenge is required, it will do the challenge at that moment
                if (this.ViewModel == null)
                {
                    Camera camera = this.CameraSelectionProperty.Entity as Camera;
                    CameraTileViewModel viewModel = this.RetrieveCameraTileViewModel(camera.Guid);

                    // Some cached view models may not be the right type (live vs. playback), 
                    // so dispose the cached model if the type does not match the request properties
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

                    // The resolution needs to be applied when we already have a viewModel but the resolution
                    // changes
                    if ( viewModel != null && resolution != null )
                    {
                        // A reused view model in zoom mode gets maximum camera resolution instead
                        // of the view size.
                        if (this.DigitalZoom)
                        {
                            viewModel.UpdateResolutionToMaximumCameraResolution();

                            viewModel.ApplyStreamResolution().ContinueWith(t =>
                            {
                                Logger.TraceError(t.Exception);
                            }, TaskContinuationOptions.OnlyOnFaulted);
                        }
                        else
                        {
                            viewModel.UpdateStreamResolution(resolution);
                        }
                    }

                    // For new view models, overview tiles take neither resolution nor zoom into
                    // account. Live tiles get the given resolution, which is null from the
                    // constructor, or Size(-1, -1) while zoomed. Playback tiles start from the
                    // selection's last time information.
                    if (viewModel == null)
                    {
                        if (this.CameraSelectionProperty.IsLive)
                        {
                            if (this.CameraSelectionProperty.IsOverview)
                            {
                                viewModel = new LiveOverviewViewModel(camera, Guid.Empty, null);
                            }
                            else
                            {
                                // Ensure the logical view is applying maximum resolution and has a proper zoom when the
                                // digital zoom is active
                                if (this.DigitalZoom)
                                {
                                    viewModel = new LiveCameraTileViewModel(camera, Guid.Empty, new Size(-1, -1));
                                }
                                else
                                {
                                    viewModel = new LiveCameraTileViewModel(camera, Guid.Empty, resolution);
                                }                                
                            }
                        }
                        else
                        {
                            viewModel = new PlaybackCameraTileViewModel(
                                camera, 
                                this.CameraSelectionProperty.LastTimeInformation.DateTime,
                                Guid.Empty);
                        }
                    }

                    // Attaching raises no property changes, so StateType, State and Privileges are
                    // raised explicitly after the subclass hook.
                    this.AttachViewModel(viewModel);

                    this.SpecializedInit();

                    // Re-apply the wrapper view's state/status in case we have resumed the stream and we have
                    // not gotten any new Status/State events since
                    this.RaiseExplicitPropertyChanged("StateType");
                    this.RaiseExplicitPropertyChanged("State");

                    // Re-populate all privileges properties
                    this.RaiseExplicitPropertyChanged("Privileges");
                }
            }
        }

        /// <summary>
        /// Puts bmp in the single slot, replacing what it held, and the caller must stop using bmp
        /// afterwards.
        /// </summary>
        private void PoolBitmap(Bitmap bmp)
        {
            lock(m_lockBitmap)
            {
                m_poolBitmap = bmp;
            }
        }

        /// <summary>
        ///  Resume streaming, only if the tile is not active.
        /// </summary>
        protected virtual void ResumeStreaming(Size resolution = null)
        {
            // Ensures a usable view model, then acts only when it is inactive or its state is
            // ArchiveDoesNotExit. The last received frame is decoded with the same pool-and-retry
            // steps as OnFrameReceivedEvent and handed to the handler on the UI thread with null
            // frame data. The view model is then moved to StopButCamAvailable before Stream
            // starts, and a stream fault is logged as a warning.
            Logger.TraceInformation("ResumeStreaming for camera: {0}", Entity.Guid);

            this.InitializeViewModel(resolution);

            if (!this.ViewModel.IsActive || this.ViewModel.StateType == CameraTileStateType.ArchiveDoesNotExit)
            {
                if (m_imageActionHandler != null)
                {
                    //They need to display last frame received if available
                    var imageActionHandler = m_imageActionHandler;
                    Bitmap frameToSend = null;
                    if (this.m_lastFrameReceived?.Frame != null)
                    {
                        BitmapFactory.Options options = new BitmapFactory.Options();
                        options.InMutable = true;
                        options.InSampleSize = 1;

                        Bitmap poolBmp = GetPooledBitmap();
                        if (poolBmp != null)
                        {
                            options.InBitmap = poolBmp;
                        }

                        if (this.m_lastFrameReceived.Frame.Length != 0)
                        {
                            try
                            {
                                frameToSend = BitmapFactory.DecodeByteArray(this.m_lastFrameReceived.Frame, 0, this.m_lastFrameReceived.Frame.Length, options);
                            }
                            catch (Java.Lang.IllegalArgumentException)
                            {
                                // Unable to reuse current pool bitmap, create a new one
                                options = new BitmapFactory.Options();
                                options.InMutable = true;
                                options.InSampleSize = 1;
                                frameToSend = BitmapFactory.DecodeByteArray(this.m_lastFrameReceived.Frame, 0, this.m_lastFrameReceived.Frame.Length, options);
                            }
                            if (poolBmp != null && frameToSend != poolBmp)
                            {
                                poolBmp.Recycle();
                                poolBmp.Dispose();
                            }
                        }
                    }

                    // The previously shown bitmap is pooled, and the newly decoded frame becomes
                    // current even when it is null.
                    if (CurrentFrameBitmap != null)
                    {
                        PoolBitmap(CurrentFrameBitmap);
                    }

                    CurrentFrameBitmap = frameToSend;

                    this.NavigationProvider.ExecuteOnUIThread(() =>
                    {
                        try
                        {
                            imageActionHandler(frameToSend, null);
                        }
                        catch { }
                    });
                }

                this.ViewModel.SetNextState(CameraTileStateType.StopButCamAvailable);

                this.ViewModel.Stream().ContinueWith(t =>
                {
                    Logger.TraceWarning(t.Exception);
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Hook called under m_lock right after InitializeViewModel attaches a view model, before
        /// state and privileges are re-raised. Empty by default.
        /// </summary>
        protected virtual void SpecializedInit()
        {
        }

        /// <summary>
        /// Called on the UI thread from frame delivery, or through ForceFrameResolutionUpdate. It
        /// writes the text only while the view model asks for it: a 1920 by 1080 bitmap gives "1920
        /// x 1080" and a null bitmap an empty string. When ShowFrameResolution is false the old
        /// text is left unchanged.
        /// </summary>
        private void UpdateFrameResolutionText(Bitmap frame)
        {
            CameraTileViewModel viewModel = this.ViewModel;

            if (viewModel == null)
            {
                return;
            }

            if (viewModel.ShowFrameResolution)
            {
                if (frame != null)
                {
                    this.FrameResolutionText = string.Format("{0} x {1}", frame.Width, frame.Height);
                }
                else
                {
                    this.FrameResolutionText = string.Empty;
                }
            }
        }

        #endregion
    }
}
