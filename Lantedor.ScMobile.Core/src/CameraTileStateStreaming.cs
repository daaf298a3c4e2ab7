/*
 * Handles the tile while video frames are flowing. MJPEG frames are raised to the view without a
 * transition, so the inherited OnStreaming keeps waiting. A video-blocked notice moves the tile to
 * CameraBlocked, and the player states ConnectedWaitingForVideo, Buffering,
 * NoVideoSequenceAvailable and EndReached move it to the matching states, each calling Complete
 * after the next state is requested. With no IsTransitionAllowed override, the
 * CameraTileStreamingStateBase rules apply: Buffering, NoVideo and EndReached only outside live
 * mode, and CameraOffline only in live mode.
 */
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// State used when streaming
    /// </summary>
    public class CameraTileStateStreaming : CameraTileStreamingStateBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CameraTileStateStreaming() : base(CameraTileStateType.Streaming)
        {
        }

        /// <summary>
        /// Handle a player state event
        /// </summary>
        public override void HandlePlayerStateEvent(PlayerStateStreamEvent playerStateEvent, ICameraTileContext context)
        {
            // A Streaming player state has no case and falls to the base, which ignores it; Closed
            // and Error go to Stopped or the error state.
            switch (playerStateEvent.PlayerState)
            {
                case PlayerState.ConnectedWaitingForVideo:
                    context.SetNextState(CameraTileStateType.ConnectedWaiting);
                    Complete();
                    break;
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

        /// <summary>
        /// Handle a stream event
        /// </summary>
        public override void HandleStreamEvent(IStreamEvent streamEvent, ICameraTileContext context)
        {
            switch (streamEvent.EventTypeName)
            {
                case MjpegFrameStreamEvent.TypeName:
                    // We display this frame but don't complete since we do not need to transition to another state
                    var mjpegEvent = streamEvent as MjpegFrameStreamEvent;
                    context.RaiseNewFrame(new VideoFrameData(mjpegEvent.VideoFrameContent.Data, mjpegEvent.VideoFrameContent.DateTime, mjpegEvent.UtcOffsetInMinutes, mjpegEvent.TimeZoneAbbreviation));
                    break;
                case VideoBlockedStreamEvent.TypeName:
                    context.SetNextState(CameraTileStateType.CameraBlocked);
                    var videoBlockedEvent = streamEvent as VideoBlockedStreamEvent;
                    // The blocked frame carries an empty byte array, so only its time and zone
                    // data reach the view.
                    context.RaiseNewFrame(new VideoFrameData(new byte[0], videoBlockedEvent.VideoFrameDateTime, videoBlockedEvent.UtcOffsetInMinutes, videoBlockedEvent.TimeZoneAbbreviation));
                    Complete();
                    break;
                case PlayerStateStreamEvent.TypeName:
                    HandlePlayerStateEvent(streamEvent as PlayerStateStreamEvent, context);
                    break;
                default:
                    // Camera info lands here; in live mode, an offline camera moves the tile to
                    // CameraOffline through the base handler.
                    base.HandleStreamEvent(streamEvent, context);
                    break;
            }
        }
    }
}
