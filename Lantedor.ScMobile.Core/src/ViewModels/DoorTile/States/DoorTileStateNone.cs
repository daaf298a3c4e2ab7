/*
 * Idle state of the door tile. It accepts None, Starting or Stopped as the next state and turns a
 * streaming request into a move to Starting.
 */
using System;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;

namespace Lantedor.ScMobile.Core.ViewModels.DoorTile.States
{
    public class DoorTileStateNone : DoorTileStateBase
    {
        public DoorTileStateNone()
            : base(DoorTileStateType.None)
        {
        }

        #region Overrides

        public override bool IsTransitionAllowed(DoorTileStateType state, IDoorTileContext context)
        {
            // Streaming cannot be reached directly from None, and Error is refused too. Values the
            // switch does not list throw.
            switch (state)
            {
                case DoorTileStateType.None:
                case DoorTileStateType.Starting:
                case DoorTileStateType.Stopped:
                    return true;
                // Non valid states
                case DoorTileStateType.Streaming:
                case DoorTileStateType.Error:
                    Logger.TraceWarning("State transition from {0} to {1} refused", StateType, state);
                    return false;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state));
            }
        }

        /// <summary>
        /// Start OnStreaming Task. 
        /// </summary>
        /// <returns>Returns a task with state change</returns>
        public override async Task OnStreaming(IDoorTileContext context)
        {
            // Only requests Starting from the context. The method has no await, so it completes
            // synchronously.
            context.SetNextState(DoorTileStateType.Starting);
        }

        #endregion
    }
}
