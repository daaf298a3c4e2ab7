/*
 * Error state holding a failure reason, an optional message, formatting arguments and an optional
 * exception. The constructors chain into the one that takes a reason, a message and arguments. The
 * message defaults to an empty string, and both the exception form and the plain-message form use
 * UnexpectedError. Once the tile is in this state, the only allowed transition is to Error again.
 */
using System;
using Lantedor.Mobile.Core.Diagnostics;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States
{
    public class CameraTileStateError : CameraTileStateBase
    {        
        public object[] Arguments { get; set; }
        public Exception Error { get; set; }
        public string Message { get; set; }
        public CameraTileFailureReason Reason { get; set; }

        public CameraTileStateError(CameraTileFailureReason reason, params object[] args) : this(reason, string.Empty, args)
        {
        }

        public CameraTileStateError(CameraTileFailureReason reason, string message, params object[] args) : base(CameraTileStateType.Error)
        {
            Reason = reason;
            Arguments = args;
            Message = message;
        }

        /// <summary>
        /// this(reason) binds to the params constructor with an empty argument array, so Arguments
        /// is empty rather than null, and Message is an empty string.
        /// </summary>
        public CameraTileStateError(Exception error) : this (CameraTileFailureReason.UnexpectedError)
        {
            Error = error;
        }

        /// <summary>
        /// Passing null for the params array sets Arguments to null, unlike the exception form.
        /// </summary>
        public CameraTileStateError(string message) : this(CameraTileFailureReason.UnexpectedError, message, null)
        {
        }

        public override bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context)
        {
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
                case CameraTileStateType.CameraBlocked:
                case CameraTileStateType.EndReached:
                case CameraTileStateType.Stopped:
                    Logger.TraceWarning("State transition from {0} to {1} refused", StateType, state);
                    return false;
                case CameraTileStateType.Error:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException("state");
            }
        }
    }
}
