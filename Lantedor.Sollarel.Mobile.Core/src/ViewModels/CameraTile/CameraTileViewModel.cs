using Lantedor.Mobile.Core.Data;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Messaging;
using Lantedor.Mobile.Core.RestApi;
using TimeZoneHelper = Lantedor.ScMobile.Core.TimeZoneHelper;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.Camera;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;
using Lantedor.Sollarel.Mobile.Core.Common;
using Lantedor.Sollarel.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile
{
    /// <summary>
    /// CameraTileViewModel handles states and settings for each Camera tile within the CameraGridPage
    /// </summary>
    public abstract class CameraTileViewModel : EntityTileViewModel, ICameraTileContext
    {
        /// <summary>
        /// Is first time stream command sent
        /// </summary>
        protected bool m_hasRetriedStreaming;                

        /// <summary>
        /// To notify that user navigated away
        /// </summary>
        protected bool m_shouldNotRetryStreaming;

        /// <summary>
        /// Command retry delay in millisecond
        /// </summary>
        protected static readonly int CommandRetryDelayMs = 5000;

        /// <summary>
        /// Key used to lock camera commands
        /// </summary>
        protected readonly object m_cmdLock = new object();

        /// <summary>
        /// Key used to lock class members
        /// </summary>
        protected readonly object m_lock = new object();

        /// <summary>
        /// Key used to lock resolution related members
        /// </summary>
        protected readonly object m_resolutionLock = new object();

        /// <summary>
        /// Tile states, 1 by state
        /// </summary>
        protected readonly Dictionary<CameraTileStateType, CameraTileStateBase> m_states;

        /// <summary>
        /// Flag to notify whether to cancel or not
        /// </summary>
        protected bool m_cancelInProgress;

        /// <summary>
        /// To cancel camera request command 
        /// </summary>
        protected CancellationTokenSource m_cancellationTokenSrc;

        /// <summary>
        /// To cancel the stream update resolution command
        /// </summary>
        protected CancellationTokenSource m_updateStreamResolutionCancellationTokenSrc;
        
        private readonly object m_settingsLock = new object();
               
        private CameraTileStateBase m_cameraTileState;

        private bool m_delayedUpdateResolution;

        private DateTime m_endTime;

        private bool m_isStreamStarted;

        private Size m_requestedStreamResolution;

        private FrameTimeInformation m_lastReceivedFrameTimeInformation;

        private Lazy<TimeZoneHelper> m_lazyTimeZoneHelper;

        private MessageBusHandler<PersistentDataChangedMessage<SollarelSettings>> m_persistenceChangedSubscriptionHandler;

        private SollarelSettings m_settings;

        private DateTime m_startTime;

        private CancellationTokenSource m_streamCancellationTokenSrc;

        private SubscriptionToken m_tokenPersistenceChanged;

        /// <summary>
        /// Event raised when a new video frame is ready
        /// </summary>
        public event EventHandler<FrameReceivedEventArgs> FrameReceivedEvent;

        /// <summary>
        /// Event raised when the ShowFrameResolution setting has been changed
        /// </summary>
        public event EventHandler<bool> ShowFrameResolutionChanged;

        /// <summary>
        /// Event raise for any state change in state machine
        /// </summary>
        public event EventHandler<StateChangedEventArgs> StateChangedEvent;

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraTileViewModel"/> class.
        /// </summary>
        /// <param name="camera">Camera</param>
        /// <param name="connectionId">ConnectionInfo from tile grid</param>
        protected CameraTileViewModel(Camera camera, Guid connectionId) : base(camera, connectionId)
        {
            ShouldTryRestartingStream = true;
            // Created lazily because CameraTimeZoneId arrives from the server after construction;
            // reading TimeZoneHelper earlier throws and does not cache a helper with an empty id.
            m_lazyTimeZoneHelper = new Lazy<TimeZoneHelper>(() =>
            {
                var cameraTimeZoneId = CameraTimeZoneId;
                if (string.IsNullOrEmpty(cameraTimeZoneId))
                {
                    throw new InvalidOperationException("TimeZoneHelper cannot be used until a SecurityCenter camera timezone id has been received from the server");
                }

                return new TimeZoneHelper(cameraTimeZoneId, GetConnectionInfo());
            });
            m_states = new Dictionary<CameraTileStateType, CameraTileStateBase>();
            // The tile always has a state from construction on, so CameraTileState and StateType
            // can be read without a null check later.
            SetNextState(CameraTileStateType.None);
            
            // Without a message bus, setting changes are not followed and ShowFrameResolution
            // keeps the first value it loaded.
            IMessageBus messageBus = PersistentStore.MessageBus;
            if (messageBus != null)
            {
                m_persistenceChangedSubscriptionHandler = new MessageBusHandler<PersistentDataChangedMessage<SollarelSettings>>(OnPersistenceChanged);
                m_tokenPersistenceChanged = messageBus.Subscribe(m_persistenceChangedSubscriptionHandler);
            }
        }

        /// <summary>
        /// Indicated whether the Camera is live or not 
        /// </summary>
        public abstract bool IsLive { get; }
        
        /// <summary>
        /// Get the Camera instance
        /// </summary>
        public Camera Camera => Entity as Camera;

        /// <summary>
        /// Get or set the camera tile state.
        /// This property will call CurrentState.Exit() and the new new State.Enter()
        /// </summary>
        public CameraTileStateBase CameraTileState
        {
            get
            {
                lock (m_lock)
                {
                    return m_cameraTileState;
                }
            }
            set
            {
                lock (m_lock)
                {
                    // Setting the same state type again is ignored, so Enter/Exit side effects and
                    // StateChangedEvent do not repeat for a duplicate.
                    if (m_cameraTileState != null && m_cameraTileState.StateType == value.StateType)
                    {
                        return;
                    }

                    m_cameraTileState = value;

                    // Only the transition into Starting stamps the start time; the end time is
                    // stamped on the first move to an inactive state after that, so a run of
                    // inactive states keeps the first end time.
                    if (StateType == CameraTileStateType.Starting)
                    {
                        m_isStreamStarted = true;
                        m_startTime = DateTime.UtcNow;
                    }
                    else if (!IsActive && m_isStreamStarted)
                    {
                        m_isStreamStarted = false;
                        m_endTime = DateTime.UtcNow;
                    }

                    // An Error state starts one automatic retry on the thread pool without awaiting
                    // it, because this setter holds m_lock (the retry sets the state and raises
                    // StateChangedEvent); a fault in the retry is only logged.
                    if (value.StateType == CameraTileStateType.Error)
                    {
                        Task.Run(() => RetryStreamingOnce(value.StateType))
                            .ContinueWith(t =>
                            {
                                Logger.TraceError(t.Exception.ToString());
                            }, TaskContinuationOptions.OnlyOnFaulted);
                    }

                    // A retry counts as successful only when Streaming is reached after it, and
                    // clearing the flag here lets the next error retry again.
                    if (m_hasRetriedStreaming && value.StateType == CameraTileStateType.Streaming)
                    {
                        m_hasRetriedStreaming = false;
                        Logger.TraceInformation("Retry on stream successful for camera {0}", Entity.Guid);
                    }
                }
                // The event is raised outside the lock so that handlers which read or set the
                // state cannot deadlock on m_lock.
                StateChangedEvent?.Invoke(this, new StateChangedEventArgs(StateType));
            }
        }

        /// <summary>
        /// Utc offset returned by a camera
        /// </summary>
        public string CameraTimeZoneId { get; set; }

        /// <summary>
        /// The decoder provides us with raw video frames. 
        /// Your code can get the decoder and render the video streaming thru the decoder
        /// </summary>
        public IVideoStreamDecoder Decoder { get; set; }

        /// <summary>
        /// The actual frame which will be shown on the Camera Tile.
        /// </summary>
        public VideoFrameData Frame { get; set; }

        /// <summary>
        /// Gets or sets the instance id that is to be used.
        /// </summary>
        public Guid InstanceId { get; set; }

        /// <summary>
        /// Indicates if the camera tile is still active, i.e. not stopped, error or idle.
        /// </summary>
        public bool IsActive => CameraTileState.StateType.IsActiveState();

        /// <summary>
        /// Last received frame time information
        /// </summary>
        public FrameTimeInformation LastReceivedFrameTimeInformation => m_lastReceivedFrameTimeInformation;

        /// <summary>
        /// The instance id of the camera describing which camera app server hosts it
        /// </summary>
        public string ServerId { get; set; }

        /// <summary>
        /// Gets a value indicating whether the video resolution should be shown on tiles.
        /// </summary>
        public bool ShowFrameResolution
        {
            get
            {
                lock (m_settingsLock)
                {
                    if (m_settings == null)
                    {
                        m_settings = PersistentStore.Load<SollarelSettings>(SollarelSettings.StoreKey);
                    }

                    return m_settings.ShowResolutionOnTiles;
                }
            }
        }

        /// <summary>
        /// Retrieves the current state of the camera tile.
        /// </summary>
        public CameraTileStateType StateType => CameraTileState.StateType;

        /// <summary>
        /// The duration between starting of camera streaming till the stop
        /// </summary>
        public TimeSpan StreamingDuration
        {
            get
            {
                // If streaming never started, the duration is zero. If the end time is earlier
                // than the start (a new run began), the duration runs to now; for example, started
                // 10:00:00 and ended 10:00:30 gives 30 seconds.
                if (m_startTime != DateTime.MinValue)
                {
                    if (m_endTime != DateTime.MinValue && m_startTime < m_endTime)
                    {
                        return m_endTime - m_startTime;
                    }

                    return DateTime.UtcNow - m_startTime;
                }

                return new TimeSpan(0);
            }
        }

        /// <summary>
        /// Location of where the video stream is being hosted from.
        /// This is only available after a url has been generated from the GetStreamLocation REST command.
        /// </summary>
        public Uri StreamLocation { get; set; }

        /// <summary>
        /// Provide timestamp based on timezone utc offset from SC server
        /// </summary>
        public TimeZoneHelper TimeZoneHelper => m_lazyTimeZoneHelper.Value;

        /// <summary>
        /// Gets or sets a value indicating whether to try re-starting camera stream in case of server error.
        /// </summary>
        public bool ShouldTryRestartingStream { get; set; }

        /// <summary>
        /// Used to get all the parameters such as camera id and startTime to query the live or playback stream.
        /// </summary>
        public abstract StreamRequestParameters StreamRequestParameters { get; }

        /// <summary>
        /// Move the tile to the specified state
        /// </summary>
        /// <param name="state">The new state to transition to</param>
        public abstract void SetNextState(CameraTileStateType state);

        /// <summary>
        /// Add a camera bookmark
        /// </summary>
        /// <param name="timeBookmark">Time to add a bookmark</param>
        /// <param name="message">Bookmark message</param>
        /// <returns>Command result.</returns>
        public async Task<RestApiCommandResult<EmptyCommandResult>> AddBookmark(DateTime timeBookmark, string message)
        {
            return await new AddBookmarkCommand(GetConnectionInfo(), timeBookmark, message, Camera.Guid, InstanceId, ServerId)
                .ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Cancel the commands when the command's context has been moved to a new or an idle stage.
        /// </summary>
        public override void Cancel()
        {
            try
            {
                Logger.TraceInformation("CameraTileViewModel -Cancel requested for {0}", Entity == null ? "null Entity" : Entity.Guid.ToString());
                // Both flags are set before anything is torn down so that error handlers and state
                // changes raised by the teardown are suppressed instead of starting a retry.
                m_cancelInProgress = true;
                // This flag is never cleared here, so after a cancel the automatic retry stays off
                // for this instance.
                m_shouldNotRetryStreaming = true;
                base.Cancel();

                CameraTileState?.Cancel();
                var streamCancellationTokenSrc = m_streamCancellationTokenSrc;
                RemoveStreamDecoder();

                lock (m_cmdLock)
                {
                    if (m_cancellationTokenSrc != null)
                    {
                        m_cancellationTokenSrc.Cancel();
                    }

                    // The field is cleared before cancelling so that a new GetStreamDecoder call
                    // is not rejected as already in progress.
                    m_streamCancellationTokenSrc = null;
                    if (streamCancellationTokenSrc != null && !streamCancellationTokenSrc.IsCancellationRequested)
                    {
                        streamCancellationTokenSrc.Cancel();
                        streamCancellationTokenSrc.Dispose();
                    }

                    if (m_updateStreamResolutionCancellationTokenSrc != null)
                    {
                        m_updateStreamResolutionCancellationTokenSrc.Cancel();
                    }
                }
            }
            finally
            {
                // Stopped is the one state ValidateStateChange allows while m_cancelInProgress is
                // true, so it is set before the flag is cleared.
                if (m_states != null && CameraTileState != null)
                {
                    SetNextState(CameraTileStateType.Stopped);
                }

                m_cancelInProgress = false;
            }
        }

        /// <summary>
        /// Get the stream decoder object
        /// </summary>
        /// <param name="streamLocation">Uri which we create after using StreamLocationCommand</param>
        /// <returns>Command result</returns>
        public async Task<RestApiCommandResult<VideoStreamDecoder>> GetStreamDecoder(Uri streamLocation)
        {
            lock (m_cmdLock)
            {
                // Only one stream request at a time; the source is released by RemoveStreamDecoder
                // or Cancel, not by this method.
                if (m_streamCancellationTokenSrc != null)
                {
                    throw new InvalidOperationException("A streaming command is already in progress. Cancel the current operation before attempting a new one.");
                }

                m_streamCancellationTokenSrc = new CancellationTokenSource();
            }

            return await this.ExecuteAsyncWithRetry(GetConnectionInfo(), conInfo => InternalGetStreamDecoder(conInfo, streamLocation));
        }

        /// <summary>
        /// Get the Uri of the camera with default resolution and playback time.
        /// </summary>
        /// <returns>Command result returning the live camera stream Uri</returns>
        public async Task<RestApiCommandResult<Uri>> GetStreamLocation()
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
                // The token source is disposed and cleared in finally, so a failed or cancelled
                // lookup still allows the next call.
                return await this.ExecuteAsyncWithRetry(GetConnectionInfo(), conInfo => InternalGetStreamLocation(conInfo));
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
        /// Indicate that a new frame is available
        /// This method will trigger a FrameReceivedEvent event
        /// </summary>
        /// <param name="frame">New frame available</param>
        public virtual void RaiseNewFrame(VideoFrameData frame)
        {
            // Frames with no timestamp take the last known time and timezone, so the overlay does
            // not go blank between timed frames; before any timed frame they are passed on
            // unchanged.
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

            Frame = frame;
            FrameReceivedEvent?.Invoke(this, new FrameReceivedEventArgs(frame));
        }

        /// <summary>
        /// Transition into an error state
        /// </summary>
        /// <param name="reason">Reason of the error</param>
        /// <param name="args">arguments to format for error message</param>
        public void SetErrorState(CameraTileFailureReason reason, params object[] args)
        {
            // The check runs under the lock, but the state is assigned after the lock is released,
            // because the setter takes m_lock itself.
            lock (m_lock)
            {
                if (m_cancelInProgress || m_disposed)
                {
                    Logger.TraceInformation("CameraTileViewModel - Cancellation In Progress, so no transition to error state");
                    return;
                }
            }

            CameraTileState = new CameraTileStateError(reason, args);
        }

        /// <summary>
        /// Transition into an error state
        /// </summary>
        /// <param name="reason">Reason of the error</param>
        /// <param name="message">The error message</param>
        /// <param name="args">arguments to format for supplied error message</param>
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

            CameraTileState = new CameraTileStateError(reason, message, args);
        }

        /// <summary>
        /// Transition into the error state
        /// </summary>
        /// <param name="error">Exception reason</param>
        public void SetErrorState(Exception error)
        {
            lock (m_lock)
            {
                if (m_cancelInProgress || m_disposed)
                {
                    Logger.TraceInformation("CameraTileViewModel - Cancellation In Progress, so no transition to error state for {0}", Entity.Guid);
                    return;
                }
            }

            CameraTileState = new CameraTileStateError(error);
        }

        /// <summary>
        /// Transition into an error state
        /// </summary>
        /// <param name="message">The error message</param>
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

            CameraTileState = new CameraTileStateError(message);
        }

        /// <summary>
        /// Set a stream decoder
        /// </summary>
        /// <param name="decoder">Stream decoder to use</param>
        public void SetStreamDecoder(IVideoStreamDecoder decoder)
        {
            SetStreamDecoder(decoder, null);
        }

        /// <summary>
        /// Set a stream decoder and provide the specified action before bound event handlers or starting the
        /// decoding operations to allow for cancellation to take priority
        /// </summary>
        /// <param name="decoder">Stream decoder to use</param>
        /// <param name="preBindAction">Action to perform before bind event or decoding operations.</param>
        /// <returns>true if the decoder was bound; otherwise, false</returns>
        public bool SetStreamDecoder(IVideoStreamDecoder decoder, Action preBindAction)
        {
            bool decoderBound = false;
            // The flag is checked before and after preBindAction, so a cancel that starts while
            // the action runs still stops the bind.
            if (!m_cancelInProgress)
            {
                lock (m_lock)
                {
                    preBindAction?.Invoke();

                    // Handlers are attached before Start so that no early event or error from the
                    // decoder is missed.
                    if (!m_cancelInProgress && IsActive && decoder != null)
                    {
                        decoder.StreamEvent += DecoderOnStreamEvent;
                        decoder.Error += DecoderOnError;
                        decoder.Closed += DecoderOnClosed;
                        Decoder = decoder;
                        decoder.Start();
                        decoderBound = true;
                    }
                }
            }

            return decoderBound;
        }

        /// <summary>
        /// Start recording on a camera.
        /// </summary>
        /// <param name="force">Whether to try recording now or queue it.</param>
        /// <returns>Command result</returns>
        public async Task<RestApiCommandResult<EmptyCommandResult>> StartRecording(bool force)
        {
            return await new CameraStartRecordingCommand(GetConnectionInfo(), Camera.Guid, force, ServerId)
                .ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Used to start streaming the camera.
        /// </summary>
        /// <returns></returns>
        public virtual async Task Stream()
        {
            // Each OnStreaming call advances the state machine one step; the loop ends once the
            // tile reaches an inactive state such as Stopped, Error or Idle.
            do
            {
                Logger.TraceInformation("Calling OnStreaming for state {0}. Camera Guid: {1}", CameraTileState.StateType.ToString(), Camera.Guid);
                await CameraTileState.OnStreaming(this).ConfigureAwait(false);
            } while (IsActive);
            Logger.TraceInformation("Streaming ended for camera {0}, TileStateType is {1}", Camera.Guid, this.StateType);
        }

        /// <summary>
        /// Update camera stream resolution to the maximum supported by the camera
        /// </summary>
        public void UpdateResolutionToMaximumCameraResolution()
        {
            // -1 by -1 asks for the camera's maximum resolution.
            UpdateStreamResolution(new Size(-1, -1));
        }

        /// <summary>
        /// Update camera stream resolution
        /// </summary>
        /// <param name="desiredResolution">The desired resolution</param>
        public void UpdateStreamResolution(Size desiredResolution)
        {
            if (desiredResolution == null)
            {
                Logger.TraceError(new ArgumentNullException(nameof(desiredResolution)));
                return;
            }

            // Only records the request; ApplyStreamResolution sends it later.
            lock (m_resolutionLock)
            {
                m_requestedStreamResolution = desiredResolution;
            }
        }

        /// <summary>
        /// Apply the resolution from the user
        /// </summary>
        /// <returns>task</returns>
        public async Task ApplyStreamResolution()
        {
            if (StreamRequestParameters == null)
            {
                return;
            }

            //Get the new resolution from the user and update the stream request parameters
            lock (m_resolutionLock)
            {
                if (m_requestedStreamResolution == null)
                {
                    return;
                }

                // The requested size is copied into the parameters even when the server call below
                // is skipped, so the next stream location request uses it.
                StreamRequestParameters.StreamResolution = m_requestedStreamResolution;
            }
            var conInfo = GetConnectionInfo();

            if (conInfo == null)
            {
                Logger.TraceError(new Exception("CameraTileViewModel -> Error on resolutions query, IAuthenticationProvider.ConnectionInfo is null"));
                return;
            }

            //Check the capability of the server where the camera is streaming from
            if (!SollarelApiLevelHelper.CanQueryResolution(conInfo.ServerInformation.ApiLevel))
            {
                Logger.TraceDebug($"CameraTileViewModel -> resolutions query requires a connection to a server with api level >= {5}, current server api version is {conInfo.ServerInformation.ApiLevel}");
                return;
            }

            // Important:Only send CameraUpdateStreamResolutionCommand if the camera has finished 
            // streaming at least one frame. i.e if the camera is in a worked state and has 
            // recieved the first frame.
            if(!IsActive || InstanceId == Guid.Empty)
            {
                return;
            }

            //The camera resolution will be updated in the server side via a camertUpdateStreamResolutionCommand
            lock (m_cmdLock)
            {
                // A second apply while one is running throws instead of queueing.
                if (m_updateStreamResolutionCancellationTokenSrc != null)
                {
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");
                }

                m_updateStreamResolutionCancellationTokenSrc = new CancellationTokenSource();
            }

            try
            {
                var command = new CameraStreamUpdateResolutionCommand(conInfo, InstanceId, StreamRequestParameters.StreamResolution, ServerId);

                var streamUpdateResolutionCommandResult = await command.ExecuteAsync(m_updateStreamResolutionCancellationTokenSrc.Token);
                if (!streamUpdateResolutionCommandResult.Succeeded)
                {
                    Logger.TraceWarning($"CameraStreamUpdateResolutionCommand failed, it will be automatically retried in {CommandRetryDelayMs} msecs");

                    // One retry after a 5000 ms delay; Cancel can stop the command calls but not
                    // this delay.
                    await Task.Delay(CommandRetryDelayMs);

                    lock (m_cmdLock)
                    {
                        m_updateStreamResolutionCancellationTokenSrc.Dispose();
                        m_updateStreamResolutionCancellationTokenSrc = new CancellationTokenSource();
                    }

                    streamUpdateResolutionCommandResult = await command.ExecuteAsync(m_updateStreamResolutionCancellationTokenSrc.Token);
                    if (!streamUpdateResolutionCommandResult.Succeeded)
                    {
                        Logger.TraceError(streamUpdateResolutionCommandResult.Error);
                    }
                }

                //make sure the webclient raised no exception, it is not aware of the server response
                if (streamUpdateResolutionCommandResult.Succeeded)
                {
                    lock (m_resolutionLock)
                    {
                        m_requestedStreamResolution = null;
                    }
                }
            }
            finally
            {
                lock (m_cmdLock)
                {
                    m_updateStreamResolutionCancellationTokenSrc.Dispose();
                    m_updateStreamResolutionCancellationTokenSrc = null;
                }
            }
        }

        /// <summary>
        /// Remove the decoder when there is no needed anymore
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
                // Clearing the token source here lets the next GetStreamDecoder call go ahead
                // after the decoder closes or fails.
                m_streamCancellationTokenSrc = null;
            }
        }

        /// <summary>
        /// Retry to stream once, regardless of whether a user had retried multiple times earlier
        /// </summary>
        /// <param name="state">Caller tile state</param>
        protected virtual async Task RetryStreamingOnce(CameraTileStateType state)
        {
            // Automatic retries are off after a cancel or when restarting is disabled.
            if (ShouldTryRestartingStream && !m_shouldNotRetryStreaming)
            {
                lock (m_lock)
                {
                    // m_hasRetriedStreaming is checked and set under the lock, so concurrent
                    // errors give at most one retry until Streaming clears the flag.
                    if (m_hasRetriedStreaming)
                    {
                        return;
                    }

                    m_hasRetriedStreaming = true;
                }

                Logger.TraceInformation("Tried to retry stream on camera {0} because of state {1}", Entity.Guid, m_cameraTileState.StateType.ToString());
                if (state == CameraTileStateType.Stopped)
                {
                    // Stopped goes to None before streaming again, so the state machine starts
                    // from the beginning.
                    CameraTileState = new CameraTileStateNone();
                    await Stream();
                }
                else if (state == CameraTileStateType.Error)
                {
                    // Error waits for the retry delay, then shows Contacting and streams again,
                    // unless the tile was cancelled meanwhile; the outer await completes once
                    // Stream has been started, not when it ends.
                    await Task.Delay(CommandRetryDelayMs).ContinueWith(async (_) =>
                    {
                        if (m_shouldNotRetryStreaming)
                        {
                            return;
                        }

                        CameraTileState = new CameraTileStateContacting();
                        await Stream();
                    });
                }
            }
        }

        /// <summary>
        /// Check if we are able to perform this state change given our current state
        /// </summary>
        /// <param name="state">The new state to transition to</param>
        /// <returns></returns>
        protected bool ValidateStateChange(CameraTileStateType state)
        {
            // While cancelling, only Stopped is allowed; after dispose nothing is.
            if (m_disposed || (m_cancelInProgress && state != CameraTileStateType.Stopped))
            {
                Logger.TraceInformation("CameraTileViewModel - Cancellation In Progress, so no transition to state " + state.ToString());
                return false;
            }

            if (CameraTileState != null && state == CameraTileState.StateType)
            {
                return false;
            }

            // With no current state any transition is allowed; otherwise the current state
            // decides.
            return CameraTileState == null || CameraTileState.IsTransitionAllowed(state, this);
        }

        /// <summary>
        /// Dispose to clear all resources.
        /// </summary>
        /// <param name="disposing">true if we are disposing</param>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // Cancel runs even on the finalizer path so the decoder and requests are released;
                // the subscription token is disposed only when disposing.
                Cancel();
                if (disposing)
                {
                    m_tokenPersistenceChanged?.Dispose();
                }
                base.Dispose(disposing);
            }
        }

        void DecoderOnClosed(object sender, EventArgs eventArgs)
        {
            Logger.TraceInformation("CameraTileViewModel - DecoderOnClosed, Entity:{0}", Entity.Guid);
            RemoveStreamDecoder();
            SetNextState(CameraTileStateType.Stopped);
        }

        void DecoderOnError(object sender, StreamDecoderErrorEventArgs streamDecoderErrorEventArgs)
        {
            Logger.TraceError("CameraTileViewModel - DecoderOnError, Entity: {0} ErrorType: {1}, Exception: {2}", Entity.Guid, streamDecoderErrorEventArgs.ErrorType, streamDecoderErrorEventArgs.Error.ToString());

            // The decoder is detached first so it raises no more events into the error state being
            // set.
            RemoveStreamDecoder();

            switch (streamDecoderErrorEventArgs.ErrorType)
            {
                case StreamDecoderErrorType.LostConnectionToServer:
                    SetErrorState(CameraTileFailureReason.LostConnection);
                    break;
                case StreamDecoderErrorType.ServerError:
                    // Server errors carry the server's message when it is a REST response
                    // exception; otherwise a generic server-error reason is used.
                    var responseException = streamDecoderErrorEventArgs.Error as RestApiResponseException;
                    if (responseException != null)
                    {
                        SetErrorState(responseException.Message);
                    }
                    else
                    {
                        SetErrorState(CameraTileFailureReason.ServerError);
                    }
                    break;
                case StreamDecoderErrorType.NoBoundaryDetected:
                    SetErrorState(CameraTileFailureReason.NoBoundary);
                    break;
                default:
                    SetErrorState(streamDecoderErrorEventArgs.Error);
                    break;
            }
        }

        void DecoderOnStreamEvent(object sender, StreamEventEventArgs streamEventEventArgs)
        {
            Logger.TraceDebug("CameraTileViewModel - DecoderOnStreamEvent, EventType: {0}", streamEventEventArgs.StreamEvent.EventTypeName);
            // Stream events go to whichever state is current when they arrive, so the state may
            // change between events.
            CameraTileState.HandleStreamEvent(streamEventEventArgs.StreamEvent, this);
        }

        private Task<RestApiCommandResult<VideoStreamDecoder>> InternalGetStreamDecoder(ConnectionInfo connectionInfo, Uri streamLocation)
        {
            var command = new VideoStreamCommand(connectionInfo, streamLocation);
            Logger.TraceInformation("channelId: {0} - Calling InternalGetStreamDecoder with Uri: {1} for camera {2}",
                                    command.ChannelId, streamLocation, Entity.Guid);
            return command.ExecuteAsync(m_streamCancellationTokenSrc.Token);
        }

        private Task<RestApiCommandResult<Uri>> InternalGetStreamLocation(ConnectionInfo connectionInfo)
        {
            StreamLocationCommand locationCommand;
            // The resolution overload is used only when a resolution has been requested.
            if (StreamRequestParameters.StreamResolution != null)
            {
                locationCommand = new StreamLocationCommand(connectionInfo, StreamRequestParameters.CameraId, StreamRequestParameters.StartTime, StreamRequestParameters.StartTimeTimeZoneId, StreamRequestParameters.StreamResolution);
            }
            else
            {
                locationCommand = new StreamLocationCommand(connectionInfo, StreamRequestParameters.CameraId, StreamRequestParameters.StartTime, StreamRequestParameters.StartTimeTimeZoneId);
            }
            return locationCommand.ExecuteAsync(m_cancellationTokenSrc.Token);
        }

        private void OnPersistenceChanged(PersistentDataChangedMessage<SollarelSettings> args)
        {
            // The settings are cloned so that later changes by the sender do not change what this
            // tile holds.
            SollarelSettings settings = args.NewValue.Clone();

            bool? oldShowResolution = null;
            bool newShowResolution = settings.ShowResolutionOnTiles;

            lock (m_settingsLock)
            {
                if (m_settings != null)
                {
                    oldShowResolution = m_settings.ShowResolutionOnTiles;
                }
                //update comes from our process, it's already the latest value
                m_settings = settings;
            }

            // Raised when nothing was loaded before, since the old value is then unknown, or when
            // the value really changed.
            if (!oldShowResolution.HasValue || (oldShowResolution.HasValue && oldShowResolution.Value != newShowResolution))
            {
                ShowFrameResolutionChanged?.Invoke(this, newShowResolution);
            }
        }
    }
}
