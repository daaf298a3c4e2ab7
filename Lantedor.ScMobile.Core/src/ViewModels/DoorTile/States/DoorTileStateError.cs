/*
 * Error state of the door tile. It records why the tile failed, either as a DoorTileFailureReason
 * with an optional message and format arguments, or as an exception. It refuses every transition
 * except one to another error.
 */
using System;
using Lantedor.Mobile.Core.Diagnostics;

namespace Lantedor.ScMobile.Core.ViewModels.DoorTile.States
{
    public class DoorTileStateError : DoorTileStateBase
    {
        public object[] Arguments { get; set; }

        public Exception Error { get; set; }

        public string Message { get; set; }

        public DoorTileFailureReason Reason { get; set; }


        public DoorTileStateError(DoorTileFailureReason reason, params object[] args)
            : this(reason, string.Empty, args)
        {
        }

        public DoorTileStateError(DoorTileFailureReason reason, string message, params object[] args)
            : base(DoorTileStateType.Error)
        {
            Reason = reason;
            Message = message;
            Arguments = args;
        }

        /// <summary>
        /// Chains to the reason-only constructor, so Reason is UnexpectedError, Message is empty
        /// and Arguments is an empty array.
        /// </summary>
        public DoorTileStateError(Exception error)
            : this(DoorTileFailureReason.UnexpectedError)
        {
            Error = error;
        }

        /// <summary>
        /// Passing null as the params argument leaves Arguments null rather than an empty array.
        /// </summary>
        public DoorTileStateError(string message)
            : this(DoorTileFailureReason.UnexpectedError, message, null)
        {
        }

        public override bool IsTransitionAllowed(DoorTileStateType state, IDoorTileContext context)
        {
            // Example: moving from Error to Streaming logs a warning and returns false. Only Error
            // to Error is accepted.
            switch (state)
            {
                case DoorTileStateType.None:
                case DoorTileStateType.Starting:
                case DoorTileStateType.Stopped:
                case DoorTileStateType.Streaming:
                    Logger.TraceWarning("State transition from {0} to {1} refused", StateType, state);
                    return false;
                case DoorTileStateType.Error:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state));
            }
        }
    }
}
