/*
 * A live camera tile that streams video, saves the first non-empty frame as a thumbnail, and sends
 * PTZ commands to the server through the REST API. Each public Send method first checks the
 * capability flags and returns a failed result if the camera lacks support. It then claims the
 * shared m_cancellationTokenSrc under m_cmdLock, so only one command can be pending at a time; a
 * second call while one is pending throws InvalidOperationException. The command runs through
 * ExecuteAsyncWithRetry, and the private Internal methods build the command object using that
 * claimed token. A finally block disposes and clears the token source so the next command can
 * start.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.RestApi;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands;

namespace Lantedor.ScMobile.Core.ViewModels
{
	/// <summary>
	/// Live camera tile view model.
	/// Adds PTZ commands and Thumbnail update to the standard camera tile. 
	/// </summary>
	public sealed class LiveCameraTileViewModel : CameraTileViewModel
	{
		/// <summary>
		/// Built once in the constructor from the camera Guid and the requested resolution, and
		/// returned unchanged by the StreamRequestParameters override.
		/// </summary>
		private readonly StreamRequestParameters m_requestParameters;
		/// <summary>
		/// Set to true after the first non-empty frame, so the thumbnail is written only once per
		/// instance; nothing in this class resets it.
		/// </summary>
		private Boolean m_receivedFirstFrame;

		public override Boolean IsLive
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Starts true for PTZ cameras and is switched off by SendPtzCenterAndClickCommand when the
		/// server reports SecurityCenterError. Nothing in this class sets it back to true, so after
		/// that every later center-and-click call fails locally with NotSupportedException and
		/// never reaches the server.
		/// </summary>
		public Boolean PtzCenterAndClickSupported { get; private set; }

		public Boolean PtzCommandsSupported
		{
			get
			{
				return Camera.IsPtz;
			}
		}

		public Boolean PtzFocusCommandSupported
		{
			get
			{
				// Both the element privilege and the server API level must allow it. The
				// connection info is read on every get, so the answer follows the current
				// connection's server.
				return Privileges.SupportFocusElement && ScMobileApiLevelHelper.CanUseIrisFocusCommands(ScMobileAuthenticationProvider.ConnectionInfo.ServerInformation.ApiLevel);
			}
		}

		public Boolean PtzIrisCommandSupported
		{
			get
			{
				// Uses the same API-level gate as focus, paired with the iris privilege instead of
				// the focus one.
				return Privileges.SupportIrisElement && ScMobileApiLevelHelper.CanUseIrisFocusCommands(ScMobileAuthenticationProvider.ConnectionInfo.ServerInformation.ApiLevel);
			}
		}

		public override StreamRequestParameters StreamRequestParameters
		{
			get
			{
				return m_requestParameters;
			}
		}

		/// <summary>
		/// Injected through the Dependency attribute. RaiseNewFrame dereferences it on the first
		/// valid frame, so it must be set before frames arrive.
		/// </summary>
		[Dependency]
		public IThumbnailProvider ThumbnailProvider
		{
			get;
			set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LiveCameraTileViewModel"/> class.
		/// </summary>
		/// <param name="camera">Camera entity.</param>
		/// <param name="connectionId">Connection unique identifier.</param>
		/// <param name="resolution">Requested resolution</param>
		public LiveCameraTileViewModel(Camera camera, Guid connectionId = default(Guid), Size resolution = null) : base(camera, connectionId)
		{
			// A null resolution is passed through as is to the stream parameters.
			m_requestParameters = new StreamRequestParameters(camera.Guid, resolution);

			// Only cameras that report IsPtz start with center-and-click enabled; for the others
			// it stays false.
			if (PtzCommandsSupported)
			{
				// By default, every PTZ camera attempts a center and click command.
				PtzCenterAndClickSupported = true;
			}
		}

		/// <summary>
		/// Override of camera tile view model Dispose to be able to stop the camera when the view model is disposed.
		/// </summary>
		/// <param name="disposing">Dispose of the managed resources or not.</param>
		protected override void Dispose(Boolean disposing)
		{
			// Adds no cleanup of its own and forwards to the base only while m_disposed is still
			// false.
			if (!m_disposed)
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Announce receiving a new image from the stream
		/// </summary>
		/// <param name="frame">Frame data</param>
		public override void RaiseNewFrame(VideoFrameData frame)
		{
			// Null or empty frames do not use up the flag. For example, if a zero-length frame
			// arrives first and then a 20-byte frame, the 20-byte frame becomes the thumbnail.
			if (frame.Frame != null && frame.Frame.Length > 0 && !m_receivedFirstFrame)
			{
				m_receivedFirstFrame = true;
				// The thumbnail is keyed by the current credentials' ServerConfigId together with
				// the entity Guid.
				ThumbnailProvider.TryAddUpdateThumbnail(AuthenticationProvider.CurrentCredentials.ServerConfigId, Entity.Guid, frame.Frame);
			}

			// Every frame is forwarded to the base, including empty ones and every frame after the
			// first.
			base.RaiseNewFrame(frame);
		}

		public async Task<RestApiCommandResult<EmptyCommandResult>> SendFocusCommand(Int32 focusSpeed)
		{
			// An unsupported capability gives a failed result instead of an exception; only a
			// concurrency conflict throws.
			if (!PtzCommandsSupported)
			{
				return new RestApiCommandResult<EmptyCommandResult>(new NotSupportedException("The camera does not support PTZ commands"));
			}

			if (!PtzFocusCommandSupported)
			{
				return new RestApiCommandResult<EmptyCommandResult>(new NotSupportedException("The camera does not support PTZ focus Commands"));
			}

			// The check and the claim happen under one lock, so two callers cannot both see a null
			// source and start commands together.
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
				// The lambda captures focusSpeed and builds a new command each time
				// ExecuteAsyncWithRetry invokes it with a connection info.
				return await ExecuteAsyncWithRetry(ScMobileAuthenticationProvider.ConnectionInfo, conInfo => InternalSendPtzFocusCommand(conInfo, focusSpeed));
			}
			finally
			{
				lock (m_cmdLock)
				{
					// Runs on success, on failure and on exceptions, freeing the single command
					// slot; without it every later command would throw "already in progress".
					m_cancellationTokenSrc.Dispose();
					m_cancellationTokenSrc = null;
				}
			}
		}

		/// <summary>
		/// Follows the same check, claim, execute and release sequence as SendFocusCommand, gated
		/// by the iris flag.
		/// </summary>
		public async Task<RestApiCommandResult<EmptyCommandResult>> SendIrisCommand(Int32 irisSpeed)
		{
			if (!PtzCommandsSupported)
			{
				return new RestApiCommandResult<EmptyCommandResult>(new NotSupportedException("The camera does not support PTZ commands"));
			}

			if (!PtzIrisCommandSupported)
			{
				return new RestApiCommandResult<EmptyCommandResult>(new NotSupportedException("The camera does not support PTZ Iris Commands"));
			}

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
				return await ExecuteAsyncWithRetry(ScMobileAuthenticationProvider.ConnectionInfo, conInfo => InternalSendPtzIrisCommand(conInfo, irisSpeed));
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
		/// The click position is given together with the width and height of the view it was
		/// measured in. The command receives all four values and does no scaling here.
		/// </summary>
		public async Task<RestApiCommandResult<EmptyCommandResult>> SendPtzCenterAndClickCommand(Int32 parentWidth, Int32 parentHeight, Int32 clickPositionX, Int32 clickPositionY)
		{
			if (!PtzCommandsSupported)
			{
				return new RestApiCommandResult<EmptyCommandResult>(new NotSupportedException("The camera does not support PTZ commands"));
			}

			if (!PtzCenterAndClickSupported)
			{
				return new RestApiCommandResult<EmptyCommandResult>(new NotSupportedException("The camera does not support PTZ CenterAndClick commands"));
			}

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
				// The result is inspected rather than returned directly, because some failures
				// turn off further center-and-click attempts.
				var result = await ExecuteAsyncWithRetry(ScMobileAuthenticationProvider.ConnectionInfo, conInfo => InternalSendPtzCenterAndClickCommand(conInfo, parentWidth, parentHeight, clickPositionX, clickPositionY));
				if (!result.Succeeded)
				{
					Logger.TraceWarning("Ptz Center And Click command failed: {0}", result.Error);

					// This commands requires the Privileges "Full PTZ" before calling. In some cases, this privilege is removed or Timeout'ed.
					// This would mean we could re-enable the command after a few seconds by trying it again.
					RestApiResponseException responseEx = result.Error as RestApiResponseException;
					// Only a non-HTTP RestApiResponseException whose code equals
					// SecurityCenterError disables the feature. HTTP errors and other exception
					// types leave it enabled, so a later retry can still succeed.
					if (responseEx != null && !responseEx.IsHttpError && responseEx.ErrorCode == (int)ScMobileRestApiErrorCode.SecurityCenterError)
					{
						PtzCenterAndClickSupported = false;
					}
				}

				// Returned to the caller whether it succeeded or failed, even when the feature has
				// just been disabled.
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
		/// Needs no arguments, so only the general PTZ check applies before the slot is claimed.
		/// </summary>
		public async Task<RestApiCommandResult<EmptyCommandResult>> SendPtzFlipCommand()
		{
			if (!PtzCommandsSupported)
			{
				return new RestApiCommandResult<EmptyCommandResult>(new NotSupportedException("The camera does not support PTZ commands"));
			}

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
				// Passed as a method group because the command needs nothing beyond the connection
				// info.
				return await ExecuteAsyncWithRetry(ScMobileAuthenticationProvider.ConnectionInfo, InternalSendPtzFlipCommand);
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

		public async Task<RestApiCommandResult<EmptyCommandResult>> SendPtzHomeCommand()
		{
			if (!PtzCommandsSupported)
			{
				return new RestApiCommandResult<EmptyCommandResult>(new NotSupportedException("The camera does not support PTZ commands"));
			}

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
				return await ExecuteAsyncWithRetry(ScMobileAuthenticationProvider.ConnectionInfo, InternalSendPtzHomeCommand);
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
		/// Pan and tilt speeds are sent together in one command; this code does not check or clamp
		/// their range.
		/// </summary>
		public async Task<RestApiCommandResult<EmptyCommandResult>> SendPtzPanTiltCommand(Int32 panSpeed, Int32 tiltSpeed)
		{
			if (!PtzCommandsSupported)
			{
				return new RestApiCommandResult<EmptyCommandResult>(new NotSupportedException("The camera does not support PTZ commands"));
			}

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
				return await ExecuteAsyncWithRetry(ScMobileAuthenticationProvider.ConnectionInfo, conInfo => InternalSendPtzPanTiltCommand(conInfo, panSpeed, tiltSpeed));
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
		/// The preset number is passed to the server unchecked.
		/// </summary>
		public async Task<RestApiCommandResult<EmptyCommandResult>> SendPtzPresetCommand(Int32 preset)
		{
			if (!PtzCommandsSupported)
			{
				return new RestApiCommandResult<EmptyCommandResult>(new NotSupportedException("The camera does not support PTZ commands"));
			}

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
				return await ExecuteAsyncWithRetry(ScMobileAuthenticationProvider.ConnectionInfo, conInfo => InternalSendPtzPresetCommand(conInfo, preset));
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
		/// Guarded only by the general PTZ flag; zoom has no separate privilege check.
		/// </summary>
		public async Task<RestApiCommandResult<EmptyCommandResult>> SendPtzZoomCommand(Int32 zoomSpeed)
		{
			if (!PtzCommandsSupported)
			{
				return new RestApiCommandResult<EmptyCommandResult>(new NotSupportedException("The camera does not support PTZ commands"));
			}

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
				return await ExecuteAsyncWithRetry(ScMobileAuthenticationProvider.ConnectionInfo, conInfo => InternalSendPtzZoomCommand(conInfo, zoomSpeed));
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
		/// Replace current state with newly created state
		/// Create a new state if does not exist.
		/// </summary>
		/// <param name="state">New Camera tile state</param>
		public override void SetNextState(CameraTileStateType state)
		{
			// The chosen state is gathered inside the lock and published after it, so the
			// CameraTileState setter runs without holding m_lock.
			CameraTileStateBase newState = null;
			lock (m_lock)
			{
				Logger.TraceDebug("LiveCameraTileViewModel - Set Next state , Entity: {0} ", Entity == null ? "null Entity" : Entity.Guid.ToString());

				// A rejected transition leaves both the current state and the cache unchanged.
				if (!ValidateStateChange(state))
				{
					return;
				}

				// Each state type is created lazily on first use, cached in m_states and reused
				// afterwards. Buffering is accepted here, and any type without a case throws
				// InvalidOperationException.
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
					case CameraTileStateType.Buffering:
						if (!m_states.ContainsKey(state))
						{
							m_states[state] = new CameraTileStateBuffering();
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
					case CameraTileStateType.CameraOffline:
						if (!m_states.ContainsKey(state))
						{
							m_states[state] = new CameraTileStateCameraOffline();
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
					default:
						throw new InvalidOperationException("Invalid CameraTile state for live mode");
				}
			}

			if (newState != null)
			{
				// Assigned outside the lock, unlike LiveOverviewViewModel, which assigns inside
				// it.
				CameraTileState = newState;
			}
		}

		private Task<RestApiCommandResult<EmptyCommandResult>> InternalSendPtzCenterAndClickCommand(ConnectionInfo connectionInfo, Int32 parentWidth, Int32 parentHeight, Int32 clickPositionX, Int32 clickPositionY)
		{
			// The Internal methods read m_cancellationTokenSrc.Token when they are called. They
			// must only run while a Send method holds the slot, because the field is null at other
			// times.
			return new PtzCenterAndClickCommand(connectionInfo, Entity.Guid, ServerId, parentWidth, parentHeight, clickPositionX, clickPositionY).ExecuteAsync(m_cancellationTokenSrc.Token);
		}

		private Task<RestApiCommandResult<EmptyCommandResult>> InternalSendPtzFlipCommand(ConnectionInfo connectionInfo)
		{
			return new PtzFlipCommand(connectionInfo, Entity.Guid, ServerId).ExecuteAsync(m_cancellationTokenSrc.Token);
		}

		private Task<RestApiCommandResult<EmptyCommandResult>> InternalSendPtzFocusCommand(ConnectionInfo connectionInfo, Int32 focusSpeed)
		{
			return new PtzFocusCommand(connectionInfo, Entity.Guid, ServerId, focusSpeed).ExecuteAsync(m_cancellationTokenSrc.Token);
		}

		private Task<RestApiCommandResult<EmptyCommandResult>> InternalSendPtzHomeCommand(ConnectionInfo connectionInfo)
		{
			return new PtzHomeCommand(connectionInfo, Entity.Guid, ServerId).ExecuteAsync(m_cancellationTokenSrc.Token);
		}

		private Task<RestApiCommandResult<EmptyCommandResult>> InternalSendPtzIrisCommand(ConnectionInfo connectionInfo, Int32 irisSpeed)
		{
			return new PtzIrisCommand(connectionInfo, Entity.Guid, ServerId, irisSpeed).ExecuteAsync(m_cancellationTokenSrc.Token);
		}

		private Task<RestApiCommandResult<EmptyCommandResult>> InternalSendPtzPanTiltCommand(ConnectionInfo connectionInfo, Int32 panSpeed, Int32 tiltSpeed)
		{
			return new PtzPanTiltCommand(connectionInfo, Entity.Guid, ServerId, panSpeed, tiltSpeed).ExecuteAsync(m_cancellationTokenSrc.Token);
		}

		private Task<RestApiCommandResult<EmptyCommandResult>> InternalSendPtzPresetCommand(ConnectionInfo connectionInfo, Int32 preset)
		{
			return new PtzPresetCommand(connectionInfo, Entity.Guid, ServerId, preset).ExecuteAsync(m_cancellationTokenSrc.Token);
		}

		private Task<RestApiCommandResult<EmptyCommandResult>> InternalSendPtzZoomCommand(ConnectionInfo connectionInfo, Int32 zoomSpeed)
		{
			return new PtzZoomCommand(connectionInfo, Entity.Guid, ServerId, zoomSpeed).ExecuteAsync(m_cancellationTokenSrc.Token);
		}
	}
}
