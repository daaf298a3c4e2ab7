using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// State used when the end of the playback stream is reached
    /// </summary>
    public class CameraTileStateEndReached : CameraTileStreamingStateBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CameraTileStateEndReached() : base(CameraTileStateType.EndReached)
        {
        }

        /// <summary>
        /// Handle a player state event
        /// </summary>
        public override void HandlePlayerStateEvent(PlayerStateStreamEvent playerStateEvent, ICameraTileContext context)
        {
            // Streaming or Buffering leave end-of-stream, as after Play or a step in playback.
            switch (playerStateEvent.PlayerState)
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

        /// <summary>
        /// Handle an incoming stream event
        /// </summary>
        public override void HandleStreamEvent(IStreamEvent streamEvent, ICameraTileContext context)
        {
            switch (streamEvent.EventTypeName)
            {
                case PlayerStateStreamEvent.TypeName:
                    HandlePlayerStateEvent(streamEvent as PlayerStateStreamEvent, context);
                    break;
                // Frames from steps while at the end are shown without changing state.
                case MjpegFrameStreamEvent.TypeName:
                    // We display this frame but don't complete since we do not need to transition to another state
                    var mjpegEvent = streamEvent as MjpegFrameStreamEvent;
                    context.RaiseNewFrame(new VideoFrameData(mjpegEvent.VideoFrameContent.Data, mjpegEvent.VideoFrameContent.DateTime, mjpegEvent.UtcOffsetInMinutes, mjpegEvent.TimeZoneAbbreviation));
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
            // Outgoing transitions for the react to user action
            // - Streaming for Play, StepForward and StepBackward
            // - Buffering for Play
            // - Stopped if stop is selected
            // - Error if an error occurs
            switch (state)
            {
                case CameraTileStateType.None:
                case CameraTileStateType.Contacting:
                case CameraTileStateType.Starting:
                case CameraTileStateType.CameraOffline:
                    // CameraOffline is refused here because end of stream is a playback state.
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
                    throw new System.ArgumentOutOfRangeException("state");
            }
        }
    }
}
