/*
 * Handles the tile while the stream is connected but no video has arrived. The first MJPEG frame
 * moves it to Streaming and is shown at once, and a video-blocked notice moves it to
 * CameraBlocked. The player states NoVideoSequenceAvailable and Buffering move it to NoVideo or
 * Buffering. Each transition requests the next state before Complete ends the inherited
 * OnStreaming wait; other player states and stream events, camera info included, go to the base
 * handlers.
 */
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// State used when expecting video
    /// </summary>
    public class CameraTileStateConnectedWaiting : CameraTileStreamingStateBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CameraTileStateConnectedWaiting() : base(CameraTileStateType.ConnectedWaiting)
        {
        }

        /// <summary>
        /// Handle a player state event
        /// </summary>
        public override void HandlePlayerStateEvent(PlayerStateStreamEvent playerStateEvent, ICameraTileContext context)
        {
            // Only two player states are mapped here; Closed and Error reach the base, which goes
            // to Stopped or the error state, and any other value is ignored.
            switch (playerStateEvent.PlayerState)
            {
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

        /// <summary>
        /// Handle a stream event
        /// </summary>
        public override void HandleStreamEvent(IStreamEvent streamEvent, ICameraTileContext context)
        {
            switch (streamEvent.EventTypeName)
            {
                // The frame that triggers the transition is raised here, so it is displayed as
                // well as moving the tile to Streaming.
                case MjpegFrameStreamEvent.TypeName:
                    context.SetNextState(CameraTileStateType.Streaming);
                    var mjpegEvent = streamEvent as MjpegFrameStreamEvent;
                    context.RaiseNewFrame(new VideoFrameData(mjpegEvent.VideoFrameContent.Data, mjpegEvent.VideoFrameContent.DateTime, mjpegEvent.UtcOffsetInMinutes, mjpegEvent.TimeZoneAbbreviation));
                    Complete();
                    break;
                case VideoBlockedStreamEvent.TypeName:
                    context.SetNextState(CameraTileStateType.CameraBlocked);
                    var videoBlockedEvent = streamEvent as VideoBlockedStreamEvent;
                    // The empty byte array marks a frame with no image; only its time and zone
                    // data are passed on.
                    context.RaiseNewFrame(new VideoFrameData(new byte[0], videoBlockedEvent.VideoFrameDateTime, videoBlockedEvent.UtcOffsetInMinutes, videoBlockedEvent.TimeZoneAbbreviation));
                    Complete();
                    break;
                case PlayerStateStreamEvent.TypeName:
                    HandlePlayerStateEvent(streamEvent as PlayerStateStreamEvent, context);
                    break;
                default:
                    base.HandleStreamEvent(streamEvent, context);
                    break;
            }
        }

        /// <summary>
        /// Check if the transition is allowed
        /// </summary>
        public override bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context)
        {
            // Only None, Contacting and Starting are refused. Buffering, NoVideo, EndReached and
            // CameraOffline are allowed whatever IsLive is, unlike the base rules, which gate them
            // on live or playback mode.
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
                    throw new System.ArgumentOutOfRangeException("state");
            }
        }
    }
}
