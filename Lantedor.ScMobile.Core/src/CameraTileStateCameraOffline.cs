/*
 * Keeps a camera tile in the offline state until the stream shows video activity. An MJPEG frame
 * moves it to Streaming, a video-blocked notice moves it to CameraBlocked, and a
 * ConnectedWaitingForVideo player state followed by an online camera-info event moves it to
 * ConnectedWaiting. The flag field carries the first half of that two-step condition between
 * calls. Each transition requests the next state, then calls Complete to release the OnStreaming
 * await inherited from CameraTileStreamingStateBase.
 */
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// State used when the camera is offline
    /// </summary>
    public class CameraTileStateCameraOffline : CameraTileStreamingStateBase
    {
        /// <summary>
        /// Set when the player reports ConnectedWaitingForVideo, and cleared by any camera-info
        /// event that does not lead to ConnectedWaiting.
        /// </summary>
        bool m_receivedConnectedWaitingState;

        /// <summary>
        /// Constructor
        /// </summary>
        public CameraTileStateCameraOffline() : base(CameraTileStateType.CameraOffline)
        {
            m_receivedConnectedWaitingState = false;
        }

        /// <summary>
        /// Handle a player state event
        /// </summary>
        public override void HandlePlayerStateEvent(PlayerStateStreamEvent playerStateEvent, ICameraTileContext context)
        {
            // ConnectedWaitingForVideo alone does not leave this state; it is only remembered
            // until camera info confirms the camera is online. Closed and Error still go to the
            // base, which moves to Stopped or the error state.
            if (playerStateEvent.PlayerState == PlayerState.ConnectedWaitingForVideo)
            {
                m_receivedConnectedWaitingState = true;
            }
            else
            {
                base.HandlePlayerStateEvent(playerStateEvent, context);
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
                    context.SetNextState(CameraTileStateType.Streaming);
                    var mjpegEvent = streamEvent as MjpegFrameStreamEvent;
                    context.RaiseNewFrame(new VideoFrameData(mjpegEvent.VideoFrameContent.Data, mjpegEvent.VideoFrameContent.DateTime, mjpegEvent.UtcOffsetInMinutes, mjpegEvent.TimeZoneAbbreviation));
                    Complete();
                    break;
                case VideoBlockedStreamEvent.TypeName:
                    context.SetNextState(CameraTileStateType.CameraBlocked);
                    var videoBlockedEvent = streamEvent as VideoBlockedStreamEvent;
                    // A blocked notice carries no image, so an empty byte array is raised with
                    // only the time and zone data.
                    context.RaiseNewFrame(new VideoFrameData(new byte[0], videoBlockedEvent.VideoFrameDateTime, videoBlockedEvent.UtcOffsetInMinutes, videoBlockedEvent.TimeZoneAbbreviation));
                    Complete();
                    break;
                case PlayerStateStreamEvent.TypeName:
                    HandlePlayerStateEvent(streamEvent as PlayerStateStreamEvent, context);
                    break;
                case CameraInfoStreamEvent.TypeName:
                    var cameraInfoEvent = streamEvent as CameraInfoStreamEvent;
                    context.CameraTimeZoneId = cameraInfoEvent.TimeZoneId;
                    // Both conditions are needed. For example, waiting-for-video followed by an
                    // offline info event clears the flag and stays here, and an online info event
                    // without the earlier player state also stays here. CameraInfo is handled here
                    // instead of in the base, so the base's live-offline transition never runs
                    // from this state.
                    if (cameraInfoEvent.IsOnline && m_receivedConnectedWaitingState)
                    {
                        context.SetNextState(CameraTileStateType.ConnectedWaiting);
                        Complete();
                    }
                    else
                    {
                        m_receivedConnectedWaitingState = false;
                    }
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
            // Unlike the shared base rules, these results do not depend on IsLive; a value outside
            // the enum throws ArgumentOutOfRangeException.
            switch (state)
            {
                case CameraTileStateType.None:
                case CameraTileStateType.Contacting:
                case CameraTileStateType.Starting:
                case CameraTileStateType.Buffering:
                case CameraTileStateType.NoVideo:
                case CameraTileStateType.EndReached:
                    Logger.TraceWarning("State transition from {0} to {1} refused", StateType, state);
                    return false;
                case CameraTileStateType.Streaming:
                case CameraTileStateType.CameraOffline:
                case CameraTileStateType.ConnectedWaiting:
                case CameraTileStateType.CameraBlocked:
                case CameraTileStateType.Stopped:
                case CameraTileStateType.Error:
                    return true;
                default:
                    throw new System.ArgumentOutOfRangeException("state");
            }
        }
    }
}
