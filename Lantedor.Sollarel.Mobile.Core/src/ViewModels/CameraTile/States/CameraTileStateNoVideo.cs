/*
 * Handles stream events while the tile shows no video. Player-state and MJPEG frame events are
 * handled here, and everything else goes to CameraTileStreamingStateBase. A transition calls
 * context.SetNextState and then Complete, which ends the inherited OnStreaming wait.
 * IsTransitionAllowed replaces the base rules with its own fixed list.
 */
using System;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States
{
    /// <summary>
    /// State shown while the player reports no video; a Streaming or Buffering player state moves the
    /// tile back to streaming or buffering.
    /// </summary>
    public class CameraTileStateNoVideo : CameraTileStreamingStateBase
    {
        public CameraTileStateNoVideo() : base(CameraTileStateType.NoVideo)
        {
        }

        public override void HandlePlayerStateEvent(PlayerStateStreamEvent playerStateEvent, ICameraTileContext context)
        {
            switch (playerStateEvent.PlayerState)
            {
                // Streaming and Buffering leave this state; other player states such as Closed or
                // Error are left to the base handler.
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
                // Player-state events arrive as generic stream events and are routed to the typed
                // handler above.
                case "playerstate":
                    HandlePlayerStateEvent(streamEvent as PlayerStateStreamEvent, context);
                    break;

                // This is to ensure the state always show the appropriate frame
                case "mjpegframe":
                    // Frames are forwarded without changing state, so the tile keeps its NoVideo
                    // state while showing the latest frame; only a player-state event moves it on.
                    var mjpegFrameStreamEvent = streamEvent as MjpegFrameStreamEvent;
                    context.RaiseNewFrame(new VideoFrameData(
                        mjpegFrameStreamEvent.VideoFrameContent.Data,
                        mjpegFrameStreamEvent.VideoFrameContent.DateTime,
                        mjpegFrameStreamEvent.UtcOffsetInMinutes,
                        mjpegFrameStreamEvent.TimeZoneAbbreviation));
                    break;
                    
                // Camera info, ids, keepalive and skipped-sequence events fall to the base class.
                default:
                    base.HandleStreamEvent(streamEvent, context);
                    break;
            }
        }

        /// <summary>
        /// Unlike the base rules, Buffering, NoVideo and EndReached are allowed here whether or not
        /// the tile is live, and CameraOffline is always refused.
        /// </summary>
        public override bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context)
        {
            switch (state)
            {
                case CameraTileStateType.Buffering:
                case CameraTileStateType.Streaming:
                case CameraTileStateType.ConnectedWaiting:
                case CameraTileStateType.NoVideo:
                case CameraTileStateType.CameraBlocked:
                case CameraTileStateType.EndReached:
                case CameraTileStateType.Stopped:
                case CameraTileStateType.Error:
                    return true;
                case CameraTileStateType.None:
                case CameraTileStateType.Contacting:
                case CameraTileStateType.Starting:
                case CameraTileStateType.CameraOffline:
                    Logger.TraceWarning("State transition from {0} to {1} refused", StateType, state);
                    return false;
                // Any state value not listed above throws instead of returning false.
                default:
                    throw new ArgumentOutOfRangeException(nameof(state));
            }
        }
    }
}
