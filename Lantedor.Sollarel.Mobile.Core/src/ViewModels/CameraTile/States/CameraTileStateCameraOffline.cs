using System;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Extensions;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States
{
    /// <summary>
    /// Tile state while the camera is offline. It returns to ConnectedWaiting only after both a
    /// ConnectedWaitingForVideo player state and a camera info event that reports the camera online.
    /// </summary>
    public class CameraTileStateCameraOffline : CameraTileStreamingStateBase
    {
        /// <summary>
        /// True once ConnectedWaitingForVideo arrived while offline. It is cleared whenever a camera info event does
        /// not lead back to ConnectedWaiting.
        /// </summary>
        private bool m_receivedConnectedWaitingState;

        public CameraTileStateCameraOffline() : base(CameraTileStateType.CameraOffline)
        {
            m_receivedConnectedWaitingState = false;
        }

        public override void HandlePlayerStateEvent(PlayerStateStreamEvent playerStateEvent, ICameraTileContext context)
        {
            // allows delayed receiving of ConnectedWaiting state to be able jump back to Streaming state when the camera is back online.
            if (playerStateEvent.PlayerState == PlayerState.ConnectedWaitingForVideo)
            {
                m_receivedConnectedWaitingState = true;
                return;
            }
            base.HandlePlayerStateEvent(playerStateEvent, context);
        }

        public override void HandleStreamEvent(IStreamEvent streamEvent, ICameraTileContext context)
        {
            switch (streamEvent.EventTypeName)
            {
                case StreamEventsNames.MjpegFrameEventName:
                    context.SetNextState(CameraTileStateType.Streaming);
                    var mjpegFrame = streamEvent as MjpegFrameStreamEvent;
                    context.RaiseNewFrame(new VideoFrameData(mjpegFrame.VideoFrameContent.Data, mjpegFrame.VideoFrameContent.DateTime, mjpegFrame.UtcOffsetInMinutes, mjpegFrame.TimeZoneAbbreviation));
                    Complete();
                    break;
                case StreamEventsNames.PlayerStateEventName:
                    HandlePlayerStateEvent(streamEvent as PlayerStateStreamEvent, context);
                    break;
                case StreamEventsNames.VideoBlockedEventName:
                    context.SetNextState(CameraTileStateType.CameraBlocked);
                    var videoBlockedFrame = streamEvent as VideoBlockedStreamEvent;
                    // Note: data is an empty array because we want an empty frame, we need to raise an event
                    // so that the view can update its position time offset.
                    context.RaiseNewFrame(new VideoFrameData(new byte[] { }, videoBlockedFrame.VideoFrameDateTime, videoBlockedFrame.UtcOffsetInMinutes, videoBlockedFrame.TimeZoneAbbreviation));
                    Complete();
                    break;
                case StreamEventsNames.CameraInfoEventName:
                    var cameraInfoStreamEvent = streamEvent as CameraInfoStreamEvent;
                    // The zone id is stored on every camera info event, whether or not the state
                    // changes.
                    context.CameraTimeZoneId = cameraInfoStreamEvent.TimeZoneId;
                    // ConnectedWaitingForVideo must come before the online report. If the online report comes
                    // first, the flag stays false, and a later ConnectedWaitingForVideo alone waits for the next
                    // camera info event.
                    if (cameraInfoStreamEvent.IsOnline && m_receivedConnectedWaitingState)
                    {
                        context.SetNextState(CameraTileStateType.ConnectedWaiting);
                        Complete();
                    }
                    else
                    {
                        // If this is not the case, we clear m_receivedConnectedWaitingState if camera goes offline in the meantime.
                        m_receivedConnectedWaitingState = false;
                    }
                    break;
                default:
                    base.HandleStreamEvent(streamEvent, context);
                    break;
            }
        }

        public override bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context)
        {
            // Buffering, NoVideo and EndReached are refused, so the tile has to pass through
            // ConnectedWaiting or Streaming first.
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
                    throw new ArgumentOutOfRangeException("state");
            }
        }
    }
}
