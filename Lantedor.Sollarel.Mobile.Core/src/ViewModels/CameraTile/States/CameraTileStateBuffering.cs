/*
 * State used while the player buffers. It passes buffering progress to playback contexts and
 * leaves when the first frame arrives, when video is blocked, when no video is available or when
 * the end is reached. Each exit requests the next state on the context, raises a frame where there
 * is one, and then calls Complete. Player-state events that arrive as stream events are routed to
 * HandlePlayerStateEvent, and anything unhandled falls to the base, which logs and drops it.
 * IsTransitionAllowed refuses a move back to the setup states or to CameraOffline.
 */
using System;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.Extensions;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States
{
    public class CameraTileStateBuffering : CameraTileStreamingStateBase
    {
        /// <summary>
        /// Holds the last buffering value parsed from a Buffering player event, or 0 when the extra
        /// info is not an integer. It is only updated for playback contexts.
        /// </summary>
        public int Progress { get; set; }

        public CameraTileStateBuffering() : base(CameraTileStateType.Buffering)
        {
        }

        public override void HandlePlayerStateEvent(PlayerStateStreamEvent playerStateEvent, ICameraTileContext context)
        {
            var state = playerStateEvent.PlayerState;
            switch (state)
            {
                case PlayerState.NoVideoSequenceAvailable:
                    context.SetNextState(CameraTileStateType.NoVideo);
                    Complete();
                    break;

                case PlayerState.EndReached:
                    context.SetNextState(CameraTileStateType.EndReached);
                    Complete();
                    break;

                case PlayerState.Buffering:
                    // Progress is tracked only for contexts that also implement
                    // IPlaybackCameraTileContext. For other contexts, Buffering events are ignored
                    // without a log entry.
                    var playbackContext = context as IPlaybackCameraTileContext;
                    if (playbackContext != null)
                    {
                        int buffering;
                        // For example, ExtraInfo "45" gives 45, while null or "abc" gives 0, so
                        // bad input does not throw.
                        if (!int.TryParse(playerStateEvent.ExtraInfo, out buffering))
                            buffering = 0;
                        Progress = buffering;
                        playbackContext.RaiseBufferingProgress(buffering);
                    }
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
                // A first MJPEG frame ends buffering: Streaming is requested and the same frame is
                // still delivered, so it is not lost during the switch.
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
                // Player-state events share the stream event path and are dispatched by their name
                // to HandlePlayerStateEvent.
                case StreamEventsNames.PlayerStateEventName:
                    HandlePlayerStateEvent(streamEvent as PlayerStateStreamEvent, context);
                    break;
                default:
                    base.HandleStreamEvent(streamEvent, context);
                    break;
            }
        }

        /// <summary>
        /// Buffering may move to itself, to the streaming and waiting states, or to Stopped or
        /// Error. It may not go back to None, Contacting or Starting, nor to CameraOffline.
        /// </summary>
        public override bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context)
        {
            switch (state)
            {
                case CameraTileStateType.None:
                case CameraTileStateType.Contacting:
                case CameraTileStateType.Starting:
                case CameraTileStateType.CameraOffline:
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
                    throw new ArgumentOutOfRangeException("state");
            }
        }
    }
}
