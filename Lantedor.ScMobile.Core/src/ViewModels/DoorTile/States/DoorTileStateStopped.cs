/*
 * Defines the door tile state reached when streaming completes or is cancelled; it adds only a
 * transition check on top of DoorTileStateBase.
 */
using System;

using Lantedor.Mobile.Core.Diagnostics;

namespace Lantedor.ScMobile.Core.ViewModels.DoorTile.States
{
    /// <summary>
    /// Terminal state: every transition out of Stopped is refused and logged.
    /// </summary>
    public class DoorTileStateStopped : DoorTileStateBase
    {
        #region Constructors

        public DoorTileStateStopped()
            : base(DoorTileStateType.Stopped)
        {
        }

        #endregion

        #region Interface Implementations

        public override bool IsTransitionAllowed(DoorTileStateType state, IDoorTileContext context)
        {
            switch (state)
            {
                // Stopped itself is refused too, unlike Starting, which may re-enter itself, so
                // this state cannot be left or restarted through a transition.
                case DoorTileStateType.None:
                case DoorTileStateType.Starting:
                case DoorTileStateType.Streaming:
                case DoorTileStateType.Stopped:
                case DoorTileStateType.Error:
                    // The warning names both states, for example a request for Starting logs
                    // Stopped to Starting.
                    Logger.TraceWarning("State transition from {0} to {1} refused", StateType, state);
                    return false;

                default:
                    // Values outside the enum throw instead of being refused.
                    throw new ArgumentOutOfRangeException("state");
            }
        }

        #endregion
    }
}
