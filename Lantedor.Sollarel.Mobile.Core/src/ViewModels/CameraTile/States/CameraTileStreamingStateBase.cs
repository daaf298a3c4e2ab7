/*
 * Shared base for states that wait on a running stream. OnStreaming creates a TaskCompletionSource
 * and awaits it. Complete resolves it and Cancel cancels it, so OnStreaming returns once an event
 * handler has chosen the next state or the state is cancelled. The base handlers treat Closed and
 * Error player states as ending the stream and record informational stream events on the context.
 * Subclasses override the handlers for their own events and fall back to these.
 * IsTransitionAllowed applies different rules for live and playback tiles.
 */
using System;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States
{
    public class CameraTileStreamingStateBase : CameraTileStateBase
    {
        /// <summary>
        /// Guards creation and completion of m_taskCompletionSrc, so Complete or Cancel from the
        /// event side cannot race the replacement in OnStreaming.
        /// </summary>
        private readonly object m_lock = new object();
        /// <summary>
        /// Null until OnStreaming first runs; Complete or Cancel before then do nothing because of
        /// the null-conditional calls.
        /// </summary>
        protected TaskCompletionSource<bool> m_taskCompletionSrc;

        public CameraTileStreamingStateBase(CameraTileStateType stateType) : base(stateType)
        {
        }

        public override void Cancel()
        {
            lock (m_lock)
            {
                // TrySetCanceled does nothing if the source has already been completed or canceled,
                // so a second Cancel or a Cancel after Complete is ignored.
                m_taskCompletionSrc?.TrySetCanceled();
            }
        }

        public void Complete()
        {
            lock (m_lock)
            {
                // TrySetResult does nothing if the source is already completed, so only the first
                // completing event per OnStreaming wait takes effect.
                m_taskCompletionSrc?.TrySetResult(true);
            }
        }

        public override void HandlePlayerStateEvent(PlayerStateStreamEvent playerStateEvent, ICameraTileContext context)
        {
            switch (playerStateEvent.PlayerState)
            {
                // Closed moves to Stopped, which refuses all further transitions.
                case PlayerState.Closed:
                    context.SetNextState(CameraTileStateType.Stopped);
                    Complete();
                    break;

                // Errors go through SetErrorState rather than SetNextState and always report
                // UnexpectedError.
                case PlayerState.Error:
                    Logger.TraceError("{0} - PlayerState Error {1}", nameof(CameraTileStreamingStateBase), playerStateEvent.ExtraInfo);
                    context.SetErrorState(CameraTileFailureReason.UnexpectedError);
                    Complete();
                    break;

                // Other player states are ignored here; subclasses act on those they care about.
                default:
                    break;
            }
        }

        public override void HandleStreamEvent(IStreamEvent streamEvent, ICameraTileContext context)
        {
            switch (streamEvent.EventTypeName)
            {
                case "camerainfo":
                    var cameraInfoStreamEvent = streamEvent as CameraInfoStreamEvent;
                    // The time zone is recorded on every camera info event, whether or not it
                    // leads to a transition.
                    context.CameraTimeZoneId = cameraInfoStreamEvent.TimeZoneId;

                    // An offline camera ends the stream only for a live tile; during playback the
                    // state is kept.
                    if (!cameraInfoStreamEvent.IsOnline && context.IsLive)
                    {
                        context.SetNextState(CameraTileStateType.CameraOffline);
                        Complete();
                    }
                    break;

                case "serverid":
                    var serverIdStreamEvent = streamEvent as ServerIdStreamEvent;
                    // Server and instance ids are only stored on the context and logged; neither
                    // changes state.
                    context.ServerId = serverIdStreamEvent.ServerId;
                    Logger.TraceInformation("{0}, ServerId: {1}", nameof(ServerIdStreamEvent), serverIdStreamEvent.ServerId);                    
                    break;

                case "instanceid":
                    var instanceIdStreamEvent = streamEvent as InstanceIdStreamEvent;
                    context.InstanceId = instanceIdStreamEvent.InstanceId;
                    Logger.TraceInformation("{0}, InstanceId: {1}", nameof(InstanceIdStreamEvent), instanceIdStreamEvent.InstanceId);
                    break;

                // Keep alive doesn't do anything at the stream event, let the TCP connection manage our live status
                case "keepalive":
                    Logger.TraceDebug("{0} for {1}", nameof(KeepAliveStreamEvent), context.Camera.Guid);                    
                    break;
                
                case "videosequenceskipped":
                    // Only playback contexts get this notification; for a live tile the event is
                    // dropped.
                    if (context is IPlaybackCameraTileContext playbackCameraTileContext)
                    {
                        // Just notify the view, and let the view model do the work of transitioning depending on 
                        // the situation
                        var videoSequenceSkippedEvent = streamEvent as VideoSequenceSkippedEvent;
                        playbackCameraTileContext.RaiseVideoSequenceSkipped(videoSequenceSkippedEvent.FromSeek);
                    }
                    break;

                default:
                    // Unknown event types are logged and otherwise ignored.
                    Logger.TraceDebug("{0} - HandleStreamEvent event {1} cannot be handled", nameof(CameraTileStreamingStateBase), streamEvent.EventTypeName); 
                    break;
            }
        }

        /// <summary>
        /// Live and playback tiles differ here: Buffering, NoVideo and EndReached are allowed only
        /// when IsLive is false, and CameraOffline only when it is true. For example, a live tile
        /// asked to go to Buffering gets false.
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
                    return !context.IsLive;

                case CameraTileStateType.CameraOffline:
                    return context.IsLive;

                case CameraTileStateType.Streaming:
                case CameraTileStateType.ConnectedWaiting:
                case CameraTileStateType.CameraBlocked:
                case CameraTileStateType.Stopped:
                case CameraTileStateType.Error:
                    return true;

                default:
                    throw new ArgumentOutOfRangeException(nameof(state));
            }
        }

        /// <summary>
        /// Returns only when Complete or Cancel runs, or when the awaited task faults.
        /// </summary>
        public override async Task OnStreaming(ICameraTileContext context)
        {
            try
            {
                lock (m_lock)
                {
                    // A new source is made on each call, so a Complete or Cancel issued before
                    // this point does not end this wait.
                    m_taskCompletionSrc = new TaskCompletionSource<bool>();
                }

                // ConfigureAwait(false) lets the code after the wait run on a thread-pool thread
                // instead of the caller's context.
                await m_taskCompletionSrc.Task.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancel's TrySetCanceled makes the await throw a TaskCanceledException, which
                // lands here and is only logged, so the method returns normally.
                Logger.TraceDebug($"{nameof(CameraTileStreamingStateBase)} - Canceled");
            }
            catch (Exception e)
            {
                Logger.TraceError($"{nameof(CameraTileStreamingStateBase)} - Unexpected error during streaming: {{0}}", e);
                // Any other failure puts the tile into the error state.
                context.SetErrorState(CameraTileFailureReason.UnexpectedError);
            }
        }
    }
}
