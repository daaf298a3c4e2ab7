using System.Threading.Tasks;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.ScMobile.Core.RestCommands.StreamDecoders.Video;

namespace Lantedor.ScMobile.Core
{
    /// <summary>
    /// State used when contacting the camera
    /// </summary>
    public class CameraTileStateContacting : CameraTileStateBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CameraTileStateContacting() : base(CameraTileStateType.Contacting)
        {
        }

        /// <summary>
        /// Check if the transition is allowed
        /// </summary>
        public override bool IsTransitionAllowed(CameraTileStateType state, ICameraTileContext context)
        {
            // Outgoing transitions are
            // - Starting if the video decoder is setup and running
            // - Stopped if the camera is stopped
            // - Error if an error occurs
            switch (state)
            {
                // Contacting may only move on to Starting, Stopped or Error; streaming states need
                // a running decoder first.
                case CameraTileStateType.None:
                case CameraTileStateType.Contacting:    // Prevent self loop
                case CameraTileStateType.Buffering:     // Buffering only occurs after receiving one the frame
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
                // If we are not able to get the privileges, we can't create the stream
                // It always contains a value after this step
                var privileges = context.Privileges;
                // Privileges are fetched only once and cached on the context, so later contacts
                // skip this request.
                if (privileges == null)
                {
                    var cameraInfoResult = await context.GetCameraInfo(context.Camera.Guid).ConfigureAwait(false);
                    if (!cameraInfoResult.Succeeded)
                    {
                        Logger.TraceWarning("CameraTileStateContacting - Unable to retrieve the camera info: {0}", cameraInfoResult.Error);
                        // A failed request is turned into a tile state by HandleRestApiError and
                        // the sequence stops.
                        HandleRestApiError(cameraInfoResult, context);
                        return;
                    }

                    privileges = cameraInfoResult.Result;

                    // Store the camera privileges
                    context.SetPrivileges(privileges);
                }

                // Set the camera tile to an error state if the user doesn't have the privileges to view the video
                if (context.IsLive && !privileges.CanViewLive)
                {
                    context.SetErrorState(CameraTileFailureReason.InsufficientLivePrivileges);
                    return;
                }

                if (!context.IsLive && !privileges.CanViewPlayback)
                {
                    context.SetErrorState(CameraTileFailureReason.InsufficientPlaybackPrivileges);
                    return;
                }

                var cameraLocationResult = await context.GetStreamLocation().ConfigureAwait(false);
                if (!cameraLocationResult.Succeeded)
                {
                    Logger.TraceWarning("CameraTileStateContacting - Unable to retrieve the stream location: {0}", cameraLocationResult.Error);
                    HandleRestApiError(cameraLocationResult, context);
                    return;
                }

                var cameraLocation = cameraLocationResult.Result;

                var decoderResult = await context.GetStreamDecoder(cameraLocation).ConfigureAwait(false);
                if (!decoderResult.Succeeded)
                {
                    Logger.TraceWarning("CameraTileStateContacting - Unable to retrieve the stream decoder: {0}", decoderResult.Error);
                    HandleRestApiError(decoderResult, context);
                    return;
                }

                // The decoder was created but will not be handed to the tile, so it must be
                // disposed here.
                if (CancellationRequested)
                {
                    Logger.TraceInformation("CameraTileStateContacting - Cancellation requested");
                    decoderResult.Result.Dispose();
                    return;
                }

                // Helper method invoked after the DecodingEngine is associated with its decoder
                var setStartingState = new System.Action(() => context.SetNextState(CameraTileStateType.Starting));

                // Associate the video decoder with the camera tile
                if (!context.SetStreamDecoder(decoderResult.Result, setStartingState))
                {
                    Logger.TraceInformation("CameraTileStateContacting - SetStreamDecoder failed");
                    // The decoder was not taken by the tile, so ownership stays here and it is
                    // disposed before reporting the error.
                    decoderResult.Result.Dispose();

                    // Something went wrong before we could set the decoding engine
                    context.SetErrorState(CameraTileFailureReason.UnexpectedError);
                }
            }
            catch (System.Exception e)
            {
                // Any exception from the REST calls or decoder setup becomes an UnexpectedError
                // state rather than escaping OnStreaming.
                Logger.TraceError("CameraTileStateContacting - Unexpected error {0}", e);
                context.SetErrorState(CameraTileFailureReason.UnexpectedError);
            }
        }
    }
}
