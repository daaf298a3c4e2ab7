/*
 * State used while the camera's video is blocked. It keeps raising empty frames so the view can
 * keep its time position, and it leaves on a real frame or on a player-state change.
 * ConnectedWaitingForVideo, Buffering, NoVideoSequenceAvailable and EndReached each map to the
 * matching tile state, followed by Complete. A further VideoBlocked event raises a frame without
 * changing state or calling Complete. Transitions to any state except None, Contacting and
 * Starting are allowed.
 */
using System;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Extensions;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States
{
    public class CameraTileStateCameraBlocked : CameraTileStreamingStateBase
    {
        public CameraTileStateCameraBlocked() : base(CameraTileStateType.CameraBlocked)
        {
        }

        public override void HandlePlayerStateEvent(PlayerStateStreamEvent playerStateEvent, ICameraTileContext context)
        {
            switch (playerStateEvent.PlayerState)
            {
                // ConnectedWaitingForVideo with no frame yet goes to ConnectedWaiting, not Streaming. Only a real
                // frame moves the tile to Streaming.
                case PlayerState.ConnectedWaitingForVideo:
                    context.SetNextState(CameraTileStateType.ConnectedWaiting);
                    Complete();
                    break;
                // Like the other handled cases here, this requests one target state and then calls
                // Complete. Unhandled player states are logged and dropped by the base.
                case PlayerState.Buffering:
                    context.SetNextState(CameraTileStateType.Buffering);
                    Complete();
                    break;
                case PlayerState.NoVideoSequenceAvailable:
                    context.SetNextState(CameraTileStateType.NoVideo);
                    Complete();
                    break;
                case PlayerState.EndReached:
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
            switch (streamEvent.EventTypeName)
            {
                // A real MJPEG frame ends the blocked period: Streaming is requested and the frame
                // is passed on to the view.
                case StreamEventsNames.MjpegFrameEventName:
                    context.SetNextState(CameraTileStateType.Streaming);
                    var mjpegFrame = streamEvent as MjpegFrameStreamEvent;
                    context.RaiseNewFrame(new VideoFrameData(mjpegFrame.VideoFrameContent.Data, mjpegFrame.VideoFrameContent.DateTime, mjpegFrame.UtcOffsetInMinutes, mjpegFrame.TimeZoneAbbreviation));
                    Complete();
                    break;

                // The tile stays in CameraBlocked. There is no SetNextState and no Complete, only
                // a new empty frame carrying the latest blocked time.
                case StreamEventsNames.VideoBlockedEventName:
                    var videoBlockedFrame = streamEvent as VideoBlockedStreamEvent;
                    // Note: data is an empty array because we want an empty frame, we need to raise an event
                    // so that the view can update its position time offset.
                    context.RaiseNewFrame(new VideoFrameData(new byte[] { }, videoBlockedFrame.VideoFrameDateTime, videoBlockedFrame.UtcOffsetInMinutes, videoBlockedFrame.TimeZoneAbbreviation));
                    break;
                case StreamEventsNames.PlayerStateEventName:
                    HandlePlayerStateEvent(streamEvent as PlayerStateStreamEvent, context);
                    break;
                default:
                    base.HandleStreamEvent(streamEvent, context);
                    break;
            }
        }

        /// <summary>
        /// Unlike Buffering, CameraBlocked may move to CameraOffline. Only the setup states None,
        /// Contacting and Starting are refused.
        /// </summary>
        public override bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context)
        {
            switch (state)
            {
                case CameraTileStateType.None:
                case CameraTileStateType.Contacting:
                case CameraTileStateType.Starting:
                    Logger.TraceWarning("State transition from {0} to {1} refused", StateType, state);
                    return false;
                case CameraTileStateType.Buffering:
                case CameraTileStateType.Streaming:
                case CameraTileStateType.CameraOffline:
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
