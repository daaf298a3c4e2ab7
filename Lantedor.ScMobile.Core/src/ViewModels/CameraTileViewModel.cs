/*
 * Drives one camera tile through a set of CameraTileStateBase states, fetches camera info, a
 * stream location and a video decoder over REST, and passes decoded frames and state changes to
 * listeners through events. Stream keeps handing this object to the current state's OnStreaming
 * while the state type counts as active, so the state in CameraTileState decides each step. Cancel
 * raises m_cancelInProgress, which makes SetErrorState and ValidateStateChange drop transitions
 * while it detaches the decoder and cancels the token sources, then moves the tile to Stopped.
 * m_lock guards the current state and the decoder, m_cmdLock guards the token sources, and
 * m_resolutionLock guards the pending resolution. FrameTimeInformation keeps the time data of the
 * last frame that carried a real timestamp.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.Camera;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;
using Lantedor.ScMobile.Core.RestCommands.Xml;

namespace Lantedor.ScMobile.Core.ViewModels
{
    /// <summary>
    /// View Model class that represents a camera tile.
    /// </summary>
    public abstract class CameraTileViewModel : EntityTileViewModel, ICameraTileContext
    {
        /// <summary>
        /// List of stream states other than None.
        /// Needed because state transactions are not implemented in a simple generic list.
        /// </summary>
        protected readonly Dictionary<CameraTileStateType, CameraTileStateBase> m_states;

        /// <summary>
        /// This prevent all states from being executing once the cancel has been called.
        /// </summary>
        protected bool m_cancelInProgress;

        /// <summary>
        /// Command cancellation token source.
        /// </summary>
        protected CancellationTokenSource m_cancellationTokenSrc;

        /// <summary>
        /// Command cancellation token source for the "update stream resolution" command
        /// </summary>
        protected CancellationTokenSource m_updateStreamResolutionCancellationTokenSrc;

        /// <summary>
        /// Command locker
        /// </summary>
        protected readonly object m_cmdLock = new object();

        /// <summary>
        /// A object intended to lock this view model from concurrent read/write modification.
        /// </summary>
        protected readonly object m_lock = new object();

        /// <summary>
        /// Lock around resolution setting variable.
        /// </summary>
        protected readonly object m_resolutionLock = new object();

        /// <summary>
        /// Current state; it is read and written only through CameraTileState, which takes m_lock
        /// for both.
        /// </summary>
        private CameraTileStateBase m_cameraTileState;
        private MessageBusHandler<DebugSettingNotification> m_debugSettingNotificationHandler;
        /// <summary>
        /// UTC time of the last move from a started stream to an inactive state; DateTime.MinValue
        /// means it has not been set yet.
        /// </summary>
        private DateTime m_endTime;
        /// <summary>
        /// Set on entering Starting and cleared on the first inactive state after it, so m_endTime
        /// is recorded once per run.
        /// </summary>
        private bool m_isStreamStarted;
        /// <summary>
        /// Time data of the last frame with a real timestamp, used by RaiseNewFrame to fill frames
        /// that arrive with DateTime.MinValue.
        /// </summary>
        private FrameTimeInformation m_lastReceivedFrameTimeInformation;
        /// <summary>
        /// Built on the first successful read of TimeZoneHelper and cached after that.
        /// </summary>
        private Lazy<TimeZoneHelper> m_lazyTimeZoneHelper;
        /// <summary>
        /// Pending resolution, null when nothing is pending; ApplyStreamResolution clears it once
        /// the server accepts the update.
        /// </summary>
        private Size m_requestedStreamResolution;
        /// <summary>
        /// UTC time the stream last entered Starting; DateTime.MinValue means the stream never
        /// started.
        /// </summary>
        private DateTime m_startTime;
        /// <summary>
        /// Separate from m_cancellationTokenSrc, so a stream decoder request can be in flight while
        /// a camera info or stream location command also runs; only Cancel clears it.
        /// </summary>
        private CancellationTokenSource m_streamCancellationTokenSrc;
        /// <summary>
        /// Disposed in Dispose(true) to end the debug setting subscription.
        /// </summary>
        private Mobile.Core.Messaging.SubscriptionToken m_tokenDebugSettingNotification;

        #region events

        /// <summary>
        /// Frame recceived event.
        /// </summary>
        public event EventHandler<FrameReceivedEventArgs> FrameReceivedEvent;
        /// <summary>
        /// Privilege changed event.
        /// </summary>
        public event EventHandler<EventArgs> PrivilegesChangedEvent;
        /// <summary>
        /// Show frame resolution changed event.
        /// </summary>
        public event EventHandler<bool> ShowFrameResolutionChanged;
        /// <summary>
        /// Observer event for StateChangedEvent event.
        /// </summary>
        public event EventHandler<StateChangedEventArgs> StateChangedEvent;

        #endregion events

        /// <summary>
        /// Creates a camera tile view model for the given camera.
        /// </summary>
        /// <param name="camera">Camera</param>
        /// <param name="connectionId">A connection ID.</param>
        protected CameraTileViewModel(Camera camera, Guid connectionId) : base(camera, connectionId)
        {
            // The factory reads CameraTimeZoneId when the value is first needed, not when the tile
            // is built, so the id can arrive from the server later.
            m_lazyTimeZoneHelper = new Lazy<TimeZoneHelper>(() =>
            {
                var timeZoneId = CameraTimeZoneId;
                // A failed factory is not cached in PublicationOnly mode, so a first read before
                // the id is set throws and a later read retries once the id has arrived.
                if (string.IsNullOrEmpty(timeZoneId))
                {
                    throw new InvalidOperationException("TimeZoneHelper cannot be used until a SecurityCenter camera timezone id has been received from the server");
                }
                // After one success the helper is cached, so a later change to CameraTimeZoneId
                // does not rebuild it.
                return new TimeZoneHelper(timeZoneId, ScMobileAuthenticationProvider.ConnectionInfo);
            }, LazyThreadSafetyMode.PublicationOnly);

            // Created before the first SetNextState call, because that call runs the abstract
            // override from inside this base constructor, before the subclass constructor body has
            // run.
            m_states = new Dictionary<CameraTileStateType, CameraTileStateBase>();
            // Starts the tile in None; the override decides what None maps to.
            SetNextState(CameraTileStateType.None);
            var bus = ConfigStore.MessageBus;
            // The handler is kept in a field alongside the subscription token for the life of the
            // tile.
            m_debugSettingNotificationHandler = new MessageBusHandler<DebugSettingNotification>(OnDebugSettingChanged);
            m_tokenDebugSettingNotification = bus.Subscribe(m_debugSettingNotificationHandler);
        }

        #region Overrides of Entity

        /// <summary>
        /// Cancel runs before the base disposal so the decoder is detached and pending commands are
        /// cancelled while the object still works; a second call returns at once because m_disposed
        /// is already set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_disposed)
                return;

            Cancel();
            if (disposing)
            {
                // The subscription is ended only on the explicit disposal path.
                m_tokenDebugSettingNotification?.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Overrides of Entity

        /// <summary>
        /// Handles debug setting notifications.
        /// </summary>
        /// <param name="notification">Notification object.</param>
        private void OnDebugSettingChanged(DebugSettingNotification notification)
        {
            // A null New value is treated as default settings, so listeners still get a definite
            // flag.
            var settings = notification.New ?? new DebugSettingsModel();
            ShowFrameResolutionChanged?.Invoke(this, settings.ShowResolutionOnTiles);
        }

        /// <summary>
        /// A one-shot command that uses none of the token sources, so Cancel does not stop it.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> AddBookmark(DateTime timeBookmark, string message)
        {
            var cmd = new AddBookmarkCommand(ScMobileAuthenticationProvider.ConnectionInfo, timeBookmark, message, Camera.Guid, InstanceId, ServerId);
            return await cmd.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Copies the pending resolution into StreamRequestParameters and, when the tile is active
        /// with a stream instance, asks the server to switch the running stream. For example, after
        /// UpdateStreamResolution(640x480) this sets the parameters to 640x480, sends the update
        /// and clears the pending value on success; on failure the value stays pending for the next
        /// call.
        /// </summary>
        public async Task ApplyStreamResolution()
        {
            if (StreamRequestParameters == null)
            {
                return;
            }

            lock (m_resolutionLock)
            {
                if (m_requestedStreamResolution == null)
                {
                    return;
                }
                // The parameters change even if a later check returns early, so the next stream
                // location request still asks for this resolution through
                // InternalGetStreamLocation.
                StreamRequestParameters.StreamResolution = m_requestedStreamResolution;
            }

            var connectionInfo = ScMobileAuthenticationProvider.ConnectionInfo;
            if (connectionInfo == null)
            {
                Logger.TraceError(new Exception("CameraTileViewModel -> Error on resolutions query, IAuthenticationProvider.ConnectionInfo is null"));
                return;
            }

            // The update command is sent only when the server API level allows resolution queries.
            if (!RestApi.ScMobileApiLevelHelper.CanQueryResolution(connectionInfo.ServerInformation.ApiLevel))
            {
                Logger.TraceDebug(string.Format("CameraTileViewModel -> resolutions query requires a connection to a server with api level >= {0}, current server api version is {1}", 5, connectionInfo.ServerInformation.ApiLevel));
                return;
            }

            // An empty InstanceId means there is no running stream instance to update.
            if (IsActive && InstanceId != Guid.Empty)
            {
                lock (m_cmdLock)
                {
                    // Only one resolution update may run at a time; a second concurrent call
                    // throws instead of waiting.
                    if (m_updateStreamResolutionCancellationTokenSrc != null)
                        throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");

                    m_updateStreamResolutionCancellationTokenSrc = new CancellationTokenSource();
                }

                try
                {
                    var command = new CameraStreamUpdateResolutionCommand(ScMobileAuthenticationProvider.ConnectionInfo, InstanceId, StreamRequestParameters.StreamResolution);
                    // Cancel can cancel this token while the command is running.
                    var response = await command.ExecuteAsync(m_updateStreamResolutionCancellationTokenSrc.Token);

                    if (!response.Succeeded)
                    {
                        Logger.TraceError(response.Error);
                    }
                    else
                    {
                        lock (m_resolutionLock)
                        {
                            m_requestedStreamResolution = null;
                        }
                    }
                }
                finally
                {
                    // Always disposes and clears the source, after success, failure, cancellation
                    // or an exception, so the next call can start.
                    lock (m_cmdLock)
                    {
                        m_updateStreamResolutionCancellationTokenSrc.Dispose();
                        m_updateStreamResolutionCancellationTokenSrc = null;
                    }
                }
            }
        }

        #region Overrides of EntityTileViewModel

        /// <summary>
        /// The order matters: the flag is raised first so that errors and state changes set off by
        /// the teardown below are dropped, then the state, the decoder and the commands are
        /// stopped, and only then is Stopped set.
        /// </summary>
        public override void Cancel()
        {
            try
            {
                Logger.TraceInformation("CameraTileViewModel -Cancel requested for {0}", Entity == null ? "null Entity" : Entity.Guid.ToString());

                m_cancelInProgress = true;
                base.Cancel();

                // Lets the current state stop its own work before the decoder it may depend on is
                // removed.
                CameraTileState?.Cancel();

                RemoveStreamDecoder();

                lock (m_cmdLock)
                {
                    // Only cancelled here; GetCameraInfo or GetStreamLocation disposes and clears
                    // it in their finally blocks.
                    if (m_cancellationTokenSrc != null)
                        m_cancellationTokenSrc.Cancel();

                    if (m_streamCancellationTokenSrc != null)
                    {
                        // Disposed and cleared here because GetStreamDecoder leaves this source
                        // set after it returns.
                        m_streamCancellationTokenSrc.Cancel();
                        m_streamCancellationTokenSrc.Dispose();
                    }
                    m_streamCancellationTokenSrc = null;

                    if (m_updateStreamResolutionCancellationTokenSrc != null)
                        m_updateStreamResolutionCancellationTokenSrc.Cancel();
                }
            }
            finally
            {
                // ValidateStateChange still allows Stopped while m_cancelInProgress is set, so
                // this transition can happen.
                if (m_states != null && CameraTileState != null)
                    SetNextState(CameraTileStateType.Stopped);

                // Cleared in finally so the tile can change state again even if the teardown
                // threw.
                m_cancelInProgress = false;
            }
        }

        #endregion Overrides of EntityTileViewModel

        /// <summary>
        /// Gets the camera information (privileges) for the given camera.
        /// </summary>
        /// <param name="cameraId">Camera identifier.</param>
        /// <returns>Privileges information asynchronous task.</returns>
        public async Task<RestApiCommandResult<CameraInfoCommandResult>> GetCameraInfo(Guid cameraId)
        {
            // Shares m_cancellationTokenSrc with GetStreamLocation, so these two cannot overlap; a
            // call made while one is running throws rather than queueing.
            lock (m_cmdLock)
            {
                if (m_cancellationTokenSrc != null)
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");

                m_cancellationTokenSrc = new CancellationTokenSource();
            }

            try
            {
                // The delegate builds the command from the ConnectionInfo it is given and reads
                // the token from the field set above.
                return await ExecuteAsyncWithRetry(ScMobileAuthenticationProvider.ConnectionInfo,
                    conInfo => InternalGetCameraInfo(conInfo, cameraId));
            }
            finally
            {
                lock (m_cmdLock)
                {
                    // Disposed and cleared in finally so the next command can start, whatever the
                    // outcome.
                    m_cancellationTokenSrc.Dispose();
                    m_cancellationTokenSrc = null;
                }
            }
        }

        /// <summary>
        /// Gets the stream decoder from the given stream location.
        /// </summary>
        /// <param name="streamLocation">Stream location.</param>
        /// <returns>Video stream decoder asynchronous task.</returns>
        public async Task<RestApiCommandResult<VideoStreamDecoder>> GetStreamDecoder(Uri streamLocation)
        {
            // There is no finally here, so the source stays set after the call returns; a second
            // call throws until Cancel disposes and clears it.
            lock (m_cmdLock)
            {
                if (m_streamCancellationTokenSrc != null)
                    throw new InvalidOperationException("A streaming command is already in progress. Cancel the current operation before attempting a new one.");

                m_streamCancellationTokenSrc = new CancellationTokenSource();
            }

            return await ExecuteAsyncWithRetry(ScMobileAuthenticationProvider.ConnectionInfo,
                    conInfo => InternalGetStreamDecoder(conInfo, streamLocation));
        }

        /// <summary>
        /// Gets the stream location.
        /// </summary>
        /// <returns>Stream location asynchronous task.</returns>
        public async Task<RestApiCommandResult<Uri>> GetStreamLocation()
        {
            lock (m_cmdLock)
            {
                if (m_cancellationTokenSrc != null)
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");

                m_cancellationTokenSrc = new CancellationTokenSource();
            }

            try
            {
                return await ExecuteAsyncWithRetry(ScMobileAuthenticationProvider.ConnectionInfo,
                    InternalGetStreamLocation);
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
        /// Rasies new frame event.
        /// </summary>
        /// <param name="frame">New frame.</param>
        public virtual void RaiseNewFrame(VideoFrameData frame)
        {
            // A frame with a real timestamp updates the stored time data. A frame stamped
            // DateTime.MinValue takes the last known timestamp, offset and abbreviation, so a
            // frame at 12:00:05 followed by one without a time shows 12:00:05 for both.
            if (frame.Timestamp != DateTime.MinValue)
            {
                m_lastReceivedFrameTimeInformation = FrameTimeInformation.From(frame);
            }
            else if (m_lastReceivedFrameTimeInformation != null)
            {
                frame.Timestamp = m_lastReceivedFrameTimeInformation.FrameTimestamp;
                frame.UtcOffset = m_lastReceivedFrameTimeInformation.UtcOffset;
                frame.TimeZoneAbbreviation = m_lastReceivedFrameTimeInformation.TimezoneAbbreviation;
            }

            // Frame is set before the event so handlers that read Frame see this frame.
            Frame = frame;
            FrameReceivedEvent?.Invoke(this, new FrameReceivedEventArgs(frame));
        }

        /// <summary>
        /// Set StateType to error state with the given parameters
        /// </summary>
        /// <param name="reason">Failure reason</param>
        /// <param name="args">arguments</param>
        public void SetErrorState(CameraTileFailureReason reason, params object[] args)
        {
            // Only the flag check is under m_lock; the CameraTileState setter takes the lock
            // itself and raises StateChangedEvent after releasing it.
            lock (m_lock)
            {
                if (m_cancelInProgress || m_disposed)
                {
                    Logger.TraceInformation("CameraTileViewModel - Cancellation In Progress, so no transition to error state");
                    return;
                }
            }

            // Sets the error state directly rather than through SetNextState, so no
            // ValidateStateChange or IsTransitionAllowed check applies.
            CameraTileState = new CameraTileStateError(reason, args);
        }

        /// <summary>
        /// Set StateType to error state with the given parameters
        /// </summary>
        /// <param name="reason">Failure reason</param>
        /// <param name="message">(formatting supported) failure description</param>
        /// <param name="args">arguments</param>
        public void SetErrorState(CameraTileFailureReason reason, string message, params object[] args)
        {
            lock (m_lock)
            {
                if (m_cancelInProgress || m_disposed)
                {
                    Logger.TraceInformation("CameraTileViewModel - Cancellation In Progress, so no transition to error state");
                    return;
                }
            }

            // Same path as above, with a failure description that supports formatting with args.
            CameraTileState = new CameraTileStateError(reason, message, args);
        }

        /// <summary>
        /// Set StateType to error state, with the given error value
        /// </summary>
        /// <param name="error"></param>
        public void SetErrorState(Exception error)
        {
            lock (m_lock)
            {
                if (m_cancelInProgress || m_disposed)
                {
                    // Reads Entity.Guid, so this log line needs a non-null Entity.
                    Logger.TraceInformation("CameraTileViewModel - Cancellation In Progress, so no transition to error state for {0}", Entity.Guid);
                    return;
                }
            }

            // Builds the error state from the exception object.
            CameraTileState = new CameraTileStateError(error);
        }

        /// <summary>
        /// Set StateType to Error with a specific message. 
        /// This is usually called if an exception is thrown that we didn't expect to occur.
        /// </summary>
        /// <param name="message"></param>
        public void SetErrorState(string message)
        {
            lock (m_lock)
            {
                if (m_cancelInProgress || m_disposed)
                {
                    Logger.TraceInformation("CameraTileViewModel - Cancellation In Progress, so no transition to error state for {0}", Entity.Guid);
                    return;
                }
            }

            // DecoderOnError uses this overload to show the message of a RestApiResponseException.
            CameraTileState = new CameraTileStateError(message);
        }

        /// <summary>
        /// Sets the privileges associated to this tile.
        /// </summary>
        /// <param name="privileges">New privielges.</param>
        public void SetPrivileges(CameraInfoCommandResult privileges)
        {
            // Set before the event so handlers see the new privileges.
            Privileges = privileges;
            var handler = PrivilegesChangedEvent;
            handler?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Sets the stream decoder.
        /// </summary>
        /// <param name="decoder">Stream decoder.</param>
        public void SetStreamDecoder(IVideoStreamDecoder decoder)
        {
            // Drops the bool result that reports whether the decoder was bound.
            SetStreamDecoder(decoder, null);
        }

        /// <summary>
        /// Sets the stream decoder.
        /// </summary>
        /// <param name="decoder">Stream decoder.</param>
        /// <param name="preBindAction">Action to execute before binding (inside the lock).</param>
        public bool SetStreamDecoder(IVideoStreamDecoder decoder, Action preBindAction)
        {
            // Returns true only when the decoder was stored, subscribed and started; otherwise it
            // is neither stored nor started here.
            var entryPointReached = false;
            // A quick check without the lock; it is checked again below because Cancel may raise
            // the flag before the lock is taken.
            if (!m_cancelInProgress)
            {
                lock (m_lock)
                {
                    // Lets perform any execution that should happen before the binding (while still being in the lock).
                    preBindAction?.Invoke();

                    // Checked again after preBindAction, so a cancel or state change made
                    // meanwhile stops the binding.
                    var connectionCriteria = m_cancelInProgress == false &&
                                              IsActive &&
                                              decoder != null;

                    if (connectionCriteria)
                    {
                        // Handlers are attached before Start so that any event raised once Start
                        // runs reaches this view model.
                        decoder.StreamEvent += DecoderOnStreamEvent;
                        decoder.Error += DecoderOnError;
                        decoder.Closed += DecoderOnClosed;
                        // Stored before Start so that a Closed or Error handler calling
                        // RemoveStreamDecoder can find and detach this decoder.
                        Decoder = decoder;
                        decoder.Start();

                        // Raise flag so we can adjust statistics.
                        entryPointReached = true;
                    }
                }
            }

            return entryPointReached;
        }

        /// <summary>
        /// A one-shot command outside the token sources, so Cancel does not stop it.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> StartRecording(bool force)
        {
            var cmd = new CameraStartRecordingCommand(ScMobileAuthenticationProvider.ConnectionInfo, Camera.Guid, force, ServerId);
            return await cmd.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Stream current stream state.
        /// </summary>
        /// <returns>Async task.</returns>
        public async Task Stream()
        {
            // The loop body runs at least once even if the state is not active. CameraTileState is
            // read again on each pass, so a state change made during OnStreaming makes the next
            // pass run the new state. The loop ends when the state type is no longer active.
            do
            {
                Logger.TraceInformation("Calling OnStreaming for state {0}. Camera Guid: {1}", CameraTileState.StateType.ToString(), Camera.Guid);
                await CameraTileState.OnStreaming(this).ConfigureAwait(false);
            } while (IsActive);
            Logger.TraceInformation("Streaming ended for camera {0}, TileStateType is {1}", Camera.Guid, StateType);
        }

        /// <summary>
        /// Updates the stream resolution to the maximum possible camera resolution. This will be applied at the next state change.
        /// </summary>
        public void UpdateResolutionToMaximumCameraResolution()
        {
            // Stored as a pending request like any other size and sent by ApplyStreamResolution.
            UpdateStreamResolution(new Size(-1, -1));
        }

        /// <summary>
        /// Updates the stream resolution. This will be applied at the next state change.
        /// </summary>
        /// <param name="desiredResolution">The new stream resolution to use</param>
        public void UpdateStreamResolution(Size desiredResolution)
        {
            // A null size is logged rather than thrown, and any pending request stays as it was.
            if (desiredResolution == null)
            {
                Logger.TraceError(new ArgumentNullException("desiredResolution"));
                return;
            }

            lock (m_resolutionLock)
            {
                // A newer request replaces an older pending one, so only the last request before
                // ApplyStreamResolution is applied.
                m_requestedStreamResolution = desiredResolution;
            }
        }

        /// <summary>
        /// Handlers are removed before Dispose so that events raised during disposal do not run the
        /// handlers again; clearing Decoder makes repeated calls from Cancel and the decoder
        /// handlers do nothing.
        /// </summary>
        protected void RemoveStreamDecoder()
        {
            lock (m_lock)
            {
                if (Decoder != null)
                {
                    Decoder.StreamEvent -= DecoderOnStreamEvent;
                    Decoder.Error -= DecoderOnError;
                    Decoder.Closed -= DecoderOnClosed;
                    Decoder.Dispose();
                    Decoder = null;
                }
            }
        }

        /// <summary>
        /// Refuses every change after disposal and every change but Stopped during a cancel,
        /// refuses a move to the current state type, and otherwise lets the current state decide
        /// through IsTransitionAllowed. For example, requesting Starting while in Starting returns
        /// false.
        /// </summary>
        protected bool ValidateStateChange(CameraTileStateType state)
        {
            if (m_disposed ||  (m_cancelInProgress && state != CameraTileStateType.Stopped))
            {
                Logger.TraceInformation($"CameraTileViewModel - Cancellation In Progress, so no transition to state {state.ToString()}");
                return false;
            }

            if (CameraTileState != null && state == CameraTileState.StateType)
                return false;

            if (CameraTileState != null && !CameraTileState.IsTransitionAllowed(state, this))
                return false;

            return true;
        }

        /// <summary>
        /// The decoder is detached first so the move to Stopped does not leave handlers attached to
        /// a closed decoder.
        /// </summary>
        private void DecoderOnClosed(object sender, EventArgs eventArgs)
        {
            Logger.TraceInformation("CameraTileViewModel - DecoderOnClosed, Entity:{0}", Entity.Guid);
            RemoveStreamDecoder();
            SetNextState(CameraTileStateType.Stopped);
        }

        /// <summary>
        /// Maps decoder errors to tile error states: a lost connection and a timeout both become
        /// LostConnection, a server error shows the REST exception message when there is one, and
        /// other errors pass the exception through. SetErrorState drops all of these while a cancel
        /// is in progress.
        /// </summary>
        private void DecoderOnError(object sender, StreamDecoderErrorEventArgs streamDecoderErrorEventArgs)
        {
            Logger.TraceError("CameraTileViewModel - DecoderOnError, Entity: {0} ErrorType: {1}, Exception: {2}", Entity.Guid, streamDecoderErrorEventArgs.ErrorType, streamDecoderErrorEventArgs.Error.ToString());
            RemoveStreamDecoder();

            switch (streamDecoderErrorEventArgs.ErrorType)
            {
                case StreamDecoderErrorType.LostConnectionToServer:
                    SetErrorState(CameraTileFailureReason.LostConnection);
                    break;

                case StreamDecoderErrorType.ServerError:
                {
                    // Only a RestApiResponseException supplies a message to show; any other error
                    // gets the generic ServerError reason.
                    if (!(streamDecoderErrorEventArgs.Error is RestApiResponseException exception))
                    {
                        SetErrorState(CameraTileFailureReason.ServerError);
                    }
                    else
                    {
                        SetErrorState(exception.Message);
                    }
                    break;
                }
                case StreamDecoderErrorType.NoBoundaryDetected:
                    SetErrorState(CameraTileFailureReason.NoBoundary);
                    break;

                case StreamDecoderErrorType.TimeoutError:
                        SetErrorState(CameraTileFailureReason.LostConnection);
                        break;

                default:
                    SetErrorState(streamDecoderErrorEventArgs.Error);
                    break;
            }
        }

        private void DecoderOnStreamEvent(object sender, StreamEventEventArgs streamEventEventArgs)
        {
            Logger.TraceDebug("CameraTileViewModel - DecoderOnStreamEvent, EventType: {0}", streamEventEventArgs.StreamEvent.EventTypeName);
            // The current state decides how each stream event changes the tile.
            CameraTileState.HandleStreamEvent(streamEventEventArgs.StreamEvent, this);
        }

        private Task<RestApiCommandResult<CameraInfoCommandResult>> InternalGetCameraInfo(ConnectionInfo connectionInfo, Guid cameraId)
        {
            var command = new CameraInfoCommand(connectionInfo, cameraId);

            // Reads the field when the command runs; GetCameraInfo sets it first and clears it
            // only in its finally.
            return command.ExecuteAsync(m_cancellationTokenSrc.Token);
        }

        private Task<RestApiCommandResult<VideoStreamDecoder>> InternalGetStreamDecoder(ConnectionInfo connectionInfo, Uri streamLocation)
        {
            var command = new VideoStreamCommand(connectionInfo, streamLocation);
            // Uses the stream source that GetStreamDecoder set; Cancel cancels it.
            return command.ExecuteAsync(m_streamCancellationTokenSrc.Token);
        }

        private Task<RestApiCommandResult<Uri>> InternalGetStreamLocation(ConnectionInfo connectionInfo)
        {
            StreamLocationCommand command;
            // The overload with a resolution is used only when StreamResolution has been set, for
            // example by ApplyStreamResolution.
            if (StreamRequestParameters.StreamResolution != null)
            {
                command = new StreamLocationCommand(
                    connectionInfo,
                    StreamRequestParameters.CameraId,
                    StreamRequestParameters.StartTime,
                    StreamRequestParameters.StartTimeTimeZoneId,
                    StreamRequestParameters.StreamResolution);
            }
            else
            {
                command = new StreamLocationCommand(
                    connectionInfo,
                    StreamRequestParameters.CameraId,
                    StreamRequestParameters.StartTime,
                    StreamRequestParameters.StartTimeTimeZoneId);
            }
            // Cancelled by Cancel and disposed by GetStreamLocation once this returns.
            return command.ExecuteAsync(m_cancellationTokenSrc.Token);
        }

        #region Implementation of ICameraTileContext

        /// <summary>
        /// Guid.Empty means no stream instance, and ApplyStreamResolution then skips the server
        /// update.
        /// </summary>
        public Guid InstanceId { get; set; }

        public string ServerId { get; set; }

        /// <summary>
        /// Derived from the current state type, so it changes as soon as CameraTileState is
        /// replaced.
        /// </summary>
        public bool IsActive => CameraTileStateTypeExtensions.IsActiveState(CameraTileState.StateType);

        public CameraTileStateType StateType => CameraTileState.StateType;

        /// <summary>
        /// How long the stream has been running, or ran before it stopped.
        /// </summary>
        public TimeSpan StreamingDuration
        {
            get
            {
                if (m_startTime != DateTime.MinValue) // Stream was started for the first time
                {
                    if (m_endTime != DateTime.MinValue && m_startTime < m_endTime) // Stream which was already stopped
                        return m_endTime - m_startTime;

                    // Stream which is still alive
                    return DateTime.UtcNow - m_startTime;
                }

                // Stream never started
                return new TimeSpan(0, 0, 0, 0);
            }
        }

        public CameraTileStateBase CameraTileState
        {
            get
            {
                CameraTileStateBase tmp;

                lock (m_lock)
                {
                    tmp = m_cameraTileState;
                }
                return tmp;
            }
            set
            {
                lock (m_lock)
                {
                    // Setting the same instance again raises no event and leaves the times
                    // unchanged.
                    if (m_cameraTileState == value)
                        return;

                    m_cameraTileState = value;

                    // StateType reads m_cameraTileState again inside the same lock; a thread
                    // already holding the lock can take it again.
                    if (StateType == CameraTileStateType.Starting)
                    {
                        m_isStreamStarted = true;
                        m_startTime = DateTime.UtcNow;
                    }
                    else if (IsActive == false)
                    {
                        // A state already stopped can't be stopped again.
                        if (m_isStreamStarted)
                        {
                            m_isStreamStarted = false;
                            m_endTime = DateTime.UtcNow;
                        }
                    }
                }

                // Raised outside the lock, so handlers can read or set state without holding
                // m_lock.
                StateChangedEvent?.Invoke(this, new StateChangedEventArgs(StateType));
            }
        }

        public VideoFrameData Frame { get; set; }

        public FrameTimeInformation LastReceivedFrameTimeInformation => m_lastReceivedFrameTimeInformation;

        /// <summary>
        /// Stream request parameters.
        /// </summary>
        public abstract StreamRequestParameters StreamRequestParameters { get; }

        public abstract void SetNextState(CameraTileStateType state);

        /// <summary>
        /// Is the stream request live?
        /// </summary>
        public abstract bool IsLive { get; }

        /// <summary>
        /// Reads the current setting; ShowFrameResolutionChanged reports later changes.
        /// </summary>
        public bool ShowFrameResolution => ConfigStore.DebugModeSettings.ShowResolutionOnTiles;
 
        public IVideoStreamDecoder Decoder { get; set; }

        public CameraInfoCommandResult Privileges { get; set; }

        public string CameraTimeZoneId { get; set; }

        /// <summary>
        /// Throws InvalidOperationException until CameraTimeZoneId has been set.
        /// </summary>
        public TimeZoneHelper TimeZoneHelper => m_lazyTimeZoneHelper.Value;

        public Uri StreamLocation { get; set; }

        /// <summary>
        /// Null when Entity is not a Camera.
        /// </summary>
        public Camera Camera => Entity as Camera;

        #endregion Implementation of ICameraTileContext
    }

    /// <summary>
    /// Snapshot of a frame's timestamp, UTC offset and zone abbreviation that cannot be changed
    /// after it is made; instances come only from From.
    /// </summary>
    public class FrameTimeInformation
    {
        public string TimezoneAbbreviation { get; private set; }

        public int UtcOffset { get; private set; }

        public DateTime FrameTimestamp { get; private set; }

        private FrameTimeInformation(DateTime frameTimestamp, int utcOffset, string timezoneAbbreviation)
        {
            FrameTimestamp = frameTimestamp;
            UtcOffset = utcOffset;
            TimezoneAbbreviation = timezoneAbbreviation;
        }

        public static FrameTimeInformation From(VideoFrameData frame)
        {
            // A null frame gives null, not a snapshot.
            return frame == null ? null : new FrameTimeInformation(frame.Timestamp, frame.UtcOffset, frame.TimeZoneAbbreviation);
        }
    }
}
