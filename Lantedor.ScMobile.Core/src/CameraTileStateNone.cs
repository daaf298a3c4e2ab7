using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// None state of the camera tile
    /// </summary>
    public class CameraTileStateNone : CameraTileStateBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CameraTileStateNone() : base(CameraTileStateType.None)
        {
        }

        /// <summary>
        /// Check if the transition is allowed
        /// </summary>
        public override bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context)
        {
            // Outgoing transitions for the state None are
            // - Contacting if the camera is not in an error state/stopped and the request to retrieve its location is successful
            // - Error if the camera is in an error state
            switch (state)
            {
                // None may repeat itself, start contacting the camera, or fail; every streaming
                // state needs Contacting first.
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
                    throw new System.ArgumentOutOfRangeException("state");
            }
        }

        /// <summary>
        /// Method called while the camera tile is streaming
        /// </summary>
        public async override Task OnStreaming(ICameraTileContext context)
        {
            // Always attempt to contact the camera if the user has requested a connection
            context.SetNextState(CameraTileStateType.Contacting);
        }
    }
}
