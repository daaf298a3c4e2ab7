/*
 * Runs the Starting step of a door tile: make sure door privileges are known, obtain a stream
 * decoder and hand it to the context, which then moves the tile to Streaming. Privileges are
 * fetched from the server only when the context has none and the server's API level supports the
 * query; otherwise a default result is stored. A failed REST call goes to HandleRestApiError, a
 * cancellation discards the decoder, and any exception ends in the UnexpectedError state.
 */
using System;
using System.Threading.Tasks;

using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.ScMobile.Core.Authentication;
using Lantedor.ScMobile.Core.RestApi;
using Lantedor.ScMobile.Core.RestCommands;
using Lantedor.ScMobile.Core.RestCommands.Xml.Door;

namespace Lantedor.ScMobile.Core.ViewModels.DoorTile.States
{
    public class DoorTileStateStarting : DoorTileStateBase
    {
        #region Constructors

        public DoorTileStateStarting()
            : base(DoorTileStateType.Starting)
        {
        }

        #endregion

        #region Interface Implementations

        /// <summary>
        /// Only None is refused from here; every other known state may follow Starting,
        /// including Starting again.
        /// </summary>
        public override bool IsTransitionAllowed(DoorTileStateType state, IDoorTileContext context)
        {
            // Any enum value not listed below throws, so a new state type must be added here.
            switch (state)
            {
                case DoorTileStateType.None:
                    Logger.TraceWarning("State transition from {0} to {1} refused", StateType, state);
                    return false;

                case DoorTileStateType.Starting:
                case DoorTileStateType.Streaming:
                case DoorTileStateType.Stopped:
                case DoorTileStateType.Error:
                    return true;

                default:
                    throw new ArgumentOutOfRangeException("state");
            }
        }

        public override async Task OnStreaming(IDoorTileContext context)
        {
            try
            {
                // Privileges already held by the context are reused, so the server is queried at
                // most once while they stay set.
                DoorInfoCommandResult doorInfo = context.DoorPrivileges;

                if (doorInfo == null)
                {
                    // The API level is read from the registered provider cast to
                    // AuthenticationProvider; if that cast or any lookup throws, the catch below
                    // sets UnexpectedError.
                    if (ScMobileApiLevelHelper.CanQueryDoorInfo(((AuthenticationProvider)DependencyResolver.Container.Resolve<IAuthenticationProvider>()).ConnectionInfo.ServerInformation.ApiLevel))
                    {
                        //Retrieve Door Information with the door GUID. The door time zone and privileges will be available in door info
                        var doorInfoResult = await context.GetDoorInfo(context.Door.Guid).ConfigureAwait(false);
                        // On failure the decoder is never requested; HandleRestApiError decides
                        // what happens to the tile.
                        if (!doorInfoResult.Succeeded)
                        {
                            Logger.TraceWarning("DoorTileStateStarting - Unable to retrieve the door info: {0}", doorInfoResult.Error);
                            HandleRestApiError(doorInfoResult, context);
                            return;
                        }

                        doorInfo = doorInfoResult.Result;

                        // door time zone and privileges will be available in door info
                        context.SetDoorPrivileges(doorInfo);
                    }
                    else
                    {
                        // Servers too old for the query get a default result built with all three
                        // constructor flags set to true.
                        DoorInfoCommandResult defaultDoorInfo = new DoorInfoCommandResult(true, true, true);
                        context.SetDoorPrivileges(defaultDoorInfo);
                    }
                }

                // Retrieve the decoder (i.e. streamer)
                var streamDecoderCmd = await context.GetStreamDecoder();
                // A failed decoder request is handled like a failed door info request and stops
                // here.
                if (!streamDecoderCmd.Succeeded)
                {
                    Logger.TraceWarning("DoorTileStateStarting - Unable to retrieve the stream decoder: {0}", streamDecoderCmd.Error);
                    HandleRestApiError(streamDecoderCmd, context);
                    return;
                }

                // If another task has been started during contacting state, the cancellation is requested and the related command result will be disposed (shouldn't be streamed)
                if (CancellationRequested)
                {
                    Logger.TraceInformation("DoorTileStateStarting - Cancellation requested");
                    // The decoder was never handed to the context, so it is disposed here.
                    streamDecoderCmd.Result.Dispose();
                    return;
                }

                // The callback that moves the tile to Streaming goes to the context with the
                // decoder; the boolean return tells whether the context accepted it.
                var newState = context.SetStreamDecoder(streamDecoderCmd.Result, () => context.SetNextState(DoorTileStateType.Streaming));

                // On refusal the decoder is still owned here, so it is disposed before the tile is
                // put in the Error state.
                if (!newState)
                {
                    Logger.TraceInformation("DoorTileStateContacting - SetStreamDecoder failed");
                    streamDecoderCmd.Result.Dispose();
                    context.SetErrorState(DoorTileFailureReason.UnexpectedError);
                }
            }
            catch (Exception ex)
            {
                // Every exception in this method ends in UnexpectedError rather than escaping to
                // the caller.
                Logger.TraceError("DoorTileStateStarting - Unexpected error {0}", ex);
                context.SetErrorState(DoorTileFailureReason.UnexpectedError);
            }
        }

        #endregion
    }
}
