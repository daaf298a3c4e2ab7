/*
 * Initial idle state. It may move only to itself, to Contacting or to Error, and OnStreaming
 * starts a connection attempt by requesting Contacting.
 */
using System;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States
{
    public class CameraTileStateNone : CameraTileStateBase
    {
        public CameraTileStateNone() : base(CameraTileStateType.None)
        {
        }

        public override bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context)
        {
            switch (state)
            {
                case CameraTileStateType.None:
                case CameraTileStateType.Contacting:
                case CameraTileStateType.Error:
                    return true;
                case CameraTileStateType.Starting:
                case CameraTileStateType.Buffering:
                case CameraTileStateType.Streaming:
                case CameraTileStateType.CameraOffline:
                case CameraTileStateType.ConnectedWaiting:
                case CameraTileStateType.NoVideo:
                case CameraTileStateType.CameraBlocked:
                case CameraTileStateType.EndReached:
                case CameraTileStateType.Stopped:
                    Logger.TraceWarning("State transition from {0} to {1} refused", StateType, state);
                    return false;
                default:
                    throw new ArgumentOutOfRangeException("state");
            }
        }

        /// <summary>
        /// Nothing is awaited, so the returned task is already complete once the move to Contacting
        /// has been requested.
        /// </summary>
        public override async Task OnStreaming(ICameraTileContext context)
        {
            context.SetNextState(CameraTileStateType.Contacting);
        }
    }
}
