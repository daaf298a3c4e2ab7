/*
 * Runs a door tile: it loads the door's sides and attached cameras, streams door events through an
 * IDoorStreamDecoder, optionally streams one attached camera through a nested
 * LiveCameraTileViewModel, and sends door REST commands. Tile state is a DoorTileStateBase object,
 * and the DoorTileState setter is the hub that records stream start and end times, launches a
 * delayed stream retry when a started stream errors, cancels the camera on Error or Stopped, and
 * raises StateChangedEvent. Most command methods reserve the shared m_cancellationTokenSrc under
 * m_cmdLock, so a second such command while one runs throws InvalidOperationException, and Cancel
 * signals that source while streaming. m_lock serialises state transitions, decoder binding and
 * camera swaps, while m_cancelInProgress suppresses error states and SetNextState targets other
 * than Stopped until Cancel finishes.
 */
using AutoMapper.Internal;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Mobile.Core.RestApi.Commands;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.Camera;
using Lantedor.ScMobile.Core.RestCommands.Door;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Door;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Lantedor.ScMobile.Core.RestCommands.Xml.Door;
using Lantedor.ScMobile.Core.ViewModels.DoorTile;
using Lantedor.ScMobile.Core.ViewModels.DoorTile.States;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core.ViewModels
{
    public class DoorTileViewModel : EntityTileViewModel, IDoorTileContext
    {
        #region Variables

        /// <summary>
        /// Wait in milliseconds before RetryStreamingOnce runs Stream again; with 5000 the door and
        /// camera streams restart about five seconds after the error that triggered the retry.
        /// </summary>
        protected static readonly int CommandRetryDelayMs = 5000;
        /// <summary>
        /// Guards m_cancellationTokenSrc, which doubles as the single command slot: a non-null
        /// source means a reserving command is running.
        /// </summary>
        protected readonly object m_cmdLock = new object();
        /// <summary>
        /// Guards state transitions, decoder binding and removal, the camera view model swap and
        /// the retry flag. C# locks are re-entrant, so SetNextState can assign DoorTileState while
        /// holding it, and the setter or RetryStreamingOnce can take it again on the same thread
        /// without deadlocking.
        /// </summary>
        protected readonly object m_lock = new object();
        /// <summary>
        /// One cached instance per state type, created lazily by SetNextState and reused on later
        /// transitions. Error states are not cached here; SetErrorState creates a fresh one each
        /// time, as RetryStreamingOnce does for its Starting state.
        /// </summary>
        protected readonly Dictionary<DoorTileStateType, DoorTileStateBase> m_states;
        /// <summary>
        /// True only while Cancel runs. It silences SetErrorState, blocks SetStreamDecoder and
        /// every SetNextState target but Stopped, and keeps camera Stopped or Error notifications
        /// raised during the teardown from calling Cancel again.
        /// </summary>
        protected bool m_cancelInProgress;
        /// <summary>
        /// Token source of the running command; null when no reserving command is in flight. The
        /// Internal helpers read its Token directly, so they depend on the calling method still
        /// holding it.
        /// </summary>
        protected CancellationTokenSource m_cancellationTokenSrc;
        /// <summary>
        /// Set when a retry is scheduled and cleared only when the tile next reaches Streaming;
        /// while set, the setter launches no further retry and a Starting state does not reset the
        /// stream start time.
        /// </summary>
        protected bool m_isRetryingStream;
        /// <summary>
        /// Set by Cancel and not cleared anywhere in this class, so after a cancel this instance
        /// attempts no automatic stream retry.
        /// </summary>
        protected bool m_shouldNotRetryStreaming;

        /// <summary>
        /// Camera to stream; Guid.Empty makes Stream pick the first attached camera. StreamCamera
        /// overwrites it whenever it attaches a camera.
        /// </summary>
        private Guid m_currentCameraGuid;
        private LiveCameraTileViewModel m_currentCameraViewModel;
        /// <summary>
        /// DateTime.MinValue means not yet recorded; both times are UTC and are written only by the
        /// DoorTileState setter.
        /// </summary>
        private DateTime m_doorEventsStreamEndTime;
        private DateTime m_doorEventsStreamStartTime;
        /// <summary>
        /// Null until GetAttachedCameras succeeds; afterwards it is returned without another
        /// request and searched by StreamCamera.
        /// </summary>
        private IList<DoorSide> m_doorSidesCache;
        private DoorTileStateBase m_doorTileState;
        /// <summary>
        /// True from the first non-retry Starting state until a state change finds the tile
        /// inactive; it gates both the automatic retry and the recording of the end time.
        /// </summary>
        private bool m_isDoorStreamStarted;

        #endregion

        #region Properties

        public CameraTileStateBase CameraState => m_currentCameraViewModel?.CameraTileState;

        /// <summary>
        /// None when no camera view model is attached.
        /// </summary>
        public CameraTileStateType CameraStateType => m_currentCameraViewModel?.StateType ?? CameraTileStateType.None;

        public string CameraTimeZoneId => m_currentCameraViewModel?.CameraTimeZoneId;
        public Guid CurrentCameraGuid => m_currentCameraGuid;
        public IDoorStreamDecoder Decoder { get; set; }
        public Door Door => Entity as Door;
        /// <summary>
        /// Zero until a stream has started. With a recorded end later than the start it is that
        /// closed interval; otherwise the stream counts as running. Example: start 10:00:00 and end
        /// 10:00:30 give 30 s; after a restart at 10:01:00 the start is later than the end, so the
        /// result becomes UtcNow minus 10:01:00.
        /// </summary>
        public TimeSpan DoorEventsStreamDuration
        {
            get
            {
                if (m_doorEventsStreamStartTime != DateTime.MinValue)
                {
                    if (m_doorEventsStreamEndTime != DateTime.MinValue && m_doorEventsStreamStartTime < m_doorEventsStreamEndTime)
                    {
                        return m_doorEventsStreamEndTime - m_doorEventsStreamStartTime;
                    }

                    return DateTime.UtcNow - m_doorEventsStreamStartTime;
                }

                return new TimeSpan(0, 0, 0, 0);
            }
        }

        public IList<DoorSide> DoorSides => m_doorSidesCache;
        public DoorInfoCommandResult DoorPrivileges { get; private set; }

        /// <summary>
        /// Every state change funnels through this setter, including the constructor's. Assigning
        /// the same object is ignored; SetNextState reuses cached instances while error states are
        /// new objects, so consecutive errors are each processed.
        /// </summary>
        public DoorTileStateBase DoorTileState
        {
            get => m_doorTileState;
            set
            {
                if (m_doorTileState == value) return;
                m_doorTileState = value;

                // A started stream that errors, with retries enabled and no cancel requested, is
                // handed to RetryStreamingOnce instead of finishing here: the error is stored, but
                // no end time is recorded, the camera is not cancelled and no StateChangedEvent
                // fires for it. RetryStreamingOnce at once sets a Starting state through this
                // setter, so listeners see Starting instead.
                if (!m_isRetryingStream && m_isDoorStreamStarted && ShouldTryRestartingStream && !m_shouldNotRetryStreaming && value.StateType == DoorTileStateType.Error)
                {
                    // The setter does not wait for the retry; the continuation runs only when the
                    // retry task faults, and just logs the exception.
                    RetryStreamingOnce(value.StateType)
                        .ContinueWith(t =>
                        {
                            Logger.TraceError(t.Exception.ToString());
                        }, TaskContinuationOptions.OnlyOnFaulted);
                    return;
                }

                // Retrying has completed successfully
                if (m_isRetryingStream && value.StateType == DoorTileStateType.Streaming)
                {
                    // Clearing the flag re-enables an automatic retry for a later error.
                    lock (m_lock)
                    {
                        m_isRetryingStream = false;
                    }
                    Logger.TraceInformation("DoorTileViewModel -- Retry stream on first chance error has been successful for door {0}", Entity.Guid);
                }

                // Only the first Starting of a stream records the start time; the Starting set
                // during a retry leaves it, so the measured duration spans the retry. A later
                // state change seen while IsActive is false, which also happens when the attached
                // camera is inactive, records the end time and clears the started flag.
                if (!m_isRetryingStream && value.StateType == DoorTileStateType.Starting)
                {
                    m_isDoorStreamStarted = true;
                    m_doorEventsStreamStartTime = DateTime.UtcNow;
                }
                else if (!IsActive && m_isDoorStreamStarted)
                {
                    m_isDoorStreamStarted = false;
                    m_doorEventsStreamEndTime = DateTime.UtcNow;
                }

                // While Cancel runs this is skipped; Cancel cancels the camera itself after
                // tearing down the door stream.
                if (!m_cancelInProgress)
                {
                    if (value.StateType == DoorTileStateType.Error || value.StateType == DoorTileStateType.Stopped)
                    {
                        Logger.TraceInformation("DoorTileViewModel -- Cancelling any camera streams due to state {1} for door {0}", Entity.Guid, value.StateType.ToString());
                        m_currentCameraViewModel?.Cancel();
                    }
                }
                // Raised for every accepted new state object except an Error that was diverted to
                // the retry path above.
                StateChangedEvent?.Invoke(this, new DoorTileStateChangedEventArgs(StateType));
            }
        }

        /// <summary>
        /// The door must be Starting or Streaming and the camera, if any, must be active; with no
        /// camera attached only the door state counts. StreamDoorOnly keeps looping while this
        /// holds.
        /// </summary>
        public bool IsActive => (StateType == DoorTileStateType.Starting || StateType == DoorTileStateType.Streaming) &&
                (m_currentCameraViewModel?.IsActive ?? true);

        public LiveCameraTileViewModel LiveCameraTileViewModel => m_currentCameraViewModel;

        public CameraInfoCommandResult Privileges => m_currentCameraViewModel?.Privileges;

        /// <summary>
        /// Enables the automatic retry in the DoorTileState setter; the constructor sets it to
        /// true.
        /// </summary>
        public bool ShouldTryRestartingStream { get; set; }

        public TimeSpan VideoStreamDuration => m_currentCameraViewModel?.StreamingDuration ?? TimeSpan.Zero;

        internal DateTime DoorEventsStreamEndTime => m_doorEventsStreamEndTime;

        internal DateTime DoorEventsStreamStartTime => m_doorEventsStreamStartTime;

        /// <summary>
        /// Reads the current state object's type; the constructor's SetNextState(None) supplies the
        /// first state.
        /// </summary>
        public DoorTileStateType StateType => m_doorTileState.StateType;

        #endregion

        #region Events
        public event EventHandler<DoorEventReceivedEventArgs> DoorEventReceivedEvent;
        public event EventHandler<EventArgs> DoorPrivilegesChangedEvent;
        public event EventHandler DoorAttachedCamerasReceivedEvent;
        public event EventHandler<FrameReceivedEventArgs> FrameReceivedEvent;
        public event EventHandler<EventArgs> PrivilegesChangedEvent;
        public event EventHandler<bool> ShowFrameResolutionChanged;
        public event EventHandler<DoorTileStateChangedEventArgs> StateChangedEvent;
        public event EventHandler<StateChangedEventArgs> VideoStateChangedEvent;
        #endregion

        #region Constructors
        /// <summary>
        /// m_states must exist before SetNextState(None), which caches the None state and assigns
        /// it through the setter; cameraGuid is stored afterwards and only consulted later by
        /// Stream.
        /// </summary>
        public DoorTileViewModel(Door door, Guid cameraGuid, Guid connectionId)
            : base(door, connectionId)
        {
            ShouldTryRestartingStream = true;
            m_currentCameraViewModel = null;
            m_states = new Dictionary<DoorTileStateType, DoorTileStateBase>();
            SetNextState(DoorTileStateType.None);
            m_currentCameraGuid = cameraGuid;
        }

        /// <summary>
        /// Guid.Empty lets Stream choose the first attached camera.
        /// </summary>
        public DoorTileViewModel(Door door, Guid connectionId)
            : this(door, Guid.Empty, connectionId)
        {
        }

        #endregion

        /// <summary>
        /// Cancel runs first so the decoder, the state and any in-flight command are stopped while
        /// the camera view model still exists; its privilege and resolution handlers are then
        /// removed before it is disposed. Once m_disposed is set the whole body is skipped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_disposed == false)
            {
                // Cancel any ongoing tasks
                Cancel();

                if (m_currentCameraViewModel != null)
                {
                    m_currentCameraViewModel.PrivilegesChangedEvent -= OnPrivilegesChanged;
                    m_currentCameraViewModel.ShowFrameResolutionChanged -= OnShowFrameResolutionChanged;

                    m_currentCameraViewModel.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        #region Events Handlers
        /// <summary>
        /// A camera that errors or stops cancels the whole tile, door stream included. Cancel
        /// itself cancels the camera, which can raise Stopped again; m_cancelInProgress is then
        /// true, so this handler only forwards the event instead of recursing.
        /// </summary>
        private void OnCameraStateChanged(object sender, StateChangedEventArgs e)
        {
            if (!m_cancelInProgress)
            {
                if (e.StateType == CameraTileStateType.Error || e.StateType == CameraTileStateType.Stopped)
                {
                    Cancel();
                }
            }

            VideoStateChangedEvent?.Invoke(this, e);
        }
        private void OnFrameReceivedEvent(object sender, FrameReceivedEventArgs frameReceivedEventArgs)
        {
            FrameReceivedEvent?.Invoke(this, frameReceivedEventArgs);
        }
        private void OnPrivilegesChanged(object sender, EventArgs eventArgs)
        {
            PrivilegesChangedEvent?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Forwards the camera view model as sender, unlike the other forwarders, which pass this
        /// tile.
        /// </summary>
        private void OnShowFrameResolutionChanged(object sender, bool showResolution)
        {
            ShowFrameResolutionChanged?.Invoke(sender, showResolution);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs outside the command slot, so it can overlap other commands and Cancel does not
        /// signal it. Without a camera it returns a failed result instead of throwing; otherwise
        /// the bookmark targets the current camera's entity, instance and server.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> AddBookmark(DateTime timeBookmark, string message)
        {
            if (m_currentCameraViewModel == null)
            {
                return new RestApiCommandResult<EmptyCommandResult>(new Exception("No camera attached"), "");
            }

            var command = new AddBookmarkCommand(ScMobileAuthenticationProvider.ConnectionInfo, timeBookmark, message, m_currentCameraViewModel.Entity.Guid, m_currentCameraViewModel.InstanceId, m_currentCameraViewModel.ServerId);
            return await command.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns an already completed task when no camera is attached.
        /// </summary>
        public Task ApplyStreamResolution()
        {
            return m_currentCameraViewModel?.ApplyStreamResolution() ?? Task.FromResult(0);
        }

        /// <summary>
        /// m_cancelInProgress and m_shouldNotRetryStreaming are set first, so any SetErrorState or
        /// SetNextState call triggered during the teardown is ignored and no retry starts.
        /// </summary>
        public override void Cancel()
        {
            try
            {
                Logger.TraceInformation("DoorTileViewModel -- Cancel requested for {0}", Entity == null ? "null Entity" : Entity.Guid.ToString());
                m_cancelInProgress = true;
                m_shouldNotRetryStreaming = true;

                var state = StateType;

                // Only from Starting or Streaming are base.Cancel, the current state, the decoder
                // and the command token cancelled; in other states a running command such as
                // Unlock is left alone.
                if (state == DoorTileStateType.Starting || state == DoorTileStateType.Streaming)
                {
                    base.Cancel();

                    lock (m_lock)
                    {
                        // Done under m_lock so the teardown cannot interleave with
                        // SetStreamDecoder binding a new decoder.
                        DoorTileState?.Cancel();
                        RemoveStreamDecoder();
                    }
                    // The token is only signalled here; the command method that reserved the
                    // source still disposes and clears it in its own finally.
                    lock (m_cmdLock)
                    {
                        m_cancellationTokenSrc?.Cancel();
                    }
                }

                // The camera is cancelled whatever the door state was.
                m_currentCameraViewModel?.Cancel();
            }
            finally
            {
                // The finally always requests Stopped, which ValidateStateChange lets through
                // during a cancel; it is still rejected if the tile is already Stopped or the
                // current state refuses the transition.
                if (m_states != null)
                {
                    if (DoorTileState != null)
                    {
                        Logger.TraceDebug("DoorTileViewModel -- Cancel() setting state to stopped");
                        SetNextState(DoorTileStateType.Stopped);
                    }
                }

                // Cleared last, so until the teardown ends SetNextState accepts only Stopped and
                // SetErrorState stays silent.
                m_cancelInProgress = false;
            }
        }

        /// <summary>
        /// Reserve, execute, release: the slot is taken under m_cmdLock, a second caller throws
        /// InvalidOperationException instead of waiting, and the finally disposes and clears the
        /// source whether the command succeeds, fails or throws. The throw happens before the try,
        /// so a rejected call never clears another command's source.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> CancelOverride()
        {
            lock (m_cmdLock)
            {
                if (m_cancellationTokenSrc != null)
                {
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");
                }

                m_cancellationTokenSrc = new CancellationTokenSource();
            }

            try
            {
                // ExecuteAsyncWithRetry receives the token and a lambda; the lambda passes the
                // door's Guid to the Internal helper, which reads the same source's token again
                // when it runs.
                return await this.ExecuteAsyncWithRetry(m_cancellationTokenSrc.Token, ScMobileAuthenticationProvider.ConnectionInfo, (conInfo) =>
                {
                    return InternalCancelOverride(conInfo, Door.Guid);
                }).ConfigureAwait(false);
            }
            finally
            {
                lock (m_cmdLock)
                {
                    m_cancellationTokenSrc.Dispose();
                    m_cancellationTokenSrc = null;
                }
            }
        }

        /// <summary>
        /// Once the cache is filled the sides are returned without a server request and without
        /// touching the command slot, so this path works even while another command runs.
        /// </summary>
        public async Task<RestApiCommandResult<DoorEntitiesResult>> GetAttachedCameras()
        {
            var reserved = false;
            try
            {
                if (m_doorSidesCache == null)
                {
                    lock (m_cmdLock)
                    {
                        if (m_cancellationTokenSrc != null)
                        {
                            throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");
                        }

                        m_cancellationTokenSrc = new CancellationTokenSource();
                        reserved = true;
                    }

                    var result = await this.ExecuteAsyncWithRetry(m_cancellationTokenSrc.Token, ScMobileAuthenticationProvider.ConnectionInfo, (conInfo) =>
                    {
                        return InternalGetCameras(conInfo, Door.Guid);
                    }).ConfigureAwait(false);

                    // Only success fills the cache and raises DoorAttachedCamerasReceivedEvent; a
                    // failure leaves it null, so the next call asks the server again.
                    if (result.Succeeded)
                    {
                        m_doorSidesCache = result.Result.DoorSides;
                        DoorAttachedCamerasReceivedEvent?.Invoke(this, EventArgs.Empty);
                    }

                    return result;
                }

                // Wraps the cached sides and their count in a new result built without an error.
                return new RestApiCommandResult<DoorEntitiesResult>(new DoorEntitiesResult(m_doorSidesCache.Count, m_doorSidesCache), "");
            }
            finally
            {
                // Only a token source reserved by this call is released; the cached path and a
                // rejected call leave any source another command holds untouched.
                if (reserved)
                lock (m_cmdLock)
                {
                    m_cancellationTokenSrc?.Dispose();
                    m_cancellationTokenSrc = null;
                }
            }
        }

        /// <summary>
        /// On success the returned door is applied to the tile's entity with UpdateEntity before
        /// the result goes back to the caller.
        /// </summary>
        public async Task<RestApiCommandResult<Door>> GetDoor()
        {
            lock (m_cmdLock)
            {
                if (m_cancellationTokenSrc != null)
                {
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");
                }

                m_cancellationTokenSrc = new CancellationTokenSource();
            }

            try
            {
                var result = await this.ExecuteAsyncWithRetry(m_cancellationTokenSrc.Token, ScMobileAuthenticationProvider.ConnectionInfo, (conInfo) =>
                {
                    return InternalGetDoor(conInfo, Door.Guid);
                }).ConfigureAwait(false);

                if (result.Succeeded)
                {
                    UpdateEntity(result.Result);
                }

                return result;
            }
            finally
            {
                lock (m_cmdLock)
                {
                    m_cancellationTokenSrc.Dispose();
                    m_cancellationTokenSrc = null;
                }
            }
        }

        /// <summary>
        /// Queries the door given by doorId rather than the tile's own door, and does not store the
        /// result; SetDoorPrivileges is a separate call.
        /// </summary>
        public async Task<RestApiCommandResult<DoorInfoCommandResult>> GetDoorInfo(Guid doorId)
        {
            lock (m_cmdLock)
            {
                if (m_cancellationTokenSrc != null)
                {
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");
                }

                m_cancellationTokenSrc = new CancellationTokenSource();
            }

            try
            {
                // This await has no ConfigureAwait(false), so the finally resumes on the caller's
                // captured context when there is one.
                return await this.ExecuteAsyncWithRetry(m_cancellationTokenSrc.Token, ScMobileAuthenticationProvider.ConnectionInfo, (conInfo) =>
                {
                    return InternalGetDoorInfo(conInfo, doorId);
                });
            }
            finally
            {
                lock (m_cmdLock)
                {
                    m_cancellationTokenSrc.Dispose();
                    m_cancellationTokenSrc = null;
                }
            }
        }

        /// <summary>
        /// Shares the single command slot, so a decoder request cannot overlap an unlock, override
        /// or maintenance command on the same tile. The decoder is only returned here;
        /// SetStreamDecoder binds and starts it.
        /// </summary>
        public async Task<RestApiCommandResult<DoorStreamDecoder>> GetStreamDecoder()
        {
            lock (m_cmdLock)
            {
                if (m_cancellationTokenSrc != null)
                {
                    throw new InvalidOperationException("A streaming command is already in progress. Cancel the current operation before attempting a new one.");
                }

                m_cancellationTokenSrc = new CancellationTokenSource();
            }

            try
            {
                return await this.ExecuteAsyncWithRetry(m_cancellationTokenSrc.Token, ScMobileAuthenticationProvider.ConnectionInfo, (conInfo) =>
                {
                    return InternalGetStreamDecoder(conInfo, Door.Guid);
                }).ConfigureAwait(false);
            }
            finally
            {
                lock (m_cmdLock)
                {
                    m_cancellationTokenSrc.Dispose();
                    m_cancellationTokenSrc = null;
                }
            }
        }

        /// <summary>
        /// Overrides the unlock schedule for an explicit start to end window; isLocked is passed
        /// through to DoorOverrideCommand.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> OverrideUnlockSchedule(DateTime start, DateTime end, bool isLocked)
        {
            lock (m_cmdLock)
            {
                if (m_cancellationTokenSrc != null)
                {
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");
                }

                m_cancellationTokenSrc = new CancellationTokenSource();
            }

            try
            {
                return await this.ExecuteAsyncWithRetry(m_cancellationTokenSrc.Token, ScMobileAuthenticationProvider.ConnectionInfo, (conInfo) =>
                {
                    return InternalOverrideUnlockSchedule(conInfo, Door.Guid, start, end, isLocked);
                }).ConfigureAwait(false);
            }
            finally
            {
                lock (m_cmdLock)
                {
                    m_cancellationTokenSrc.Dispose();
                    m_cancellationTokenSrc = null;
                }
            }
        }

        /// <summary>
        /// Same override expressed as a duration in minutes instead of a window.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> OverrideUnlockSchedule(int durationInMinutes, bool isLocked)
        {
            lock (m_cmdLock)
            {
                if (m_cancellationTokenSrc != null)
                {
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");
                }

                m_cancellationTokenSrc = new CancellationTokenSource();
            }

            try
            {
                return await this.ExecuteAsyncWithRetry(m_cancellationTokenSrc.Token, ScMobileAuthenticationProvider.ConnectionInfo, (conInfo) =>
                {
                    return InternalOverrideUnlockSchedule(conInfo, Door.Guid, durationInMinutes, isLocked);
                }).ConfigureAwait(false);
            }
            finally
            {
                lock (m_cmdLock)
                {
                    m_cancellationTokenSrc.Dispose();
                    m_cancellationTokenSrc = null;
                }
            }
        }

        /// <summary>
        /// Stores the privileges as given, null included, and raises DoorPrivilegesChangedEvent
        /// even when the value did not change.
        /// </summary>
        public void SetDoorPrivileges(DoorInfoCommandResult privileges)
        {
            DoorPrivileges = privileges;
            DoorPrivilegesChangedEvent?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The cancel and disposed check runs under m_lock, but the assignment happens after the
        /// lock is released, so the setter and any retry it launches run outside it. Error states
        /// bypass ValidateStateChange and IsTransitionAllowed.
        /// </summary>
        public void SetErrorState(DoorTileFailureReason reason, params object[] args)
        {
            lock (m_lock)
            {
                if (m_cancelInProgress || m_disposed)
                {
                    Logger.TraceInformation("DoorTileViewModel -- Cancellation in progress, no transition to error state required");
                    return;
                }
            }

            DoorTileState = new DoorTileStateError(reason, args);
        }

        public void SetErrorState(DoorTileFailureReason reason, string message, params object[] args)
        {
            lock (m_lock)
            {
                if (m_cancelInProgress || m_disposed)
                {
                    Logger.TraceInformation("DoorTileViewModel -- Cancellation in progress, no transition to error state required");
                    return;
                }
            }

            DoorTileState = new DoorTileStateError(reason, message, args);
        }

        /// <summary>
        /// Each overload builds a new DoorTileStateError, so the setter's same-object check never
        /// drops a repeated error.
        /// </summary>
        public void SetErrorState(Exception error)
        {
            lock (m_lock)
            {
                if (m_cancelInProgress || m_disposed)
                {
                    Logger.TraceInformation("DoorTileViewModel -- Cancellation In Progress, so no transition to error state for {0}", Entity.Guid);
                    return;
                }
            }

            DoorTileState = new DoorTileStateError(error);
        }

        /// <summary>
        /// Carries server-supplied text, such as a RestApiResponseException message passed on by
        /// HandleRestApiException or DecoderOnError.
        /// </summary>
        public void SetErrorState(string message)
        {
            lock (m_lock)
            {
                if (m_cancelInProgress || m_disposed)
                {
                    Logger.TraceInformation("DoorTileViewModel -- Cancellation in progress, no transition to error state required");
                    return;
                }
            }

            DoorTileState = new DoorTileStateError(message);
        }

        /// <summary>
        /// Toggles maintenance mode through the command slot; enabled is passed unchanged to
        /// DoorMaintenanceModeCommand.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> SetMaintenanceMode(bool enabled)
        {
            lock (m_cmdLock)
            {
                if (m_cancellationTokenSrc != null)
                {
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");
                }

                m_cancellationTokenSrc = new CancellationTokenSource();
            }

            try
            {
                return await this.ExecuteAsyncWithRetry(m_cancellationTokenSrc.Token, ScMobileAuthenticationProvider.ConnectionInfo, (conInfo) =>
                {
                    return InternalSetMaintenanceMode(conInfo, Door.Guid, enabled);
                }).ConfigureAwait(false);
            }
            finally
            {
                lock (m_cmdLock)
                {
                    m_cancellationTokenSrc.Dispose();
                    m_cancellationTokenSrc = null;
                }
            }
        }

        /// <summary>
        /// Validation and the switch run under m_lock, and the setter is called while the lock is
        /// still held. Error is not a valid target and throws, but only after validation passes; a
        /// request rejected by ValidateStateChange, for example during a cancel, returns silently
        /// even for Error.
        /// </summary>
        public void SetNextState(DoorTileStateType state)
        {
            lock (m_lock)
            {
                Logger.TraceDebug("DoorTileViewModel -- Set Next state , Entity: {0} ", Entity == null ? "null Entity" : Entity.Guid.ToString());
                if (!ValidateStateChange(state))
                {
                    return;
                }

                switch (state)
                {
                    case DoorTileStateType.None:
                        // The first request for a type creates its state object and later requests
                        // assign the same instance again.
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new DoorTileStateNone();
                        }

                        DoorTileState = m_states[state];
                        break;
                    case DoorTileStateType.Starting:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new DoorTileStateStarting();
                        }

                        DoorTileState = m_states[state];
                        break;
                    case DoorTileStateType.Streaming:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new DoorTileStateStreaming();
                        }

                        DoorTileState = m_states[state];
                        break;
                    case DoorTileStateType.Stopped:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new DoorTileStateStopped();
                        }

                        DoorTileState = m_states[state];
                        break;
                    default:
                        throw new InvalidOperationException("Invalid DoorTileStateType for live mode");
                }
            }
        }

        /// <summary>
        /// Discards whether the decoder was bound.
        /// </summary>
        public void SetStreamDecoder(IDoorStreamDecoder decoder)
        {
            SetStreamDecoder(decoder, null);
        }

        /// <summary>
        /// m_cancelInProgress is checked before taking the lock and again after preBindAction,
        /// since Cancel sets it without the lock and can begin while this waits. Handlers are
        /// attached before Start so events raised once the decoder starts reach this tile. When it
        /// returns false the decoder is neither started nor disposed here and stays with the
        /// caller.
        /// </summary>
        public bool SetStreamDecoder(IDoorStreamDecoder decoder, Action preBindAction)
        {
            var decoderBound = false;

            if (!m_cancelInProgress)
            {
                lock (m_lock)
                {
                    preBindAction?.Invoke();

                    // The tile must still be active, Starting or Streaming with an active or
                    // absent camera; a null decoder also yields false.
                    if (!m_cancelInProgress && IsActive)
                    {
                        if (decoder != null)
                        {
                            decoder.DoorEvent += DecoderOnDoorEvent;
                            decoder.Error += DecoderOnError;
                            decoder.Closed += DecoderOnClosed;
                            Decoder = decoder;
                            decoder.Start();
                            decoderBound = true;
                        }
                    }
                }
            }

            return decoderBound;
        }

        /// <summary>
        /// Like AddBookmark it bypasses the command slot and needs a camera; force is passed to the
        /// recording command sent to the camera's server.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> StartRecording(bool force)
        {
            if (m_currentCameraViewModel == null)
            {
                return new RestApiCommandResult<EmptyCommandResult>(new Exception("No camera attached"), "");
            }

            return
                await
                    new CameraStartRecordingCommand(ScMobileAuthenticationProvider.ConnectionInfo, m_currentCameraViewModel.Entity.Guid, force, m_currentCameraViewModel.ServerId)
                        .ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// GetAttachedCameras may answer from the cache; on failure HandleRestApiException maps the
        /// error to an error state and nothing streams.
        /// </summary>
        public async Task Stream()
        {
            var camResult = await GetAttachedCameras().ConfigureAwait(false);

            if (!camResult.Succeeded)
            {
                Logger.TraceError(camResult.Error);
                HandleRestApiException(camResult);
                return;
            }

            // Flattens the attached entities of every side into one list, e.g. sides [A, B] and
            // [C] give [A, B, C]. Aggregate has no seed, so an empty DoorSides list throws
            // InvalidOperationException.
            var cameras = camResult.Result.DoorSides.Select((side) => side.AttachedEntities).Aggregate((c, n) => c.Concat(n).ToList()).ToList();

            if (cameras.Any())
            {
                // The stored camera is used if set, otherwise the first attached one; a stored
                // Guid not among the door's cameras makes StreamCamera return without streaming.
                var streamCameraTask = StreamCamera(m_currentCameraGuid != Guid.Empty ? m_currentCameraGuid : cameras.First().Guid);

                var streamDoorTask = StreamDoorOnly();

                // Both streams run concurrently and Stream returns when the first one finishes;
                // the other task keeps running unawaited.
                await Task.WhenAny(streamCameraTask, streamDoorTask).ConfigureAwait(false);
            }
            else
            {
                await StreamDoorOnly().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Does nothing when the Guid is empty, the sides have not been fetched, or no side lists
        /// the camera. The swap runs under m_lock: the old camera view model loses all four handler
        /// subscriptions, the new one takes its place, and the old one is disposed only after the
        /// replacement is assigned.
        /// </summary>
        public async Task StreamCamera(Guid camGuid)
        {
            LiveCameraTileViewModel liveCameraTileViewModel = null;
            lock (m_lock)
            {
                if (camGuid != Guid.Empty && m_doorSidesCache != null && m_doorSidesCache.Any((doorSide) => doorSide.AttachedEntities.Any((x) => x.Guid == camGuid)))
                {
                    Camera cam = null;
                    foreach (var door in m_doorSidesCache)
                    {
                        cam = door.AttachedEntities.FirstOrDefault((x) => x.Guid == camGuid);
                        if (cam != null)
                        {
                            break;
                        }
                    }

                    liveCameraTileViewModel = new LiveCameraTileViewModel(cam, ConnectionId);

                    var attachedCamCtrl = m_currentCameraViewModel;

                    if (attachedCamCtrl != null)
                    {
                        m_currentCameraViewModel.PrivilegesChangedEvent -= OnPrivilegesChanged;
                        m_currentCameraViewModel.ShowFrameResolutionChanged -= OnShowFrameResolutionChanged;

                        DetachCameraViewModel(attachedCamCtrl);
                    }

                    m_currentCameraViewModel = liveCameraTileViewModel;
                    m_currentCameraViewModel.PrivilegesChangedEvent += OnPrivilegesChanged;
                    m_currentCameraViewModel.ShowFrameResolutionChanged += OnShowFrameResolutionChanged;

                    if (attachedCamCtrl != null)
                    {
                        attachedCamCtrl.Dispose();
                    }
                }
                else
                {
                    return;
                }
            }

            // Frame and state handlers are attached and the camera is streamed outside the lock,
            // so the long awaited camera stream does not hold m_lock.
            AttachCameraViewModel(liveCameraTileViewModel);
            // Remembered so a later Stream, including a retry, reopens the same camera.
            m_currentCameraGuid = liveCameraTileViewModel.Entity.Guid;
            await liveCameraTileViewModel.Stream().ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the unlock through the command slot; it throws InvalidOperationException if
        /// another reserving command is still running.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> Unlock()
        {
            lock (m_cmdLock)
            {
                if (m_cancellationTokenSrc != null)
                {
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");
                }

                m_cancellationTokenSrc = new CancellationTokenSource();
            }

            try
            {
                return await this.ExecuteAsyncWithRetry(m_cancellationTokenSrc.Token, ScMobileAuthenticationProvider.ConnectionInfo, (conInfo) =>
                {
                    return InternalUnlock(conInfo, Door.Guid);
                }).ConfigureAwait(false);
            }
            finally
            {
                lock (m_cmdLock)
                {
                    m_cancellationTokenSrc.Dispose();
                    m_cancellationTokenSrc = null;
                }
            }
        }

        /// <summary>
        /// Passes a -1 by -1 Size to the camera view model; without a camera nothing happens.
        /// </summary>
        public void UpdateResolutionToMaximumCameraResolution()
        {
            UpdateStreamResolution(new Common.Size(-1, -1));
        }

        public void UpdateStreamResolution(Size desiredStreamResolutionSize)
        {
            m_currentCameraViewModel?.UpdateStreamResolution(desiredStreamResolutionSize);
        }

        /// <summary>
        /// Handlers are detached before Dispose so anything the decoder raises while closing no
        /// longer reaches this tile. With no decoder bound the call does nothing.
        /// </summary>
        protected void RemoveStreamDecoder()
        {
            lock (m_lock)
            {
                if (Decoder != null)
                {
                    Decoder.DoorEvent -= DecoderOnDoorEvent;
                    Decoder.Error -= DecoderOnError;
                    Decoder.Closed -= DecoderOnClosed;
                    Decoder.Dispose();
                    Decoder = null;
                }
            }
        }

        /// <summary>
        /// The setter's conditions are checked again here. m_isRetryingStream is tested and set
        /// under m_lock so one retry is scheduled until a Streaming state clears it; a retried
        /// Stream that errors again leaves the flag set, so no further automatic retry follows.
        /// </summary>
        protected virtual async Task RetryStreamingOnce(DoorTileStateType state)
        {
            if (ShouldTryRestartingStream && !m_shouldNotRetryStreaming && state == DoorTileStateType.Error)
            {
                lock (m_lock)
                {
                    if (m_isRetryingStream)
                    {
                        return;
                    }

                    m_isRetryingStream = true;
                }

                Logger.TraceInformation("DoorTileViewModel -- Attempting to retry stream on door {0} because of state {1}", Entity.Guid, state.ToString());

                // Set our state to starting to skip the delayed display of the first frame
                DoorTileState = new DoorTileStateStarting();

                // Schedule it after the command retry delay to give it a chance to work
                await Task.Delay(CommandRetryDelayMs).ContinueWith(async _ =>
                {
                    // ContinueWith with an async lambda yields a nested task; awaiting it waits
                    // only until the lambda hands back its inner task, not for Stream to finish.
                    await Stream().ConfigureAwait(false);
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Rejects any change after disposal, any target but Stopped during a cancel, a target
        /// equal to the current type, and anything the current state's IsTransitionAllowed refuses.
        /// With no current state yet, as in the constructor, only the disposal and cancel checks
        /// apply.
        /// </summary>
        protected bool ValidateStateChange(DoorTileStateType state)
        {
            if (m_disposed || (m_cancelInProgress && state != DoorTileStateType.Stopped))
            {
                Logger.TraceInformation("DoorTileViewModel -- Cancellation In Progress, so no transition to state " + state.ToString());
                return false;
            }

            if (DoorTileState != null && state == DoorTileState.StateType)
            {
                return false;
            }

            if (DoorTileState != null && !DoorTileState.IsTransitionAllowed(state, this))
            {
                return false;
            }

            return true;
        }
        #endregion
      
        #region Internal test methods
        internal void TestHandleRestApiException<T>(RestApiCommandResult<T> exception)
        {
            HandleRestApiException(exception);
        }

        /// <summary>
        /// Throws NullReferenceException when no camera view model is attached.
        /// </summary>
        internal void TestSetCameraState(CameraTileStateBase camState)
        {
            m_currentCameraViewModel.CameraTileState = camState;
        }

        internal void TestSetCameraViewModelInstanceId(Guid instanceId)
        {
            if (m_currentCameraViewModel != null)
            {
                m_currentCameraViewModel.InstanceId = instanceId;
            }
        }

        /// <summary>
        /// The flag stays set until a Cancel call clears it, so SetNextState targets other than
        /// Stopped are rejected meanwhile.
        /// </summary>
        internal void TestSetCancelInProgress()
        {
            m_cancelInProgress = true;
        }

        /// <summary>
        /// Hooks only the frame and state handlers; TestSetCameraEvents adds the privilege and
        /// resolution handlers.
        /// </summary>
        internal void TestSetCurrentCameraViewModel(LiveCameraTileViewModel viewModel)
        {
            m_currentCameraViewModel = viewModel;

            m_currentCameraViewModel.FrameReceivedEvent += OnFrameReceivedEvent;
            m_currentCameraViewModel.StateChangedEvent += OnCameraStateChanged;
        }

        internal void TestSetCameraEvents()
        {
            if (m_currentCameraViewModel != null)
            {
                m_currentCameraViewModel.PrivilegesChangedEvent += OnPrivilegesChanged;
                m_currentCameraViewModel.ShowFrameResolutionChanged += OnShowFrameResolutionChanged;
            }
        }

        /// <summary>
        /// Writes the field directly, skipping validation, the setter's timestamps, retries and
        /// StateChangedEvent.
        /// </summary>
        internal void TestSetDoorState(DoorTileStateBase doorState)
        {
            m_doorTileState = doorState;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Listeners are told the video state is None before the new camera's handlers are
        /// attached, so they reset before its first frame or state arrives.
        /// </summary>
        private void AttachCameraViewModel(LiveCameraTileViewModel newCamViewModel)
        {
            VideoStateChangedEvent?.Invoke(this,new StateChangedEventArgs(CameraTileStateType.None));
            newCamViewModel.FrameReceivedEvent += OnFrameReceivedEvent;
            newCamViewModel.StateChangedEvent += OnCameraStateChanged;
        }

        /// <summary>
        /// The closed decoder is removed first, then the move to Stopped is handed to the current
        /// state's Complete instead of being applied directly.
        /// </summary>
        private void DecoderOnClosed(object sender, EventArgs e)
        {
            Logger.TraceInformation("DoorTileViewModel -- DecoderOnClosed, Entity:{0}", Entity.Guid);
            RemoveStreamDecoder();
            DoorTileState.Complete(() => { SetNextState(DoorTileStateType.Stopped); }, false);
        }

        /// <summary>
        /// The event's door updates the tile's entity before listeners are told, so handlers
        /// reading Door see the new values.
        /// </summary>
        private void DecoderOnDoorEvent(object sender, DoorEventEventArgs eventArgs)
        {
            UpdateEntity(eventArgs.DoorEvent.Door);
            DoorEventReceivedEvent?.Invoke(this, new DoorEventReceivedEventArgs(eventArgs.DoorEvent.Door));
        }

        /// <summary>
        /// The decoder is removed first, then the error type selects which SetErrorState overload
        /// runs; that choice is wrapped in an action and passed to the current state's Complete
        /// rather than applied at once.
        /// </summary>
        private void DecoderOnError(object sender, StreamDecoderErrorEventArgs streamDecoderErrorEventArgs)
        {
            Logger.TraceError("DoorTileViewModel -- DecoderOnError, Entity: {0} ErrorType: {1}, Exception: {2}", Entity.Guid, streamDecoderErrorEventArgs.ErrorType, streamDecoderErrorEventArgs.Error.ToString());
            RemoveStreamDecoder();
            Action stateErrorCompletion;
            switch (streamDecoderErrorEventArgs.ErrorType)
            {
                case StreamDecoderErrorType.LostConnectionToServer:
                    stateErrorCompletion = () => { SetErrorState(DoorTileFailureReason.LostConnection); };
                    break;

                // A RestApiResponseException keeps its server message; any other server error
                // falls back to the ServerError reason.
                case StreamDecoderErrorType.ServerError:
                    var restError = streamDecoderErrorEventArgs.Error as RestApiResponseException;
                    if (restError != null)
                        stateErrorCompletion = () => { SetErrorState(restError.Message); };
                    else
                        stateErrorCompletion = () => { SetErrorState(DoorTileFailureReason.ServerError); };
                    break;

                case StreamDecoderErrorType.NoBoundaryDetected:
                    stateErrorCompletion = () => { SetErrorState(DoorTileFailureReason.NoBoundary); };
                    break;

                // Other error types keep the raw exception.
                default:
                    stateErrorCompletion = () => { SetErrorState(streamDecoderErrorEventArgs.Error); };
                    break;
            }

            DoorTileState.Complete(stateErrorCompletion, true);
        }

        /// <summary>
        /// Undoes AttachCameraViewModel's two subscriptions; the privilege and resolution handlers
        /// are removed separately by StreamCamera.
        /// </summary>
        private void DetachCameraViewModel(LiveCameraTileViewModel previousCamViewModel)
        {
            previousCamViewModel.FrameReceivedEvent -= OnFrameReceivedEvent;
            previousCamViewModel.StateChangedEvent -= OnCameraStateChanged;
        }

        /// <summary>
        /// Maps a failed command result to an error state: a non-HTTP RestApiResponseException
        /// keeps the server message, HTTP 401 becomes InvalidCredentials and any other HTTP code
        /// UnexpectedError; certificate, connection and reachability exceptions get their own
        /// reasons, and anything else is UnexpectedError. Example: ErrorCode 404 with IsHttpError
        /// true yields UnexpectedError. During a cancel SetErrorState ignores all of these.
        /// </summary>
        private void HandleRestApiException<T>(RestApiCommandResult<T> result)
        {
            if (result.Error is RestApiResponseException)
            {
                var restError = (RestApiResponseException)result.Error;
                if (restError.IsHttpError == false)
                {
                    // Server error
                    SetErrorState(restError.Message);
                }
                else
                {
                    Logger.TraceError("DoorTileViewModel -- RestApiError http error. Type:{0}  Error: {1}", typeof(T), result.Error);

                    // Http error
                    if (restError.ErrorCode == (int)System.Net.HttpStatusCode.Unauthorized)
                    {
                        SetErrorState(DoorTileFailureReason.InvalidCredentials);
                    }
                    else
                    {
                        SetErrorState(DoorTileFailureReason.UnexpectedError);
                    }
                }
            }
            else if (result.Error is Mobile.Core.Http.CertificateErrorException)
            {
                var certEx = (Mobile.Core.Http.CertificateErrorException)result.Error;
                Logger.TraceError("DoorTileViewModel -- CertificateErrorException error. Type:{0}  Error: {1}", typeof(T), certEx);
                SetErrorState(DoorTileFailureReason.InvalidServerCertificate);
            }
            else if (result.Error is Mobile.Core.Http.ConnectionErrorException)
            {
                var connErrEx = (Mobile.Core.Http.ConnectionErrorException)result.Error;
                Logger.TraceError("DoorTileViewModel -- ConnectionErrorException error. Type:{0}  Error: {1}", typeof(T), connErrEx);
                SetErrorState(DoorTileFailureReason.CannotContactServer);
            }
            else if (result.Error is Mobile.Core.Network.NetworkReachabilityException)
            {
                Logger.TraceError("DoorTileViewModel -- NetworkReachabilityException error. Type:{0}  Error: {1}", typeof(T), result.Error);
                SetErrorState(DoorTileFailureReason.NetworkNotReachable);
            }
            else
            {
                Logger.TraceError("DoorTileViewModel -- RestApiError error. Type:{0}  Error: {1}", typeof(T), result.Error);
                SetErrorState(DoorTileFailureReason.UnexpectedError);
            }
        }

        /// <summary>
        /// Each Internal helper builds one REST command and runs it with the token of
        /// m_cancellationTokenSrc as read at call time, so it needs the calling command method to
        /// hold the slot.
        /// </summary>
        private Task<RestApiCommandResult<EmptyCommandResult>> InternalCancelOverride(ConnectionInfo connectionInfo, Guid doorId)
        {
            var restCommand = new DoorCancelOverrideCommand(connectionInfo, doorId);

            return restCommand.ExecuteAsync(m_cancellationTokenSrc.Token);
        }

        private Task<RestApiCommandResult<DoorEntitiesResult>> InternalGetCameras(ConnectionInfo connectionInfo, Guid doorId)
        {
            var restCommand = new DoorEntitiesCommand(connectionInfo, doorId);

            return restCommand.ExecuteAsync(m_cancellationTokenSrc.Token);
        }

        private Task<RestApiCommandResult<Door>> InternalGetDoor(ConnectionInfo connectionInfo, Guid doorId)
        {
            var restCommand = new GetDoorCommand(connectionInfo, doorId);

            return restCommand.ExecuteAsync(m_cancellationTokenSrc.Token);
        }

        private Task<RestApiCommandResult<DoorInfoCommandResult>> InternalGetDoorInfo(ConnectionInfo connectionInfo, Guid doorId)
        {
            var restCommand = new DoorInfoCommand(connectionInfo, doorId);

            return restCommand.ExecuteAsync(m_cancellationTokenSrc.Token);
        }

        private Task<RestApiCommandResult<DoorStreamDecoder>> InternalGetStreamDecoder(ConnectionInfo connectionInfo, Guid doorId)
        {
            var restCommand = new DoorEventStreamCommand(connectionInfo, doorId);

            return restCommand.ExecuteAsync(m_cancellationTokenSrc.Token);
        }

        /// <summary>
        /// Window variant; the overload below builds the same command type from a duration in
        /// minutes.
        /// </summary>
        private Task<RestApiCommandResult<EmptyCommandResult>> InternalOverrideUnlockSchedule(ConnectionInfo connectionInfo, Guid doorId, DateTime start, DateTime end, bool isLocked)
        {
            var restCommand = new DoorOverrideCommand(connectionInfo, doorId, start, end, isLocked);

            return restCommand.ExecuteAsync(m_cancellationTokenSrc.Token);
        }

        private Task<RestApiCommandResult<EmptyCommandResult>> InternalOverrideUnlockSchedule(ConnectionInfo connectionInfo, Guid doorId, int durationInMinutes, bool isLocked)
        {
            var restCommand = new DoorOverrideCommand(connectionInfo, doorId, durationInMinutes, isLocked);

            return restCommand.ExecuteAsync(m_cancellationTokenSrc.Token);
        }

        private Task<RestApiCommandResult<EmptyCommandResult>> InternalSetMaintenanceMode(ConnectionInfo connectionInfo, Guid doorId, bool enabled)
        {
            var restCommand = new DoorMaintenanceModeCommand(connectionInfo, doorId, enabled);

            return restCommand.ExecuteAsync(m_cancellationTokenSrc.Token);
        }

        private Task<RestApiCommandResult<EmptyCommandResult>> InternalUnlock(ConnectionInfo connectionInfo, Guid doorId)
        {
            var restCommand = new UnlockDoorCommand(connectionInfo, doorId);

            return restCommand.ExecuteAsync(m_cancellationTokenSrc.Token);
        }
        /// <summary>
        /// Hands control to the current state repeatedly: each OnStreaming call may change
        /// DoorTileState, and the next pass uses the new state. The body runs at least once even
        /// when the tile is inactive, and the loop ends once IsActive is false, which also happens
        /// when the attached camera stops being active.
        /// </summary>
        private async Task StreamDoorOnly()
        {
            do
            {
                Logger.TraceInformation("DoorTileViewModel -- Calling OnStreaming for state {0}. Door Guid: {1}", DoorTileState.StateType.ToString(), Door.Guid);
                await DoorTileState.OnStreaming(this).ConfigureAwait(false);
            } while (IsActive);
            Logger.TraceInformation("DoorTileViewModel -- Streaming ended for door {0}, TileStateType is {1}", Door.Guid, StateType);
        }
        #endregion
    }
}
