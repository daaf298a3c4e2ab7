/*
 * Drives a camera tile that plays a live stream and sends PTZ commands to its camera. The
 * constructor builds the stream request from the camera id and an optional resolution, and seeds
 * the center-and-click flag from the camera's PTZ capability. RaiseNewFrame saves the first
 * non-empty frame as a thumbnail, then hands every frame to the base class. Each public PTZ method
 * checks support and claims the one shared cancellation token source under m_cmdLock. It then runs
 * a private command builder through ExecuteAsyncWithRetry and releases the source, so a tile runs
 * at most one PTZ command at a time.
 */
using Lantedor.Mobile.Core.RestApi;
using Lantedor.Mobile.Core.RestApi.Commands;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile
{
    /// <summary>
    /// Specialized class of CameraTileViewModel used for live playback
    /// </summary>
    public sealed class LiveCameraTileViewModel : CameraTileViewModel
    {
        /// <summary>
        /// Indicates that this tile shows a live stream. Always true.
        /// </summary>
        public override bool IsLive => true;

        /// <summary>
        /// Checks to see if PTZ Commands are supported by camera
        /// </summary>
        public bool PtzCommandsSupported => Camera.IsPtz;

        /// <summary>
        /// Starts equal to PtzCommandsSupported and is later only ever set to false, by
        /// SendPtzCenterAndClickCommand.
        /// </summary>
        public bool PtzCenterAndClickSupported { get; private set; }

        /// <summary>
        /// Built once in the constructor; StreamRequestParameters returns this same instance on
        /// every read.
        /// </summary>
        private readonly StreamRequestParameters m_requestParameters;
        public override StreamRequestParameters StreamRequestParameters => m_requestParameters;

        /// <summary>
        /// Thumbnail Provider, to try and save thumbnail whenever first video is shown
        /// </summary>
        [Dependency]
        public IThumbnailProvider ThumbnailProvider { get; set; }

        /// <summary>
        /// Private and only ever set to true, so RaiseNewFrame saves a thumbnail at most once per
        /// instance.
        /// </summary>
        private bool m_receivedFirstFrame;

        /// <summary>
        /// Constructs a new instance of the LiveCameraTileViewModel class.
        /// </summary>
        /// <param name="camera"> The camera associated to this object</param>
        /// <param name="connectionId">The SollarelConnection ID associated to this object</param>
        /// <param name="resolution">The wanted resolution for the current request</param>
        public LiveCameraTileViewModel(Camera camera, Guid connectionId, Size resolution = null)
            : base(camera, connectionId)
        {
            // A null resolution, the default, is passed to StreamRequestParameters as it is.
            m_requestParameters = new StreamRequestParameters(camera.Guid, resolution);

            // If PtzCapable, the user must have PTZ rights. Therefore, active by default.
            if (PtzCommandsSupported)
            {
                PtzCenterAndClickSupported = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // When m_disposed is already set, the call returns without reaching base.Dispose.
            if (m_disposed)
                return;
            base.Dispose(disposing);
        }

        public override void RaiseNewFrame(VideoFrameData frame)
        {
            // A frame with a null or zero-length payload neither saves a thumbnail nor uses up the
            // first-frame flag. For example, an empty frame followed by a 2 KB frame saves the 2
            // KB one.
            if (frame.Frame != null && frame.Frame.Length > 0 && m_receivedFirstFrame == false)
            {
                m_receivedFirstFrame = true;
                // The thumbnail is keyed by the current credentials' server configuration id and
                // the entity's Guid. This call runs before base.RaiseNewFrame, so base handling of
                // the first frame waits for it.
                ThumbnailProvider.TryAddUpdateThumbnail(SollarelAuthenticationProvider.CurrentSollarelCredentials.ServerConfigId, Entity.Guid, frame.Frame);
            }
            // Every frame, including the first and any empty ones, is forwarded to the base class.
            base.RaiseNewFrame(frame);
        }

        /// <summary>
        /// Sends a ptz center and click command to the current stream's camera, based on provided parameters.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> SendPtzCenterAndClickCommand(int parentWidth, int parentHeight, int clickPositionX, int clickPositionY)
        {
            // An unsupported camera gets a failed result that wraps NotSupportedException, not a
            // thrown exception, and no token source is claimed.
            if (!PtzCommandsSupported) return new RestApiCommandResult<EmptyCommandResult>(new NotSupportedException("The camera does not support PTZ commands"), "");
            // This check comes second, so a camera without PTZ always reports the general PTZ
            // message.
            if (!PtzCenterAndClickSupported) return new RestApiCommandResult<EmptyCommandResult>(new NotSupportedException("The camera does not support PTZ CenterAndClick commands"), "");

            // m_cmdLock guards m_cancellationTokenSrc, which all six PTZ methods share; a non-null
            // source means a command is in flight. For example, calling SendPtzZoomCommand while a
            // pan-tilt call is still awaiting throws InvalidOperationException instead of waiting.
            lock (m_cmdLock)
            {
                if (m_cancellationTokenSrc != null)
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");

                // This must be set before ExecuteAsyncWithRetry runs, because the Internal
                // builders read m_cancellationTokenSrc.Token when they execute.
                m_cancellationTokenSrc = new CancellationTokenSource();
            }
            try
            {
                // The lambda takes the connection info it is given and builds a new command with
                // the same click values each time it is invoked.
                var response = await ExecuteAsyncWithRetry(GetConnectionInfo(), conInfo => InternalSendPtzCenterAndClickCommand(conInfo, parentWidth, parentHeight, clickPositionX, clickPositionY));

                if (!response.Succeeded)
                {
                    Logger.TraceWarning("Ptz Center And Click command failed: {0}", response.Error);

                    var exception = response.Error as RestApiResponseException;
                    // Only a non-HTTP RestApiResponseException with ErrorCode 1000 disables
                    // center-and-click. HTTP errors, other codes and other exception types leave
                    // the flag as it was.
                    if (exception != null && !exception.IsHttpError && exception.ErrorCode == 1000)
                    {
                        // Nothing in this class sets it back to true, so every later
                        // center-and-click call on this tile stops at the second guard without
                        // contacting the server.
                        PtzCenterAndClickSupported = false;
                    }
                }

                // A failed response is returned to the caller as a result, not thrown.
                return response;
            }
            finally
            {
                // The finally block frees the slot on success, failure and exception alike, so a
                // faulted command does not block later ones.
                lock (m_cmdLock)
                {
                    m_cancellationTokenSrc.Dispose();
                    m_cancellationTokenSrc = null;
                }
            }
        }

        /// <summary>
        /// Sends a ptz pan and tilt command to the current stream's camera, based on provided parameters.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> SendPtzPanTiltCommand(int panSpeed, int tiltSpeed)
        {
            // This uses the same guard and single-command slot as SendPtzCenterAndClickCommand,
            // but has no center-and-click flag check.
            if (!PtzCommandsSupported) return new RestApiCommandResult<EmptyCommandResult>(new NotSupportedException("The camera does not support PTZ commands"), "");

            lock (m_cmdLock)
            {
                if (m_cancellationTokenSrc != null)
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");

                m_cancellationTokenSrc = new CancellationTokenSource();
            }
            try
            {
                // The speeds go to PtzPanTiltCommand as given. The response, whether it succeeded
                // or not, is returned without logging.
                return await ExecuteAsyncWithRetry(GetConnectionInfo(), conInfo => InternalSendPtzPanTiltCommand(conInfo, panSpeed, tiltSpeed));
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
        /// Sends a ptz preset command to the current stream's camera, based on provided preset value.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> SendPtzPresetCommand(int preset)
        {
            if (!PtzCommandsSupported) return new RestApiCommandResult<EmptyCommandResult>(new NotSupportedException("The camera does not support PTZ commands"), "");

            lock (m_cmdLock)
            {
                if (m_cancellationTokenSrc != null)
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");

                m_cancellationTokenSrc = new CancellationTokenSource();
            }
            try
            {
                // The preset value is forwarded as given; this method does no range check.
                return await ExecuteAsyncWithRetry(GetConnectionInfo(), conInfo => InternalSendPtzPresetCommand(conInfo, preset));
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
        /// Sends a ptz zoom command to the current stream's camera, based on provided parameters.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> SendPtzZoomCommand(int zoomSpeed)
        {
            if (!PtzCommandsSupported) return new RestApiCommandResult<EmptyCommandResult>(new NotSupportedException("The camera does not support PTZ commands"), "");

            lock (m_cmdLock)
            {
                if (m_cancellationTokenSrc != null)
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");

                m_cancellationTokenSrc = new CancellationTokenSource();
            }
            try
            {
                // The zoom speed is forwarded as given; unlike center-and-click, a failure here
                // changes no flag.
                return await ExecuteAsyncWithRetry(GetConnectionInfo(), conInfo => InternalSendPtzZoomCommand(conInfo, zoomSpeed));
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
        /// Sends a ptz home command to the current stream's camera.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> SendPtzHomeCommand()
        {
            if (!PtzCommandsSupported) return new RestApiCommandResult<EmptyCommandResult>(new NotSupportedException("The camera does not support PTZ commands"), "");

            lock (m_cmdLock)
            {
                if (m_cancellationTokenSrc != null)
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");

                m_cancellationTokenSrc = new CancellationTokenSource();
            }
            try
            {
                // The home command is built only from the connection info, the entity Guid and
                // ServerId.
                return await ExecuteAsyncWithRetry(GetConnectionInfo(), conInfo => InternalSendPtzHomeCommand(conInfo));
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
        /// Sends a ptz flip command to the current stream's camera.
        /// </summary>
        public async Task<RestApiCommandResult<EmptyCommandResult>> SendPtzFlipCommand()
        {
            if (!PtzCommandsSupported) return new RestApiCommandResult<EmptyCommandResult>(new NotSupportedException("The camera does not support PTZ commands"), "");

            lock (m_cmdLock)
            {
                if (m_cancellationTokenSrc != null)
                    throw new InvalidOperationException("A command is already in progress. Cancel the current operation before attempting a new one.");

                m_cancellationTokenSrc = new CancellationTokenSource();
            }
            try
            {
                // Like home, the flip command takes no caller values beyond the target camera.
                return await ExecuteAsyncWithRetry(GetConnectionInfo(), conInfo => InternalSendPtzFlipCommand(conInfo));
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

        #region State handling
        /// <summary>
        /// The lookup-or-create runs under m_lock, so two SetNextState calls cannot interleave
        /// while filling m_states.
        /// </summary>
        public override void SetNextState(CameraTileStateType state)
        {
            CameraTileStateBase nextState = null;

            lock (m_lock)
            {
                Logger.TraceDebug("LiveCameraTileViewModel - Set Next state , Entity: {0} ", Entity == null ? "null Entity" : Entity.Guid.ToString());

                // A rejected change returns from inside the lock and leaves CameraTileState
                // unchanged.
                if (!ValidateStateChange(state))
                    return;

                switch (state)
                {
                    case CameraTileStateType.None:
                        // Each state object is created the first time its type is requested and
                        // cached in m_states. Later transitions to that type reuse the same
                        // instance and any data it holds.
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new CameraTileStateNone();
                        }
                        nextState = m_states[state];
                        break;

                    case CameraTileStateType.Contacting:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new CameraTileStateContacting();
                        }
                        nextState = m_states[state];
                        break;

                    case CameraTileStateType.Starting:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new CameraTileStateStarting();
                        }
                        nextState = m_states[state];
                        break;

                    // This tile accepts Buffering, but LiveOverviewViewModel does not.
                    case CameraTileStateType.Buffering:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new CameraTileStateBuffering();
                        }
                        nextState = m_states[state];
                        break;

                    case CameraTileStateType.Streaming:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new CameraTileStateStreaming();
                        }
                        nextState = m_states[state];
                        break;

                    case CameraTileStateType.ConnectedWaiting:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new CameraTileStateConnectedWaiting();
                        }
                        nextState = m_states[state];
                        break;

                    case CameraTileStateType.CameraBlocked:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new CameraTileStateCameraBlocked();
                        }
                        nextState = m_states[state];
                        break;

                    case CameraTileStateType.CameraOffline:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new CameraTileStateCameraOffline();
                        }
                        nextState = m_states[state];
                        break;

                    case CameraTileStateType.Stopped:
                        if (!m_states.ContainsKey(state))
                        {
                            m_states[state] = new CameraTileStateStopped();
                        }
                        nextState = m_states[state];
                        break;

                    // Any state outside the nine live states is rejected, so playback-only states
                    // cannot be entered from this tile.
                    default:
                        throw new InvalidOperationException("Invalid CameraTile state for live mode");
                }
            }

            // Set the new state outside the lock block, in case a notification is triggered to access the tileView state
            if (nextState != null)
                CameraTileState = nextState;
        }
        #endregion // State Handling

        #region Internal Command Methods

        /// <summary>
        /// Precondition: call this only while a Send method holds a token source, because it reads
        /// m_cancellationTokenSrc.Token at call time.
        /// </summary>
        private Task<RestApiCommandResult<EmptyCommandResult>> InternalSendPtzCenterAndClickCommand(ConnectionInfo connectionInfo, int parentWidth, int parentHeight, int clickPositionX, int clickPositionY)
        {
            // The four click values pass through unchanged. For example, a click at (320, 180) in
            // a 640 by 360 parent is sent as those four numbers along with the entity Guid and
            // ServerId.
            var cmd = new PtzCenterAndClickCommand(connectionInfo, Entity.Guid, ServerId, parentWidth, parentHeight, clickPositionX, clickPositionY);
            return cmd.ExecuteAsync(m_cancellationTokenSrc.Token);
        }

        /// <summary>
        /// This follows the center-and-click builder's pattern: one new command per invocation,
        /// cancelled through the shared token source.
        /// </summary>
        private Task<RestApiCommandResult<EmptyCommandResult>> InternalSendPtzPanTiltCommand(ConnectionInfo connectionInfo, int panSpeed, int tiltSpeed)
        {
            var cmd = new PtzPanTiltCommand(connectionInfo, Entity.Guid, ServerId, panSpeed, tiltSpeed);
            return cmd.ExecuteAsync(m_cancellationTokenSrc.Token);
        }

        private Task<RestApiCommandResult<EmptyCommandResult>> InternalSendPtzFlipCommand(ConnectionInfo connectionInfo)
        {
            var cmd = new PtzFlipCommand(connectionInfo, Entity.Guid, ServerId);
            return cmd.ExecuteAsync(m_cancellationTokenSrc.Token);
        }

        private Task<RestApiCommandResult<EmptyCommandResult>> InternalSendPtzHomeCommand(ConnectionInfo connectionInfo)
        {
            var cmd = new PtzHomeCommand(connectionInfo, Entity.Guid, ServerId);
            return cmd.ExecuteAsync(m_cancellationTokenSrc.Token);
        }

        private Task<RestApiCommandResult<EmptyCommandResult>> InternalSendPtzPresetCommand(ConnectionInfo connectionInfo, int preset)
        {
            var cmd = new PtzPresetCommand(connectionInfo, Entity.Guid, ServerId, preset);
            return cmd.ExecuteAsync(m_cancellationTokenSrc.Token);
        }

        private Task<RestApiCommandResult<EmptyCommandResult>> InternalSendPtzZoomCommand(ConnectionInfo connectionInfo, int zoomSpeed)
        {
            var cmd = new PtzZoomCommand(connectionInfo, Entity.Guid, ServerId, zoomSpeed);
            return cmd.ExecuteAsync(m_cancellationTokenSrc.Token);
        }

        #endregion // Internal Command Methods
    }
}
