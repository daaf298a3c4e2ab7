using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// State used when the decoding engine is starting
    /// </summary>
    public class CameraTileStateStarting : CameraTileStreamingStateBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CameraTileStateStarting() : base(CameraTileStateType.Starting)
        {
        }

        /// <summary>
        /// Handle a player state event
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

        /// <summary>
        /// Handle a stream event
        /// </summary>
        public override void HandleStreamEvent(IStreamEvent streamEvent, ICameraTileContext context)
        {
            switch (streamEvent.EventTypeName)
            {
                case MjpegFrameStreamEvent.TypeName:
                    // The first frame ends Starting; the state is set before the frame is raised
                    // so it appears as streaming video.
                    context.SetNextState(CameraTileStateType.Streaming);
                    var mjpegEvent = streamEvent as MjpegFrameStreamEvent;
                    context.RaiseNewFrame(new VideoFrameData(mjpegEvent.VideoFrameContent.Data, mjpegEvent.VideoFrameContent.DateTime, mjpegEvent.UtcOffsetInMinutes, mjpegEvent.TimeZoneAbbreviation));
                    Complete();
                    break;
                case VideoBlockedStreamEvent.TypeName:
                    context.SetNextState(CameraTileStateType.CameraBlocked);
                    var videoBlockedEvent = streamEvent as VideoBlockedStreamEvent;
                    // The empty byte array stands for a blocked image and keeps only its time
                    // information.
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
            // Outgoing transitions for the state Starting are
            // - ConnectedWaiting if the decode engine prepares the request
            // - Buffering if enough video frames are available
            // - Streaming if the decode engine provides a frame
            // - NoVideo if no video is available
            // - CameraOffline if the camera was notified to be offline on the mserver stream
            // - Stopped if the camera is stopped
            // - Error if an error occurs
            switch (state)
            {
                // Starting may go to any state except the two that come before it.
                case CameraTileStateType.None:
                case CameraTileStateType.Contacting:
                    Logger.TraceWarning("State transition from {0} to {1} refused", StateType, state);
                    return false;
                case CameraTileStateType.Starting:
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
