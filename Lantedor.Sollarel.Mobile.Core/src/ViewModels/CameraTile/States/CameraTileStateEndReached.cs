/*
 * State used after playback reports the end of the stream. A Streaming or Buffering player state
 * resumes into the matching tile state and calls Complete. MJPEG frames are still raised to the
 * view but do not change the state. Other events are logged and dropped by the base. Transitions
 * to None, Contacting, Starting and CameraOffline are refused.
 */
using System;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Extensions;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States
{
    public class CameraTileStateEndReached : CameraTileStreamingStateBase
    {
        public CameraTileStateEndReached() : base(CameraTileStateType.EndReached)
        {
        }

        public override void HandlePlayerStateEvent(PlayerStateStreamEvent playerStateEvent, ICameraTileContext context)
        {
            var state = playerStateEvent.PlayerState;
            switch (state)
            {
                case PlayerState.Streaming:
                    context.SetNextState(CameraTileStateType.Streaming);
                    Complete();
                    break;
                case PlayerState.Buffering:
                    context.SetNextState(CameraTileStateType.Buffering);
                    Complete();
                    break;

                default:
                    base.HandlePlayerStateEvent(playerStateEvent, context);
                    break;
            }
        }
        public override void HandleStreamEvent(IStreamEvent streamEvent, ICameraTileContext context)
        {
            switch (streamEvent.EventTypeName)
            {
                case StreamEventsNames.PlayerStateEventName:
                    HandlePlayerStateEvent(streamEvent as PlayerStateStreamEvent, context);
                    break;
                // Frames received here are shown, but the state stays EndReached until the player
                // reports Streaming or Buffering.
                case StreamEventsNames.MjpegFrameEventName:
                    var mjpegFrame = streamEvent as MjpegFrameStreamEvent;
                    context.RaiseNewFrame(new VideoFrameData(mjpegFrame.VideoFrameContent.Data, mjpegFrame.VideoFrameContent.DateTime, mjpegFrame.UtcOffsetInMinutes, mjpegFrame.TimeZoneAbbreviation));
                    break;
                default:
                    base.HandleStreamEvent(streamEvent, context);
                    break;
            }
        }

        /// <summary>
        /// This is the same allowed set as Buffering, and a move from EndReached to itself is
        /// allowed.
        /// </summary>
        public override bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context)
        {
            switch (state)
            {
                case CameraTileStateType.None:
                case CameraTileStateType.Contacting:
                case CameraTileStateType.Starting:
                case CameraTileStateType.CameraOffline:
                    Logger.TraceWarning("State transition from {0} to {1} refused", StateType, state);
                    return false;
                case CameraTileStateType.Buffering:
                case CameraTileStateType.Streaming:
                case CameraTileStateType.ConnectedWaiting:
                case CameraTileStateType.NoVideo:
                case CameraTileStateType.CameraBlocked:
                case CameraTileStateType.EndReached:
                case CameraTileStateType.Stopped:
                case CameraTileStateType.Error:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException("state");
            }
        }
    }
}
