/*
 * First active state of a stream attempt. OnStreaming asks the context for the stream location,
 * then for a decoder on that URI, and hands the decoder to the context together with a callback
 * that requests Starting. A failed step goes through HandleRestApiError, which sets Stopped or an
 * error state, and any exception sets UnexpectedError. Cancellation is checked once, after the
 * decoder has arrived; a canceled attempt disposes the decoder instead of handing it on. From
 * Contacting, only Starting, Stopped or Error are allowed.
 */
using System;
using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.Sollarel.Mobile.Core.ViewModels.CameraTile.States
{
    public class CameraTileStateContacting : CameraTileStateBase
    {
        public CameraTileStateContacting() : base(CameraTileStateType.Contacting)
        {
        }

        /// <summary>
        /// Contacting may only advance to Starting or end in Stopped or Error. Every stream-driven
        /// state is refused at this point, and so is Contacting itself.
        /// </summary>
        public override bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context)
        {
            switch (state)
            {
                case CameraTileStateType.None:
                case CameraTileStateType.Contacting:
                case CameraTileStateType.Buffering:
                case CameraTileStateType.Streaming:
                case CameraTileStateType.CameraOffline:
                case CameraTileStateType.ConnectedWaiting:
                case CameraTileStateType.NoVideo:
                case CameraTileStateType.CameraBlocked:
                case CameraTileStateType.EndReached:
                    Logger.TraceWarning("State transition from {0} to {1} refused", StateType, state);
                    return false;

                case CameraTileStateType.Starting:
                case CameraTileStateType.Stopped:
                case CameraTileStateType.Error:
                    return true;

                default:
                    throw new ArgumentOutOfRangeException("state");
            }
        }

        public override async Task OnStreaming(ICameraTileContext context)
        {
            try
            {
                // Because of ConfigureAwait(false), the rest of the method can continue on a pool
                // thread rather than in the caller's context.
                var locResult = await context.GetStreamLocation().ConfigureAwait(false);
                if (!locResult.Succeeded)
                {
                    Logger.TraceWarning("channelId: {0} - CameraTileStateContacting - Unable to retrieve the stream location: {1}", locResult.ChannelId, locResult.Error);
                    HandleRestApiError(locResult, context);
                    return;
                }

                var uri = locResult.Result;
                Logger.TraceInformation("channelId: {0} - Received stream location: {1}", locResult.ChannelId, uri);

                var decoderResult = await context.GetStreamDecoder(uri).ConfigureAwait(false);
                if (!decoderResult.Succeeded)
                {
                    Logger.TraceWarning("channelId: {0} - CameraTileStateContacting - Unable to retrieve the stream decoder: {1}", decoderResult.ChannelId, decoderResult.Error);
                    HandleRestApiError(decoderResult, context);
                    return;
                }

                // The flag is checked only after both awaits. For example, a cancel issued during
                // the location request is first noticed here, after the decoder has already been
                // fetched.
                if (CancellationRequested)
                {
                    Logger.TraceInformation("channelId: {0} - CameraTileStateContacting - Cancellation requested", decoderResult.ChannelId);
                    // The decoder is not handed to the context on this path, so it is disposed
                    // here.
                    decoderResult.Result.Dispose();
                    return;
                }

                Logger.TraceInformation("channelId: {0} - Successfully retrieved stream decoder for camera: {1}", decoderResult.ChannelId, context.Camera.Guid);

                // The callback only requests Starting, and this method does not invoke it. A false
                // result leads to disposing the decoder and setting UnexpectedError.
                var setDone = context.SetStreamDecoder(decoderResult.Result, () => context.SetNextState(CameraTileStateType.Starting));
                if (!setDone)
                {
                    Logger.TraceInformation("channelId: {0} - CameraTileStateContacting - SetStreamDecoder failed", decoderResult.ChannelId);
                    decoderResult.Result.Dispose();
                    context.SetErrorState(CameraTileFailureReason.UnexpectedError);
                }
            }
            catch (Exception exception)
            {
                // An exception from the awaits or the context calls is logged and turned into
                // UnexpectedError instead of reaching the caller of OnStreaming.
                Logger.TraceError("CameraTileStateContacting - Unexpected error {0}", exception);
                context.SetErrorState(CameraTileFailureReason.UnexpectedError);
            }
        }
    }
}
