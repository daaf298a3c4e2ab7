/*
 * A live overview tile that requests a stream for the camera at a given resolution and reports
 * itself as live. It has no PTZ commands and no thumbnail handling. SetNextState validates the
 * requested transition, lazily creates and caches a state object for each supported type, and
 * assigns it while still holding m_lock.
 */
using System;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;

namespace Lantedor.ScMobile.Core.ViewModels
{
	public class LiveOverviewViewModel : CameraTileViewModel
	{
		private readonly StreamRequestParameters m_requestParameters;

		public override StreamRequestParameters StreamRequestParameters
		{
			get
			{
				return m_requestParameters;
			}
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="LiveOverviewViewModel"/> class.
		/// </summary>
		/// <param name="camera">Camera entity.</param>
		/// <param name="connectionId">Connection unique identifier.</param>
		/// <param name="resolution">Requested resolution</param>
		public LiveOverviewViewModel(Camera camera, Guid connectionId = default(Guid), Size resolution = null)
			: base(camera, connectionId)
		{
			// Fixed at construction; a null resolution is passed through unchanged.
			m_requestParameters = new StreamRequestParameters(camera.Guid, resolution);
		}

		public override Boolean IsLive
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Replace current state with newly created state
		/// Create a new state if does not exist.
		/// </summary>
		/// <param name="state">New Camera tile state</param>
		public override void SetNextState(CameraTileStateType state)
		{
			// Unlike LiveCameraTileViewModel, the state is assigned inside this lock, so the
			// CameraTileState setter runs while m_lock is held.
			lock (m_lock)
			{
				Logger.TraceDebug("LiveOverviewViewModel - Set Next state , Entity: {0} ", Entity == null ? "null Entity" : Entity.Guid.ToString());

				if (!ValidateStateChange(state))
				{
					return;
				}

				// No Buffering case is handled here, so a request for Buffering, or any other
				// unlisted type, throws InvalidOperationException.
				switch (state)
				{
					case CameraTileStateType.None:
						if (!m_states.ContainsKey(state))
						{
							m_states[state] = new CameraTileStateNone();
						}
						// The cached instance is reused, so returning to a state assigns the same
						// object that was used before.
						CameraTileState = m_states[state];
						break;
					case CameraTileStateType.Contacting:
						if (!m_states.ContainsKey(state))
						{
							m_states[state] = new CameraTileStateContacting();
						}
						CameraTileState = m_states[state];
						break;
					case CameraTileStateType.Starting:
						if (!m_states.ContainsKey(state))
						{
							m_states[state] = new CameraTileStateStarting();
						}
						CameraTileState = m_states[state];
						break;
					case CameraTileStateType.Streaming:
						if (!m_states.ContainsKey(state))
						{
							m_states[state] = new CameraTileStateStreaming();
						}
						CameraTileState = m_states[state];
						break;
					case CameraTileStateType.ConnectedWaiting:
						if (!m_states.ContainsKey(state))
						{
							m_states[state] = new CameraTileStateConnectedWaiting();
						}
						CameraTileState = m_states[state];
						break;
					case CameraTileStateType.CameraBlocked:
						if (!m_states.ContainsKey(state))
						{
							m_states[state] = new CameraTileStateCameraBlocked();
						}
						CameraTileState = m_states[state];
						break;
					case CameraTileStateType.CameraOffline:
						if (!m_states.ContainsKey(state))
						{
							m_states[state] = new CameraTileStateCameraOffline();
						}
						CameraTileState = m_states[state];
						break;
					case CameraTileStateType.Stopped:
						if (!m_states.ContainsKey(state))
						{
							m_states[state] = new CameraTileStateStopped();
						}
						CameraTileState = m_states[state];
						break;
					default:
						throw new InvalidOperationException("Invalid CameraTile state for live mode");
				}
			}
		}
	}
}
