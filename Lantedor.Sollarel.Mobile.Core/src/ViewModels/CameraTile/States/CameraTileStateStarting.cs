/*
 * First streaming-phase state once the player has been started. It waits for the first player
 * state or stream event that shows how the stream is going. Each recognized event picks the next
 * state through the context and calls Complete to end the OnStreaming wait. Unrecognized events go
 * to CameraTileStreamingStateBase.
 */
using System;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States
{
    /// <summary>
    /// Unlike NoVideo, a frame received here moves the tile to Streaming.
    /// </summary>
    public class CameraTileStateStarting : CameraTileStreamingStateBase
    {
        public CameraTileStateStarting() : base(CameraTileStateType.Starting)
        {
        }

        public override void HandlePlayerStateEvent(PlayerStateStreamEvent playerStateEvent, ICameraTileContext context)
        {
            switch (playerStateEvent.PlayerState)
            {
                // Each of these player states selects the matching tile state; Streaming is not
                // listed because the first MJPEG frame already selects it.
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

                // Closed and Error are handled by the base class, and other player states are
                // ignored there.
                default:
                    base.HandlePlayerStateEvent(playerStateEvent, context);
                    break;
            }
        }

        public override void HandleStreamEvent(IStreamEvent streamEvent, ICameraTileContext context)
        {
            switch (streamEvent.EventTypeName)
            {
                // The next state is set before the frame is raised, and Complete runs only after
                // both, so the OnStreaming wait ends after the frame is delivered.
                case "mjpegframe":
                    context.SetNextState(CameraTileStateType.Streaming);
                    
                    var mjpegFrameStreamEvent = streamEvent as MjpegFrameStreamEvent;
                    context.RaiseNewFrame(new VideoFrameData(
                        mjpegFrameStreamEvent.VideoFrameContent.Data,
                        mjpegFrameStreamEvent.VideoFrameContent.DateTime,
                        mjpegFrameStreamEvent.UtcOffsetInMinutes,
                        mjpegFrameStreamEvent.TimeZoneAbbreviation));
                    Complete();
                    break;

                // A blocked stream goes to CameraBlocked and still raises a frame carrying the
                // blocked event's timestamp and time zone.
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

                // Player-state events are routed to the typed handler above.
                case "playerstate":
                    HandlePlayerStateEvent(streamEvent as PlayerStateStreamEvent, context);
                    break;

                // Camera info, ids, keepalive and skipped-sequence events are handled by the base
                // class.
                default:
                    base.HandleStreamEvent(streamEvent, context);
                    break;
            }
        }

        /// <summary>
        /// Starting may go to itself and to CameraOffline whether the tile is live or not; only
        /// None and Contacting are refused.
        /// </summary>
        public override bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context)
        {
            switch (state)
            {
                case CameraTileStateType.Starting:
                case CameraTileStateType.Buffering:
                case CameraTileStateType.Streaming:
                case CameraTileStateType.ConnectedWaiting:
                case CameraTileStateType.NoVideo:
                case CameraTileStateType.CameraOffline:
                case CameraTileStateType.CameraBlocked:
                case CameraTileStateType.EndReached:
                case CameraTileStateType.Stopped:
                case CameraTileStateType.Error:
                    return true;
                case CameraTileStateType.None:
                case CameraTileStateType.Contacting:
                    Logger.TraceWarning("State transition from {0} to {1} refused", StateType, state);
                    return false;
                // State values not listed throw rather than being refused.
                default:
                    throw new ArgumentOutOfRangeException(nameof(state));
            }
        }
    }
}
