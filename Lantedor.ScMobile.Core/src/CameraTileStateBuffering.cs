/*
 * Tile state active while a stream is buffering; it turns player-state and stream events into the
 * next tile state. A first MJPEG frame moves the tile to Streaming and hands the frame to the
 * context, a blocked-video event moves it to CameraBlocked with an empty frame, and buffering
 * reports update Progress for playback contexts. After each requested transition the state calls
 * Complete. Transitions back to setup states (None, Contacting, Starting) or to CameraOffline are
 * refused.
 */
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;
using System;

namespace Lantedor.ScMobile.Core
{
    public class CameraTileStateBuffering : CameraTileStreamingStateBase
    {
        /// <summary>
        /// Buffering progress (0-100)
        /// </summary>
        public int Progress { get; set; }

        /// <summary>
        /// Inits a new instance of type <see cref="CameraTileStateBuffering"/>.
        /// </summary>
        public CameraTileStateBuffering()
            : base(CameraTileStateType.Buffering)
        {

        }

        public override void HandlePlayerStateEvent(PlayerStateStreamEvent playerStateEvent, ICameraTileContext context)
        {
            var state = playerStateEvent.PlayerState;
            switch (state)
            {
                // Both terminal player states request a matching tile state and then finish this
                // one.
                case(PlayerState.NoVideoSequenceAvailable):
                    context.SetNextState(CameraTileStateType.NoVideo);
                    Complete();
                    break;
                case (PlayerState.EndReached):
                    context.SetNextState(CameraTileStateType.EndReached);
                    Complete();
                    break;
                case (PlayerState.Buffering):
                    // Progress is only stored and raised for playback contexts; other contexts
                    // ignore buffering reports.
                    var playbackContext = context as IPlaybackCameraTileContext;
                    if (playbackContext != null)
                    {
                        // ExtraInfo holds the percentage as text: "42" gives 42, while null or
                        // non-numeric text gives 0.
                        int progress;
                        if(!int.TryParse(playerStateEvent.ExtraInfo, out progress))
                            progress = 0;

                        Progress = progress;
                        playbackContext.RaiseBufferingProgress(progress);
                    }
                    break;
                default:
                    base.HandlePlayerStateEvent(playerStateEvent, context);
                    break;
            }
        }

        public override void HandleStreamEvent(IStreamEvent streamEvent, ICameraTileContext context)
        {
            var name = streamEvent.EventTypeName;
            switch (name)
            {
                // The next state is requested before the frame is raised to the context.
                case (MjpegFrameStreamEvent.TypeName):
                    context.SetNextState(CameraTileStateType.Streaming);
                    var evt = streamEvent as MjpegFrameStreamEvent;

                    context.RaiseNewFrame(new VideoFrameData(evt.VideoFrameContent.Data, evt.VideoFrameContent.DateTime, evt.UtcOffsetInMinutes, evt.TimeZoneAbbreviation));
                    Complete();
                    break;
                case (VideoBlockedStreamEvent.TypeName):
                    context.SetNextState(CameraTileStateType.CameraBlocked);
                    var videoblocked = streamEvent as VideoBlockedStreamEvent;
                    // A blocked camera has no image, so an empty byte array is raised with the
                    // event's time and time-zone data.
                    context.RaiseNewFrame(new VideoFrameData(new byte[0], videoblocked.VideoFrameDateTime, videoblocked.UtcOffsetInMinutes, videoblocked.TimeZoneAbbreviation));
                    Complete();
                    break;
                case (PlayerStateStreamEvent.TypeName):
                    // Player states wrapped in a stream event go through the same mapping as
                    // direct player-state calls.
                    HandlePlayerStateEvent(streamEvent as PlayerStateStreamEvent, context);
                    break;
                default:
                    base.HandleStreamEvent(streamEvent, context);
                    break;
            }
        }

        public override bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context)
        {
            // Returning false keeps the tile in Buffering; each refusal is logged as a warning.
            switch (state)
            {
                case (CameraTileStateType.None):
                case (CameraTileStateType.Contacting):
                case (CameraTileStateType.Starting):
                case (CameraTileStateType.CameraOffline):
                    Logger.TraceWarning("State transition from {0} to {1} refused", StateType, state);
                    return false;
                case (CameraTileStateType.Buffering):
                case (CameraTileStateType.Streaming):
                case (CameraTileStateType.ConnectedWaiting):
                case (CameraTileStateType.NoVideo):
                case (CameraTileStateType.CameraBlocked):
                case (CameraTileStateType.EndReached):
                case (CameraTileStateType.Stopped):
                case (CameraTileStateType.Error):
                    return true;
                // Any enum value not listed above throws, so a new state type must be added to one
                // of the two groups.
                default:
                    throw new ArgumentOutOfRangeException("state");
            }
        }
    }
}
