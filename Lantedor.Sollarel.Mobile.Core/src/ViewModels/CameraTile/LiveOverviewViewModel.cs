/*
 * Drives a live camera tile that requests its stream with no explicit resolution and moves through
 * live states. It has none of the thumbnail or PTZ handling of LiveCameraTileViewModel.
 * SetNextState validates the requested change under m_lock and reuses or creates the matching
 * state object in m_states. It assigns CameraTileState only after leaving the lock.
 */
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.Common;
using Lantedor.ScMobile.Core.Entities;
using Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States;
using System;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile
{
    public class LiveOverviewViewModel : CameraTileViewModel
    {

        public override bool IsLive => true;

        private readonly StreamRequestParameters m_requestParameters;
        public override StreamRequestParameters StreamRequestParameters => m_requestParameters;

        public LiveOverviewViewModel(Camera camera, Guid connectionId)
            : base(camera, connectionId)
        {
            // The resolution is always null here, because this constructor offers no way to choose
            // one.
            m_requestParameters = new StreamRequestParameters(camera.Guid, null);
        }

        #region State handling
        public override void SetNextState(CameraTileStateType state)
        {
            CameraTileStateBase nextState = null;

            lock (m_lock)
            {
                Logger.TraceDebug("LiveOverviewViewModel - Set Next state , Entity: {0} ", Entity == null ? "null Entity" : Entity.Guid.ToString());

                // When ValidateStateChange rejects the state, the method returns without touching
                // CameraTileState.
                if (!ValidateStateChange(state))
                    return;

                // Eight state types are accepted. Buffering is not among them, so a request for it
                // falls to the default branch.
                switch (state)
                {
                    case CameraTileStateType.None:
                        // There is one cached instance per state type, created on the first
                        // request and reused after that.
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

                    default:
                        // An unlisted type, such as Buffering, throws while m_lock is held. The
                        // lock is released as the exception leaves the lock block, so
                        // CameraTileState is not changed.
                        throw new InvalidOperationException("Invalid CameraTile state for live mode");
                }
            }

            // Set the new state outside the lock block, in case a notification is triggered to access the tileView state
            if (nextState != null)
                CameraTileState = nextState;
        }
        #endregion 
    }
}
