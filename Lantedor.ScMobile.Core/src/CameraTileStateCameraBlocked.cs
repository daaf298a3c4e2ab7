/*
 * Drives a camera tile while its video is reported as blocked. Stream events are dispatched by
 * type name: frames and most player states ask the context for a new state and then call Complete,
 * while further blocked events only raise an empty-image frame. Player state events that arrive as
 * stream events are routed to HandlePlayerStateEvent, and anything unrecognised goes to the base
 * class. IsTransitionAllowed refuses a return to the setup states.
 */
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;
using System;

namespace Lantedor.ScMobile.Core
{
    public class CameraTileStateCameraBlocked : CameraTileStreamingStateBase
    {
        /// <summary>
        /// Inits a new instance of type <see cref="CameraTileStateCameraBlocked"/>.
        /// </summary>
        public CameraTileStateCameraBlocked()
            : base(CameraTileStateType.CameraBlocked)
        {
        }

        /// <summary>
        /// Each of the four recognised player states requests its matching tile state before
        /// Complete is called. Any other player state is left to the base handler.
        /// </summary>
        public override void HandlePlayerStateEvent(PlayerStateStreamEvent playerStateEvent, ICameraTileContext context)
        {
            var state = playerStateEvent.PlayerState;
            switch (state)
            {
                case PlayerState.ConnectedWaitingForVideo:
                    context.SetNextState(CameraTileStateType.ConnectedWaiting);
                    Complete();
                    break;
                case (PlayerState.Buffering):
                    context.SetNextState(CameraTileStateType.Buffering);
                    Complete();
                    break;
                case (PlayerState.NoVideoSequenceAvailable):
                    context.SetNextState(CameraTileStateType.NoVideo);
                    Complete();
                    break;
                case (PlayerState.EndReached):
                    context.SetNextState(CameraTileStateType.EndReached);
                    Complete();
                    break;
                default:
                    base.HandlePlayerStateEvent(playerStateEvent, context);
                    break;
            }
        }

        public override void HandleStreamEvent(IStreamEvent streamEvent, ICameraTileContext context)
        {
            var name = streamEvent.EventTypeName;
            switch (name)
            {
                case (MjpegFrameStreamEvent.TypeName):
                    // Requesting Streaming before raising the frame means frame listeners already
                    // see the new state, and the frame that ended the blocked period is still
                    // shown.
                    context.SetNextState(CameraTileStateType.Streaming);
                    var mjpegEvt = streamEvent as MjpegFrameStreamEvent;
                    context.RaiseNewFrame(new VideoFrameData(mjpegEvt.VideoFrameContent.Data, mjpegEvt.VideoFrameContent.DateTime, mjpegEvt.UtcOffsetInMinutes, mjpegEvt.TimeZoneAbbreviation));
                    Complete();
                    break;
                case (VideoBlockedStreamEvent.TypeName):
                    // While already blocked, further blocked events only refresh the timestamp and
                    // do not change state or complete.
                    var evt = streamEvent as VideoBlockedStreamEvent;
                    context.RaiseNewFrame(new VideoFrameData(new byte[0], evt.VideoFrameDateTime, evt.UtcOffsetInMinutes, evt.TimeZoneAbbreviation));
                    break;
                // The event is cast and passed to HandlePlayerStateEvent, so player state handling
                // is the same whether it arrives directly or inside a stream event.
                case (PlayerStateStreamEvent.TypeName):
                    HandlePlayerStateEvent(streamEvent as PlayerStateStreamEvent, context);
                    break;
                // Events with no case here, such as CameraInfo, fall through to the shared base
                // logic.
                default:
                    base.HandleStreamEvent(streamEvent, context);
                    break;
            }
        }

        public override bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context)
        {
            switch (state)
            {
                // Setup states are refused by logging a warning and returning false instead of
                // throwing.
                case (CameraTileStateType.None):
                case (CameraTileStateType.Contacting):
                case (CameraTileStateType.Starting):
                    Logger.TraceWarning("State transition from {0} to {1} refused", StateType, state);
                    return false;
                // Unlike Buffering, this state allows a transition to CameraOffline.
                case (CameraTileStateType.CameraOffline):
                case (CameraTileStateType.Buffering):
                case (CameraTileStateType.Streaming):
                case (CameraTileStateType.ConnectedWaiting):
                case (CameraTileStateType.NoVideo):
                case (CameraTileStateType.CameraBlocked):
                case (CameraTileStateType.EndReached):
                case (CameraTileStateType.Stopped):
                case (CameraTileStateType.Error):
                    return true;
                // Only an enum value outside the listed states throws. Every known state gets a
                // true or false answer.
                default:
                    throw new ArgumentOutOfRangeException("state");
            }
        }
    }
}
