using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// State used when an error occurs
    /// </summary>
    public class CameraTileStateError : CameraTileStateBase
    {
        /// <summary>
        /// The camera tile failure reason associated with this error state
        /// </summary>
        public CameraTileFailureReason Reason { get; set; }

        /// <summary>
        /// The arguments associated with this error state
        /// </summary>
        public object[] Arguments { get; set; }

        /// <summary>
        /// The message associated with this error state
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// The unexpected error associated with this error state
        /// </summary>
        public System.Exception Error { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public CameraTileStateError(CameraTileFailureReason reason, params object[] args): this(reason, string.Empty, args)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CameraTileStateError(CameraTileFailureReason reason, string message, params object[] args) : base(CameraTileStateType.Error)
        {
            // Arguments is null when built from a message alone, since that constructor passes
            // null as the params array.
            Reason = reason;
            Arguments = args;
            Message = message;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CameraTileStateError(string message): this(CameraTileFailureReason.UnexpectedError, message, null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CameraTileStateError(System.Exception error) : this(CameraTileFailureReason.UnexpectedError)
        {
            // An exception alone is stored with UnexpectedError and an empty message.
            Error = error;
        }

        /// <summary>
        /// Check if the transition is allowed
        /// </summary>
        public override bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context)
        {
            switch (state)
            {
                // Error is final except for replacement by another Error, which can update the
                // reason or message.
                case CameraTileStateType.None:
                case CameraTileStateType.Contacting:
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
                case CameraTileStateType.Error:
                    return true;
                default:
                    throw new System.ArgumentOutOfRangeException("state");
            }
        }
    }
}
