/*
 * Defines the stopped state of a camera tile as final: it refuses every listed transition,
 * including one to itself, and logs a warning for each.
 */
using Lantedor.Mobile.Core.Diagnostics;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// State used when the camera tile is Stopped
    /// </summary>
    public class CameraTileStateStopped : CameraTileStateBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CameraTileStateStopped() : base(CameraTileStateType.Stopped)
        {
        }

        /// <summary>
        /// Check if the transition is allowed
        /// </summary>
        public override bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context)
        {
            // Stopped is final, no outgoing transitions are available
            switch (state)
            {
                case CameraTileStateType.None:
                case CameraTileStateType.Contacting:
                case CameraTileStateType.Starting:
                case CameraTileStateType.Buffering:
                case CameraTileStateType.Streaming:
                case CameraTileStateType.CameraOffline:
                case CameraTileStateType.ConnectedWaiting:
                case CameraTileStateType.NoVideo:
                case CameraTileStateType.EndReached:
                case CameraTileStateType.Error:
                case CameraTileStateType.Stopped:
                case CameraTileStateType.CameraBlocked:
                    // The warning names this state and the requested one, so each refused request
                    // shows up in the trace.
                    Logger.TraceWarning("State transition from {0} to {1} refused", StateType, state);
                    return false;
                // A value outside the twelve listed, such as a newly added enum member, throws
                // ArgumentOutOfRangeException instead of being refused.
                default:
                    throw new System.ArgumentOutOfRangeException("state");
            }
        }
    }
}
