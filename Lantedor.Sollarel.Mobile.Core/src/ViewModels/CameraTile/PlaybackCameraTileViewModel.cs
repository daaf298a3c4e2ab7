/*
 * Drives one camera tile in recorded-playback mode. It holds the stream request for a start time
 * and time zone, and sends pause, resume, seek and jump commands to the server session identified
 * by InstanceId. The pause flag and the last seek time change only when those commands succeed.
 * Three timeline queries (bookmarks, playback sequences, motion events) each have a wrapper that
 * owns a cancellation source guarded by m_cmdLock, so only one query of each kind runs at a time
 * and Cancel can abort it. SetNextState builds and caches the state objects for this mode, and
 * RetryStreamingOnce moves the restart point to the last received frame.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.Camera;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Lantedor.Sollarel.Mobile.Core.RestApi;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;
using Lantedor.ScMobile.Core.Common;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile
{
    /// <summary>
    /// Session commands report a broken precondition, such as an empty InstanceId or an inactive
    /// tile, as a failed result and do not throw. The token-less query wrappers instead throw when
    /// a query of the same kind is already running.
    /// </summary>
    public sealed class PlaybackCameraTileViewModel
        : CameraTileViewModel, IPlaybackCameraTileContext
    {
        #region Private fields

        /// <summary>
        /// Built in the constructor and replaced only by RetryStreamingOnce. It is exposed through
        /// the StreamRequestParameters override.
        /// </summary>
        private StreamRequestParameters m_requestParameters;

        /// <summary>
        /// Non-null only while the token-less QueryBookmarksAsync is running. Its presence makes a
        /// second concurrent call throw, and Cancel uses it to abort the running query.
        /// </summary>
        private CancellationTokenSource m_bookmarkQueryCancellationToken;

        /// <summary>
        /// Backing field for IsPaused. Only a successful pause or play command changes it.
        /// </summary>
        private bool m_isPaused;

        /// <summary>
        /// Same single-flight and cancel role as the bookmark source, for the token-less
        /// QueryMotionEventsAsync.
        /// </summary>
        private CancellationTokenSource m_motionQueryCancellationToken;

        /// <summary>
        /// Same single-flight and cancel role as the bookmark source, for the token-less
        /// QueryCameraPlaybackSequencesAsync.
        /// </summary>
        private CancellationTokenSource m_sequenceQueryCancellationToken;

        #endregion Private fields

        #region Public properties

        /// <summary>
        /// Always false for this type, which marks the tile as playback rather than live.
        /// </summary>
        public override bool IsLive => false;

        /// <summary>
        /// Returns the state of the playback.
        /// </summary>
        public bool IsPaused
        {
            get => m_isPaused;
            internal set
            {
                // An equal value returns early, so IsPauseChanged fires only on an actual
                // transition. For example, two successive assignments of true raise a single
                // event.
                if (value == m_isPaused)
                    return;
                m_isPaused = value;
                IsPauseChanged?.Invoke(this, value);
            }
        }

        /// <summary>
        /// The constructor sets it to the start time. After that, only UpdateSeekTime changes it,
        /// following a successful seek or jump.
        /// </summary>
        public DateTimeInformation LastSeekTime { get; private set; }

        /// <summary>
        /// Returns the stored time only when it carries no time zone id, that is, when it was
        /// requested as UTC. A time given in the camera's zone yields DateTime.MinValue, and so
        /// does a null LastSeekTime. For example, Seek(t, false) stores t with a null zone, so this
        /// returns t, while Seek(true, t, false) on a camera with a zone id returns MinValue.
        /// </summary>
        public DateTime LastSeekTimeUtc => LastSeekTime != null && string.IsNullOrEmpty(LastSeekTime.TimeZoneId)
            ? LastSeekTime.DateTime
            : DateTime.MinValue;

        public override StreamRequestParameters StreamRequestParameters => m_requestParameters;

        #region SollarelApiCapabilities

        /// <summary>
        /// Each capability needs both its own server API capability and the time zone info query.
        /// GetConnectionInfo is evaluated on every read, so the answer follows the current
        /// connection.
        /// </summary>
        public bool CameraSequencesCapabilityAvailable =>
            SollarelApiLevelHelper.IsApiAvailable(GetConnectionInfo().ServerInformation, SollarelServerApiCapabilities.CameraPlaybackSequencesQuery)
            && SollarelApiLevelHelper.IsApiAvailable(GetConnectionInfo().ServerInformation, SollarelServerApiCapabilities.TimezoneInfoQuery);

        public bool BookmarkQueryAvailable => SollarelApiLevelHelper.IsApiAvailable(GetConnectionInfo().ServerInformation, SollarelServerApiCapabilities.BookmarksQuery)
                                              && SollarelApiLevelHelper.IsApiAvailable(GetConnectionInfo().ServerInformation, SollarelServerApiCapabilities.TimezoneInfoQuery);

        public bool MotionEventsAvailable => SollarelApiLevelHelper.IsApiAvailable(GetConnectionInfo().ServerInformation, SollarelServerApiCapabilities.MotionEventsQuery)
                                             && SollarelApiLevelHelper.IsApiAvailable(GetConnectionInfo().ServerInformation, SollarelServerApiCapabilities.TimezoneInfoQuery);

        #endregion SollarelApiCapabilities

        #endregion Public properties

        #region Public events

        /// <summary>
        /// Notify the video stream bufferization progress events.
        /// </summary>
        public event EventHandler<BufferingProgressEventArgs> BufferingProgressEvent;

        /// <summary>
        /// Notifies that the playback is paused or not
        /// </summary>
        public event EventHandler<bool> IsPauseChanged;

        /// <summary>
        /// UpdateSeekTime raises it with the DateTime of the new seek point, and only after a
        /// successful seek command.
        /// </summary>
        public event EventHandler<SeekTimeChangedEventArgs> SeekTimeChangedEvent;

        /// <summary>
        /// Notifies that a video sequence was skipped
        /// </summary>
        public event EventHandler<VideoSequenceSkippedEventArgs> VideoSequenceSkippedEvent;

        #endregion Public events

        #region Constructor

        /// <summary>
        /// Builds the stream request from the start time, time zone and optional resolution. It
        /// seeds LastSeekTime with the same start, so NoVideo jumps have a reference before any
        /// frame arrives.
        /// </summary>
        public PlaybackCameraTileViewModel(Camera camera, DateTime startTime, string timeZoneId, Guid connectionId = default(Guid), Size resolution = null)
            : base(camera, connectionId)
        {
            m_requestParameters = new StreamRequestParameters(camera.Guid, startTime, timeZoneId, resolution);
            LastSeekTime = new DateTimeInformation(startTime, timeZoneId);
        }

        /// <summary>
        /// Passes a null time zone, so the start time counts as UTC and LastSeekTimeUtc returns it.
        /// The resolution stays null.
        /// </summary>
        public PlaybackCameraTileViewModel(Camera camera, DateTime startTimeUtc, Guid connectionId = default(Guid))
            : this(camera, startTimeUtc, null, connectionId)
        {
        }
        
        #endregion Constructor
        
        #region Protected methods

        /// <summary>
        /// Releases managed and unmanaged resources used by camera tile.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Returns early so the base disposal does not run twice for the same tile.
            if (m_disposed) //Already disposed
                return;
            base.Dispose(disposing);
        }

        #endregion Protected methods

        #region Public methods

        public override void Cancel()
        {
            // After the base cancel, the three query sources are cancelled under m_cmdLock. The
            // wrappers create, dispose and clear these sources under the same lock, so Cancel sees
            // either a live source or null.
            base.Cancel();
            
            // Cancel any pending commands
            lock (m_cmdLock)
            {
                m_bookmarkQueryCancellationToken?.Cancel();
                m_motionQueryCancellationToken?.Cancel();
                m_sequenceQueryCancellationToken?.Cancel();
            }
        }

        /// <summary>
        /// Jump back in the video by the specified time span
        /// </summary>
        /// <param name="timeSpanToJumpBack">Time span to jump back.</param>
        public async Task<RestApiCommandResult<EmptyCommandResult>> JumpBack(TimeSpan timeSpanToJumpBack)
        {
            // On a broken precondition the method returns a failed result carrying an
            // InvalidOperationException, without contacting the server.
            if (InstanceId == Guid.Empty)
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile's InstanceId is not defined."));
            if (!IsActive)
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile is not active."));

            // Read once into a local, so the null check and the arithmetic below use the same
            // object.
            FrameTimeInformation currentFrameInfo = LastReceivedFrameTimeInformation;
            string timeZoneId = null;
            DateTime seek;

            if (currentFrameInfo == null)
            {
                // Without a received frame, a jump is allowed only in the NoVideo state. There it
                // moves relative to the last seek time and keeps that seek's time zone. Any other
                // state means playback has no timing yet, and the call fails.
                if (StateType == CameraTileStateType.NoVideo)
                {
                    seek = LastSeekTime.DateTime - timeSpanToJumpBack;
                    timeZoneId = LastSeekTime.TimeZoneId;
                }
                else
                {
                    return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback time information not yet initialized."));
                }
            }
            else
            {
                // With a frame, the target is relative to the frame timestamp and is sent with a
                // null time zone. For example, a frame at 12:00:30 and a 10 s span give a seek to
                // 12:00:20.
                seek = currentFrameInfo.FrameTimestamp - timeSpanToJumpBack;
            }

            // The true argument sits in the position where Seek passes seekBeforeGap, so a
            // backward jump asks for the point before a gap.
            var result = await new CameraPlaybackSeekCommand(GetConnectionInfo(), InstanceId, ServerId, seek, true, timeZoneId)
                .ExecuteAsync().ConfigureAwait(false);

            if (result.Succeeded)
            {
                // Only a successful command updates LastSeekTime and raises SeekTimeChangedEvent.
                // A failed seek leaves the previous reference in place.
                UpdateSeekTime(new DateTimeInformation(seek, timeZoneId));
            }

            return result;
        }

        /// <summary>
        /// Jump forward in the video by the specified time span
        /// </summary>
        /// <param name="timeSpanToJumpForward">Time span to jump forward.</param>
        public async Task<RestApiCommandResult<EmptyCommandResult>> JumpForward(TimeSpan timeSpanToJumpForward)
        {
            // Same preconditions and failed-result behavior as JumpBack.
            if (InstanceId == Guid.Empty)
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile's InstanceId is not defined."));
            if (!IsActive)
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile is not active."));

            FrameTimeInformation currentFrameInfo = LastReceivedFrameTimeInformation;
            string timeZoneId = null;
            DateTime seek;

            if (currentFrameInfo == null)
            {
                if (StateType == CameraTileStateType.NoVideo)
                {
                    // Mirror of JumpBack. For example, a LastSeekTime of 08:15:00 with a 30 s span
                    // gives 08:15:30 in the same zone.
                    seek = LastSeekTime.DateTime + timeSpanToJumpForward;
                    timeZoneId = LastSeekTime.TimeZoneId;
                }
                else
                {
                    return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback time information not yet initialized."));
                }
            }
            else
            {
                seek = currentFrameInfo.FrameTimestamp + timeSpanToJumpForward;
            }

            // Passes false in the seekBeforeGap position, the opposite of JumpBack.
            var result = await new CameraPlaybackSeekCommand(GetConnectionInfo(), InstanceId, ServerId, seek, false, timeZoneId)
                .ExecuteAsync().ConfigureAwait(false);

            if (result.Succeeded)
            {
                UpdateSeekTime(new DateTimeInformation(seek, timeZoneId));
            }

            return result;
        }

        /// <summary>
        /// Pauses the playback.
        /// </summary>
        /// <returns>Returns a result object.</returns>
        public async Task<RestApiCommandResult<EmptyCommandResult>> Pause()
        {
            if (InstanceId == Guid.Empty)
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile's InstanceId is not defined."));
            if (!IsActive)
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile is not active."));
            // A second pause is rejected locally, without contacting the server.
            if (IsPaused)
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile is already paused."));

            var result = await new CameraPlaybackPauseCommand(GetConnectionInfo(), InstanceId, ServerId).ExecuteAsync().ConfigureAwait(false);

            // The flag is set only if the pause command succeeded, so it follows the server
            // session. Resume relies on this flag to reject a second resume.
            if (result.Succeeded)
                IsPaused = true;

            return result;
        }

        public async Task<RestApiCommandResult<GetBookmarksCommandResult>> QueryBookmarksAsync(DateTime fromUtc, DateTime toUtc)
        {
            lock (m_cmdLock)
            {
                // A concurrent call throws here instead of returning a failed result. Callers must
                // cancel or wait before starting another bookmark query.
                if (m_bookmarkQueryCancellationToken != null)
                {
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");
                }
                m_bookmarkQueryCancellationToken = new CancellationTokenSource();
            }

            try
            {
                // The finally block disposes the source and clears the field under the lock,
                // whether the query succeeds, fails or throws. This lets the next call and Cancel
                // see null.
                return await QueryBookmarksAsync(fromUtc, toUtc, m_bookmarkQueryCancellationToken.Token);
            }
            finally
            {
                lock (m_cmdLock)
                {
                    m_bookmarkQueryCancellationToken.Dispose();
                    m_bookmarkQueryCancellationToken = null;
                }
            }
        }

        /// <summary>
        /// This overload has no single-flight guard, and Cancel does not reach the token passed in.
        /// The caller owns the cancellation here.
        /// </summary>
        public async Task<RestApiCommandResult<GetBookmarksCommandResult>> QueryBookmarksAsync(DateTime fromUtc, DateTime toUtc, CancellationToken token)
        {
            var conInfo = GetConnectionInfo();
            // A missing connection or an insufficient API level becomes a failed result rather
            // than an exception.
            if (conInfo == null)
            {
                return new RestApiCommandResult<GetBookmarksCommandResult>(new Exception($"{GetType().Name} -> Error on bookmarks query, IAuthenticationProvider.ConnectionInfo is null"));
            }
            if (!SollarelApiLevelHelper.CanQueryBookmarks(conInfo.ServerInformation.ApiLevel))
            {
                return new RestApiCommandResult<GetBookmarksCommandResult>(
                    new NotImplementedException($"{GetType().Name} -> bookmarks query requires a connection to a server with api level >= {2}, current server api version is {GetConnectionInfo().ServerInformation.ApiLevel}"));
            }

            // The camera id is read once before the retry helper, so every attempt queries the
            // same camera.
            var cameraId = Camera.Guid;
            return await this.ExecuteAsyncWithRetry(
                GetConnectionInfo(),
                connection => InternalQueryCameraBookmarks(connection, cameraId, fromUtc, toUtc, token)
            );
        }

        public async Task<RestApiCommandResult<CameraPlaybackSequencesCommandResult>> QueryCameraPlaybackSequencesAsync(DateTime startTimeUtc, DateTime endTimeUtc, TimeSpan precision)
        {
            lock (m_cmdLock)
            {
                // Single-flight guard for sequence queries, the same as for bookmarks. It throws
                // on a concurrent call.
                if (m_sequenceQueryCancellationToken != null)
                {
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");
                }

                m_sequenceQueryCancellationToken = new CancellationTokenSource();
            }

            try
            {
                return await QueryCameraPlaybackSequencesAsync(startTimeUtc, endTimeUtc, precision, m_sequenceQueryCancellationToken.Token);
            }
            finally
            {
                lock (m_cmdLock)
                {
                    // Disposed and cleared under the lock in every outcome, so the next sequence
                    // query can start.
                    m_sequenceQueryCancellationToken.Dispose();
                    m_sequenceQueryCancellationToken = null;
                }
            }
        }

        public async Task<RestApiCommandResult<CameraPlaybackSequencesCommandResult>> QueryCameraPlaybackSequencesAsync(DateTime startTimeUtc, DateTime endTimeUtc, TimeSpan precision, CancellationToken token)
        {
            var conInfo = GetConnectionInfo();
            if (conInfo == null)
            {
                return new RestApiCommandResult<CameraPlaybackSequencesCommandResult>(new Exception($"{GetType().Name} -> Error on playback sequence query, IAuthenticationProvider.ConnectionInfo is null"));
            }
            // The API level check happens before any command is sent. On failure, the message
            // reports the required and current levels.
            if (!SollarelApiLevelHelper.CanQueryCameraPlaybackSequences(conInfo.ServerInformation.ApiLevel))
            {
                return new RestApiCommandResult<CameraPlaybackSequencesCommandResult>(
                    new NotImplementedException($"{GetType().Name} -> playback sequence query requires a connection to a server with api level >= {1}, current server api version is {conInfo.ServerInformation.ApiLevel}"));
            }

            // Captured before the retry helper, so every retried attempt uses the same camera id.
            var cameraId = Camera.Guid;
            return await this.ExecuteAsyncWithRetry(
                GetConnectionInfo(),
                connection => InternalQueryCameraPlaybackSequences(connection, cameraId, startTimeUtc, endTimeUtc, precision, token)
            );
        }

        public async Task<RestApiCommandResult<MotionEventsResult>> QueryMotionEventsAsync(DateTime fromUtc, DateTime toUtc, TimeSpan precision)
        {
            lock (m_cmdLock)
            {
                // Single-flight guard for motion queries. A concurrent call throws.
                if (m_motionQueryCancellationToken != null)
                {
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");
                }
                m_motionQueryCancellationToken = new CancellationTokenSource();
            }

            try
            {
                return await QueryMotionEventsAsync(fromUtc, toUtc, precision, m_motionQueryCancellationToken.Token);
            }
            finally
            {
                lock (m_cmdLock)
                {
                    // Disposed and cleared under the lock in every outcome, so Cancel and later
                    // calls see null.
                    m_motionQueryCancellationToken.Dispose();
                    m_motionQueryCancellationToken = null;
                }
            }
        }

        public async Task<RestApiCommandResult<MotionEventsResult>> QueryMotionEventsAsync(DateTime fromUtc, DateTime toUtc, TimeSpan precision, CancellationToken token)
        {
            var conInfo = GetConnectionInfo();
            if (conInfo == null)
            {
                return new RestApiCommandResult<MotionEventsResult>(new Exception($"{GetType().Name} -> Error on motion events query, IAuthenticationProvider.ConnectionInfo is null"));
            }
            // Motion queries carry their own API level gate, separate from the
            // MotionEventsAvailable capability property.
            if (!SollarelApiLevelHelper.CanQueryMotionEvents(conInfo.ServerInformation.ApiLevel))
            {
                return new RestApiCommandResult<MotionEventsResult>(
                    new NotImplementedException($"{GetType().Name} -> motion events query requires a connection to a server with api level >= {3}, current server api version is {conInfo.ServerInformation.ApiLevel}"));
            }

            // Read once, so all retry attempts query the same camera.
            var cameraId = Camera.Guid;
            return await this.ExecuteAsyncWithRetry(
                GetConnectionInfo(),
                connection => InternalQueryMotionEvents(connection, cameraId, fromUtc, toUtc, precision, token)
            );
        }

        /// <summary>
        /// Raises the <see cref="BufferingProgressEvent"/> event.
        /// </summary>
        public void RaiseBufferingProgress(int progress)
        {
            // Invoked synchronously on the caller's thread. SetNextState calls it with 0 on each
            // entry into buffering.
            BufferingProgressEvent?.Invoke(this, new BufferingProgressEventArgs(progress));
        }

        public void RaiseVideoSequenceSkipped(bool fromSeek)
        {
            // The fromSeek flag is passed through unchanged to the event arguments.
            VideoSequenceSkippedEvent?.Invoke(this, new VideoSequenceSkippedEventArgs(fromSeek));
        }

        /// <summary>
        /// Resumes the playback.
        /// </summary>
        /// <returns>Returns a result object.</returns>
        public async Task<RestApiCommandResult<EmptyCommandResult>> Resume()
        {
            if (InstanceId == Guid.Empty)
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile's InstanceId is not defined."));
            if (!IsActive)
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile is not active."));
            // Resume requires IsPaused, so a resume before any successful pause is rejected
            // locally.
            if (!IsPaused)
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile is not paused."));

            var result = await new CameraPlaybackPlayCommand(GetConnectionInfo(), InstanceId, ServerId).ExecuteAsync().ConfigureAwait(false);

            // The flag is cleared only if the play command succeeded. Pause tests this flag
            // before sending a command.
            if (result.Succeeded)
                IsPaused = false;

            return result;
        }

        /// <summary>
        /// With useCameraTimeZone, timeToSeek is read in CameraTimeZoneId, and that id is stored in
        /// LastSeekTime. Otherwise the zone is null, and the time is sent and stored as given.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> Seek(bool useCameraTimeZone, DateTime timeToSeek, bool seekBeforeGap)
        {
            if (InstanceId == Guid.Empty)
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile's InstanceId is not defined."));
            if (!IsActive)
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile is not active."));

            DateTime seek = timeToSeek;
            // This zone choice also decides whether LastSeekTimeUtc later returns the seek time or
            // DateTime.MinValue.
            string timeZoneId = useCameraTimeZone ? CameraTimeZoneId : null;

            var result = await new CameraPlaybackSeekCommand(GetConnectionInfo(), InstanceId, ServerId, seek, seekBeforeGap, timeZoneId)
                .ExecuteAsync().ConfigureAwait(false);

            if (result.Succeeded)
            {
                UpdateSeekTime(new DateTimeInformation(seek, timeZoneId));
            }

            return result;
        }

        public async Task<RestApiCommandResult<EmptyCommandResult>> Seek(DateTime timeToSeekUtc, bool seekBeforeGap)
        {
            // Shortcut for a UTC seek. It passes false for useCameraTimeZone, so a null zone is
            // stored.
            return await Seek(false, timeToSeekUtc, seekBeforeGap);
        }

        public override void SetNextState(CameraTileStateType state)
        {
            CameraTileStateBase newState = null;
            // The state is chosen and cached under m_lock. It is assigned to CameraTileState only
            // after the lock is released.
            lock (m_lock)
            {
                Logger.TraceInformation("PlaybackCameraTileViewModel - Set Next state: {0} , Entity: {1} ", state.ToString("G"), Entity != null ? Entity.Guid.ToString() : "null Entity");
                // A disallowed transition returns silently, leaving the current state unchanged.
                if (!ValidateStateChange(state))
                {
                    return;
                }
                switch (state)
                {
                    case CameraTileStateType.None:
                        // Each state object is created on first use and cached in m_states. Later
                        // transitions to the same type reuse that instance and any data it holds.
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new CameraTileStateNone();
                        }

                        newState = m_states[state];
                        break;

                    case CameraTileStateType.Contacting:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new CameraTileStateContacting();
                        }

                        newState = m_states[state];
                        break;

                    case CameraTileStateType.Starting:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new CameraTileStateStarting();
                        }

                        newState = m_states[state];
                        break;

                    case CameraTileStateType.Streaming:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new CameraTileStateStreaming();
                        }

                        newState = m_states[state];
                        break;

                    case CameraTileStateType.ConnectedWaiting:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new CameraTileStateConnectedWaiting();
                        }

                        newState = m_states[state];
                        break;

                    case CameraTileStateType.CameraBlocked:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new CameraTileStateCameraBlocked();
                        }

                        newState = m_states[state];
                        break;

                    case CameraTileStateType.Stopped:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new CameraTileStateStopped();
                        }

                        newState = m_states[state];
                        break;

                    case CameraTileStateType.NoVideo:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new CameraTileStateNoVideo();
                        }
                        newState = m_states[state];
                        break;

                    case CameraTileStateType.EndReached:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new CameraTileStateEndReached();
                        }

                        newState = m_states[state];
                        break;

                    case CameraTileStateType.Buffering:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new CameraTileStateBuffering();
                        }

                        newState = m_states[state];
                        break;

                    default:
                        // Any state type not listed in this switch is invalid in playback mode and
                        // throws.
                        throw new InvalidOperationException("Invalid CameraTile state for playback mode");
                }
            }

            if (newState != null)
            {
                CameraTileState = newState;

                // The buffering state object is cached and reused, so its Progress is reset to 0
                // and a zero progress event is raised on every entry. Otherwise the last buffering
                // episode's progress would still show.
                if (newState.StateType == CameraTileStateType.Buffering)
                {
                    ((CameraTileStateBuffering)CameraTileState).Progress = 0;

                    RaiseBufferingProgress(0);
                }
            }
        }

        /// <summary>
        /// A retry resumes from the last frame received, as UTC with no time zone, keeping its
        /// resolution, not from the original start time. Without a received frame, the retry uses the previous
        /// request parameters unchanged.
        /// </summary>
        protected override async Task RetryStreamingOnce(CameraTileStateType state)
        {
            // For example, if frames arrived up to 14:05:12, the retry requests the stream from
            // 14:05:12 with a null zone and the same resolution. The field is replaced before the
            // base call, and StreamRequestParameters returns this field.
            if (LastReceivedFrameTimeInformation != null)
            {
                m_requestParameters = new StreamRequestParameters(StreamRequestParameters.CameraId, LastReceivedFrameTimeInformation.FrameTimestamp,
                    null,
                    StreamRequestParameters.StreamResolution);
            }
            await base.RetryStreamingOnce(state);
        }

        #endregion Public methods

        #region Private Methods

        /// <summary>
        /// Builds one bookmark command and runs it with the given token. ExecuteAsyncWithRetry
        /// supplies the connection for each attempt.
        /// </summary>
        private Task<RestApiCommandResult<GetBookmarksCommandResult>> InternalQueryCameraBookmarks(ConnectionInfo connectionInfo, Guid cameraId, DateTime fromUtc, DateTime toUtc, CancellationToken token)
        {
            return new GetBookmarksCommand(connectionInfo, cameraId, fromUtc, toUtc).ExecuteAsync(token);
        }

        /// <summary>
        /// Builds one sequences command with the requested precision and runs it with the token for
        /// the current retry attempt.
        /// </summary>
        private Task<RestApiCommandResult<CameraPlaybackSequencesCommandResult>> InternalQueryCameraPlaybackSequences(ConnectionInfo connectionInfo, Guid cameraId, DateTime startTimeUtc, DateTime endTimeUtc, TimeSpan precision, CancellationToken token)
        {
            return new CameraPlaybackSequencesCommand(connectionInfo, cameraId, startTimeUtc, endTimeUtc, precision).ExecuteAsync(token);
        }

        /// <summary>
        /// Builds one motion events command and runs it with the token, using the connection that
        /// the retry helper passes in.
        /// </summary>
        private Task<RestApiCommandResult<MotionEventsResult>> InternalQueryMotionEvents(ConnectionInfo connectionInfo, Guid cameraId, DateTime fromUtc, DateTime toUtc, TimeSpan precision, CancellationToken token)
        {
            return new MotionEventsCommand(connectionInfo, cameraId, fromUtc, toUtc, precision).ExecuteAsync(token);
        }

        /// <summary>
        /// Raises the <see cref="SeekTimeChangedEvent"/> event.
        /// </summary>
        /// <param name="dateTimeInfo">The new time.</param>
        private void UpdateSeekTime(DateTimeInformation dateTimeInfo)
        {
            // The new value is stored before the event is raised, so handlers that read
            // LastSeekTime or LastSeekTimeUtc see the new seek point.
            LastSeekTime = dateTimeInfo;
            SeekTimeChangedEvent?.Invoke(this, new SeekTimeChangedEventArgs(dateTimeInfo.DateTime));
        }

        #endregion Private Methods
    }
}
