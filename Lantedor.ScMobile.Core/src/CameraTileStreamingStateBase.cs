using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// Base state used when streaming and while streamign handling mserver stream events
    /// </summary>
    public class CameraTileStreamingStateBase : CameraTileStateBase
    {
        /// <summary>
        /// Guards m_taskCompletionSrc, which is replaced by OnStreaming and completed from stream
        /// event handlers on other threads.
        /// </summary>
        private readonly object m_lock = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        public CameraTileStreamingStateBase(CameraTileStateType stateType) : base(stateType)
        {
        }

        /// <summary>
        /// Cancel the state
        /// </summary>
        public override void Cancel()
        {
            lock (m_lock)
            {
                // Does nothing when OnStreaming has not yet created a completion source, or when
                // Complete has already ended it.
                m_taskCompletionSrc?.TrySetCanceled();
            }
        }

        /// <summary>
        /// Complete the state
        /// </summary>
        public void Complete()
        {
            lock (m_lock)
            {
                // Ends the awaited task in OnStreaming, letting the tile move on to the state set
                // before this call.
                m_taskCompletionSrc?.TrySetResult(true);
            }
        }

        /// <summary>
        /// Handle a player state event
        /// </summary>
        public override void HandlePlayerStateEvent(PlayerStateStreamEvent playerStateEvent, ICameraTileContext context)
        {
            // Stream information handled in all the states inheriting from CameraTileStateStreamingBase
            switch (playerStateEvent.PlayerState)
            {
                // Closed and Error are handled here for all streaming states; derived handlers
                // pass other player states on.
                case PlayerState.Closed:
                    context.SetNextState(CameraTileStateType.Stopped);
                    Complete();
                    break;
                case PlayerState.Error:
                    Logger.TraceError("CameraTileStreamingStateBase - PlayerState Error {0}", playerStateEvent.ExtraInfo);
                    // The error state is set before Complete so it is in place when OnStreaming
                    // returns.
                    context.SetErrorState(CameraTileFailureReason.UnexpectedError);
                    Complete();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Handle a stream event
        /// </summary>
        public override void HandleStreamEvent(IStreamEvent streamEvent, ICameraTileContext context)
        {
            // Stream information handled in all states inheriting from CameraTileStateStreamingBase
            switch (streamEvent.EventTypeName)
            {
                case CameraInfoStreamEvent.TypeName:
                    var cameraInfoEvent = streamEvent as CameraInfoStreamEvent;
                    context.CameraTimeZoneId = cameraInfoEvent.TimeZoneId;

                    // Complete the state if we are in live mode and the camera is OFFLINE
                    if (!cameraInfoEvent.IsOnline && context.IsLive)
                    {
                        context.SetNextState(CameraTileStateType.CameraOffline);
                        Complete();
                    }
                    break;
                case ServerIdStreamEvent.TypeName:
                    var serverIdEvent = streamEvent as ServerIdStreamEvent;
                    context.ServerId = serverIdEvent.ServerId;  
                    break;
                case InstanceIdStreamEvent.TypeName:
                    var instanceIdEvent = streamEvent as InstanceIdStreamEvent;
                    context.InstanceId = instanceIdEvent.InstanceId;
                    Logger.TraceInformation("InstanceIdStreamEvent, InstanceId: {0}", instanceIdEvent.InstanceId);
                    break;
                case KeepAliveStreamEvent.TypeName:
                    Logger.TraceDebug("KeepAliveStreamEvent for {0}", context.Camera.Guid);
                    break;
                case VideoSequenceSkippedEvent.TypeName:
                    // Skipped sequences are only reported in playback; a live context ignores
                    // them.
                    var playbackContext = context as IPlaybackCameraTileContext;
                    if (playbackContext == null)
                        break;
                    var videoSequenceSkippedEvent = streamEvent as VideoSequenceSkippedEvent;
                    playbackContext.RaiseVideoSequenceSkipped(videoSequenceSkippedEvent.FromSeek);
                    break;
                default:
                    Logger.TraceDebug("CameraTileStreamingStateBase - HandleStreamEvent event {0} cannot be handled", streamEvent.EventTypeName);
                    break;
            }
        }

        /// <summary>
        /// Check if the transition is allowed
        /// </summary>
        public override bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context)
        {
            switch (state)
            {
                case CameraTileStateType.None:
                case CameraTileStateType.Contacting:
                case CameraTileStateType.Starting:
                    Logger.TraceWarning("State transition from {0} to {1} refused", StateType, state);
                    return false;
                case CameraTileStateType.Buffering:
                case CameraTileStateType.NoVideo:
                case CameraTileStateType.EndReached:
                    // Those states are supported only in playback
                    return !context.IsLive;
                case CameraTileStateType.CameraOffline:
                    // Supported only in live
                    return context.IsLive;
                case CameraTileStateType.Streaming:
                case CameraTileStateType.ConnectedWaiting:
                case CameraTileStateType.CameraBlocked:
                case CameraTileStateType.Stopped:
                case CameraTileStateType.Error:
                    return true;
                default:
                    throw new System.ArgumentOutOfRangeException("state");
            }
        }

        /// <summary>
        /// Method called while the camera tile is streaming
        /// </summary>
       public override async Task OnStreaming(ICameraTileContext context)
        {
            try
            {
                // Reset the task completion source
                lock (m_lock)
                {
                    // A fresh source per streaming pass, so a Complete from an earlier pass cannot
                    // end this one.
                    m_taskCompletionSrc = new TaskCompletionSource<bool>();
                }

                // This task will be waiting it's completion source to complete
                await m_taskCompletionSrc.Task.ConfigureAwait(false);
            }
            catch (System.OperationCanceledException)
            {
                // Cancellation is an expected way to leave the state and does not set an error.
                Logger.TraceDebug("CameraTileStreamingStateBase - Canceled");
            }
            catch (System.Exception e)
            {
                Logger.TraceError("CameraTileStreamingStateBase - Unexpected error during streaming: {0}", e);
                // Any other exception while waiting moves the tile to an UnexpectedError state.
                context.SetErrorState(CameraTileFailureReason.UnexpectedError);
            }
        }

        /// <summary>
        /// Completion source awaited while the state is streaming
        /// </summary>
        protected TaskCompletionSource<bool> m_taskCompletionSrc;
    }
}
