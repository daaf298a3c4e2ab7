/*
 * Drives one camera tile in playback mode. It builds the stream request once at construction. It
 * sends seek, jump, pause and resume commands for the server playback session named by InstanceId
 * and ServerId, and it queries bookmarks, playback sequences and motion events over a time range.
 * Successful seeks and jumps pass through UpdateSeekTime, which stores LastSeekTime and raises
 * SeekTimeChangedEvent; successful pause and resume flip IsPaused, which raises IsPauseChanged.
 * Each range query's token-less overload owns a CancellationTokenSource field guarded by
 * m_cmdLock, which allows one query of that kind at a time and lets Cancel abort it. SetNextState
 * maps a requested state type to a cached state object.
 */
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Mobile.Core.RestApi.Commands;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.Camera;
using Lantedor.ScMobile.Core.RestCommands.Xml;
using Lantedor.ScMobile.Core.ViewModels.CameraTile;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.ScMobile.Core.ViewModels
{
    public sealed class PlaybackCameraTileViewModel : CameraTileViewModel, IPlaybackCameraTileContext
    {
        #region Members

        /// <summary>
        /// Built once in the constructor from the camera guid, start time, time zone id and
        /// resolution, and returned by the StreamRequestParameters override; nothing in this class
        /// replaces it afterwards.
        /// </summary>
        private readonly StreamRequestParameters m_requestParameters;
        /// <summary>
        /// Set only while the token-less QueryBookmarksAsync is running. A second bookmark query
        /// throws while it is set, and Cancel signals it. It is created, disposed and cleared only
        /// under m_cmdLock.
        /// </summary>
        private CancellationTokenSource m_bookmarkQueryCancellationToken;
        /// <summary>
        /// Backing field for IsPaused. It starts false, so a new tile counts as playing until Pause
        /// succeeds.
        /// </summary>
        private bool m_isPaused;
        /// <summary>
        /// Same role as m_bookmarkQueryCancellationToken, for the token-less
        /// QueryMotionEventsAsync.
        /// </summary>
        private CancellationTokenSource m_motionQueryCancellationToken;
        /// <summary>
        /// Same role as m_bookmarkQueryCancellationToken, for the token-less
        /// QueryCameraPlaybackSequencesAsync.
        /// </summary>
        private CancellationTokenSource m_sequenceQueryCancellationToken;

        #endregion Members

        #region Events

        /// <summary>
        /// Raised by RaiseBufferingProgress, and with progress 0 by SetNextState whenever the
        /// buffering state is entered.
        /// </summary>
        public event EventHandler<BufferingProgressEventArgs> BufferingProgressEvent;

        /// <summary>
        /// Raised from the IsPaused setter only when the value actually changes; the argument is
        /// the new value.
        /// </summary>
        public event EventHandler<bool> IsPauseChanged;

        /// <summary>
        /// Raised by UpdateSeekTime after a successful seek or jump. The event args carry only the
        /// DateTime, not the time zone id stored with it.
        /// </summary>
        public event EventHandler<SeekTimeChangedEventArgs> SeekTimeChangedEvent;

        /// <summary>
        /// Raised by RaiseVideoSequenceSkipped, which passes the caller's fromSeek flag through
        /// unchanged.
        /// </summary>
        public event EventHandler<VideoSequenceSkippedEventArgs> VideoSequenceSkippedEvent;

        #endregion Events

        #region Properties

        /// <summary>
        /// Constant false for this tile type; the base class declares the property overridable.
        /// </summary>
        public override bool IsLive
        {
            get
            {
                return false;
            }
        }

        public bool IsPaused
        {
            get
            {
                return m_isPaused;
            }
            // Pause and Resume set this here, and only after their server command succeeds.
            // Setting the current value again raises no event.
            internal set
            {
                if (value != m_isPaused)
                {
                    m_isPaused = value;
                    // The handler is copied to a local before the null-conditional call, so an
                    // unsubscribe on another thread cannot empty the delegate between the check
                    // and the invoke.
                    var eventHandler = IsPauseChanged;
                    eventHandler?.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// The last seek time
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1044:PropertiesShouldNotBeWriteOnly", Justification = "Set is private use")]
        public DateTimeInformation LastSeekTime
        {
            // Set by the constructor to the start time, then by UpdateSeekTime after each
            // successful seek or jump. JumpBack and JumpForward fall back to it when no frame has
            // arrived and the tile is in NoVideo.
            get;
            private set;
        }

        /// <summary>
        /// The last seek time in UTC. valid only if server supports toPlaybackDateInUtcQuery
        /// </summary>
        public DateTime LastSeekTimeUtc
        {
            get
            {
                // The value counts as UTC only when no time zone id was stored. That is the case
                // for the UTC constructor, for Seek(DateTime, bool) and for jumps computed from a
                // received frame. Example: Seek(true, 14:00, false) with a non-empty
                // CameraTimeZoneId stores that id, so this getter then returns DateTime.MinValue.
                if (LastSeekTime != null && string.IsNullOrEmpty(LastSeekTime.TimeZoneId))
                {
                    return LastSeekTime.DateTime;
                }

                // MinValue stands for "no UTC seek time known", both when LastSeekTime is null and
                // when it carries a time zone id.
                return DateTime.MinValue;
            }
        }

        public override StreamRequestParameters StreamRequestParameters => m_requestParameters;

        public bool CameraSequencesCapabilityAvailable
        {
            get
            {
                // Requires ScMobileAuthenticationProvider.ConnectionInfo to be set. The server
                // must report both the sequences capability and the time zone info capability.
                return ScMobileApiLevelHelper.IsApiAvailable(ScMobileAuthenticationProvider.ConnectionInfo.ServerInformation, ServerApiCapabilities.CameraPlaybackSequencesQuery)
                    && ScMobileApiLevelHelper.IsApiAvailable(ScMobileAuthenticationProvider.ConnectionInfo.ServerInformation, ServerApiCapabilities.TimezoneInfoQuery);
            }
        }

        public bool BookmarkQueryAvailable
        {
            get
            {
                // Same rule as CameraSequencesCapabilityAvailable, for bookmarks.
                // QueryBookmarksAsync does not read this property; it gates on the api level
                // instead.
                return ScMobileApiLevelHelper.IsApiAvailable(ScMobileAuthenticationProvider.ConnectionInfo.ServerInformation, ServerApiCapabilities.BookmarksQuery)
                    && ScMobileApiLevelHelper.IsApiAvailable(ScMobileAuthenticationProvider.ConnectionInfo.ServerInformation, ServerApiCapabilities.TimezoneInfoQuery);
            }
        }

        public bool MotionEventsAvailable
        {
            get
            {
                // Same rule, for motion events. QueryMotionEventsAsync gates separately on the api
                // level.
                return ScMobileApiLevelHelper.IsApiAvailable(ScMobileAuthenticationProvider.ConnectionInfo.ServerInformation, ServerApiCapabilities.MotionEventsQuery)
                    && ScMobileApiLevelHelper.IsApiAvailable(ScMobileAuthenticationProvider.ConnectionInfo.ServerInformation, ServerApiCapabilities.TimezoneInfoQuery);
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// startTime is read in the zone named by timeZoneId. Both values seed the stream request
        /// and the initial LastSeekTime, so a jump made before the first frame arrives starts from
        /// here. A null timeZoneId makes LastSeekTimeUtc return startTime.
        /// </summary>
        public PlaybackCameraTileViewModel(Camera camera, DateTime startTime, String timeZoneId, Guid connectionId = default(Guid), Size resolution = null) : base(camera, connectionId)
        {
            m_requestParameters = new StreamRequestParameters(camera.Guid, startTime, timeZoneId, resolution);
            LastSeekTime = new DateTimeInformation(startTime, timeZoneId);
        }

        /// <summary>
        /// Passes a null time zone id, so startTimeUtc is stored as UTC. LastSeekTimeUtc returns it
        /// until a seek with a zone id replaces it.
        /// </summary>
        public PlaybackCameraTileViewModel(Camera camera, DateTime startTimeUtc, Guid connectionId = default(Guid), Size resolution = null)
            : this(camera, startTimeUtc, null, connectionId, resolution)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Forwards to the base only while m_disposed (base state) is false. The query
        /// CancellationTokenSource fields are disposed by the query methods' finally blocks, not
        /// here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Cancels the base tile work first. Then, under m_cmdLock, it signals whichever range
        /// queries are in flight. The sources stay set until each query's finally block disposes
        /// and clears them, so a new query of the same kind still throws until the cancelled one
        /// has unwound.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();

            lock (m_cmdLock)
            {
                if (m_bookmarkQueryCancellationToken != null)
                {
                    m_bookmarkQueryCancellationToken.Cancel();
                }

                if (m_motionQueryCancellationToken != null)
                {
                    m_motionQueryCancellationToken.Cancel();
                }

                if (m_sequenceQueryCancellationToken != null)
                {
                    m_sequenceQueryCancellationToken.Cancel();
                }
            }
        }

        /// <summary>
        /// Failures come back as failed results, not exceptions. The target is the last received
        /// frame's timestamp minus the span. When no frame exists and the tile is in NoVideo, the
        /// target is LastSeekTime minus the span; in any other state the method returns an error
        /// without calling the server. Example: a last frame at 12:00:30 with a 10 s span sends a
        /// seek to 12:00:20.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> JumpBack(TimeSpan timeSpanToJumpBack)
        {
            if (InstanceId == Guid.Empty)
            {
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile's InstanceId is not defined."), "");
            }

            if (!IsActive)
            {
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile is not active."), "");
            }

            // Read once into a local, so the null check and the subtraction use the same snapshot
            // even if a new frame arrives meanwhile.
            FrameTimeInformation frameTimeInfo = LastReceivedFrameTimeInformation;
            // Stays null on the frame path, so the seek is sent and stored without a zone id and
            // LastSeekTimeUtc will report it. Only the NoVideo fallback reuses the zone stored
            // with the last seek.
            string requestedTimeZoneId = null;
            DateTime requestedTime;

            if (frameTimeInfo == null)
            {
                if (StateType == CameraTileStateType.NoVideo)
                {
                    // Example: LastSeekTime 08:00 in zone Z with a 5 minute span requests 07:55,
                    // still in zone Z.
                    requestedTime = LastSeekTime.DateTime - timeSpanToJumpBack;
                    requestedTimeZoneId = LastSeekTime.TimeZoneId;
                }
                else
                {
                    return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback time information not yet initialized."), "");
                }
            }
            else
            {
                requestedTime = frameTimeInfo.FrameTimestamp - timeSpanToJumpBack;
            }

            // Passes true in the seekBeforeGap position, the same argument slot that Seek fills
            // from its seekBeforeGap parameter; JumpForward passes false there.
            var result = await new CameraPlaybackSeekCommand(ScMobileAuthenticationProvider.ConnectionInfo, InstanceId, ServerId, requestedTime, true, requestedTimeZoneId)
                    .ExecuteAsync()
                    .ConfigureAwait(false);

            // LastSeekTime and SeekTimeChangedEvent change only after the server accepts the seek,
            // so a failed command leaves the previous seek time in place.
            if (result.Succeeded)
            {
                UpdateSeekTime(new DateTimeInformation(requestedTime, requestedTimeZoneId));
            }
            return result;
        }

        /// <summary>
        /// Mirrors JumpBack but adds the span and sends false for seekBeforeGap. Example: a frame
        /// at 12:00:30 with a 15 s span requests 12:00:45. The same NoVideo fallback and the same
        /// error results apply.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> JumpForward(TimeSpan timeSpanToJumpForward)
        {
            if (InstanceId == Guid.Empty)
            {
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile's InstanceId is not defined."), "");
            }

            if (!IsActive)
            {
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile is not active."), "");
            }

            FrameTimeInformation frameTimeInfo = LastReceivedFrameTimeInformation;
            string requestedTimeZoneId = null;
            DateTime requestedTime;

            if (frameTimeInfo == null)
            {
                if (StateType == CameraTileStateType.NoVideo)
                {
                    requestedTime = LastSeekTime.DateTime + timeSpanToJumpForward;
                    requestedTimeZoneId = LastSeekTime.TimeZoneId;
                }
                else
                {
                    return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback time information not yet initialized."), "");
                }
            }
            else
            {
                requestedTime = frameTimeInfo.FrameTimestamp + timeSpanToJumpForward;
            }

            var result = await new CameraPlaybackSeekCommand(ScMobileAuthenticationProvider.ConnectionInfo, InstanceId, ServerId, requestedTime, false, requestedTimeZoneId)
                    .ExecuteAsync().ConfigureAwait(false);

            if (result.Succeeded)
            {
                UpdateSeekTime(new DateTimeInformation(requestedTime, requestedTimeZoneId));
            }

            return result;
        }

        /// <summary>
        /// Checks run in order: instance id, active, not already paused. The first that fails
        /// returns an InvalidOperationException wrapped in a failed result, and no command is sent.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> Pause()
        {
            if (InstanceId == Guid.Empty)
            {
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile's InstanceId is not defined."), "");
            }

            if (!IsActive)
            {
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile is not active."), "");
            }

            if (IsPaused)
            {
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile is already paused."), "");
            }

            // IsPaused becomes true only if the command succeeded, so the flag follows the
            // server session.
            var result = await new CameraPlaybackPauseCommand(ScMobileAuthenticationProvider.ConnectionInfo, InstanceId, ServerId).ExecuteAsync().ConfigureAwait(false);
            if (result.Succeeded)
            {
                IsPaused = true;
            }
            return result;
        }

        /// <summary>
        /// Queries camera bookmarks between <paramref name="fromUtc"/> and <paramref name="toUtc"/>
        /// using a <see cref="CancellationToken"/> that will be cancel if <see cref="Cancel"/> is called
        /// </summary>
        /// <param name="fromUtc">Universal date-time.</param>
        /// <param name="toUtc">Universal date-time.</param>
        /// <seealso cref="Cancel"/>
        public async Task<RestApiCommandResult<GetBookmarksCommandResult>> QueryBookmarksAsync(DateTime fromUtc, DateTime toUtc)
        {
            // The check and the creation share one lock, so two concurrent callers cannot both
            // start a bookmark query. The second gets an InvalidOperationException thrown, not a
            // failed result.
            lock (m_cmdLock)
            {
                if (m_bookmarkQueryCancellationToken != null)
                {
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");
                }

                m_bookmarkQueryCancellationToken = new CancellationTokenSource();
            }

            try
            {
                // While this await is pending, Cancel can signal the source through
                // m_bookmarkQueryCancellationToken, and the token-taking overload passes that
                // token to the command.
                return await QueryBookmarksAsync(fromUtc, toUtc, m_bookmarkQueryCancellationToken.Token);
            }
            finally
            {
                // Runs after success, failure or cancellation alike. It disposes the source and
                // clears the field, which frees the slot for the next bookmark query.
                lock (m_cmdLock)
                {
                    m_bookmarkQueryCancellationToken.Dispose();
                    m_bookmarkQueryCancellationToken = null;
                }
            }
        }

        /// <summary>
        /// Queries camera bookmarks between <paramref name="fromUtc"/> and <paramref name="toUtc"/>
        /// using <paramref name="token"/> for cancellation.
        /// </summary>
        /// <param name="fromUtc">Universal date-time.</param>
        /// <param name="toUtc">Universal date-time.</param>
        /// <param name="token">Cancellation token.</param>
        /// <seealso cref="Cancel"/>
        /// <seealso cref="CancellationToken"/>
        public async Task<RestApiCommandResult<GetBookmarksCommandResult>> QueryBookmarksAsync(DateTime fromUtc, DateTime toUtc, CancellationToken token)
        {
            // The connection info is read once, so the null check, the api-level check and the
            // command all use the same snapshot. A missing connection yields a failed result
            // rather than an exception.
            var connectionInfo = ScMobileAuthenticationProvider.ConnectionInfo;
            if (connectionInfo == null)
            {
                return new RestApiCommandResult<GetBookmarksCommandResult>(new Exception("PlaybackCameraTileViewModel -> Error on bookmarks query, IAuthenticationProvider.ConnectionInfo is null"), "");
            }

            // The helper decides from the server's api level alone. An unsupported server gets a
            // NotImplementedException inside a failed result, and no request is made.
            if (!ScMobileApiLevelHelper.CanQueryBookmarks(connectionInfo.ServerInformation.ApiLevel))
            {
                return new RestApiCommandResult<GetBookmarksCommandResult>(new NotImplementedException($"PlaybackCameraTileViewModel -> bookmarks query requires a connection to a server with api level >= 2, current server api version is {ScMobileAuthenticationProvider.ConnectionInfo.ServerInformation.ApiLevel}"), "");
            }

            // The camera id is captured before the lambda. The lambda takes its connection info
            // from ExecuteAsyncWithRetry (conInfo) rather than closing over connectionInfo, so
            // each call uses whatever connection the helper passes in.
            var cameraId = Camera.Guid;
            return await ExecuteAsyncWithRetry(connectionInfo, (conInfo) => InternalQueryCameraBookmarks(conInfo, cameraId, fromUtc, toUtc, token));
        }

        /// <summary>
        /// Queries camera playback sequences in coverage area between <paramref name="startTimeUtc"/> and <paramref name="endTimeUtc"/>
        /// using a <see cref="CancellationToken"/> that will be cancel if <see cref="Cancel"/> is called
        /// </summary>
        /// <param name="startTimeUtc">Universal date-time.</param>
        /// <param name="endTimeUtc">Universal date-time.</param>
        /// <param name="precision">Tolerance time to consider playback sequences as continuous, in milliseconds</param>
        /// <seealso cref="Cancel"/>
        public async Task<RestApiCommandResult<CameraPlaybackSequencesCommandResult>> QueryCameraPlaybackSequencesAsync(DateTime startTimeUtc, DateTime endTimeUtc, TimeSpan precision)
        {
            // The same single-query guard as the bookmark query, using the sequences field. A
            // concurrent second call throws.
            lock (m_cmdLock)
            {
                if (m_sequenceQueryCancellationToken != null)
                {
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");
                }

                m_sequenceQueryCancellationToken = new CancellationTokenSource();
            }

            try
            {
                // precision passes through unchanged to the command, as does the token that Cancel
                // can signal.
                return await QueryCameraPlaybackSequencesAsync(startTimeUtc, endTimeUtc, precision, m_sequenceQueryCancellationToken.Token);
            }
            finally
            {
                // Disposes the source and clears the field on every exit, so a later sequences
                // query can start.
                lock (m_cmdLock)
                {
                    m_sequenceQueryCancellationToken.Dispose();
                    m_sequenceQueryCancellationToken = null;
                }
            }
        }

        /// <summary>
        /// Queries camera playback sequences in coverage area between <paramref name="startTimeUtc"/> and <paramref name="endTimeUtc"/>
        /// using <paramref name="token"/> for cancellation
        /// </summary>
        /// <param name="startTimeUtc">Universal date-time.</param>
        /// <param name="endTimeUtc">Universal date-time.</param>
        /// <param name="precision">Tolerance time to consider playback sequences as continuous, in milliseconds</param>
        /// <param name="token">Cancellation token.</param>
        /// <seealso cref="Cancel"/>
        /// <seealso cref="CancellationToken"/>
        public async Task<RestApiCommandResult<CameraPlaybackSequencesCommandResult>> QueryCameraPlaybackSequencesAsync(DateTime startTimeUtc, DateTime endTimeUtc, TimeSpan precision, CancellationToken token)
        {
            // The same snapshot and null check as the bookmark query, with an error message that
            // names playback sequences.
            var connectionInfo = ScMobileAuthenticationProvider.ConnectionInfo;
            if (connectionInfo == null)
            {
                return new RestApiCommandResult<CameraPlaybackSequencesCommandResult>(new Exception("PlaybackCameraTileViewModel -> Error on playback sequence query, IAuthenticationProvider.ConnectionInfo is null"), "");
            }

            // Gated by the sequences api-level check rather than by the
            // CameraSequencesCapabilityAvailable property.
            if (!ScMobileApiLevelHelper.CanQueryCameraPlaybackSequences(connectionInfo.ServerInformation.ApiLevel))
            {
                return new RestApiCommandResult<CameraPlaybackSequencesCommandResult>(new NotImplementedException($"PlaybackCameraTileViewModel -> playback sequence query requires a connection to a server with api level >= 1, current server api version is {ScMobileAuthenticationProvider.ConnectionInfo.ServerInformation.ApiLevel}"), "");
            }

            var cameraId = Camera.Guid;
            // Runs through the same retry helper as the bookmark query. cameraId, the range,
            // precision and the token go to InternalQueryCameraPlaybackSequences.
            return await ExecuteAsyncWithRetry(connectionInfo, (conInfo) => InternalQueryCameraPlaybackSequences(conInfo, cameraId, startTimeUtc, endTimeUtc, precision, token));
        }

        /// <summary>
        /// Queries camera motion events in coverage area between <paramref name="fromUtc"/> and <paramref name="toUtc"/>
        /// using a <see cref="CancellationToken"/> that will be cancel if <see cref="Cancel"/> is called
        /// </summary>
        /// <param name="fromUtc">Universal date-time.</param>
        /// <param name="toUtc">Universal date-time.</param>
        /// <param name="precision">Tolerance time to consider motion events as continuous, in milliseconds</param>
        /// <seealso cref="Cancel"/>
        public async Task<RestApiCommandResult<MotionEventsResult>> QueryMotionEventsAsync(DateTime fromUtc, DateTime toUtc, TimeSpan precision)
        {
            // The same single-query guard, using the motion field, so one motion query can run at
            // the same time as one bookmark query and one sequences query.
            lock (m_cmdLock)
            {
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
                // Disposes the source and clears the field on every exit, whether the query
                // finished, failed or was cancelled.
                lock (m_cmdLock)
                {
                    m_motionQueryCancellationToken.Dispose();
                    m_motionQueryCancellationToken = null;
                }
            }
        }

        /// <summary>
        /// Queries camera motion events in coverage area between <paramref name="fromUtc"/> and <paramref name="toUtc"/>
        /// using <paramref name="token"/> for cancellation.
        /// </summary>
        /// <param name="fromUtc">Universal date-time.</param>
        /// <param name="toUtc">Universal date-time.</param>
        /// <param name="precision">Tolerance time to consider motion events as continuous, in milliseconds</param>
        /// <param name="token">Cancellation token.</param>
        /// <seealso cref="Cancel"/>
        public async Task<RestApiCommandResult<MotionEventsResult>> QueryMotionEventsAsync(DateTime fromUtc, DateTime toUtc, TimeSpan precision, CancellationToken token)
        {
            var connectionInfo = ScMobileAuthenticationProvider.ConnectionInfo;
            if (connectionInfo == null)
            {
                return new RestApiCommandResult<MotionEventsResult>(new Exception("PlaybackCameraTileViewModel -> Error on motion events query, IAuthenticationProvider.ConnectionInfo is null"), "");
            }

            // Gated by the motion-events api-level check rather than by the MotionEventsAvailable
            // property.
            if (!ScMobileApiLevelHelper.CanQueryMotionEvents(connectionInfo.ServerInformation.ApiLevel))
            {
                return new RestApiCommandResult<MotionEventsResult>(new NotImplementedException($"PlaybackCameraTileViewModel -> motion events query requires a connection to a server with api level >= 3, current server api version is {ScMobileAuthenticationProvider.ConnectionInfo.ServerInformation.ApiLevel}"), "");
            }

            var cameraId = Camera.Guid;
            // Runs through the same retry helper. The command gets the range, precision and the
            // caller's token.
            return await ExecuteAsyncWithRetry(connectionInfo, (conInfo) => InternalQueryMotionEvents(conInfo, cameraId, fromUtc, toUtc, precision, token));
        }

        /// <summary>
        /// Public so that playback code outside this view model can report progress. The value is
        /// forwarded without a range check. The handler is copied to a local before the null check.
        /// </summary>
        public void RaiseBufferingProgress(int progress)
        {
            EventHandler<BufferingProgressEventArgs> eventHandler = BufferingProgressEvent;
            if (eventHandler != null)
            {
                eventHandler(this, new BufferingProgressEventArgs(progress));
            }
        }

        /// <summary>
        /// The same local-copy pattern as RaiseBufferingProgress. The args carry only the fromSeek
        /// flag.
        /// </summary>
        public void RaiseVideoSequenceSkipped(bool fromSeek)
        {
            EventHandler<VideoSequenceSkippedEventArgs> eventHandler = VideoSequenceSkippedEvent;
            if (eventHandler != null)
            {
                eventHandler(this, new VideoSequenceSkippedEventArgs(fromSeek));
            }
        }

        /// <summary>
        /// Checks run in order: instance id, active, currently paused. A failure returns an
        /// InvalidOperationException in a failed result, and no command is sent.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> Resume()
        {
            if (InstanceId == Guid.Empty)
            {
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile's InstanceId is not defined."), "");
            }

            if (!IsActive)
            {
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile is not active."), "");
            }

            if (!IsPaused)
            {
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile is not paused."), "");
            }
            // Like Pause, the flag changes only if the command succeeded.
            var result = await new CameraPlaybackPlayCommand(ScMobileAuthenticationProvider.ConnectionInfo, InstanceId, ServerId).ExecuteAsync().ConfigureAwait(false);
            if (result.Succeeded)
            {
                IsPaused = false;
            }
            return result;
        }

        /// <summary>
        /// useCameraTimeZone picks CameraTimeZoneId as the zone for timeToSeek; otherwise the zone
        /// is null and the time is sent and stored as UTC. The same zone id goes to the server and
        /// into LastSeekTime, so later NoVideo jumps reuse it.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> Seek(bool useCameraTimeZone, DateTime timeToSeek, bool seekBeforeGap)
        {
            if (InstanceId == Guid.Empty)
            {
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile's InstanceId is not defined."), "");
            }

            if (!IsActive)
            {
                return new RestApiCommandResult<EmptyCommandResult>(new InvalidOperationException("Playback tile is not active."), "");
            }

            var timeToSeekLocal = timeToSeek;
            var timeToSeekTimeZoneId = useCameraTimeZone ? CameraTimeZoneId : null;

            var result = await new CameraPlaybackSeekCommand(ScMobileAuthenticationProvider.ConnectionInfo,
                InstanceId,
                ServerId,
                timeToSeekLocal,
                seekBeforeGap,
                timeToSeekTimeZoneId)
                    .ExecuteAsync().ConfigureAwait(false);

            if (result.Succeeded)
            {
                // Runs only after the server accepts the seek. LastSeekTime and the event then
                // reflect the requested time, not the time of a frame.
                UpdateSeekTime(new DateTimeInformation(timeToSeekLocal, timeToSeekTimeZoneId));
            }
            return result;
        }

        /// <summary>
        /// Make seek at a specific date time using UTC.
        /// </summary>
        /// <param name="timeToSeekUtc">The time to seek.</param>
        /// <param name="seekBeforeGap">if set to <c>true</c> [seek before gap].</param>
        /// <returns>A RestApiCommandResult which the timeToSeek is UTC </returns>
        public async Task<RestApiCommandResult<EmptyCommandResult>> Seek(DateTime timeToSeekUtc, bool seekBeforeGap)
        {
            // Delegates with useCameraTimeZone false, so the time is stored with no zone id and
            // LastSeekTimeUtc reports it.
            return await Seek(false, timeToSeekUtc, seekBeforeGap);
        }

        public override void SetNextState(CameraTileStateType state)
        {
            // State objects are created lazily and cached in m_states, so each state type is built
            // once per tile and reused on later transitions. The chosen state is captured inside the
            // lock and assigned after it is released, so whatever CameraTileState's setter triggers
            // runs outside m_lock (as in live mode).
            CameraTileStateBase newState = null;
            lock (m_lock)
            {
                // Logs the entity guid, or the text "null Entity" when no entity is set, before
                // validation, so rejected transitions are still traced.
                Logger.TraceDebug("PlaybackCameraTileViewModel - Set Next state , Entity: {0} ", Entity == null ? "null Entity" : Entity.Guid.ToString());

                // When ValidateStateChange rejects the transition, the method returns inside the
                // lock. CameraTileState is left as it was and no buffering event fires.
                if (!ValidateStateChange(state))
                {
                    return;
                }

                // Ten state types are accepted here. Any other value throws
                // InvalidOperationException from inside the lock, and the lock is released as the
                // exception unwinds, before CameraTileState is assigned.
                switch (state)
                {
                    case CameraTileStateType.None:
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
                        throw new InvalidOperationException("Invalid CameraTile state for playback mode");
                }
            }

            CameraTileState = newState;
            // The buffering state object is reused between rounds, so its Progress is reset to 0
            // each time buffering is entered. Listeners receive a 0 event, so a value left over
            // from an earlier round is not reported.
            if (newState is CameraTileStateBuffering buffering)
            {
                buffering.Progress = 0;
                RaiseBufferingProgress(0);
            }
        }

        /// <summary>
        /// A thin wrapper that builds the bookmarks command with the connection info handed in by
        /// the retry helper and passes the token to ExecuteAsync.
        /// </summary>
        private Task<RestApiCommandResult<GetBookmarksCommandResult>> InternalQueryCameraBookmarks(ConnectionInfo connectionInfo, Guid cameraId, DateTime fromUtc, DateTime toUtc, CancellationToken token)
        {
            return new GetBookmarksCommand(connectionInfo, cameraId, fromUtc, toUtc)
                    .ExecuteAsync(token);
        }

        /// <summary>
        /// Same pattern as InternalQueryCameraBookmarks. It adds precision, which the command
        /// receives as a TimeSpan.
        /// </summary>
        private Task<RestApiCommandResult<CameraPlaybackSequencesCommandResult>> InternalQueryCameraPlaybackSequences(ConnectionInfo connectionInfo, Guid cameraId, DateTime startTimeUtc, DateTime endTimeUtc, TimeSpan precision, CancellationToken token)
        {
            return new CameraPlaybackSequencesCommand(connectionInfo, cameraId, startTimeUtc, endTimeUtc, precision)
                .ExecuteAsync(token);
        }

        /// <summary>
        /// Same pattern as InternalQueryCameraBookmarks, building a MotionEventsCommand with the
        /// range and precision.
        /// </summary>
        private Task<RestApiCommandResult<MotionEventsResult>> InternalQueryMotionEvents(ConnectionInfo connectionInfo, Guid cameraId, DateTime fromUtc, DateTime toUtc, TimeSpan precision, CancellationToken token)
        {
            return new MotionEventsCommand(connectionInfo, cameraId, fromUtc, toUtc, precision)
                    .ExecuteAsync(token);
        }

        /// <summary>
        /// Called only after a successful seek or jump. It stores LastSeekTime before raising the
        /// event, so handlers that read LastSeekTime or LastSeekTimeUtc see the new value.
        /// </summary>
        private void UpdateSeekTime(DateTimeInformation dateTimeInfo)
        {
            LastSeekTime = dateTimeInfo;

            EventHandler<SeekTimeChangedEventArgs> eventHandler = SeekTimeChangedEvent;
            if (eventHandler != null)
            {
                eventHandler(this, new SeekTimeChangedEventArgs(dateTimeInfo.DateTime));
            }
        }

        #endregion Methods
    }
}
