/*
 * The Streaming tile state keeps itself active while frames arrive, passing each MJPEG frame to
 * the context, and leaves only when a player state or a blocked notice asks for another state.
 * Each leaving path requests the next state from the context and then calls Complete, which ends
 * the wait started by the base OnStreaming. Events not handled here, such as Closed, Error, camera
 * info and ids, go to the streaming base. IsTransitionAllowed is not overridden, so the base rules
 * apply: Buffering, NoVideo and EndReached only when not live, CameraOffline only when live.
 */
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;



namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States
{
    /// <summary>
    /// Steady streaming state; frames are raised without changing state, and player events move the
    /// tile to waiting, buffering, no video or end reached.
    /// </summary>
    public class CameraTileStateStreaming : CameraTileStreamingStateBase
    {
        public CameraTileStateStreaming() : base(CameraTileStateType.Streaming)
        {
        }

        /// <summary>
        /// Closed and Error are not listed, so they reach the base, which moves the tile to Stopped
        /// or to the error state and also completes.
        /// </summary>
        public override void HandlePlayerStateEvent(PlayerStateStreamEvent playerStateEvent, ICameraTileContext context)
        {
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

        public override void HandleStreamEvent(IStreamEvent streamEvent, ICameraTileContext context)
        {
            switch (streamEvent.EventTypeName)
            {
                // No state change and no Complete here, so the state stays active for every
                // incoming frame.
                case "mjpegframe":
                    var mjpegFrameStreamEvent = streamEvent as MjpegFrameStreamEvent;
                    context.RaiseNewFrame(new VideoFrameData(
                        mjpegFrameStreamEvent.VideoFrameContent.Data,
                        mjpegFrameStreamEvent.VideoFrameContent.DateTime,
                        mjpegFrameStreamEvent.UtcOffsetInMinutes,
                        mjpegFrameStreamEvent.TimeZoneAbbreviation));
                    break;

                // A blocked notice is the only stream event that ends this state; the empty frame
                // still carries the frame time for the view.
                case "videoblocked":
                    context.SetNextState(CameraTileStateType.CameraBlocked);
                    
                    // The frame is an empty array for a blocked stream event, we only want to provide the date time 
                    var videoBlockedStreamEvent = streamEvent as VideoBlockedStreamEvent;
                    context.RaiseNewFrame(new VideoFrameData(
                        new byte[0],
                        videoBlockedStreamEvent.VideoFrameDateTime,
                        videoBlockedStreamEvent.UtcOffsetInMinutes,
                        videoBlockedStreamEvent.TimeZoneAbbreviation));
                    Complete();
                    break;

                // Player states that arrive as stream events use the same handler as the direct
                // path.
                case "playerstate":
                    HandlePlayerStateEvent(streamEvent as PlayerStateStreamEvent, context);
                    break;

                // Camera info, server and instance ids, keep alive and skipped sequences are
                // handled by the base; anything else is only logged there.
                default:
                    base.HandleStreamEvent(streamEvent, context);
                    break;
            }
        }
    }
}
