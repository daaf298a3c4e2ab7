/*
 * State for a connected stream that is still waiting for video. The first MJPEG frame moves it to
 * Streaming, and a blocked-video event moves it to CameraBlocked. In both cases the next state is
 * requested first, then the frame is raised, then Complete is called. The player states
 * NoVideoSequenceAvailable and Buffering lead to NoVideo and Buffering, and the base logs and
 * drops anything else. Every target except None, Contacting and Starting is allowed,
 * ConnectedWaiting itself included.
 */
using System;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Extensions;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States
{
    public class CameraTileStateConnectedWaiting : CameraTileStreamingStateBase
    {
        public CameraTileStateConnectedWaiting() : base(CameraTileStateType.ConnectedWaiting)
        {
        }

        public override void HandlePlayerStateEvent(PlayerStateStreamEvent playerStateEvent, ICameraTileContext context)
        {
            var state = playerStateEvent.PlayerState;
            switch (state)
            {
                // Streaming and EndReached are not handled here. The base class logs and drops
                // them.
                case PlayerState.NoVideoSequenceAvailable:
                    context.SetNextState(CameraTileStateType.NoVideo);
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
                // For the first frame after the wait, Streaming is requested, the frame is
                // delivered and this state completes.
                case StreamEventsNames.MjpegFrameEventName:
                    context.SetNextState(CameraTileStateType.Streaming);
                    var mjpegFrame = streamEvent as MjpegFrameStreamEvent;
                    context.RaiseNewFrame(new VideoFrameData(mjpegFrame.VideoFrameContent.Data, mjpegFrame.VideoFrameContent.DateTime, mjpegFrame.UtcOffsetInMinutes, mjpegFrame.TimeZoneAbbreviation));
                    Complete();
                    break;

                case StreamEventsNames.VideoBlockedEventName:
                    context.SetNextState(CameraTileStateType.CameraBlocked);
                    var videoBlockedFrame = streamEvent as VideoBlockedStreamEvent;
                    // Note: data is an empty array because we want an empty frame, we need to raise an event
                    // so that the view can update its position time offset.
                    context.RaiseNewFrame(new VideoFrameData(new byte[] { }, videoBlockedFrame.VideoFrameDateTime, videoBlockedFrame.UtcOffsetInMinutes, videoBlockedFrame.TimeZoneAbbreviation));
                    Complete();
                    break;
                case StreamEventsNames.PlayerStateEventName:
                    HandlePlayerStateEvent(streamEvent as PlayerStateStreamEvent, context);
                    break;
                // Any other stream event, for example a camera info event, is logged and dropped
                // by the base while waiting.
                default:
                    base.HandleStreamEvent(streamEvent, context);
                    break;
            }
        }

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
