/*
 * Terminal state: it derives from CameraTileStateBase rather than the streaming base, so it has no
 * stream-event handling here. It refuses every listed target, including Stopped itself, with a
 * warning. Unlisted values throw.
 */
using System;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States
{
    public class CameraTileStateStopped : CameraTileStateBase
    {
        public CameraTileStateStopped() : base(CameraTileStateType.Stopped)
        {
        }


        public override bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context)
        {
            switch (state)
            {
                case CameraTileStateType.None:
                case CameraTileStateType.Buffering:
                case CameraTileStateType.CameraOffline:
                case CameraTileStateType.CameraBlocked:
                case CameraTileStateType.Streaming:
                case CameraTileStateType.ConnectedWaiting:
                case CameraTileStateType.NoVideo:
                case CameraTileStateType.EndReached:
                case CameraTileStateType.Error:
                case CameraTileStateType.Contacting:
                case CameraTileStateType.Starting:
                case CameraTileStateType.Stopped:
                    Logger.TraceWarning("State transition from {0} to {1} refused", StateType, state);
                    return false;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state));
            }
        }
    }
}
